/*
 * Keeps named integer counts in a hashtable. A key can be a string, an XML element's name, or
 * either of these plus a suffix in parentheses. Reading an absent key gives zero, so callers can
 * apply ++ without creating the entry first. Total sums every count, and the two dump methods
 * print all counts as a histogram sorted by count or by key.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

using Common;

namespace VBTranslator {
	/// <summary>
	/// An Abstract Data Type for counting fast and easily, with a lot of options to select a certain counter.
	/// </summary>
	public class Counter {
        #region Instance Fields
        private Hashtable	hashtable;
		private string		label;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a Counter object, with no error catching behavior.
        /// </summary>
        /// <param name="label">The label to use when printing counters in this container.</param>
        public Counter(string label) {
			try {
				hashtable = new Hashtable();
				this.label = label;
			} catch (Exception) {
			}
		}
        #endregion

        #region Public Methods
        /// <summary>
        /// Used to sum up the integral counter values
        /// </summary>
        public int Total {
			get {
				int total = 0;
				try {
					foreach (string key in hashtable.Keys) {
						// Each value is read through the string indexer, so absent or unreadable
						// entries contribute zero.
						total += this[key];
					}
				} catch (Exception) {}
				return total;
			}
		}
        /// <summary>
        /// Gets and sets counters that are named with the XmlElement's Name attribute.
        /// </summary>
		public int this[XmlElement node] {
			get {
				return this[node.Name];
			}
			set {
				this[node.Name] = value;
			}
		}
        /// <summary>
        /// Gets and sets counters that are named with the string key.
        /// </summary>
        public int this[string key] {
			get {
				int val = 0;
				try {
					// A missing key makes the hashtable return null, and casting null to int
					// throws; the catch then leaves val at zero.
					val = (int)hashtable[key];
				} catch (Exception) {}
				return val;
			}
			set {
				hashtable[key] = value;
			}
		}
        /// <summary>
        /// Gets and sets counters that are named by XmlElement Name and another appended string.
        /// </summary>
		public int this[XmlElement node, string append] {
			get {
				return this[node.Name, append];
			}
			set {
				this[node.Name, append] = value;
			}
		}
        /// <summary>
        /// Gets and sets counters that are named with the string key, and appends another given string.
        /// </summary>
		public int this[string key, string append] {
			get {
				// Example: key "Call" with append "Sub" reads and writes the entry named "Call
				// (Sub)".
				return this[key+" ("+append+")"];
			}
			set {
				this[key+" ("+append+")"] = value;
			}
		}
        /// <summary>
        /// Dumps a listing of all counters to a text buffer, organized by the count.
        /// </summary>
        /// <param name="tw">The callers text buffer.</param>
		public void DumpByCount(TextWriter tw) {
			DumpHelper( tw, true );
		}
        /// <summary>
        /// Dumps a listing of all counters to a text buffer, organized by the counter names.
        /// </summary>
        /// <param name="tw">The callers text buffer.</param>
        public void DumpByKey(TextWriter tw) {
			DumpHelper( tw, false );
		}
        #endregion

        #region Private Methods
        // helper to dump by count or by key
		private void DumpHelper(TextWriter tw, bool sortByCount) {
			try {
				string[] keys		= new string[hashtable.Count];
				int[]	 counts		= new int[hashtable.Count];
				// The Keys and Values of one unchanged hashtable enumerate in the same order, so
				// keys[i] pairs with counts[i].
				hashtable.Keys.CopyTo(keys,0);
				hashtable.Values.CopyTo(counts,0);
				if (sortByCount) {
					// Array.Sort with two arrays reorders the second in step with the first, so
					// each key stays with its count; keys with equal counts come out in no
					// guaranteed order.
					Array.Sort(counts,keys);
				} else {
					Array.Sort(keys,counts);
				}
				tw.WriteLine();
				tw.WriteLine("### Histogram of "+label+" by "+(sortByCount ? "Count" : "Key")+" ###");
				tw.WriteLine();
			    tw.WriteLine("Count - Key");
			    tw.WriteLine("-----   ---");
				for (int index = 0; index < hashtable.Count; index++) {
					// The count is right-aligned in five characters, e.g. "   12 - Call (Sub)".
					tw.WriteLine("{0,5} - {1}",counts[index],keys[index]);
				}
			} catch(Exception) {}
		}
        #endregion
    } //public class Counter
} //namespace VBTranslator

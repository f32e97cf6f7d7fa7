/*
 * Counts occurrences of named problems, keyed by a string or by an XML element's name. It prints
 * the tallies as a histogram sorted by count or by key. Keys built with an extra argument take the
 * form "key (append)", so each variant is counted separately.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;

namespace Common
{
	[Serializable()]
	public class ProblemCounter
	{
		private Hashtable hashtable;

		private string label;

		public ProblemCounter(string label)
		{
			try {
				this.hashtable = new Hashtable();
				this.label = label;
			} catch (Exception){}
		}

		public int Total
		{
			get
			{
				int value = 0;
				try {
					foreach (string key in hashtable.Keys)
					{
						value += this[key];
					}
				} catch (Exception){}
				return value;
			}
		}

		public int this [XmlElement node] 
		{
			get 
			{
				return this[node.Name];
			}
			set
			{
				this[node.Name] = value;
			}
		}

		public int this [string key] 
		{
			get 
			{
				int value = 0;
				try {
					// A missing key yields null, the cast throws, and the catch leaves zero. So
					// unseen keys read as 0, and this[k]++ starts counting from one.
					value = (int)hashtable[key];
				} catch (Exception){}
				return value;
			}
			set
			{
				hashtable[key] = value;
			}
		}

		public int this [XmlElement node, string append] 
		{
			get 
			{
				return this[node.Name, append];
			}
			set
			{
				this[node.Name, append] = value;
			}
		}

		public int this [string key, string append] 
		{
			get 
			{
				return this[key + " (" + append + ")"];
			}
			set
			{
				this[key + " (" + append + ")"] = value;
			}
		}

		public void DumpByCount(TextWriter tw)
		{
			DumpHelper(tw, true);
		}

		public void DumpByKey(TextWriter tw)
		{
			DumpHelper(tw, false);
		}

		private void DumpHelper(TextWriter tw, bool useVal)
		{
			try {
				string[] keys = new string[hashtable.Count];
				int[] counts = new int[hashtable.Count];
				hashtable.Keys.CopyTo(keys, 0);
				hashtable.Values.CopyTo(counts, 0);
				if (useVal)
				{
					// Sorting with two arrays reorders the second to match the first, keeping each
					// count paired with its key; by count the order is ascending.
					Array.Sort(counts, keys);
				}
				else
				{
					Array.Sort(keys, counts);
				}
				tw.WriteLine();
				tw.WriteLine("### Histogram of " + label +
					" by " + (useVal?"Count":"Key") + " ###");
				tw.WriteLine();
				tw.WriteLine("Count - Key");
				tw.WriteLine("-----   ---");
				for (int i=0; i<hashtable.Count; i++)
				{
					tw.WriteLine("{0,5} - {1}", counts[i], keys[i]);
				}
			} catch (Exception){}
		}
	}
}

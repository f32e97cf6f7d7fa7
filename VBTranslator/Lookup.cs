/*
 * Maps source strings to target strings from a two-column table and can ignore case by lowercasing
 * keys both when loading and when looking up. A lookup by attribute value, element inner text or
 * plain string returns the mapped value. When the key is absent it returns the caller's default
 * and tallies the miss under that key in XMLVisitor.errorCounter.
 */
using System;
using System.Collections;
using System.Xml;

using Common;

namespace VBTranslator {
	/// <summary>
	/// ADT for doing two-way lookups between two sets of two strings, backed by Hashtable.
	/// </summary>
	public class Lookup {
        #region Instance Fields
        private Hashtable	hashtable;
		private bool		caseSensitive;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a lookup object.  Set useCase to TRUE or case sensitivity
        /// </summary>
        /// <param name="mappings">A string[,2] containing source to target maps.</param>
        /// <param name="useCase">A boolean indicating case sensitivity.</param>
        public Lookup(string[,] mappings, bool useCase) {
			try {
				caseSensitive = useCase;
				hashtable = new Hashtable();
				for (int index = 0; index < mappings.GetLength( 0 ); index ++) {
					string src = mappings[index,0];
					if (!caseSensitive) {
						src = src.ToLower();
					}
					// When a source string appears twice, or twice after lowercasing, the first
					// row wins and later rows are ignored.
					if ( !hashtable.ContainsKey( src ) ) {
						hashtable.Add( src, mappings[index,1] );
					}
				}
			} catch (Exception) {}
		}
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the default value if another string value is not found in the lookup object.
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string this[XmlAttribute attribute, string defaultValue] {
			get {
				return this[attribute.Value, defaultValue];
			}
		}
        /// <summary>
        /// Gets the default value if the InnerText of the XmlNode is not found in the lookup object.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string this[XmlElement node, string defaultValue] {
			get {
				return this[node.InnerText, defaultValue];
			}
		}
        /// <summary>
        /// Gets the default value if another string value is not found in the lookup object.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string this[string key, string defaultValue] {
			get {
				if (!caseSensitive) {
					key = key.ToLower();
				}
				// The as cast yields null both for a missing key and for a null or non-string
				// value, and each of these cases falls back to the default.
				string val = hashtable[key] as string;
				if (null == val) {
					val = defaultValue;
					// When case is ignored the tally key is the lowercased form, so "Foo" and
					// "FOO" are counted under one name.
					++(XMLVisitor.errorCounter[key]);
				}
				return val;
			}
		}
        #endregion
    } //public class Lookup
} //namespace VBTranslator

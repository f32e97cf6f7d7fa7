/*
 * Base for passes that load an XML file, change it and save it under a new suffix, while counting
 * errors and warnings and echoing indented text. ProcessFile runs ReadData, ProcessData and
 * WriteData in that order, stops at the first stage that returns false, and logs each stage to the
 * shared IntermediateResult. Derived classes override ProcessData, walk the loaded document
 * through the Visit overloads with a VisitorDelegate, and build replacement nodes with the
 * NewXmlElement helpers. The counters and the progress event are static, so every visitor in a run
 * shares them until ResetCounters replaces the counters.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.CodeDom.Compiler;
using System.Xml;
using System.Text.RegularExpressions;

using Common;

namespace VBTranslator {
	/// <summary>
	/// Abstract class inherited for each Visitor
	/// </summary>
	public abstract class XMLVisitor {
        /// <summary>
        /// Shared by every visitor instance; ProcessFile reports only how much Total grew during
        /// its own run, and TrimArrayInfoFromTypeName adds to an entry keyed by the type name and a
        /// message.
        /// </summary>
        protected internal static Counter errorCounter = null;
        protected internal static Counter warningCounter = null;
        
		protected readonly string inputFile;
		/// <summary>
		/// Derived from inputFile in the constructor; WriteData writes here after backing up any
		/// existing file.
		/// </summary>
		protected readonly string outputFile;
        /// <summary>
        /// Writes to the standard error stream, not to outputFile; all Write and WriteLine helpers
        /// go through it.
        /// </summary>
        protected IndentedTextWriter itw = null;
        protected IntermediateResult result = null;

		protected abstract string inputSuffix { get; }
		protected abstract string outputSuffix { get; }

		/// <summary>
		/// Null until ReadData loads the input; Visit, the node factories and the default WriteData
		/// all need it loaded.
		/// </summary>
		protected XmlDocument doc = null;

		/// <summary>
		/// Characters written since the last line break; Write uses it to force a break on very
		/// long lines.
		/// </summary>
		private int currentColumn = 0;

		/// <summary>
		/// Creates the counters before any instance or static helper can touch them.
		/// </summary>
		static XMLVisitor() {
			ResetCounters();
		}
		protected XMLVisitor(string inputFile, IntermediateResult result) {
			this.inputFile = inputFile;
			// The abstract suffix properties are read here, before the derived constructor body
			// runs, so they must not depend on fields set there; Replace changes every occurrence
			// of the suffix in the path, not only the one at the end.
			this.outputFile = inputFile.Replace(inputSuffix, outputSuffix);
			this.result = result;
			itw = new IndentedTextWriter( Console.Error );
		}

		public bool ProcessFile() {
			bool ok = true;
			// Totals captured before the run so the file result can record only the errors and
			// warnings added by this file.
			int oldErrors = errorCounter.Total;
			int oldWarnings = warningCounter.Total;

			// line always holds the message for the stage being attempted, so the final log entry
			// names the stage that failed; a false from ProcessData, for example, leaves "Could
			// not process data.".
			string line = "Started.";
			result.AddLogEntry(LevelEnum.Information, line, inputFile, 0);
			try {
				if (ok) {
					line = "Could not read data.";
					ok = ReadData();
				}
				if (ok) {
					line = "Could not process data.";
					ok = ProcessData();
				}
				if (ok) {
					line = "Could not write data.";
					ok = WriteData();
				}
				if (ok) {
					line = "Processed.";
				}
				// The old totals become deltas here: 12 errors before and 15 after gives 3 for
				// this file.
				oldErrors = errorCounter.Total - oldErrors;
				oldWarnings = warningCounter.Total - oldWarnings;
				// Recorded on success and on a false stage alike, but skipped when a stage throws,
				// because the catch jumps past it.
				result.AddFileResult(inputFile, outputFile, ok, LOCTotal, oldErrors, oldWarnings);
            } catch( Exception excp ) {
                ok = false;
				// The exception text is appended to the stage message so the error entry keeps
				// both.
				line = line + " " + excp.ToString();
			}
			result.AddLogEntry(ok ? LevelEnum.Information : LevelEnum.Error, line, inputFile, 0);
            return ok;
		}

		protected virtual bool ProcessData() { return true; }

		protected virtual bool ReadData() {
			bool ok = true;
			string line = "";
			// Each check runs only if the previous one passed, so a null path fails before
			// EndsWith could be called on it.
			if (ok) {
				line = "Null input file.";
				ok = (null != inputFile);
			}
			if (ok) {
				line = "Invalid input file - must end with " + inputSuffix + ".";
				ok = inputFile.EndsWith( inputSuffix );
			}
			if (ok) {
				line = "Could not read input file.";
				try {
				    doc = LoadInputXmlFile( inputFile );
				} catch (Exception e) {
					// Malformed XML or an unreadable file is logged as an error here instead of
					// reaching ProcessFile as an exception.
					line = "Could not read input file."+e.ToString();
					ok = false;
				}
	        }
			if (ok) {
				line = "Read file.";
			}
			result.AddLogEntry(ok ? LevelEnum.Information : LevelEnum.Error, line, inputFile, 0);
			return ok;
		}

        /// <summary>
        /// Loads the document removing unsupported characters
        /// </summary>
        /// <param name="fileName">Path to the XML file</param>
        /// <returns>XmlDocument object</returns>
        private XmlDocument LoadInputXmlFile(string fileName)
        {
            // The whole file is read into a string first so bad characters can be stripped before
            // parsing.
            using (StreamReader sr = new StreamReader(fileName))
            {
                return RemoveUnsupportedCharsFromXml(sr.ReadToEnd());
            }
        }

        /// <summary>
        /// Removes unsupported xml characters from a string.
        /// 
        /// Source: http://www.w3.org/TR/REC-xml/#charsets
        /// legal characters are #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF]
        /// as a regular expression: @"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD]";
        /// </summary>
        /// <param name="strXml"></param>
        /// <returns></returns>
        protected XmlDocument RemoveUnsupportedCharsFromXml(string strXml)
        {
            XmlDocument xmlData = new XmlDocument();
            // With no resolver, external resources such as a DTD are not fetched while loading.
            xmlData.XmlResolver = null;

            try
            {
                xmlData.LoadXml(strXml);
            }
            catch (Exception e)
            {
                // The pattern only catches errors that report a two-digit value starting with 0 or
                // 1, that is 0x00 to 0x1F; any other failure is rethrown.
                Match m = Regex.Match(e.Message, @"hexadecimal value 0x([0-1]{1}[0-9A-F]{1}), is an invalid character");

                if (m.Success)
                {
                    // Example: a message reporting 0x0B gives 11, and every U+000B in the whole
                    // text is removed, not just the one at the reported position.
                    int hexValue = Int32.Parse(m.Result("$1"), NumberStyles.HexNumber);
                    strXml = strXml.Replace(Convert.ToString((Char)hexValue), "");

                    // Each pass removes one character value and reparses; it ends when the text
                    // loads or the error no longer matches, and at most 32 values can match.
                    xmlData = RemoveUnsupportedCharsFromXml(strXml);
                }
                else
                    throw e;
            }

            return xmlData;
        }


		protected virtual bool WriteData() {
			bool ok = true;
			string line = "";
			FileInfo fi = new FileInfo( outputFile );
			StreamWriter sw = null;
			// An existing output file is copied to outputFile + ".old", replacing any earlier
			// backup, before the new writer truncates it.
			if (fi != null && fi.Exists) {
				fi.CopyTo(outputFile+".old",true);
			}
			if (ok) {
				// If opening the file throws, the exception is outside the try below and reaches
				// the catch in ProcessFile.
				sw = new StreamWriter( outputFile );
                line = "Could not open output file.";
				ok = (null != sw);
			}

			if (ok) {
				try {
					line = "Could not write output file.";
					// The overload's return value decides success; the writer is closed on both
					// the normal and the exception path.
					ok = WriteData( sw );
					sw.Close();
				} catch (Exception e) {
					ok = false;
					line = line + " " + e.ToString();
					sw.Close();
				}
			}
			if (ok) {
				line = "Wrote file.";
			}
			result.AddLogEntry(ok ? LevelEnum.Information : LevelEnum.Error, line, inputFile, 0);
			return ok;
		}

		/// <summary>
		/// By default the whole document is saved as it stands; overrides can write their own text
		/// instead.
		/// </summary>
		protected virtual bool WriteData( TextWriter textWriter ) {
			doc.Save( textWriter );
			return true;
		}

		/// <summary>
		/// method for traversing the DOM.
		/// </summary>
		protected bool Visit(VisitorDelegate visitor) {
			// Starts at the root element; the delegate itself decides whether and how to go
			// deeper.
			return Visit( visitor, doc.DocumentElement );
		}

		/// <summary>
		/// method for traversing the DOM.
		/// </summary>
		protected bool Visit(VisitorDelegate visitor, XmlElement node) {
			// Only this node is passed to the delegate; descending is the delegate's job.
			return visitor( node );
		}

		/// <summary>
		/// method for traversing the DOM.
		/// </summary>
		protected bool Visit(VisitorDelegate visitor, XmlElement node, string xPath) {
			bool ok = true;
			// The XPath is evaluated relative to node and must select only elements, because each
			// result is cast to XmlElement in the loop.
			XmlNodeList list = node.SelectNodes( xPath );
			foreach (XmlElement child in list) {
				// &= does not short-circuit, so every match is visited even after one returns
				// false, and the result is false if any did.
				ok &= Visit( visitor, child );
			}
			return ok;
		}

		/// <summary>
		/// Delegate for visitor functions.
		/// </summary>
		protected delegate bool VisitorDelegate(XmlElement node);

		/// <summary>
		/// Just returns the total line number of the input.
		/// </summary>
		protected virtual int LOCTotal {
			get {
				try {
					if (null != doc) {
						// Taken from the root's LineNumber attribute; a missing or non-numeric
						// value makes Convert throw, and the catch turns that into 0.
						return Convert.ToInt32(doc.DocumentElement.GetAttribute("LineNumber"));
					}
				} catch (Exception) {}
				return 0;
			}
		}

		//
		// these methods are (somewhat) safe to call anywhere in the method
		//

		/// <summary>
		/// Get the current indentation level.
		/// </summary>
		/// <value>A number indicating the indentation level.</value>
		protected int Indent {
			get {
				return itw.Indent;
			}
			set {
				itw.Indent = value;
			}
		}


		/// <summary>
		/// Helper method: Searches up the tree until it finds the line number attribute.
		/// </summary>
		protected string GetLineNumber(XmlElement node) {
			string lineNumber = "";
            // Climbs from node through its element ancestors and stops at the first non-empty
            // LineNumber; the root's parent is the document, not an element, so the loop ends
            // there and "" is returned when none has one.
            while (node != null && lineNumber == "")
            {
                lineNumber = node.GetAttribute("LineNumber");
                node = node.ParentNode as XmlElement;
            }
			return lineNumber;
		}

		private string GetLocation(XmlElement node) {
			string lineNumber = GetLineNumber( node );
			// Example: File "Form1.vb" on the root and LineNumber "42" gives "Form1.vb:42"; no
			// line number anywhere gives "Form1.vb:".
			string fileName = node.OwnerDocument.DocumentElement.GetAttribute( "File" );
			return fileName + ":" + lineNumber;
		}


		/// <summary>
		/// creates an XML comment child
		/// </summary>
		protected XmlComment NewXmlComment(string innerText) {
		    return doc.CreateComment( innerText );
		}

		/// <summary>
		/// creates an XML element child
		/// </summary>
		protected XmlElement NewXmlElement(string name) {
		    // Created by doc but not attached anywhere; callers must append it, and doc must
		    // already be loaded.
		    return doc.CreateElement( name );
		}

		/// <summary>
		/// creates an XML element child, with inner text
		/// </summary>
		protected XmlElement NewXmlElement(string name, string innerText) {
			XmlElement element = NewXmlElement( name );
			element.InnerText = innerText;
		    return element;
		}

		/// <summary>
		/// Creates an XML child based on the child objects specified.
		/// This is the most flexible method for creating trees.
		/// </summary>
		protected XmlElement NewXmlElement(string name, bool clone, params object[] children) {
			XmlElement element = NewXmlElement( name );
			XmlNode child;
			// Items are appended in argument order; anything that is neither an XmlNode nor an
			// XmlNodeList, null included, is skipped.
			foreach(object item in children) {
				if (item is XmlNode) {
					child = item as XmlNode;
    				// Without cloning, a node that already has a parent is moved out of it, so the
    				// source tree loses it; clone true leaves the source intact.
    				element.AppendChild( clone ? child.CloneNode(true) : child );
    			} else if (item is XmlNodeList) {
			        foreach (XmlNode listChild in item as XmlNodeList) {
		    		  	element.AppendChild( clone ? listChild.CloneNode(true) : listChild );
	    			}
			    }
			}
		    return element;
		}

		/// <summary>
		/// print helpers that guarantee indentation
		/// </summary>
		virtual protected void Write(string text) {
            // Example: at column 498 a 10-character text brings the count to 508, so the next
            // Write goes to WriteLine, which ends the line after that text.
            if (currentColumn > 500)
            {
                // Most editors can't display very many
                // characters on a line - much less 500
                // Let's break this up into lines.
                WriteLine( text );
            }
            else
            {
				itw.Write( text );
				// Flushed on every call so output appears at once; Trace receives the same text.
				itw.Flush();		    
				Trace.Write( text );
    		    currentColumn += text.Length;
            }
		}

		// helper print method with formatting
		protected void Write(string format, params object[] args) {
			string text = string.Format( format, args );
			Write( text );
		}

		/// <summary>
		/// print helpers that guarantee indentation
		/// </summary>
		protected void WriteLine() {
			itw.WriteLine();
			itw.Flush();
			Trace.WriteLine( "" );
			// Resetting the column restarts the 500-character check on the new line.
			currentColumn = 0;
		}

		/// <summary>
		/// print helpers that guarantee indentation
		/// </summary>
		virtual protected void WriteLine(string text) {
			itw.WriteLine( text );
			itw.Flush();
			Trace.WriteLine( text );
			currentColumn = 0;
		}

		// helper print method with formatting
		protected void WriteLine(string format, params object[] args) {
			string text = string.Format( format, args );
			WriteLine( text );
		}

		/// <summary>
		/// helper function -- does case insensitive symbol name comparison.
		/// </summary>
		protected bool IsSameSymbolName(string text1, string text2) {
			// Equal only when the comparer returns 0, so "MyVar" and "MYVAR" count as the same
			// symbol.
			return (0 == CaseInsensitiveComparer.Default.Compare( text1, text2 ));
		}

		/// <summary>
		/// merges /Child values together with dots
		/// </summary>
		protected string MergeChildNodes(XmlElement node) {
			string text = "";
			// Only direct Child elements, in document order: texts "System" and "IO" give
			// "System.IO", and no children gives "".
			foreach (XmlElement child in node.SelectNodes("Child")) {
				if ("" != text) { text += "."; }
				text
					+= child.InnerText
					;
			}
			return text;
		}

		/// <summary>
		/// Helper function -- strips incorrect syntax that was accidentally part of attribute Type.
		/// </summary>
		protected string TrimArrayInfoFromTypeName(string typeName) {
			// Example: "Integer[]" has '[' at 4 and becomes "Integer"; "[x]" has it at 0, is
			// counted as suspect and returned unchanged; a name without '[' is returned as is.
			int indexOfArrayInfo = typeName.IndexOfAny("[".ToCharArray());
			if (0 == indexOfArrayInfo) {
				++errorCounter[typeName,"StripTypeFromTypeName() suspect typename"];
			} else if (0 < indexOfArrayInfo) {
			    typeName = typeName.Substring(0, indexOfArrayInfo);
			}
			return typeName;
		}

		protected static void GenerateCounterHistograms(string histFile) {
			try {
				using (StreamWriter sw = new StreamWriter(histFile)) {
					// Each counter writes its dump by count and then by key; a null counter is
					// skipped and any I/O failure is ignored.
					foreach (Counter counter in new Counter[] { errorCounter, warningCounter }) {
						if (null == counter) { continue; }
						counter.DumpByCount(sw);
						counter.DumpByKey(sw);
					}
				}
			} catch (Exception) {}
		}

		/// <summary>
		///  Helper method to clear static data.
		/// </summary>
		protected static void ResetCounters() {
			try {
				// Both counters are replaced with new instances; a failure is ignored and leaves
				// whatever was assigned before.
				errorCounter = new Counter( "Errors" );
				warningCounter = new Counter( "Warnings" );
			} catch (Exception) {}
		}

        #region Event Sink
        /// <summary>
        /// Delegate for event handling used to display processing status for large files
        /// </summary>
        public delegate void XMLVisitorEventHandler(XMLVisitorEventArgs args);
        /// <summary>
        /// Explicit event definition used to raise some events thrown by the visitor.
        /// </summary>
        public static event XMLVisitorEventHandler XMLVisitorEvent;

        /// <summary>
        /// User defined event class for indicating status change of the visitor.
        /// </summary>
        public class XMLVisitorEventArgs : EventArgs
        {
            public readonly int current;
            public readonly int total;
            public readonly string name;
            public XMLVisitorEventArgs(string name, int current, int total)
            {
                this.name = name;
                this.current = current;
                this.total = total;
            }
        }
        /// <summary>
        /// Default explicit event handler
        /// </summary>
        protected static void OnXMLVisitorEvent(XMLVisitorEventArgs args)
        {
            // With no subscribers the call does nothing.
            if (XMLVisitorEvent != null)
            {
                XMLVisitorEvent(args);
            }
        }
        /// <summary>
        /// Default event handler logs every 10th event to the console; for displaying status
        /// </summary>
        public static void XMLVisitorEventCallback(XMLVisitorEventArgs args)
        {
            // Prints only when current is a multiple of 10, so 0, 10 and 20 appear while 1 to 9 do
            // not; the name is right-aligned in 20 columns and the counts in 5.
            if (args.current % 10 == 0)
            {
                System.Console.Error.WriteLine("{0,20}: {1,5} of {2,5}", args.name, args.current, args.total);
            }
        }
        #endregion

    } //public abstract class XMLVisitor

} //namespace VBTranslator

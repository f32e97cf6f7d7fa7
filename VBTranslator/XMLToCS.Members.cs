/*
 * Holds the state of the VB-to-C# writer and its run-level driver. The static Process stores the
 * symbol tree, root namespace, imports and options in static fields, resets the totals and builds
 * the class-to-constructor-file table. It then creates one writer per input file; each writer
 * reads its flags from the stored options, writes its file and records its issue counts, and an
 * HTML issues report may follow. The Write and WriteLine overrides pass all output through
 * line-start handling and label counting, while Capture sends output to a string and skips that
 * bookkeeping.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace VBTranslator {
	/// <summary>
	/// XMLToCS: state, options, lookup tables, the entry point Process and the conversion-issues report.
	/// </summary>
	public partial class XMLToCS : XMLVisitor {

		#region Constants

		/// <summary>Prefix of the temporary variables the writer adds (selectVal copies, ReDim Preserve, With, My objects).</summary>
		private const string TempPrefix = "transTemp";
		/// <summary>Label of an error comment; counted in the result.</summary>
		private const string ErrorLabel = "TRANSERROR";
		/// <summary>Label of a warning comment; counted in the result.</summary>
		private const string WarningLabel = "TRANSWARNING";
		/// <summary>Label of an information comment; not counted.</summary>
		private const string InfoLabel = "TRANSINFO";
		/// <summary>Label of the comment put before an unreferenced private member.</summary>
		private const string DeadLabel = "TRANSNOTUSED";

		#endregion

		#region Shared state (one translation run)

		/// <summary>The symbol tree built by XMLSymbolTable.</summary>
		private static SymbolTree symbolTree;
		/// <summary>The project's root namespace; the file's declarations are wrapped in it.</summary>
		private static string rootNamespace;
		/// <summary>The project-level imports (namespace names).</summary>
		private static ArrayList globalImports = new ArrayList();
		/// <summary>The options of the run (name -> value).</summary>
		private static Hashtable options = new Hashtable();
		/// <summary>Output file name -> Common.ErrorResult with the issues found in it.</summary>
		private static Hashtable conversionIssues = new Hashtable();
		/// <summary>Class name -> ArrayList of the input files that declare a constructor for it.</summary>
		private static Hashtable constructorHashTable = new Hashtable();
		/// <summary>Running TRANSERROR total of the run.</summary>
		private static int totalTransErrors;
		/// <summary>Running TRANSWARNING total of the run.</summary>
		private static int totalTransWarnings;

		#endregion

		#region Per-file state

		/// <summary>
		/// The last text passed to Record.
		/// </summary>
		private string tmpString = "";
		private bool indentFlag;
		/// <summary>
		/// True until the first text of a line is written; BeginLine uses it to do the line-start
		/// work once per line.
		/// </summary>
		private bool atLineStart = true;
		/// <summary>
		/// Set while base.Write runs, so output that comes back into Write during that call passes
		/// straight through and is not recorded twice.
		/// </summary>
		private bool inBaseWrite;
		/// <summary>
		/// Set while Capture runs; output then goes to a string, and line counting, recording and
		/// line-start work are skipped.
		/// </summary>
		private bool capturing;
		private bool isDead;
		private bool isNotSupported;
		private bool isCustomEvent;
		private bool isVS2005Web;
		private bool isConstructorExists;
		private bool isConstructorInCurrentFile;
		private string fileName = "";
		private string className;
		private ArrayList imports;
		/// <summary>
		/// Lines finished so far in the current file; the line being written is lineCount + 1.
		/// </summary>
		private int lineCount;
		private int transErrorCount;
		private int transWarningCount;
		private int TempCount;

		#endregion

		#region Options

		/// <summary>Professional edition; passed by the caller, false in this product (no licence exists).</summary>
		private readonly bool IsProfessional;
		/// <summary>Target C# 1.x (VS2003); passed by the caller.</summary>
		private readonly bool IsVS2003;
		/// <summary>
		/// AddExplicitCasts and OptionStrict are not readonly, unlike the other flags, so they can
		/// still change after construction.
		/// </summary>
		private bool AddExplicitCasts;
		private string OptionStrict;
		private readonly string StartupForm;
		private readonly bool AddSourceLineNumbers;
		private readonly bool IncludeSymbolTables;
		private readonly bool AddNewlineBeforeCurly;
		private readonly bool IncludeSourceBlankLines;
		private readonly bool IncludeSourceComments;
		private readonly bool CommentDeadPrivateFields;
		private readonly bool UseUnTouchedCounts;
		private readonly bool EliminateDependenciesOnVisualBasic;
		private readonly bool excludeVbNameSpace;

		/// <summary>
		/// The boolean option of that name; false when the caller did not pass it.
		/// </summary>
		private static bool GetOption(string name) {
			// A bool is used as is; anything else is parsed from its string form, so "True" or
			// "true" gives true, while "yes", a missing name or an unparsable value gives false.
			object value = options[name];
			if (value is bool) {
				return (bool)value;
			}
			bool parsed;
			return value != null && bool.TryParse(value.ToString(), out parsed) && parsed;
		}

		#endregion

		#region Lookup tables

		/// <summary>VB access words and Symbol.Visibility names -> C# access modifiers.</summary>
		private static readonly Lookup accessLookup = new Lookup(new string[,] {
			{"Public", "public "}, {"Private", "private "}, {"Protected", "protected "}, {"Friend", "internal "},
			{"Protected Friend", "protected internal "}, {"Friend Protected", "protected internal "},
			{"Internal", "internal "}, {"ProtectedOrInternal", "protected internal "}}, false);

		/// <summary>Compound assignment operator names -> C# assignment operators.</summary>
		private static readonly Lookup assignOpLookup = new Lookup(new string[,] {
			{"Assign", "="}, {"Equal", "="}, {"Add", "+="}, {"Subtract", "-="}, {"Multiply", "*="}, {"Divide", "/="},
			{"IntegerDivide", "/="}, {"StringConcatenation", "+="}, {"Concatenate", "+="},
			{"ShiftLeft", "<<="}, {"ShiftRight", ">>="}}, false);

		/// <summary>Operator names -> C# operators (binary, unary, Case Is comparisons, overloaded operators).</summary>
		private static readonly Lookup operatorLookup = new Lookup(new string[,] {
			{"Add", "+"}, {"Subtract", "-"}, {"Multiply", "*"}, {"Divide", "/"}, {"IntegerDivide", "/"}, {"Modulus", "%"},
			{"StringConcatenation", "+"}, {"Concatenate", "+"},
			{"Equal", "=="}, {"NotEqual", "!="}, {"LessThan", "<"}, {"LessThanOrEqual", "<="}, {"GreaterThan", ">"},
			{"GreaterThanOrEqual", ">="}, {"And", "&"}, {"Or", "|"}, {"Xor", "^"}, {"AndAlso", "&&"}, {"OrElse", "||"},
			{"ShiftLeft", "<<"}, {"ShiftRight", ">>"}, {"Not", "!"},
			{"Negate", "-"}, {"Minus", "-"}, {"UnaryMinus", "-"}, {"Plus", "+"}, {"UnaryPlus", "+"}}, false);

		/// <summary>VB modifiers -> C# modifiers (empty where C# has none or the writer writes it itself).</summary>
		private static readonly Lookup modifierLookup = new Lookup(new string[,] {
			{"ByVal", ""}, {"ByRef", "ref "}, {"Optional", ""}, {"ParamArray", "params "},
			{"Shared", "static "}, {"Overridable", "virtual "}, {"Overrides", "override "}, {"MustOverride", "abstract "},
			{"MustInherit", "abstract "}, {"NotInheritable", "sealed "}, {"NotOverridable", "sealed "},
			{"Overloads", ""}, {"Shadows", "new "}, {"ReadOnly", ""}, {"WriteOnly", ""}, {"Default", ""},
			{"Partial", "partial "}}, false);

		/// <summary>VB simple type names -> C# type keywords.</summary>
		private static readonly Lookup typeLookup = new Lookup(new string[,] {
			{"Boolean", "bool"}, {"Byte", "byte"}, {"Char", "char"}, {"Date", "DateTime"}, {"Decimal", "decimal"},
			{"Double", "double"}, {"Integer", "int"}, {"Long", "long"}, {"Object", "object"}, {"SByte", "sbyte"},
			{"Short", "short"}, {"Single", "float"}, {"String", "string"}, {"UInteger", "uint"}, {"ULong", "ulong"},
			{"UShort", "ushort"}, {"Type", "System.Type"}, {"Void", "void"}, {"UNKNOWN", "object"}}, false);

		/// <summary>VB literal type characters -> C# literal suffixes.</summary>
		private static readonly Lookup literalTypeLookup = new Lookup(new string[,] {
			{"S", ""}, {"I", ""}, {"%", ""}, {"L", "L"}, {"&", "L"}, {"D", "M"}, {"@", "M"}, {"F", "F"}, {"!", "F"},
			{"R", "D"}, {"#", "D"}, {"US", ""}, {"UI", "U"}, {"UL", "UL"}}, false);

		/// <summary>VB boolean literals -> C# boolean literals.</summary>
		private static readonly Lookup booleanLookup = new Lookup(new string[,] {
			{"True", "true"}, {"False", "false"}}, false);

		#endregion

		#region Constructor, suffixes

		/// <summary>
		/// One writer per input file; the option flags are read from the options of the run.
		/// </summary>
		private XMLToCS(string inputFile, Common.IntermediateResult result) : base(inputFile, result) {
			IsProfessional = GetOption("IsProfessional");
			IsVS2003 = GetOption("IsVS2003");
			AddExplicitCasts = GetOption("AddExplicitCasts");
			OptionStrict = options["OptionStrictDefault"] as string;
			// A missing or non-string OptionStrictDefault becomes "Off".
			if (null == OptionStrict) {
				OptionStrict = "Off";
			}
			StartupForm = options["StartupForm"] as string;
			AddSourceLineNumbers = GetOption("AddSourceLineNumbers");
			IncludeSymbolTables = GetOption("IncludeSymbolTables");
			AddNewlineBeforeCurly = GetOption("AddNewlineBeforeCurly");
			IncludeSourceBlankLines = GetOption("IncludeSourceBlankLines");
			IncludeSourceComments = GetOption("IncludeSourceComments");
			CommentDeadPrivateFields = GetOption("CommentDeadPrivateFields");
			UseUnTouchedCounts = GetOption("UseUnTouchedCounts");
			EliminateDependenciesOnVisualBasic = GetOption("EliminateDependenciesOnVisualBasic");
			// Set only when both options are true.
			excludeVbNameSpace = IsProfessional && EliminateDependenciesOnVisualBasic;
		}

		protected override string inputSuffix {
			get {
				return ".symbols.xml";
			}
		}

		protected override string outputSuffix {
			get {
				return ".cs";
			}
		}

		#endregion

		#region Entry point

		/// <summary>
		/// Writes a C# file for each symbol-annotated XML file and the conversion-issues report.
		/// </summary>
		/// <param name="xmlFiles">the Foo.symbols.xml files written by XMLSymbolTable</param>
		/// <param name="globalImports">the project-level imports</param>
		/// <param name="options">option name -> value (StartupForm, OptionStrictDefault, ...)</param>
		/// <param name="symbolTree">the symbol tree of XMLSymbolTable</param>
		/// <param name="rootNamespace">the project's root namespace</param>
		/// <param name="errorFileFullPath">where the conversion-issues report goes (none when null or empty)</param>
		/// <param name="projectName">the title of the report</param>
		/// <returns>one FileResult per file, the TRANSERROR/TRANSWARNING totals and the temporary files</returns>
		public static Common.IntermediateResult Process(ArrayList xmlFiles, ArrayList globalImports, Hashtable options, SymbolTree symbolTree, string rootNamespace, string errorFileFullPath, string projectName) {
			Common.IntermediateResult result = null;
			try {
				result = new Common.IntermediateResult();
				XMLVisitor.ResetCounters();

				// These fields are static, so each run overwrites them before any writer is
				// created; null imports or options become empty collections.
				XMLToCS.symbolTree = symbolTree;
				XMLToCS.rootNamespace = rootNamespace;
				XMLToCS.globalImports = (null != globalImports) ? globalImports : new ArrayList();
				XMLToCS.options = (null != options) ? options : new Hashtable();
				conversionIssues = new Hashtable();
				// Built from all files before the first is written, so each writer can see
				// constructors declared in other files of the same class.
				constructorHashTable = BuildConstructorHashTable(xmlFiles);
				totalTransErrors = 0;
				totalTransWarnings = 0;

				for (int i = 0; i < xmlFiles.Count; i++) {
					XMLToCS visitor = new XMLToCS(xmlFiles[i] as string, result);
					visitor.ProcessFile();
					// Runs after ProcessFile, so it stores the counts the writer built up for that
					// file.
					visitor.RecordFileIssues();
					// A file named like the output with .old appended is registered as temporary
					// when it exists.
					if (File.Exists(visitor.outputFile + ".old")) {
						result.AddTemporaryFile(visitor.outputFile + ".old");
					}
					XMLVisitor.OnXMLVisitorEvent(new XMLVisitorEventArgs("XMLToCS", i + 1, xmlFiles.Count));
				}

				// The report is written only when a non-empty path is given.
				if (null != errorFileFullPath && 0 < errorFileFullPath.Length) {
					WriteConversionIssues(errorFileFullPath, projectName);
				}
			} catch (Exception e) {
				if (null != result) {
					result.AddLogEntry(Common.LevelEnum.Error, e.ToString());
				}
			}
			return result;
		}

		/// <summary>
		/// Class name -> the input files that declare a constructor of it (partial classes span files).
		/// </summary>
		private static Hashtable BuildConstructorHashTable(ArrayList xmlFiles) {
			Hashtable table = new Hashtable();
			foreach (string file in xmlFiles) {
				try {
					XmlDocument xml = new XmlDocument();
					// Stops the loader from resolving external resources such as DTDs.
					xml.XmlResolver = null;
					xml.Load(file);
					// Selects the name of every class declaration that directly contains a
					// constructor. The key is the bare name, so a class with constructors in two
					// partial files lists both files, and a file is listed once per matching
					// declaration.
					foreach (XmlNode name in xml.SelectNodes("//ClassTypeDeclaration[MemberCollection/ConstructorDeclaration]/Name")) {
						ArrayList files = table[name.InnerText] as ArrayList;
						if (null == files) {
							files = new ArrayList();
							table[name.InnerText] = files;
						}
						files.Add(file);
					}
				} catch (Exception) {
					// an unreadable file fails later in ReadData, where it is reported
				}
			}
			return table;
		}

		/// <summary>
		/// Stores the counts of the file just written with its issues.
		/// </summary>
		private void RecordFileIssues() {
			// Nothing is recorded for a writer that never set a file name.
			if (0 == fileName.Length) {
				return;
			}
			Common.ErrorResult issues = GetIssues();
			// Replaces the entry with one holding this file's final counts and the issues
			// collected while writing.
			conversionIssues[fileName] = new Common.ErrorResult(transErrorCount, transWarningCount, issues.TransIssues);
		}

		/// <summary>
		/// The issues of the current output file, created on first use.
		/// </summary>
		private Common.ErrorResult GetIssues() {
			// Keyed by output file name, so AddErrors and AddWarning append to the same list for
			// the whole file.
			Common.ErrorResult issues = conversionIssues[fileName] as Common.ErrorResult;
			if (null == issues) {
				issues = new Common.ErrorResult();
				conversionIssues[fileName] = issues;
			}
			return issues;
		}

		#endregion

		#region Conversion-issues report

		/// <summary>
		/// Writes the HTML report: the totals, each file's counts and, where collected, each issue with its line.
		/// </summary>
		private static void WriteConversionIssues(string path, string projectName) {
			string title = "Conversion issues: " + HtmlEncode(projectName);
			ArrayList files = new ArrayList(conversionIssues.Keys);
			// Sorted so the report lists files alphabetically rather than in Hashtable order.
			files.Sort();
			using (StreamWriter writer = new StreamWriter(path)) {
				writer.WriteLine("<html><head><title>" + title + "</title></head><body>");
				writer.WriteLine("<h1>" + title + "</h1>");
				// Appending S to the labels gives headings such as "TRANSERRORS".
				writer.WriteLine("<p>Total " + ErrorLabel + "S = " + totalTransErrors + ", total " + WarningLabel + "S = " + totalTransWarnings + "</p>");
				writer.WriteLine("<table border=\"1\"><tr><th>File</th><th>" + ErrorLabel + "S</th><th>" + WarningLabel + "S</th></tr>");
				foreach (string file in files) {
					Common.ErrorResult issues = (Common.ErrorResult)conversionIssues[file];
					writer.WriteLine("<tr><td>" + HtmlEncode(file) + "</td><td>" + issues.TransErrorCount + "</td><td>" + issues.TransWarningCount + "</td></tr>");
				}
				writer.WriteLine("</table>");
				foreach (string file in files) {
					ArrayList list = ((Common.ErrorResult)conversionIssues[file]).TransIssues;
					// A file with no recorded issues still has a row in the table above but gets
					// no section here.
					if (0 == list.Count) {
						continue;
					}
					writer.WriteLine("<h2>" + HtmlEncode(file) + "</h2>");
					writer.WriteLine("<table border=\"1\"><tr><th>Line</th><th>Type</th><th>Description</th></tr>");
					foreach (Common.ErrorInfo info in list) {
						writer.WriteLine("<tr><td>" + info.LineNumber + "</td><td>" + info.TransType + "</td><td>" + HtmlEncode(info.TransDescription) + "</td></tr>");
					}
					writer.WriteLine("</table>");
				}
				writer.WriteLine("</body></html>");
			}
		}

		private static string HtmlEncode(string text) {
			if (null == text) {
				return "";
			}
			// The ampersand is replaced first so the entities made by the later replacements are
			// not escaped again; "a<b & c" becomes "a&lt;b &amp; c".
			return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}

		/// <summary>
		/// Records an error found in the written text for the report.
		/// </summary>
		private void AddErrors(string text) {
			// lineCount counts finished lines, so lineCount + 1 is the line this text is being
			// written on.
			GetIssues().TransIssues.Add(new Common.ErrorInfo(lineCount + 1, ErrorLabel, text.Trim()));
		}

		/// <summary>
		/// Records a warning found in the written text for the report.
		/// </summary>
		private void AddWarning(string text) {
			GetIssues().TransIssues.Add(new Common.ErrorInfo(lineCount + 1, WarningLabel, text.Trim()));
		}

		#endregion

		#region Output

		/// <summary>
		/// Writes text: comments the line out in a dead or unsupported member, counts and records the problems.
		/// </summary>
		protected override void Write(string text) {
			if (null == text || 0 == text.Length) {
				return;
			}
			if (capturing || inBaseWrite || indentFlag) {
				// captured text, or the "//" prefix that CommentNotUsedBody writes at column 0
				base.Write(text);
				return;
			}
			// Line-start work runs before the text, so a comment prefix for a dead or unsupported
			// member lands ahead of it.
			BeginLine();
			Record(text);
			inBaseWrite = true;
			try {
				base.Write(text);
			} finally {
				inBaseWrite = false;
			}
		}

		/// <summary>
		/// Writes text and ends the line.
		/// </summary>
		protected override void WriteLine(string text) {
			// Empty text still ends a line and advances lineCount, but it starts no line-start
			// work and is not recorded, so a blank line gets no "//" prefix.
			if (!capturing && !inBaseWrite && null != text && 0 < text.Length) {
				BeginLine();
				Record(text);
			}
			base.WriteLine(null == text ? "" : text);
			// During capture the line count and line start stay untouched, so captured text does
			// not shift the line numbers of reported issues.
			if (!capturing) {
				lineCount++;
				atLineStart = true;
			}
		}

		/// <summary>
		/// At the start of a line, writes the "//" of a dead or unsupported member, then the indentation it displaced.
		/// </summary>
		private void BeginLine() {
			if (atLineStart) {
				atLineStart = false;
				// CommentNotUsedBody runs once per line, before the line's first text.
				CommentNotUsedBody();
				if (indentFlag) {
					indentFlag = false;
					string pad = "";
					// The indentation is rebuilt by hand, one DefaultTabString per Indent level;
					// e.g. Indent 2 writes two tab strings after the prefix.
					for (int i = 0; i < Indent; i++) {
						pad += System.CodeDom.Compiler.IndentedTextWriter.DefaultTabString;
					}
					base.Write(pad);
				}
			}
		}

		/// <summary>
		/// Counts the TRANSERROR/TRANSWARNING labels of the text and records the issues for the report.
		/// </summary>
		private void Record(string text) {
			tmpString = text;
			// UpdateProblems gets each label with a colon, while the per-file totals count the
			// bare labels.
			UpdateProblems(text, ErrorLabel + ":");
			UpdateProblems(text, WarningLabel + ":");
			UpdateTransProblemCounts(text);
			transErrorCount += CountStrings(text, ErrorLabel);
			transWarningCount += CountStrings(text, WarningLabel);
		}

		/// <summary>
		/// The text the visitor writes for a node, without writing it.
		/// </summary>
		private string Capture(XmlElement node) {
			// The current writer is swapped for one over a StringWriter and restored in finally
			// even if the visit throws, so later output goes to the file again.
			System.CodeDom.Compiler.IndentedTextWriter saved = itw;
			StringWriter text = new StringWriter();
			itw = new System.CodeDom.Compiler.IndentedTextWriter(text);
			capturing = true;
			try {
				Visit(node);
			} finally {
				itw = saved;
				capturing = false;
			}
			return text.ToString();
		}

		#endregion

	} // End of XMLToCS Class

} // End of namespace VBTranslator

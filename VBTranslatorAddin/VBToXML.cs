/*
 * Converts VB source files into an XML element tree that mirrors their syntax. Process creates one
 * visitor per path and collects all log entries in one shared result. ReadData parses the text
 * with Roslyn, refuses files that have error diagnostics, and then builds doc from SourceFile. The
 * declaration walk is recursive: Member dispatches on the syntax kind, and type, namespace and
 * enum blocks call AddMembers again for their contents. Comments, blank lines and preprocessor
 * directives travel as leading trivia, which AddLines turns into elements placed before each
 * member. Besides tree, the only state shared across calls is pendingSiblings, which Field fills
 * and AddMembers empties straight after appending the member.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

using Common;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace VBTranslatorAddin
{
	/// <summary>
	/// Stage 1 of the translator: parses a VB source file (Foo.vb) and writes its syntax tree as the XML
	/// (Foo.xml, beside it) that XMLSymbolTable and XMLToCS read. This file holds the stage itself, the file
	/// level, comments and directives, and the declarations; statements and expressions are in VBToXML.Statements.cs and VBToXML.Expressions.cs.
	/// </summary>
	public partial class VBToXML : VBTranslator.XMLVisitor
	{
		#region Stage

		/// <summary>
		/// Set by ReadData before any element is built, and read by LineOf and SourceFile, so no
		/// conversion method may run before a parse has succeeded.
		/// </summary>
		private SyntaxTree tree = null;

		/// <summary>
		/// Private, so instances come only from Process; each instance handles exactly one input
		/// file and writes into the result it shares with the other visitors.
		/// </summary>
		private VBToXML(string inputFile, IntermediateResult result)
			: base(inputFile, result)
		{
		}

		/// <summary>
		/// Converts every VB file to XML; one file result per input, progress through XMLVisitorEvent.
		/// </summary>
		public static IntermediateResult Process(ArrayList vbFiles)
		{
			// One result gathers the log entries of every file, in the order the files are
			// processed.
			IntermediateResult result = new IntermediateResult();
			for (int i = 0; i < vbFiles.Count; i++)
			{
				// A fresh visitor per file, so tree, doc and pendingSiblings never carry over from
				// one file to the next.
				VBToXML visitor = new VBToXML(vbFiles[i] as string, result);
				visitor.ProcessFile();
				// Progress is raised after each file, whether or not that file converted, counting
				// from 1: with three files the events carry 1 of 3, 2 of 3 and 3 of 3.
				OnXMLVisitorEvent(new XMLVisitorEventArgs("VBToXML", i + 1, vbFiles.Count));
			}
			return result;
		}

		/// <summary>
		/// ReadData compares the path against this with a case-sensitive EndsWith, so Foo.VB is
		/// refused as an invalid input file.
		/// </summary>
		protected override string inputSuffix
		{
			get
			{
				return ".vb";
			}
		}

		protected override string outputSuffix
		{
			get
			{
				return ".xml";
			}
		}

		/// <summary>
		/// Reads the (Windows-1252) VB file, parses it and builds doc; a file with syntax errors is not converted.
		/// </summary>
		protected override bool ReadData()
		{
			bool ok = false;
			// line always holds the message for the step now being tried, so if a step throws, the
			// catch appends the exception text to the message that names that step.
			string line = "Invalid input file - must end with " + inputSuffix + ".";
			try
			{
				// A path with another ending leaves ok false, parses nothing and logs only the
				// first message.
				if (inputFile.EndsWith(inputSuffix))
				{
					line = "Could not read input file.";
					string text = File.ReadAllText(inputFile, Encoding.GetEncoding(1252));
					// The latest language version lets newer VB syntax parse cleanly, rather than
					// producing error diagnostics that would block conversion.
					VisualBasicParseOptions options = new VisualBasicParseOptions(LanguageVersion.Latest, DocumentationMode.None);
					// The path is passed as the tree's file path, so diagnostic locations refer to
					// the input file.
					tree = VisualBasicSyntaxTree.ParseText(text, options, inputFile);
					line = "Could not parse input file.";
					// ok becomes true here, and any single diagnostic of Error severity turns it
					// back to false; warnings are ignored. Every error is logged, not only the
					// first, each with its 1-based line.
					ok = true;
					foreach (Diagnostic diagnostic in tree.GetDiagnostics())
					{
						if (diagnostic.Severity == DiagnosticSeverity.Error)
						{
							ok = false;
							result.AddLogEntry(LevelEnum.Error, diagnostic.GetMessage(), inputFile, diagnostic.Location.GetLineSpan().StartLinePosition.Line + 1);
						}
					}
					// doc is built only from an error-free tree, so the converters never meet the
					// recovery nodes that a failed parse leaves behind.
					if (ok)
					{
						doc = new XmlDocument();
						// The cast holds because VisualBasicSyntaxTree.ParseText always gives a
						// compilation unit as its root.
						doc.AppendChild(SourceFile((CompilationUnitSyntax)tree.GetRoot(), text));
						line = "Read file.";
					}
				}
			}
			catch (Exception e)
			{
				// Any exception, including one thrown while building the XML, discards the partly
				// built doc and reports failure.
				ok = false;
				doc = null;
				line = line + " " + e.ToString();
			}
			result.AddLogEntry(ok ? LevelEnum.Information : LevelEnum.Error, line, inputFile, 0);
			return ok;
		}

		#endregion

		#region XML helpers

		/// <summary>
		/// Creates an element with the given children: nodes, lists of nodes, or a string (its text). Nulls are skipped.
		/// </summary>
		private XmlElement E(string name, params object[] children)
		{
			XmlElement element = NewXmlElement(name);
			foreach (object child in children)
			{
				// Setting InnerText replaces all content so far, so a string must be the element's
				// only content; any nodes appended before it would be lost.
				if (child is string)
				{
					element.InnerText = Clean((string)child);
				}
				else if (child is XmlNode)
				{
					element.AppendChild((XmlNode)child);
				}
				else if (child is IEnumerable)
				{
					// Every item of a list must be an XmlNode, or the cast in this foreach throws;
					// Children builds lists of that kind.
					foreach (XmlNode node in (IEnumerable)child)
					{
						element.AppendChild(node);
					}
				}
			}
			return element;
		}

		/// <summary>
		/// Replaces characters that XML cannot hold.
		/// </summary>
		private static string Clean(string text)
		{
			StringBuilder sb = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				// Control characters below space other than tab, which includes CR and LF, become
				// spaces, as do U+FFFE and U+FFFF; the length never changes. For example, "a", CR,
				// "b" becomes "a b".
				sb.Append((c < ' ' && c != '\t') || c == '\uFFFE' || c == '\uFFFF' ? ' ' : c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// The 1-based source line where the node or trivia starts.
		/// </summary>
		private int LineOf(TextSpan span)
		{
			// Roslyn counts lines from 0, hence the +1: a span that starts on the first line of
			// the file gives 1.
			return tree.GetLineSpan(span).StartLinePosition.Line + 1;
		}

		/// <summary>
		/// Puts the LineNumber of the syntax node on the element.
		/// </summary>
		private XmlElement Lined(XmlElement element, SyntaxNode node)
		{
			// node.Span leaves out leading trivia, so the line is that of the node's first token,
			// not that of any comment above it.
			element.SetAttribute("LineNumber", LineOf(node.Span).ToString());
			return element;
		}

		/// <summary>
		/// An InternalError element naming a construct this stage does not convert.
		/// </summary>
		private XmlElement Unsupported(string what, SyntaxNode node)
		{
			// Only the first source line of the node is quoted, trimmed, so a whole multi-line
			// block is shown by its opening statement alone.
			return E("InternalError", "VBToXML: unsupported " + what + ": " + node.Kind() + " `" + node.ToString().Split('\n')[0].Trim() + "`");
		}

		/// <summary>
		/// Identifier text as written, without the [ ] of an escaped name.
		/// </summary>
		private static string Id(SyntaxToken token)
		{
			// ValueText drops the brackets of an escaped identifier, so [Class] gives Class; every
			// other identifier keeps its Text exactly as written.
			return token.Text.StartsWith("[") ? token.ValueText : token.Text;
		}

		#endregion

		#region File level

		private XmlElement SourceFile(CompilationUnitSyntax unit, string text)
		{
			XmlElement sourceFile = E("SourceFile");
			// The File attribute is the input path exactly as it was passed to Process.
			sourceFile.SetAttribute("File", inputFile);
			// SourceText counts an empty last line after a final line break, so such a file is
			// counted one less. For example, "A", CRLF, "B", CRLF has three Lines and yields 2,
			// and empty text, which has one Line, yields 0.
			int lines = tree.GetText().Lines.Count;
			if (text.Length == 0 || text.EndsWith("\n") || text.EndsWith("\r"))
			{
				lines--;
			}
			sourceFile.SetAttribute("LineNumber", lines.ToString());

			// Each collection is written only when it has entries, in the order options, imports,
			// global attributes, members.
			if (unit.Options.Count > 0)
			{
				XmlElement options = sourceFile.AppendChild(E("OptionDirectiveCollection")) as XmlElement;
				foreach (OptionStatementSyntax option in unit.Options)
				{
					// The leading trivia of each statement holds the comments and blank lines
					// above it; writing them first keeps source order.
					AddLines(options, option.GetLeadingTrivia());
					// A bare Option Explicit has no On or Off keyword and means On in VB, so the
					// missing token is written as On.
					string setting = option.ValueKeyword.IsKind(SyntaxKind.None) ? "On" : option.ValueKeyword.Text;
					options.AppendChild(Lined(E("OptionDirective", E("Option", option.NameKeyword.Text), E("Setting", setting)), option));
					// With no element given, the end-of-line comment becomes a CommentLine sibling
					// carrying the statement's line.
					AddTrailingComment(options, null, option);
				}
			}
			if (unit.Imports.Count > 0)
			{
				XmlElement imports = sourceFile.AppendChild(E("ImportsDirectiveCollection")) as XmlElement;
				foreach (ImportsStatementSyntax statement in unit.Imports)
				{
					AddLines(imports, statement.GetLeadingTrivia());
					XmlElement collection = Lined(E("ImportCollection"), statement);
					foreach (ImportsClauseSyntax clause in statement.ImportsClauses)
					{
						SimpleImportsClauseSyntax simple = clause as SimpleImportsClauseSyntax;
						// Only simple clauses convert, with or without an alias; any other kind of
						// Imports clause becomes an InternalError inside the collection.
						collection.AppendChild(simple == null ? Unsupported("Imports clause", clause)
							: E("Import", simple.Alias == null ? null : E("Alias", Id(simple.Alias.Identifier)), E("ImportValue", Children(simple.Name))));
					}
					imports.AppendChild(collection);
					AddTrailingComment(imports, null, statement);
				}
			}
			if (unit.Attributes.Count > 0)
			{
				XmlElement attributes = sourceFile.AppendChild(E("GlobalAttributeStatementCollection")) as XmlElement;
				foreach (AttributesStatementSyntax statement in unit.Attributes)
				{
					AddLines(attributes, statement.GetLeadingTrivia());
					foreach (AttributeListSyntax list in statement.AttributeLists)
					{
						// Each angle-bracket list gets its own collection and LineNumber, so
						// <Assembly: A, Assembly: B> gives one collection holding two
						// GlobalAttribute elements.
						XmlElement collection = Lined(E("GlobalAttributeCollection"), list);
						foreach (AttributeSyntax attribute in list.Attributes)
						{
							collection.AppendChild(E("GlobalAttribute", Attribute(attribute)));
						}
						attributes.AppendChild(collection);
					}
					AddTrailingComment(attributes, null, statement);
				}
			}
			XmlElement members = E("MemberCollection");
			// Roslyn hangs the comments and blank lines after the last member on EndOfFileToken,
			// so passing it keeps the file's closing lines.
			AddMembers(members, unit.Members, unit.EndOfFileToken);
			// Top-level members are always wrapped in a RootNamespaceDeclaration, even when the
			// file declares its own Namespace blocks.
			sourceFile.AppendChild(E("RootNamespaceDeclaration", members));
			return sourceFile;
		}

		#endregion

		#region Comments, blank lines and directives

		/// <summary>
		/// Appends the full-line comments, blank lines and directives of the trivia to the container, one element per line.
		/// </summary>
		private void AddLines(XmlElement container, SyntaxTriviaList trivia)
		{
			// lineHasContent records whether the current physical line already produced an
			// element, so its end-of-line trivia adds a BlankLine only for a line that holds
			// nothing else. For example, comment, EOL, EOL yields a CommentLine and then a
			// BlankLine.
			bool lineHasContent = false;
			foreach (SyntaxTrivia item in trivia)
			{
				switch (item.Kind())
				{
					// Whitespace, line continuations and colons produce nothing and do not count
					// as content on the line.
					case SyntaxKind.WhitespaceTrivia:
					case SyntaxKind.LineContinuationTrivia:
					case SyntaxKind.ColonTrivia:
						break;
					case SyntaxKind.CommentTrivia:
						container.AppendChild(LinedTrivia(E("CommentLine", CommentText(item)), item));
						lineHasContent = true;
						break;
					case SyntaxKind.EndOfLineTrivia:
						if (!lineHasContent)
						{
							container.AppendChild(LinedTrivia(E("BlankLine"), item));
						}
						lineHasContent = false;
						break;
					case SyntaxKind.DisabledTextTrivia:
						// an inactive #If branch is kept as comment lines
						int line = LineOf(item.Span);
						// Trimming the final break first avoids an extra empty element; splitting
						// on LF leaves a CR on each piece, which is trimmed from comment text and
						// ignored by the blank test.
						foreach (string text in item.ToString().TrimEnd('\r', '\n').Split('\n'))
						{
							XmlElement element = text.Trim().Length == 0 ? E("BlankLine") : E("CommentLine", text.TrimEnd('\r'));
							element.SetAttribute("LineNumber", (line++).ToString());
							container.AppendChild(element);
						}
						// The item has already consumed its own line breaks, so the next line
						// starts without content.
						lineHasContent = false;
						break;
					default:
						// Directives are structured trivia, so their structure is converted; a
						// trivia kind that is neither listed here nor a directive produces
						// nothing.
						if (item.IsDirective)
						{
							container.AppendChild(LinedTrivia(E("Directive", Directive((DirectiveTriviaSyntax)item.GetStructure())), item));
							lineHasContent = false;
						}
						break;
				}
			}
		}

		private XmlElement LinedTrivia(XmlElement element, SyntaxTrivia trivia)
		{
			// The same as Lined, but for trivia, whose span begins at the comment or directive
			// itself.
			element.SetAttribute("LineNumber", LineOf(trivia.Span).ToString());
			return element;
		}

		/// <summary>
		/// The comment text without its ' or REM and one following space.
		/// </summary>
		private static string CommentText(SyntaxTrivia comment)
		{
			string text = comment.ToString();
			// REM is matched regardless of case, so rem and Rem are stripped too; any other
			// comment loses its first character, the apostrophe. For example, an apostrophe, a
			// space and Hello gives Hello, while an apostrophe and two spaces before x gives a
			// space and x, since only one space is removed.
			if (text.StartsWith("REM", StringComparison.OrdinalIgnoreCase))
			{
				text = text.Substring(3);
			}
			else if (text.Length > 0)
			{
				text = text.Substring(1);
			}
			if (text.StartsWith(" "))
			{
				text = text.Substring(1);
			}
			// Trailing whitespace is always dropped.
			return text.TrimEnd();
		}

		/// <summary>
		/// The comment at the end of the node's last line, or null.
		/// </summary>
		private XmlElement TrailingComment(string name, SyntaxNode node)
		{
			// A node's trailing trivia is that of its last token, up to the end of that line, and
			// only the first comment found there is used.
			foreach (SyntaxTrivia item in node.GetTrailingTrivia())
			{
				if (item.IsKind(SyntaxKind.CommentTrivia))
				{
					return E(name, CommentText(item));
				}
			}
			return null;
		}

		/// <summary>
		/// The end-of-line comment of the node: a ClosingComment child of element when given, else a CommentLine in the container.
		/// </summary>
		private void AddTrailingComment(XmlElement container, XmlElement element, SyntaxNode node)
		{
			// With an element, the comment becomes a ClosingComment child of it and gets no
			// LineNumber; without one it becomes a CommentLine in the container, carrying the
			// start line of the node.
			XmlElement comment = TrailingComment(element == null ? "CommentLine" : "ClosingComment", node);
			if (comment != null)
			{
				(element == null ? container : element).AppendChild(element == null ? Lined(comment, node) : comment);
			}
		}

		private XmlElement Directive(DirectiveTriviaSyntax directive)
		{
			switch (directive.Kind())
			{
				case SyntaxKind.IfDirectiveTrivia:
					// The condition goes through Expr like any other expression.
					return E("IfDirective", E("Expression", Expr(((IfDirectiveTriviaSyntax)directive).Condition)));
				case SyntaxKind.ElseIfDirectiveTrivia:
					// Roslyn represents #ElseIf with the same IfDirectiveTriviaSyntax type as #If,
					// so this cast holds.
					return E("ElseIfDirective", E("Expression", Expr(((IfDirectiveTriviaSyntax)directive).Condition)));
				case SyntaxKind.ElseDirectiveTrivia:
					return E("ElseDirective");
				case SyntaxKind.EndIfDirectiveTrivia:
					return E("EndIfDirective");
				case SyntaxKind.RegionDirectiveTrivia:
					// Name is a string literal token, so Text keeps its quotation marks.
					return E("StartRegionDirective", E("Name", ((RegionDirectiveTriviaSyntax)directive).Name.Text));
				case SyntaxKind.EndRegionDirectiveTrivia:
					return E("EndRegionDirective");
				case SyntaxKind.ConstDirectiveTrivia:
					ConstDirectiveTriviaSyntax constant = (ConstDirectiveTriviaSyntax)directive;
					return E("ConstDirective", E("Name", Id(constant.Name)), E("Expression", Expr(constant.Value)));
			}
			// Any directive kind not listed above becomes an InternalError inside the Directive
			// element.
			return Unsupported("directive", directive);
		}

		#endregion

		#region Declarations

		/// <summary>
		/// Appends the members with the comment, blank and directive lines around them; end gives the lines before the block's end.
		/// </summary>
		private void AddMembers(XmlElement container, SyntaxList<StatementSyntax> members, SyntaxNodeOrToken end)
		{
			foreach (StatementSyntax member in members)
			{
				// The comment, blank and directive lines above a member are written before the
				// member's own element.
				AddLines(container, member.GetLeadingTrivia());
				XmlElement element = Member(member);
				container.AppendChild(element);
				// Field fills pendingSiblings during the Member call just above, and the list must
				// be emptied here before the next member, so extra constants land directly after
				// the first one and never in another container.
				foreach (XmlElement sibling in pendingSiblings)
				{
					container.AppendChild(sibling);
				}
				pendingSiblings.Clear();
				// These element names take the end-of-line comment as a ClosingComment child, and
				// all others get a CommentLine sibling. For a block such as Class through End
				// Class, the trailing trivia is that of its End line.
				switch (element.Name)
				{
					case "VariableDeclaration":
					case "ConstantDeclaration":
					case "EventDeclaration":
					case "ExternalMethodDeclaration":
					case "CustomEventDeclaration":
						AddTrailingComment(container, element, member);
						break;
					default:
						AddTrailingComment(container, null, member);
						break;
				}
			}
			// end may be the default value, neither node nor token; otherwise its leading trivia
			// holds the lines between the last member and the End statement or the end of the
			// file.
			if (end.IsNode || end.IsToken)
			{
				AddLines(container, end.GetLeadingTrivia());
			}
		}

		/// <summary>
		/// Converts one declaration (namespace, type, member) to its element.
		/// </summary>
		private XmlElement Member(StatementSyntax member)
		{
			XmlElement element = null;
			switch (member.Kind())
			{
				case SyntaxKind.NamespaceBlock:
					NamespaceBlockSyntax ns = (NamespaceBlockSyntax)member;
					XmlElement nsMembers = E("MemberCollection");
					// Namespace, type and enum blocks share one pattern: the comment on the
					// opening line first, then the members, then the lines before the End
					// statement.
					AddBlockStartComment(nsMembers, ns.NamespaceStatement);
					AddMembers(nsMembers, ns.Members, ns.EndNamespaceStatement);
					// A dotted namespace name is flattened, so Namespace A.B gives two Child
					// elements, A and B.
					element = E("NamespaceDeclaration", E("Namespace", Children(ns.NamespaceStatement.Name)), nsMembers);
					break;
				case SyntaxKind.ClassBlock:
				case SyntaxKind.StructureBlock:
				case SyntaxKind.InterfaceBlock:
				case SyntaxKind.ModuleBlock:
					element = TypeBlock((TypeBlockSyntax)member);
					break;
				case SyntaxKind.EnumBlock:
					EnumBlockSyntax enumBlock = (EnumBlockSyntax)member;
					EnumStatementSyntax enumStatement = enumBlock.EnumStatement;
					element = Header("EnumTypeDeclaration", enumStatement.AttributeLists, enumStatement.Modifiers, enumStatement.Identifier);
					// Only a plain As clause gives a SimpleType, written from the type's source
					// text: As Byte gives SimpleType Byte.
					SimpleAsClauseSyntax underlying = enumStatement.UnderlyingType as SimpleAsClauseSyntax;
					if (underlying != null)
					{
						element.AppendChild(E("SimpleType", underlying.Type.ToString().Trim()));
					}
					XmlElement enumMembers = E("MemberCollection");
					AddBlockStartComment(enumMembers, enumStatement);
					AddMembers(enumMembers, enumBlock.Members, enumBlock.EndEnumStatement);
					element.AppendChild(enumMembers);
					break;
				case SyntaxKind.EnumMemberDeclaration:
					EnumMemberDeclarationSyntax enumMember = (EnumMemberDeclarationSyntax)member;
					element = E("EnumMember", Attributes(enumMember.AttributeLists), E("Name", Id(enumMember.Identifier)),
						enumMember.Initializer == null ? null : E("Value", Expr(enumMember.Initializer.Value)));
					break;
				case SyntaxKind.SubBlock:
				case SyntaxKind.FunctionBlock:
				case SyntaxKind.SubStatement:
				case SyntaxKind.FunctionStatement:
					element = Method(member);
					break;
				case SyntaxKind.ConstructorBlock:
					ConstructorBlockSyntax constructor = (ConstructorBlockSyntax)member;
					SubNewStatementSyntax subNew = constructor.SubNewStatement;
					element = E("ConstructorDeclaration", Attributes(subNew.AttributeLists));
					// Passing true makes a Shared Sub New keep Shared as its first OtherModifier.
					AddModifiers(element, subNew.Modifiers, true);
					element.AppendChild(Parameters(subNew.ParameterList));
					// subNew is passed as the start, so a comment on the Sub New line becomes the
					// body's first line.
					element.AppendChild(Body(subNew, constructor.Statements, constructor.EndSubStatement));
					break;
				case SyntaxKind.OperatorBlock:
				case SyntaxKind.OperatorStatement:
					element = Operator(member);
					break;
				case SyntaxKind.DeclareSubStatement:
				case SyntaxKind.DeclareFunctionStatement:
					DeclareStatementSyntax declare = (DeclareStatementSyntax)member;
					element = E("ExternalMethodDeclaration", Attributes(declare.AttributeLists));
					AddModifiers(element, declare.Modifiers, false);
					// Charset is written only when the source names one.
					if (!declare.CharsetKeyword.IsKind(SyntaxKind.None))
					{
						element.AppendChild(E("Charset", declare.CharsetKeyword.Text));
					}
					element.AppendChild(E("Name", Id(declare.Identifier)));
					// Library and Alias keep the literal token text, quotation marks included.
					element.AppendChild(E("Library", declare.LibraryName.Token.Text));
					if (declare.AliasName != null)
					{
						element.AppendChild(E("Alias", declare.AliasName.Token.Text));
					}
					element.AppendChild(Parameters(declare.ParameterList));
					if (declare.AsClause != null)
					{
						element.AppendChild(Return(declare.AsClause));
					}
					break;
				case SyntaxKind.DelegateSubStatement:
				case SyntaxKind.DelegateFunctionStatement:
					DelegateStatementSyntax @delegate = (DelegateStatementSyntax)member;
					element = Header("DelegateTypeDeclaration", @delegate.AttributeLists, @delegate.Modifiers, @delegate.Identifier);
					AddTypeParameters(element, @delegate.TypeParameterList);
					element.AppendChild(Parameters(@delegate.ParameterList));
					// A Delegate Sub has no As clause, so it gets no Return element.
					if (@delegate.AsClause != null)
					{
						element.AppendChild(Return(@delegate.AsClause));
					}
					break;
				case SyntaxKind.PropertyBlock:
				case SyntaxKind.PropertyStatement:
					element = Property(member);
					break;
				case SyntaxKind.EventStatement:
				case SyntaxKind.EventBlock:
					element = Event(member);
					break;
				case SyntaxKind.FieldDeclaration:
					// For a Const line with several names, Field returns only the first
					// ConstantDeclaration; the others wait in pendingSiblings.
					element = Field((FieldDeclarationSyntax)member);
					break;
				default:
					element = Unsupported("declaration", member);
					break;
			}
			// A member's span includes its attribute lists, so a declaration whose attributes sit
			// on the line above is numbered from the attribute line.
			return Lined(element, member);
		}

		/// <summary>
		/// The comment on a block's first line (e.g. `Class C ' comment`) becomes the first line of its body.
		/// </summary>
		private void AddBlockStartComment(XmlElement body, SyntaxNode blockStatement)
		{
			// Passing null makes the comment a lined CommentLine in the body. The opening
			// statement's trailing trivia ends with its own line, so only a comment after Class C
			// on that line is caught.
			AddTrailingComment(body, null, blockStatement);
		}

		/// <summary>
		/// Attributes, access and other modifiers and the Name of a declaration.
		/// </summary>
		private XmlElement Header(string name, SyntaxList<AttributeListSyntax> attributes, SyntaxTokenList modifiers, SyntaxToken identifier)
		{
			// The order is attributes, access, other modifiers, WithEvents and Name; callers
			// append everything else after Name.
			XmlElement element = E(name, Attributes(attributes));
			AddModifiers(element, modifiers, false);
			element.AppendChild(E("Name", Id(identifier)));
			return element;
		}

		private XmlElement TypeBlock(TypeBlockSyntax block)
		{
			TypeStatementSyntax statement = block.BlockStatement;
			// Class is the default, and the switch overrides it for the three other block kinds.
			string name = "ClassTypeDeclaration";
			switch (block.Kind())
			{
				case SyntaxKind.StructureBlock:
					name = "StructTypeDeclaration";
					break;
				case SyntaxKind.InterfaceBlock:
					name = "InterfaceTypeDeclaration";
					break;
				case SyntaxKind.ModuleBlock:
					name = "ModuleTypeDeclaration";
					break;
			}
			XmlElement element = Header(name, statement.AttributeLists, statement.Modifiers, statement.Identifier);
			AddTypeParameters(element, statement.TypeParameterList);
			// An interface may inherit several interfaces, so each gets its own InterfaceInherits.
			// A class's base type is written straight into ClassInherits: Inherits List(Of
			// Integer) gives a TypeName with Child List and then a GenericList.
			XmlElement inherits = E(block.IsKind(SyntaxKind.InterfaceBlock) ? "InterfaceInheritsCollection" : "ClassInherits");
			foreach (InheritsStatementSyntax inheritsStatement in block.Inherits)
			{
				foreach (TypeSyntax type in inheritsStatement.Types)
				{
					if (block.IsKind(SyntaxKind.InterfaceBlock))
					{
						inherits.AppendChild(Typed(E("InterfaceInherits"), type, "GenericList"));
					}
					else
					{
						Typed(inherits, type, "GenericList");
					}
				}
			}
			// An empty Inherits or Implements collection is never written.
			if (inherits.HasChildNodes)
			{
				element.AppendChild(inherits);
			}
			XmlElement implements = E("InterfaceImplementsCollection");
			foreach (ImplementsStatementSyntax implementsStatement in block.Implements)
			{
				foreach (TypeSyntax type in implementsStatement.Types)
				{
					implements.AppendChild(Typed(E("InterfaceImplements"), type, "GenericList"));
				}
			}
			if (implements.HasChildNodes)
			{
				element.AppendChild(implements);
			}
			XmlElement members = E("MemberCollection");
			AddBlockStartComment(members, statement);
			// The type's End statement is passed, so the lines just before End Class stay inside
			// its members.
			AddMembers(members, block.Members, block.EndBlockStatement);
			element.AppendChild(members);
			return element;
		}

		private XmlElement Method(StatementSyntax member)
		{
			MethodBlockSyntax block = member as MethodBlockSyntax;
			// A bare statement with no block, as in an interface member or a MustOverride method,
			// gets no StatementCollection.
			MethodStatementSyntax statement = block == null ? (MethodStatementSyntax)member : block.SubOrFunctionStatement;
			XmlElement element = Header("MethodDeclaration", statement.AttributeLists, statement.Modifiers, statement.Identifier);
			AddTypeParameters(element, statement.TypeParameterList);
			element.AppendChild(Parameters(statement.ParameterList));
			if (statement.AsClause != null)
			{
				element.AppendChild(Return(statement.AsClause));
			}
			else if (statement.IsKind(SyntaxKind.FunctionStatement))
			{
				element.AppendChild(E("Return", E("TypeName", E("SimpleType", "Object"))));
			}
			if (statement.HandlesClause != null)
			{
				// Each item of Handles a.X, b.Y becomes its own HandledEvent inside one
				// collection.
				XmlElement handled = E("HandledEventCollection");
				foreach (HandlesClauseItemSyntax item in statement.HandlesClause.Events)
				{
					handled.AppendChild(HandledEvent(item));
				}
				element.AppendChild(handled);
			}
			AddImplements(element, statement.ImplementsClause);
			if (block != null)
			{
				// The opening statement is passed as the start, so its end-of-line comment leads
				// the body.
				element.AppendChild(Body(statement, block.Statements, block.EndSubOrFunctionStatement));
			}
			return element;
		}

		/// <summary>
		/// `Handles x.E`: the Child list; Me, MyBase and MyClass go in a Parent.
		/// </summary>
		private XmlElement HandledEvent(HandlesClauseItemSyntax item)
		{
			XmlElement handled = E("HandledEvent");
			EventContainerSyntax container = item.EventContainer;
			if (container is KeywordEventContainerSyntax)
			{
				SyntaxKind kind = ((KeywordEventContainerSyntax)container).Keyword.Kind();
				// Handles Me.Click gives a Parent holding MeExpression and then Child Click;
				// MyBase and MyClass are chosen by keyword kind, and every other keyword gives
				// MeExpression.
				handled.AppendChild(E("Parent", E(kind == SyntaxKind.MyBaseKeyword ? "MyBase" : kind == SyntaxKind.MyClassKeyword ? "MyClass" : "MeExpression")));
			}
			else if (container is WithEventsPropertyEventContainerSyntax)
			{
				// Handles f.P.E, naming a property of a WithEvents field, gives three Child
				// elements: f, P and E.
				WithEventsPropertyEventContainerSyntax property = (WithEventsPropertyEventContainerSyntax)container;
				handled.AppendChild(E("Child", Id(property.WithEventsContainer.Identifier)));
				handled.AppendChild(E("Child", Id(property.Property.Identifier)));
			}
			else
			{
				// The remaining container is a plain WithEvents variable: Handles btn.Click gives
				// Child btn and then Child Click.
				handled.AppendChild(E("Child", Id(((WithEventsEventContainerSyntax)container).Identifier)));
			}
			handled.AppendChild(E("Child", Id(item.EventMember.Identifier)));
			return handled;
		}

		private void AddImplements(XmlElement element, ImplementsClauseSyntax clause)
		{
			// Without an Implements clause nothing is appended.
			if (clause != null)
			{
				XmlElement collection = E("ImplementsCollection");
				foreach (QualifiedNameSyntax name in clause.InterfaceMembers)
				{
					// Each interface member is a qualified name, so Implements IFoo.Bar flattens
					// into Child IFoo and Child Bar inside its own Implements element.
					collection.AppendChild(E("Implements", Children(name)));
				}
				element.AppendChild(collection);
			}
		}

		/// <summary>
		/// A body: the statements with their comment lines; the comment on the opening line comes first.
		/// </summary>
		private XmlElement Body(SyntaxNode start, SyntaxList<StatementSyntax> statements, SyntaxNode end)
		{
			XmlElement body = E("StatementCollection");
			// A null start skips the comment from the opening line.
			if (start != null)
			{
				AddBlockStartComment(body, start);
			}
			AddStatements(body, statements, end);
			return body;
		}

		private XmlElement Operator(StatementSyntax member)
		{
			OperatorBlockSyntax block = member as OperatorBlockSyntax;
			OperatorStatementSyntax statement = block == null ? (OperatorStatementSyntax)member : block.OperatorStatement;
			XmlElement element = E("OperatorOverLoadDeclaration", Attributes(statement.AttributeLists));
			SyntaxTokenList modifiers = statement.Modifiers;
			// Widening and Narrowing are taken out of the modifier list because they name the kind
			// of conversion; the rest, such as Public Shared, go through AddModifiers as usual.
			SyntaxTokenList others = new SyntaxTokenList();
			string conversion = null;
			foreach (SyntaxToken modifier in modifiers)
			{
				if (modifier.IsKind(SyntaxKind.WideningKeyword) || modifier.IsKind(SyntaxKind.NarrowingKeyword))
				{
					// GetText gives the keyword's standard spelling, so OperatorNames can compare
					// with "Widening" even when the source writes widening.
					conversion = SyntaxFacts.GetText(modifier.Kind());
				}
				else
				{
					// SyntaxTokenList is immutable, and Add returns a new list, which is why the
					// result is assigned back.
					others = others.Add(modifier);
				}
			}
			AddModifiers(element, others, false);
			if (conversion != null)
			{
				element.AppendChild(E("ConversionType", conversion));
			}
			// An operator counts as unary only with exactly one parameter, and a null list counts
			// as binary. This matters only for + and -: Operator -(x As V) gives op_UnaryNegation,
			// while Operator -(a As V, b As V) gives Subtract.
			bool unary = statement.ParameterList != null && statement.ParameterList.Parameters.Count == 1;
			string[] names = OperatorNames(statement.OperatorToken.Kind(), unary, conversion);
			// The Name text is names[1] and the Operator attribute is names[0], so = gives Name
			// op_Equality with Operator Equal.
			XmlElement name = E("Name", names[1]);
			name.SetAttribute("Operator", names[0]);
			element.AppendChild(name);
			element.AppendChild(Parameters(statement.ParameterList));
			// With no As clause the return type is written as Object, the same rule that Method
			// applies to a Function.
			element.AppendChild(statement.AsClause != null ? Return(statement.AsClause) : E("Return", E("TypeName", E("SimpleType", "Object"))));
			if (block != null)
			{
				element.AppendChild(Body(statement, block.Statements, block.EndOperatorStatement));
			}
			return element;
		}

		/// <summary>
		/// The Operator name (as BinaryOperatorExpression uses it) and the Name text of an overloaded operator. The Name is the
		/// word that MemberDeclarationResolver maps to its op_ method where it has a mapping, else the compiled method's name.
		/// </summary>
		private static string[] OperatorNames(SyntaxKind kind, bool unary, string conversion)
		{
			switch (kind)
			{
				case SyntaxKind.PlusToken: return unary ? new string[] { "Add", "op_UnaryPlus" } : new string[] { "Add", "Add" };
				case SyntaxKind.MinusToken: return unary ? new string[] { "Subtract", "op_UnaryNegation" } : new string[] { "Subtract", "Subtract" };
				case SyntaxKind.AsteriskToken: return new string[] { "Multiply", "Multiply" };
				case SyntaxKind.SlashToken: return new string[] { "Divide", "Divide" };
				case SyntaxKind.BackslashToken: return new string[] { "IntegerDivide", "IntegerDivide" };
				case SyntaxKind.CaretToken: return new string[] { "Exponent", "Exponent" };
				case SyntaxKind.AndKeyword: return new string[] { "And", "And" };
				case SyntaxKind.OrKeyword: return new string[] { "Or", "Or" };
				case SyntaxKind.NotKeyword: return new string[] { "Not", "Not" };
				case SyntaxKind.ModKeyword: return new string[] { "Modulus", "op_Modulus" };
				case SyntaxKind.AmpersandToken: return new string[] { "StringConcatenation", "op_Concatenate" };
				case SyntaxKind.XorKeyword: return new string[] { "Xor", "op_ExclusiveOr" };
				case SyntaxKind.LikeKeyword: return new string[] { "Like", "op_Like" };
				case SyntaxKind.EqualsToken: return new string[] { "Equal", "op_Equality" };
				case SyntaxKind.LessThanGreaterThanToken: return new string[] { "NotEqual", "op_Inequality" };
				case SyntaxKind.LessThanToken: return new string[] { "LessThan", "op_LessThan" };
				case SyntaxKind.GreaterThanToken: return new string[] { "GreaterThan", "op_GreaterThan" };
				case SyntaxKind.LessThanEqualsToken: return new string[] { "LessThanOrEqual", "op_LessThanOrEqual" };
				case SyntaxKind.GreaterThanEqualsToken: return new string[] { "GreaterThanOrEqual", "op_GreaterThanOrEqual" };
				case SyntaxKind.LessThanLessThanToken: return new string[] { "ShiftLeft", "op_LeftShift" };
				case SyntaxKind.GreaterThanGreaterThanToken: return new string[] { "ShiftRight", "op_RightShift" };
				case SyntaxKind.IsTrueKeyword: return new string[] { "IsTrue", "op_True" };
				case SyntaxKind.IsFalseKeyword: return new string[] { "IsFalse", "op_False" };
				// CType gives op_Implicit only for Widening; Narrowing, or no conversion keyword
				// at all, gives op_Explicit.
				case SyntaxKind.CTypeKeyword: return new string[] { "CType", conversion == "Widening" ? "op_Implicit" : "op_Explicit" };
			}
			// Any other operator token uses its SyntaxKind name for both the Operator attribute
			// and the Name.
			return new string[] { kind.ToString(), kind.ToString() };
		}

		private XmlElement Property(StatementSyntax member)
		{
			PropertyBlockSyntax block = member as PropertyBlockSyntax;
			PropertyStatementSyntax statement = block == null ? (PropertyStatementSyntax)member : block.PropertyStatement;
			XmlElement element = Header("PropertyDeclaration", statement.AttributeLists, statement.Modifiers, statement.Identifier);
			// Only a property declared with parentheses gets a ParameterCollection; a method
			// always gets one, even if it is empty.
			if (statement.ParameterList != null)
			{
				element.AppendChild(Parameters(statement.ParameterList));
			}
			SimpleAsClauseSyntax simpleAs = statement.AsClause as SimpleAsClauseSyntax;
			if (simpleAs != null)
			{
				Typed(element, simpleAs.Type, "GenericList");
			}
			else if (statement.AsClause == null)
			{
				// A property without an As clause is typed Object.
				element.AppendChild(E("TypeName", E("SimpleType", "Object")));
			}
			else
			{
				// An As clause that is not a simple one, as in As New, becomes an InternalError in
				// place of the type; an initializer is reported the same way.
				element.AppendChild(Unsupported("property type", statement.AsClause));
			}
			if (statement.Initializer != null)
			{
				element.AppendChild(Unsupported("property initializer", statement.Initializer));
			}
			if (block != null)
			{
				XmlElement accessors = E("MemberCollection");
				AddBlockStartComment(accessors, statement);
				// Each accessor is preceded by its own comment and blank lines, and the lines
				// before End Property close the collection.
				foreach (AccessorBlockSyntax accessor in block.Accessors)
				{
					AddLines(accessors, accessor.GetLeadingTrivia());
					AccessorStatementSyntax accessorStatement = accessor.AccessorStatement;
					bool isGet = accessor.IsKind(SyntaxKind.GetAccessorBlock);
					XmlElement accessorElement = E(isGet ? "GetDeclaration" : "SetDeclaration", Attributes(accessorStatement.AttributeLists));
					AddModifiers(accessorElement, accessorStatement.Modifiers, false);
					// Only a Set accessor keeps an explicit parameter list such as (value As T); a
					// Get never gets one.
					if (!isGet && accessorStatement.ParameterList != null)
					{
						accessorElement.AppendChild(Parameters(accessorStatement.ParameterList));
					}
					accessorElement.AppendChild(Body(accessorStatement, accessor.Statements, accessor.EndBlockStatement));
					// The accessor is numbered from its Get or Set line, or from its attributes
					// where they come first.
					accessors.AppendChild(Lined(accessorElement, accessor));
				}
				AddLines(accessors, block.EndPropertyStatement.GetLeadingTrivia());
				element.AppendChild(accessors);
			}
			// Implements comes after the accessors, unlike methods, where it comes before the
			// body.
			AddImplements(element, statement.ImplementsClause);
			return element;
		}

		private XmlElement Event(StatementSyntax member)
		{
			EventBlockSyntax block = member as EventBlockSyntax;
			EventStatementSyntax statement = block == null ? (EventStatementSyntax)member : block.EventStatement;
			// A block is a Custom Event with accessors; a lone statement is an ordinary event.
			XmlElement element = Header(block == null ? "EventDeclaration" : "CustomEventDeclaration", statement.AttributeLists, statement.Modifiers, statement.Identifier);
			// Event E As Handler writes the delegate type; Event E(x As Integer) writes a
			// ParameterCollection instead. A custom event writes only the As type.
			if (statement.AsClause != null)
			{
				Typed(element, statement.AsClause.Type, "GenericList");
			}
			else if (block == null)
			{
				element.AppendChild(Parameters(statement.ParameterList));
			}
			if (block != null)
			{
				foreach (AccessorBlockSyntax accessor in block.Accessors)
				{
					// Any accessor that is not AddHandler or RemoveHandler is treated as
					// RaiseEvent.
					string name = accessor.IsKind(SyntaxKind.AddHandlerAccessorBlock) ? "AddHandlerDeclaration"
						: accessor.IsKind(SyntaxKind.RemoveHandlerAccessorBlock) ? "RemoveHandlerDeclaration" : "RaiseEventDeclaration";
					element.AppendChild(Lined(E(name, Parameters(accessor.AccessorStatement.ParameterList),
						Body(accessor.AccessorStatement, accessor.Statements, accessor.EndBlockStatement)), accessor));
				}
			}
			AddImplements(element, statement.ImplementsClause);
			return element;
		}

		/// <summary>
		/// A field line: VariableDeclaration, or ConstantDeclaration(s) for Const (wrapped in a MemberCollection fragment when there are several).
		/// </summary>
		private XmlElement Field(FieldDeclarationSyntax field)
		{
			bool isConst = false;
			// Const may appear anywhere among the modifiers, so every token is checked.
			foreach (SyntaxToken modifier in field.Modifiers)
			{
				isConst |= modifier.IsKind(SyntaxKind.ConstKeyword);
			}
			if (isConst)
			{
				// Const A = 1, B As Integer = 2: one ConstantDeclaration per name; the caller takes only one element,
				// so the others follow it as siblings once it is placed.
				XmlElement first = null;
				// For Const A = 1, B As Integer = 2, A is written with the UNKNOWN type and B with
				// Integer. A is returned and lined by Member, while B goes to pendingSiblings with
				// the field's line.
				foreach (VariableDeclaratorSyntax declarator in field.Declarators)
				{
					foreach (ModifiedIdentifierSyntax name in declarator.Names)
					{
						XmlElement constant = E("ConstantDeclaration", Attributes(field.AttributeLists));
						AddModifiers(constant, field.Modifiers, false);
						constant.AppendChild(E("Name", Id(name.Identifier)));
						SimpleAsClauseSyntax asClause = declarator.AsClause as SimpleAsClauseSyntax;
						if (asClause != null)
						{
							Typed(constant, asClause.Type, "GenericList");
						}
						else
						{
							// A constant with no As clause gets the UNKNOWN placeholder type.
							constant.AppendChild(E("TypeName", E("SimpleType", "UNKNOWN")));
						}
						// A constant with no value keeps its Value element, which holds an
						// InternalError.
						constant.AppendChild(E("Value", declarator.Initializer == null ? Unsupported("constant without value", declarator) : Expr(declarator.Initializer.Value)));
						if (first == null)
						{
							first = constant;
						}
						else
						{
							pendingSiblings.Add(Lined(constant, field));
						}
					}
				}
				return first;
			}
			XmlElement element = E("VariableDeclaration", Attributes(field.AttributeLists));
			AddModifiers(element, field.Modifiers, false);
			// A relative XPath name searches direct children only, so this asks whether
			// AddModifiers wrote an AccessModifier.
			bool hasAccess = element.SelectSingleNode("AccessModifier") != null;
			// A field declared with Dim in a Structure is Public in VB, so it gets no access
			// element.
			bool inStructure = field.Parent is StructureBlockSyntax;
			if (!hasAccess && !inStructure)
			{
				// Dim in a class or module is Private in VB (the writer's default is public)
				XmlElement access = E("AccessModifier", "Private");
				// The union picks the first OtherModifier or WithEvents in document order.
				// InsertBefore with a null reference appends, so with neither present the access
				// element goes last.
				element.InsertBefore(access, element.SelectSingleNode("OtherModifier|WithEvents"));
			}
			foreach (VariableDeclaratorSyntax declarator in field.Declarators)
			{
				// Each comma-separated group, such as a, b As Integer and c As String, is
				// converted on its own.
				AddDeclarators(element, declarator);
			}
			return element;
		}

		/// <summary>
		/// Elements that must follow the one just converted (the further constants of one Const line).
		/// </summary>
		private ArrayList pendingSiblings = new ArrayList();

		/// <summary>
		/// Declarator(s) for one `a, b As T = v` group: a GroupTypeNameOverride when several names share a plain type.
		/// </summary>
		private void AddDeclarators(XmlElement parent, VariableDeclaratorSyntax declarator)
		{
			// plainNames is true only with two or more names, none with bounds, ranks or ?, and a
			// plain non-array As type. Dim a, b As Integer gives a GroupTypeNameOverride holding
			// two Declarators, while Dim a(3), b As Integer or Dim a, b As New C put each
			// Declarator straight under the parent.
			bool plainNames = declarator.Names.Count > 1;
			foreach (ModifiedIdentifierSyntax name in declarator.Names)
			{
				plainNames &= name.ArrayBounds == null && name.ArrayRankSpecifiers.Count == 0 && name.Nullable.IsKind(SyntaxKind.None);
			}
			SimpleAsClauseSyntax simpleAs = declarator.AsClause as SimpleAsClauseSyntax;
			plainNames &= simpleAs != null && !(simpleAs.Type is ArrayTypeSyntax);
			XmlElement target = parent;
			if (plainNames)
			{
				target = Typed(E("GroupTypeNameOverride"), simpleAs.Type, "GenericList");
				parent.AppendChild(target);
			}
			foreach (ModifiedIdentifierSyntax name in declarator.Names)
			{
				// Every name gets the same As clause and initializer, and each Declarator still
				// writes its own type inside the group.
				target.AppendChild(Declarator("Declarator", name, declarator.AsClause, declarator.Initializer));
			}
		}

		/// <summary>
		/// One declared variable: Name, its type (with bounds), As New arguments and initializer.
		/// </summary>
		private XmlElement Declarator(string elementName, ModifiedIdentifierSyntax name, AsClauseSyntax asClause, EqualsValueSyntax initializer)
		{
			XmlElement element = E(elementName, E("Name", Id(name.Identifier)));
			TypeSyntax type = null;
			ObjectCreationExpressionSyntax creation = null;
			if (asClause is SimpleAsClauseSyntax)
			{
				type = ((SimpleAsClauseSyntax)asClause).Type;
			}
			else if (asClause is AsNewClauseSyntax)
			{
				creation = ((AsNewClauseSyntax)asClause).NewExpression as ObjectCreationExpressionSyntax;
				// Only As New T(args) with no With or From initializer converts; an initializer,
				// or a New that is not an object creation, leaves just Name and an InternalError.
				if (creation == null || creation.Initializer != null)
				{
					element.AppendChild(Unsupported("As New", asClause));
					return element;
				}
				type = creation.Type;
				// Create marks the variable as constructed by As New.
				element.SetAttribute("Create", "true");
			}
			// Dim x, with no type and no array syntax, gets the UNKNOWN placeholder; Dim a(3),
			// with bounds but no type, gets Object as its element type.
			if (type == null && name.ArrayBounds == null && name.ArrayRankSpecifiers.Count == 0)
			{
				element.AppendChild(E("TypeName", E("SimpleType", "UNKNOWN")));
			}
			else
			{
				AddVariableType(element, name, type == null ? SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.ObjectKeyword)) : type);
			}
			// The indexer returns the first child element with that name, or null when the type is
			// not generic.
			XmlElement generics = element["GenericTypeDeclarator"];
			if (creation != null && generics != null)
			{
				// As New T(Of …): the writer copies the Declarator into a CreationExpression, whose TypeName writes a sibling GenericList
				XmlElement list = E("GenericList");
				// Appending FirstChild elsewhere detaches it from generics, so the loop ends once
				// every child has moved.
				while (generics.HasChildNodes)
				{
					list.AppendChild(generics.FirstChild);
				}
				element.ReplaceChild(list, generics);
			}
			if (creation != null && creation.ArgumentList != null)
			{
				element.AppendChild(Arguments(creation.ArgumentList));
			}
			if (initializer != null)
			{
				element.AppendChild(E("VariableInitializer", Expr(initializer.Value)));
			}
			return element;
		}

		/// <summary>
		/// The type of a variable or parameter, with the bounds or ranks written on its name (`a(10) As T`, `a() As T`, `a?`).
		/// </summary>
		private void AddVariableType(XmlElement element, ModifiedIdentifierSyntax name, TypeSyntax type)
		{
			if (!name.Nullable.IsKind(SyntaxKind.None))
			{
				// A ? on the name, as in a? As Integer, wraps the type, so Typed writes Child
				// Nullable and a generic list.
				type = SyntaxFactory.NullableType(type);
			}
			if (name.ArrayBounds == null && name.ArrayRankSpecifiers.Count == 0)
			{
				// Parameters put type arguments in a GenericList and other declarators in a
				// GenericTypeDeclarator; x As List(Of T) takes the form its element name calls
				// for.
				Typed(element, type, element.Name == "Parameter" ? "GenericList" : "GenericTypeDeclarator");
				return;
			}
			XmlElement arrayType = E("ArrayType");
			// An array type is unwrapped to its element type. For a() As Integer(), the ArrayType
			// holds Integer and then two RankListCount 1 entries, the name's rank first and the
			// type's second.
			Typed(arrayType, type is ArrayTypeSyntax ? ((ArrayTypeSyntax)type).ElementType : type, "GenericList");
			if (name.ArrayBounds != null)
			{
				XmlElement bounds = E("ArgumentCollection");
				foreach (ArgumentSyntax bound in name.ArrayBounds.Arguments)
				{
					// An omitted bound writes an empty Argument; for a(0 To 9) only the upper
					// bound 9 is written, and a(10) writes 10, the upper bound as in VB.
					bounds.AppendChild(bound.IsKind(SyntaxKind.OmittedArgument) ? E("Argument")
						: E("Argument", E("Value", Expr(bound is RangeArgumentSyntax ? ((RangeArgumentSyntax)bound).UpperBound : ((SimpleArgumentSyntax)bound).Expression))));
				}
				arrayType.AppendChild(bounds);
			}
			foreach (ArrayRankSpecifierSyntax rank in name.ArrayRankSpecifiers)
			{
				// Rank is the number of dimensions, so a(,) gives RankListCount 2.
				arrayType.AppendChild(E("RankListCount", rank.Rank.ToString()));
			}
			if (type is ArrayTypeSyntax)
			{
				foreach (ArrayRankSpecifierSyntax rank in ((ArrayTypeSyntax)type).RankSpecifiers)
				{
					arrayType.AppendChild(E("RankListCount", rank.Rank.ToString()));
				}
			}
			element.AppendChild(arrayType);
		}

		/// <summary>
		/// Access modifiers (one element, `Protected Friend` kept together) and one OtherModifier per other keyword; WithEvents is a marker.
		/// Shared comes first (the writer checks only the first OtherModifier of a constructor).
		/// </summary>
		private void AddModifiers(XmlElement element, SyntaxTokenList modifiers, bool sharedFirst)
		{
			string access = null;
			ArrayList others = new ArrayList();
			bool withEvents = false;
			foreach (SyntaxToken modifier in modifiers)
			{
				switch (modifier.Kind())
				{
					case SyntaxKind.PublicKeyword:
					case SyntaxKind.PrivateKeyword:
					case SyntaxKind.ProtectedKeyword:
					case SyntaxKind.FriendKeyword:
						// Access keywords are joined in source order and spelling: Protected
						// Friend gives one AccessModifier with "Protected Friend", and Friend
						// Protected gives "Friend Protected".
						access = access == null ? modifier.Text : access + " " + modifier.Text;
						break;
					case SyntaxKind.DimKeyword:
					// Dim and Const produce no modifier; a constant is already marked by its
					// ConstantDeclaration element.
					case SyntaxKind.ConstKeyword:
						break;
					case SyntaxKind.WithEventsKeyword:
						withEvents = true;
						break;
					case SyntaxKind.SharedKeyword:
						// Inserting at Count is the same as Add, so only sharedFirst moves Shared:
						// Overloads Shared gives Shared and then Overloads.
						others.Insert(sharedFirst ? 0 : others.Count, modifier.Text);
						break;
					default:
						others.Add(modifier.Text);
						break;
				}
			}
			if (access != null)
			{
				element.AppendChild(E("AccessModifier", access));
			}
			foreach (string other in others)
			{
				element.AppendChild(E("OtherModifier", other));
			}
			if (withEvents)
			{
				// The WithEvents marker always comes after all OtherModifier elements.
				element.AppendChild(E("WithEvents"));
			}
		}

		private XmlElement Parameters(ParameterListSyntax list)
		{
			XmlElement collection = E("ParameterCollection");
			// A null list, as in Sub Foo with no parentheses, gives an empty collection, so
			// callers can always append it.
			if (list != null)
			{
				foreach (ParameterSyntax parameter in list.Parameters)
				{
					XmlElement element = E("Parameter", Attributes(parameter.AttributeLists));
					bool passing = false;
					foreach (SyntaxToken modifier in parameter.Modifiers)
					{
						// passing notes an explicit ByVal or ByRef; Optional, ParamArray and other
						// keywords are still written as Modifier in source order.
						passing |= modifier.IsKind(SyntaxKind.ByValKeyword) || modifier.IsKind(SyntaxKind.ByRefKeyword);
						element.AppendChild(E("Modifier", modifier.Text));
					}
					if (!passing)
					{
						// ByVal is VB's default and is inserted before the first Modifier so it
						// leads: Optional x = 1 gives ByVal and then Optional. With no modifiers,
						// the null reference appends it after any attributes.
						element.InsertBefore(E("Modifier", "ByVal"), element.SelectSingleNode("Modifier"));
					}
					element.AppendChild(E("Name", Id(parameter.Identifier.Identifier)));
					// A parameter with no As clause is typed Object, and ? or array syntax on its
					// name is still applied.
					AddVariableType(element, parameter.Identifier, parameter.AsClause == null
						? SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.ObjectKeyword)) : parameter.AsClause.Type);
					if (parameter.Default != null)
					{
						// The default value of an Optional parameter follows the type.
						element.AppendChild(E("Value", Expr(parameter.Default.Value)));
					}
					collection.AppendChild(element);
				}
			}
			return collection;
		}

		private XmlElement Return(SimpleAsClauseSyntax asClause)
		{
			// Attributes written inside the As clause, as in As <A> T, belong to the Return
			// element.
			return Typed(E("Return", Attributes(asClause.AttributeLists)), asClause.Type, "GenericList");
		}

		/// <summary>
		/// `(Of T As C, U)`: GenericTypeCollection of GenericType (the name) each followed by its GenericConstraint.
		/// </summary>
		private void AddTypeParameters(XmlElement element, TypeParameterListSyntax list)
		{
			if (list == null)
			{
				return;
			}
			XmlElement collection = E("GenericTypeCollection");
			foreach (TypeParameterSyntax parameter in list.Parameters)
			{
				// Constraints follow their GenericType as a sibling: (Of T As {Class, IFoo}, U)
				// gives GenericType T, GenericConstraint with SimpleType Class and TypeName IFoo,
				// and then GenericType U.
				collection.AppendChild(E("GenericType", Id(parameter.Identifier)));
				ArrayList constraints = new ArrayList();
				if (parameter.TypeParameterConstraintClause is TypeParameterSingleConstraintClauseSyntax)
				{
					constraints.Add(((TypeParameterSingleConstraintClauseSyntax)parameter.TypeParameterConstraintClause).Constraint);
				}
				else if (parameter.TypeParameterConstraintClause is TypeParameterMultipleConstraintClauseSyntax)
				{
					foreach (ConstraintSyntax item in ((TypeParameterMultipleConstraintClauseSyntax)parameter.TypeParameterConstraintClause).Constraints)
					{
						constraints.Add(item);
					}
				}
				if (constraints.Count > 0)
				{
					XmlElement constraint = E("GenericConstraint");
					foreach (ConstraintSyntax item in constraints)
					{
						if (item is TypeConstraintSyntax)
						{
							Typed(constraint, ((TypeConstraintSyntax)item).Type, "GenericList");
						}
						else
						{
							// Special constraints such as New, Class or Structure keep their
							// keyword text as a SimpleType.
							constraint.AppendChild(E("SimpleType", ((SpecialConstraintSyntax)item).ConstraintKeyword.Text));
						}
					}
					collection.AppendChild(constraint);
				}
			}
			element.AppendChild(collection);
		}

		#endregion

		#region Attributes

		/// <summary>
		/// All `&lt;…&gt;` lists of a declaration as one AttributeCollection, or null.
		/// </summary>
		private XmlElement Attributes(SyntaxList<AttributeListSyntax> lists)
		{
			if (lists.Count == 0)
			{
				// null lets callers pass the result straight to E, which then writes no
				// AttributeCollection.
				return null;
			}
			XmlElement collection = E("AttributeCollection");
			foreach (AttributeListSyntax list in lists)
			{
				foreach (AttributeSyntax attribute in list.Attributes)
				{
					collection.AppendChild(Attribute(attribute));
				}
			}
			return collection;
		}

		private XmlElement Attribute(AttributeSyntax attribute)
		{
			XmlElement element = E("Attribute");
			if (attribute.Target != null)
			{
				// A target, as in <Assembly: A>, writes its keyword text as AttributeType.
				element.AppendChild(E("AttributeType", attribute.Target.AttributeModifier.Text));
			}
			Typed(element, attribute.Name, "GenericList");
			if (attribute.ArgumentList != null)
			{
				XmlElement arguments = E("AttributeArgumentCollection");
				foreach (ArgumentSyntax argument in attribute.ArgumentList.Arguments)
				{
					SimpleArgumentSyntax simple = argument as SimpleArgumentSyntax;
					if (simple == null)
					{
						// Any argument other than a simple one becomes an InternalError inside the
						// collection.
						arguments.AppendChild(Unsupported("attribute argument", argument));
					}
					else if (simple.NameColonEquals != null)
					{
						// A named argument, Name:=value, keeps its name and value.
						arguments.AppendChild(E("AttributeNamedArgument", E("Name", Id(simple.NameColonEquals.Name.Identifier)), E("Value", Expr(simple.Expression))));
					}
					else
					{
						// A positional argument is appended as a bare expression, with no Value
						// wrapper.
						arguments.AppendChild(Expr(simple.Expression));
					}
				}
				element.AppendChild(arguments);
			}
			return element;
		}

		#endregion

		#region Names and types

		/// <summary>
		/// A dotted name as a flat list of Child elements (Global. gives a Child Global); type arguments are dropped.
		/// </summary>
		private ArrayList Children(NameSyntax name)
		{
			ArrayList children = new ArrayList();
			AddChildren(children, name);
			return children;
		}

		private void AddChildren(ArrayList children, NameSyntax name)
		{
			// Left is handled before Right, so A.B.C, parsed as (A.B).C, yields Child A, B and C
			// in order.
			if (name is QualifiedNameSyntax)
			{
				AddChildren(children, ((QualifiedNameSyntax)name).Left);
				AddChildren(children, ((QualifiedNameSyntax)name).Right);
			}
			else if (name is GlobalNameSyntax)
			{
				children.Add(E("Child", "Global"));
			}
			else
			{
				// A generic segment keeps only its identifier here, so List(Of T) gives Child
				// List.
				children.Add(E("Child", Id(((SimpleNameSyntax)name).Identifier)));
			}
		}

		/// <summary>
		/// Appends the type reference to parent: TypeName (SimpleType or Child list) or ArrayType, and the type arguments of a
		/// generic type as a sibling element named genericsName (GenericList, or GenericTypeDeclarator under a Declarator).
		/// </summary>
		private XmlElement Typed(XmlElement parent, TypeSyntax type, string genericsName)
		{
			if (type is ArrayTypeSyntax)
			{
				ArrayTypeSyntax arrayType = (ArrayTypeSyntax)type;
				// An array's element type gets its own GenericList, and each rank adds a
				// RankListCount: Integer(,) gives TypeName Integer with RankListCount 2.
				// genericsName is not used for arrays.
				XmlElement array = Typed(E("ArrayType"), arrayType.ElementType, "GenericList");
				foreach (ArrayRankSpecifierSyntax rank in arrayType.RankSpecifiers)
				{
					array.AppendChild(E("RankListCount", rank.Rank.ToString()));
				}
				parent.AppendChild(array);
				return parent;
			}
			if (type is PredefinedTypeSyntax)
			{
				// A keyword type keeps its text as written, such as Integer or String.
				parent.AppendChild(E("TypeName", E("SimpleType", ((PredefinedTypeSyntax)type).Keyword.Text)));
				return parent;
			}
			if (type is NullableTypeSyntax)
			{
				// Integer? becomes TypeName Child Nullable, followed by a genericsName element
				// holding one GenericType for Integer.
				parent.AppendChild(E("TypeName", E("Child", "Nullable")));
				parent.AppendChild(E(genericsName, GenericType(((NullableTypeSyntax)type).ElementType)));
				return parent;
			}
			NameSyntax name = type as NameSyntax;
			if (name == null)
			{
				// Any other type syntax becomes an InternalError under the parent.
				parent.AppendChild(Unsupported("type", type));
				return parent;
			}
			parent.AppendChild(E("TypeName", Children(name)));
			// Type arguments are read from the rightmost segment: Dictionary(Of String, Integer)
			// gives TypeName Child Dictionary and a list of two GenericType elements.
			GenericNameSyntax generic = (name is QualifiedNameSyntax ? ((QualifiedNameSyntax)name).Right : name) as GenericNameSyntax;
			if (generic != null)
			{
				XmlElement list = E(genericsName);
				foreach (TypeSyntax argument in generic.TypeArgumentList.Arguments)
				{
					list.AppendChild(GenericType(argument));
				}
				parent.AppendChild(list);
			}
			// Returning parent lets callers chain, as GenericType does, or append the result
			// directly.
			return parent;
		}

		/// <summary>
		/// One type argument: GenericType holding TypeName (with its own GenericList) or ArrayType.
		/// </summary>
		private XmlElement GenericType(TypeSyntax type)
		{
			// Recursion through Typed means nested generics nest their own GenericList: List(Of
			// List(Of Integer)) gives a GenericType whose TypeName is followed by an inner
			// GenericList.
			return Typed(E("GenericType"), type, "GenericList");
		}

		#endregion
	}
}

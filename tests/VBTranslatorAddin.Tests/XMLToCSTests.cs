/*
 * These tests cover the translator's last two stages. Each one writes XML trees describing VB
 * source, assembled from small string builders, into a fresh temporary folder.
 * XMLSymbolTable.Process resolves their names against the compiled CsSample types, and only the
 * files it marks OK go on to XMLToCS.Process, which writes one .cs per file plus an HTML issues
 * report. The tests then look for exact text fragments in the output, check the TRANSERROR and
 * TRANSWARNING counts, and for some files compile the result with mcs. The CsSample types mirror
 * the signatures the VB trees declare, which is what lets names such as total, Bump and Form
 * resolve.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Common;
using VBTranslator;
using Xunit;

// The symbol table keeps its symbols in static lists; translations must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CsSample
{
	// The compiled form of the VB sources below: names resolve only against compiled types.
	public class Counter
	{
		/// <summary>
		/// FirstXml assigns to this field after its Return, so it must resolve as a member of
		/// Counter.
		/// </summary>
		public int total;
		public int Sum(int n) { return n; }
		public string Grade(int score) { return null; }
		public int First() { return 1; }
		public void Narrow() { }
		public void Broken() { }
		public double Mix(int a, int b) { return a; }
		/// <summary>
		/// The by-reference parameter here is what lets the Mix test expect Bump's argument to be
		/// passed with ref.
		/// </summary>
		public void Bump(ref int x) { }
	}

	public static class Tools
	{
		public static int Twice(int x) { return x; }
	}

	/// <summary>
	/// Deriving from Form lets the VB Inherits Form resolve, and lets the StartupForm option name
	/// this class.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
	}
}

namespace VBTranslatorAddin.Tests
{
	public class XMLToCSTests
	{
		/// <summary>
		/// Ite is a bare name reference; the translator decides from the symbols whether it is a
		/// local, a parameter, a field or a method.
		/// </summary>
		static string Ite(string name) { return "<InvocationTargetExpression><Child>" + name + "</Child></InvocationTargetExpression>"; }
		static string Int(string value) { return "<IntegralLiteral><LiteralValue>" + value + "</LiteralValue></IntegralLiteral>"; }
		static string Type(string vbType) { return "<TypeName><SimpleType>" + vbType + "</SimpleType></TypeName>"; }
		static string Line(string statement) { return "<StatementLine>" + statement + "</StatementLine>"; }
		/// <summary>
		/// With no AssignOperator element the result is plain assignment. The For body in
		/// CounterXml adds AssignOperator Add to get +=.
		/// </summary>
		static string Assign(string to, string from) { return Line("<AssignmentStatement><AssignTo>" + to + "</AssignTo><AssignFrom>" + from + "</AssignFrom></AssignmentStatement>"); }
		static string Dim(string name, string vbType, string init)
		{
			// A null init leaves out the VariableInitializer element, so the declaration has no
			// initial value, as with small in Narrow.
			return Line("<LocalDeclarationStatement><Dim/><Declarator><Name>" + name + "</Name>" + Type(vbType)
				+ (init == null ? "" : "<VariableInitializer>" + init + "</VariableInitializer>") + "</Declarator></LocalDeclarationStatement>");
		}
		static string Param(string name, string vbType) { return "<Parameter><Modifier>ByVal</Modifier><Name>" + name + "</Name>" + Type(vbType) + "</Parameter>"; }

		static string Function(string name, string parameters, string returnType, string statements)
		{
			// A null returnType leaves out the Return element, which yields a void method such as
			// Narrow, Broken or Bump.
			return "<MethodDeclaration><AccessModifier>Public</AccessModifier><Name>" + name + "</Name><ParameterCollection>" + parameters
				+ "</ParameterCollection>" + (returnType == null ? "" : "<Return>" + Type(returnType) + "</Return>")
				+ "<StatementCollection>" + statements + "</StatementCollection></MethodDeclaration>";
		}

		// A VB file: Imports System and one public type in the root namespace.
		static string File(string type, string name, string members)
		{
			// The members string is placed inside the type element right after its Name. It must
			// therefore carry its own MemberCollection, preceded by any ClassInherits as in
			// FormXml.
			return "<SourceFile File='" + name + ".vb' LineNumber='20'>"
				+ "<ImportsDirectiveCollection><ImportCollection><Import><ImportValue><Child>System</Child></ImportValue></Import></ImportCollection></ImportsDirectiveCollection>"
				+ "<RootNamespaceDeclaration><MemberCollection><" + type + "><AccessModifier>Public</AccessModifier><Name>" + name + "</Name>"
				+ members + "</" + type + "></MemberCollection></RootNamespaceDeclaration></SourceFile>";
		}

		// Public Class Counter: a field, Sum with an If and a For, Grade with a Select Case.
		static readonly string CounterXml = File("ClassTypeDeclaration", "Counter", "<MemberCollection>"
			+ "<VariableDeclaration><AccessModifier>Public</AccessModifier><Declarator><Name>total</Name>" + Type("Integer") + "</Declarator></VariableDeclaration>"
			+ Function("Sum", Param("n", "Integer"), "Integer",
				Dim("result", "Integer", Int("0"))
				+ Line("<IfBlockStatement><Condition><BinaryOperatorExpression Operator='GreaterThan'>" + Ite("n") + Int("100") + "</BinaryOperatorExpression></Condition>"
					+ "<StatementCollection>" + Assign(Ite("n"), Int("100")) + "</StatementCollection></IfBlockStatement>")
				+ Line("<ForStatement><Counter><LoopDeclarator><Name>i</Name>" + Type("Integer") + "</LoopDeclarator></Counter><InitialValue>" + Int("1")
					+ "</InitialValue><FinalValue>" + Ite("n") + "</FinalValue><StatementCollection>"
					+ Line("<AssignmentStatement><AssignTo>" + Ite("result") + "</AssignTo><AssignOperator>Add</AssignOperator><AssignFrom>" + Ite("i") + "</AssignFrom></AssignmentStatement>")
					+ "</StatementCollection></ForStatement>")
				+ Line("<ReturnStatement>" + Ite("result") + "</ReturnStatement>"))
			+ Function("Grade", Param("score", "Integer"), "String",
				Line("<SelectStatement><Condition>" + Ite("score") + "</Condition>"
					+ "<CaseClause><CaseExpression>" + Int("1") + "</CaseExpression><CaseExpression>" + Int("2") + "</CaseExpression><StatementCollection>"
					+ Line("<ReturnStatement><StringLiteral>\"low\"</StringLiteral></ReturnStatement>") + "</StatementCollection></CaseClause>"
					+ "<CaseElseClause><StatementCollection>" + Line("<ReturnStatement><StringLiteral>\"high\"</StringLiteral></ReturnStatement>")
					+ "</StatementCollection></CaseElseClause></SelectStatement>"))
			+ "</MemberCollection>");

		/// <summary>
		/// The test assembly itself is listed so that the CsSample types defined above are found
		/// during symbol resolution.
		/// </summary>
		static readonly ProjectAssembly[] Assemblies = {
			CoreTests.Framework("mscorlib"), CoreTests.Framework("System"), CoreTests.Framework("System.Windows.Forms"), CoreTests.ThisAssembly() };

		/// <summary>Runs the translator's stages 2 and 3 on XML files, as VBToCSTranslator chains them.</summary>
		static IntermediateResult Translate(Hashtable options, ArrayList imports, out string dir, params string[] nameAndXml)
		{
			// Each call gets its own folder, so output files from different tests never collide.
			dir = CoreTests.TempDir();
			ArrayList xmlFiles = new ArrayList();
			// The arguments come in pairs: a file name at even indexes and its XML at the
			// following odd index. An odd count throws on nameAndXml[i + 1].
			for (int i = 0; i < nameAndXml.Length; i += 2)
			{
				string xmlFile = Path.Combine(dir, nameAndXml[i] + ".xml");
				System.IO.File.WriteAllText(xmlFile, nameAndXml[i + 1]);
				xmlFiles.Add(xmlFile);
			}
			SymbolTree tree;
			IntermediateResult symbols = XMLSymbolTable.Process(xmlFiles, Assemblies, imports, "CsSample", out tree);
			// Passing on only the files the symbol stage marked OK mirrors the translator's
			// chaining. The report path and project name "Sample" produce the report title checked
			// below.
			return XMLToCS.Process(symbols.GetOutputFilesByStatusOK(true), imports, options, tree, "CsSample",
				Path.Combine(dir, "Sample.conversion_issues.htm"), "Sample");
		}

		static string Output(string dir, string name)
		{
			// Windows line endings are folded to \n so the expected fragments, written with \n,
			// match.
			return System.IO.File.ReadAllText(Path.Combine(dir, name + ".cs")).Replace("\r\n", "\n");
		}

		// First: Return 1, then unreachable "total = 2". Narrow: Dim small As Integer, big As Long = 5: small = big.
		static readonly string FirstXml = File("ClassTypeDeclaration", "Counter", "<MemberCollection>"
			+ Function("First", "", "Integer", Line("<ReturnStatement>" + Int("1") + "</ReturnStatement>") + Assign(Ite("total"), Int("2")))
			+ Function("Narrow", "", null, Dim("small", "Integer", null) + Dim("big", "Long", Int("5")) + Assign(Ite("small"), Ite("big")))
			+ "</MemberCollection>");
		/// <summary>
		/// The same class as FirstXml with only an Option Strict On directive inserted before the
		/// imports, so the two outputs differ only by that option.
		/// </summary>
		static readonly string StrictXml = FirstXml.Replace("<ImportsDirectiveCollection>",
			"<OptionDirectiveCollection><OptionDirective><Option>Strict</Option><Setting>On</Setting></OptionDirective></OptionDirectiveCollection><ImportsDirectiveCollection>");
		// An element the writer does not know, and Select Case on a name that does not resolve.
		static readonly string BrokenXml = File("ClassTypeDeclaration", "Counter", "<MemberCollection>"
			+ Function("Broken", "", null, Line("<Frobnicate/>")
				+ Line("<SelectStatement><Condition>" + Ite("mystery") + "</Condition><CaseClause><CaseExpressionCompare Operator='GreaterThan'>" + Int("5")
					+ "</CaseExpressionCompare><StatementCollection/></CaseClause></SelectStatement>"))
			+ "</MemberCollection>");
		// Module Tools: Function Twice(x) Return x * 2. Class MainForm: Inherits Form.
		static readonly string ToolsXml = File("ModuleTypeDeclaration", "Tools", "<MemberCollection>"
			+ Function("Twice", Param("x", "Integer"), "Integer", Line("<ReturnStatement><BinaryOperatorExpression Operator='Multiply'>" + Ite("x") + Int("2") + "</BinaryOperatorExpression></ReturnStatement>"))
			+ "</MemberCollection>");
		static readonly string FormXml = File("ClassTypeDeclaration", "MainForm",
			"<ClassInherits><TypeName><Child>Form</Child></TypeName></ClassInherits><MemberCollection/>");

		// Mix: Bump(a) with Sub Bump(ByRef x As Integer); Return (a + b) * b / 2 (the VB tree, without parentheses).
		static readonly string MixXml = File("ClassTypeDeclaration", "Counter", "<MemberCollection>"
			+ Function("Mix", Param("a", "Integer") + Param("b", "Integer"), "Double",
				Line("<InvocationStatement><IndexOrInvocationExpression><Expression>" + Ite("Bump") + "</Expression><ArgumentCollection><Argument><Value>"
					+ Ite("a") + "</Value></Argument></ArgumentCollection></IndexOrInvocationExpression></InvocationStatement>")
				+ Line("<ReturnStatement><BinaryOperatorExpression Operator='Divide'><BinaryOperatorExpression Operator='Multiply'><BinaryOperatorExpression Operator='Add'>"
					+ Ite("a") + Ite("b") + "</BinaryOperatorExpression>" + Ite("b") + "</BinaryOperatorExpression>" + Int("2") + "</BinaryOperatorExpression></ReturnStatement>"))
			+ "<MethodDeclaration><AccessModifier>Public</AccessModifier><Name>Bump</Name><ParameterCollection><Parameter><Modifier>ByRef</Modifier><Name>x</Name>"
			+ Type("Integer") + "</Parameter></ParameterCollection><StatementCollection/></MethodDeclaration>"
			+ "</MemberCollection>");

		/// <summary>Compiles C# with Mono's mcs, so that the writer's output must be valid C#.</summary>
		static void AssertCompiles(string dir, string name, string references)
		{
			// The references text is inserted verbatim and is empty for the plain tests. Building
			// a library means the code needs no entry point.
			ProcessStartInfo start = new ProcessStartInfo("mcs", "-nologo -target:library " + references + " -out:" + Path.Combine(dir, name + ".dll") + " " + Path.Combine(dir, name + ".cs"));
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			using (System.Diagnostics.Process mcs = System.Diagnostics.Process.Start(start))
			{
				// Standard output is read to the end before waiting, so a full pipe cannot stall
				// the compiler. Its messages become the failure text.
				string messages = mcs.StandardOutput.ReadToEnd();
				mcs.WaitForExit();
				Assert.True(0 == mcs.ExitCode, messages);
			}
		}

		static Hashtable Options(params object[] nameValue)
		{
			// AddNewlineBeforeCurly is always on, which puts every brace on its own line as the
			// expected fragments assume. Later pairs overwrite earlier keys, including this one.
			Hashtable options = new Hashtable { { "AddNewlineBeforeCurly", true } };
			for (int i = 0; i < nameValue.Length; i += 2)
			{
				options[nameValue[i]] = nameValue[i + 1];
			}
			return options;
		}

		[Fact]
		public void ClassWithFieldIfForAndSelectBecomesCompilingCSharp()
		{
			string dir;
			IntermediateResult result = Translate(Options(), new ArrayList { "System" }, out dir, "Counter", CounterXml);

			string cs = Output(dir, "Counter");
			Assert.Equal(new string[] { Path.Combine(dir, "Counter.cs") }, (string[])result.GetOutputFilesByStatusOK(true).ToArray(typeof(string)));
			// The fragments show statements ending in a space before the newline. The VB For
			// loop's final value becomes an inclusive <= bound: n = 3 runs i = 1, 2, 3 and returns
			// 6. Two case expressions become stacked case labels.
			foreach (string expected in new string[] {
				"using System; \nnamespace CsSample\n{\n    public class Counter",
				"        public int total; \n        public int Sum(int n) \n        {\n            int result = 0; \n",
				"            if (n > 100) \n            {\n                n = 100; \n            }\n",
				"            for ( int i=1; i <= n; i++ ) \n            {\n                result += i; \n            }\n            return result; \n",
				"            switch (score) \n            {\n                case 1: case 2:\n                    return \"low\"; \n                default:\n                    return \"high\"; \n            }\n" })
			{
				Assert.Contains(expected, cs);
			}
			Assert.Equal(0, result.TransErrorCount);
			AssertCompiles(dir, "Counter", "");
		}

		[Fact]
		public void OperatorsKeepVBMeaningAndByRefArgumentsPassByRef()
		{
			string dir;
			Translate(Options(), new ArrayList { "System" }, out dir, "Counter", MixXml);

			string cs = Output(dir, "Counter");
			Assert.Contains("Bump(ref a); ", cs);
			// The Add node nested inside Multiply needs parentheses. The cast to double keeps VB's
			// floating division: with a = 2 and b = 1, (2 + 1) * 1 = 3, and 3 / 2 gives 1.5 rather
			// than C#'s integer 1.
			Assert.Contains("return (double)((a + b) * b) / 2; ", cs);
			Assert.Contains("public void Bump(ref int x) \n        {\n        }", cs);
			AssertCompiles(dir, "Counter", "");
		}

		[Fact]
		public void UnreachableCodeIsRemovedWithAWarningAndOptionStrictOnTurnsOffCastsForItsFileOnly()
		{
			string dir;
			// Both files are translated in one run with AddExplicitCasts on, so the Strict and
			// non-Strict files can be compared.
			IntermediateResult result = Translate(Options("AddExplicitCasts", true), new ArrayList { "System" }, out dir, "Strict", StrictXml, "First", FirstXml);

			string strict = Output(dir, "Strict");
			string first = Output(dir, "First");
			Assert.Contains("// TRANSINFO: Option Strict On", strict);
			// Assigning a Long to an Integer gets an explicit (int) cast only in the file without
			// Option Strict On.
			Assert.Contains("small = big; ", strict);
			Assert.Contains("small = (int)big; ", first);
			Assert.Contains("            return 1; \n            // TRANSWARNING: Unreachable code detected and removed \n        }", first);
			// The unreachable assignment to total is dropped entirely, leaving only the warning
			// comment.
			Assert.DoesNotContain("total", first);
			// Both files contain the unreachable assignment after Return 1, so each gives one
			// warning, for 2 in all.
			Assert.Equal(2, result.TransWarningCount);
			Assert.Equal(0, result.TransErrorCount);
		}

		[Fact]
		public void UnknownElementAndUnresolvedNameGiveCountedAndReportedErrors()
		{
			string dir;
			// Counter is added as an error-free file so the report also lists a row with zero
			// counts.
			IntermediateResult result = Translate(Options(), new ArrayList { "System" }, out dir, "Broken", BrokenXml, "Counter", CounterXml);

			string cs = Output(dir, "Broken");
			// The unknown element is echoed in a comment, carrying the Touched attribute the
			// writer added to it.
			Assert.Contains("/* TRANSERROR: Frobnicate */ \n            /* <Frobnicate Touched=\"true\" /> */", cs);
			Assert.Contains("// TRANSERROR: fix selectVal type/name in Select \n            Object selectVal = mystery; ", cs);
			// The 2 errors are one for the unknown element and one for the Select on the
			// unresolved name.
			Assert.Equal(2, result.TransErrorCount);
			string report = System.IO.File.ReadAllText(Path.Combine(dir, "Sample.conversion_issues.htm"));
			Assert.Contains("<title>Conversion issues: Sample</title>", report);
			Assert.Contains("Total TRANSERRORS = 2", report);
			// Broken.cs carries both errors, and its row shows 2 followed by 0.
			Assert.Contains("Broken.cs</td><td>2</td><td>0</td>", report);
			Assert.Contains("Counter.cs</td><td>0</td><td>0</td>", report);
		}

		[Fact]
		public void ModuleBecomesClassOfStaticMembersAndStartupFormGetsMain()
		{
			string dir;
			// The StartupForm value is the fully qualified class name. System.Windows.Forms is
			// imported so that Form resolves.
			Translate(Options("StartupForm", "CsSample.MainForm"), new ArrayList { "System", "System.Windows.Forms" }, out dir, "Tools", ToolsXml, "MainForm", FormXml);

			string tools = Output(dir, "Tools");
			// The module becomes a sealed class marked with the StandardModule attribute, and its
			// members become static.
			Assert.Contains("    [Microsoft.VisualBasic.CompilerServices.StandardModule]\n    sealed public class Tools \n", tools);
			Assert.Contains("        public static int Twice(int x) \n        {\n            return x * 2; \n", tools);
			string form = Output(dir, "MainForm");
			Assert.Contains("using System.Windows.Forms;\n", form);
			Assert.Contains("    public class MainForm : Form \n    {\n        [STAThread]\n        public static void Main() { Application.Run( new MainForm() ); }\n", form);
			// A Form subclass with Application.Run needs the Windows Forms and Drawing assemblies
			// referenced to compile.
			AssertCompiles(dir, "MainForm", "-r:System.Windows.Forms.dll -r:System.Drawing.dll");
		}
	}
}

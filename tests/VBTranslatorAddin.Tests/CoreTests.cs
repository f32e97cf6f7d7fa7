/*
 * Unit tests of the translator core, run without the add-in or DevEnv. SymbolTree is loaded from
 * framework assemblies, including one file that is missing. XMLSymbolTable.Process runs over a
 * hand-written parse tree and is checked through the symbols file it writes.
 * TranslatorResult.DumpXML writes a log that is then read back. Framework and ThisAssembly build
 * ProjectAssembly entries. SampleProject.Greeter, compiled into this test assembly, is the current
 * assembly the parse tree is resolved against. TempDir, which AddinTests uses too, gives each test
 * its own new folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Common;
using VBTranslator;
using Xunit;

namespace SampleProject
{
	// The "current assembly" of the symbol-table tests: the compiled form of the VB class in GreeterXml.
	public class Greeter
	{
		/// <summary>
		/// The fields match the parse tree: count is an Integer, and Hello takes a String and
		/// returns a String.
		/// </summary>
		public int count;
		public string Hello(string name) { return name; }
	}
}

namespace VBTranslatorAddin.Tests
{
	public class CoreTests
	{
		internal static ProjectAssembly Framework(string name)
		{
			// mscorlib is loaded from its own file. Any other name becomes name.dll in the same
			// folder; for example, System.Xml maps to System.Xml.dll there.
			string path = typeof(object).Assembly.Location;
			if (name != "mscorlib") path = Path.Combine(Path.GetDirectoryName(path), name + ".dll");
			return new ProjectAssembly(false, false, false, name, null, path);
		}

		internal static ProjectAssembly ThisAssembly()
		{
			// The entry is built from the test assembly's own file, with its file name minus the
			// extension as the assembly name.
			string path = typeof(SampleProject.Greeter).Assembly.Location;
			return new ProjectAssembly(true, false, true, Path.GetFileNameWithoutExtension(path), null, path);
		}

		[Fact]
		public void SymbolTreeLoadsFrameworkAssembliesAndReportsFailedLoads()
		{
			SymbolTree tree = new SymbolTree();
			ExceptionCollection errors = tree.Initialize(new ProjectAssembly[] { Framework("mscorlib"), Framework("System.Xml") });
			Assert.Equal(0, errors.Count);
			Assert.NotNull(tree.ResolveFullyQualifiedName("System.String"));
			Assert.NotNull(tree.ResolveFullyQualifiedName("System.Xml.XmlDocument"));
			// An unknown name gives null rather than an exception.
			Assert.Null(tree.ResolveFullyQualifiedName("System.NoSuchType"));
			// A generic method keeps its declared return type; only a type parameter stands for its base type.
			Symbol array = tree.ResolveFullyQualifiedName("System.Array");
			Assert.Equal("System.Boolean", array.FindChild(new SearchCriteria("Exists", Symbol.SymbolType.Method, null, true)).UnderlyingType.FullName);
			// Array.Find returns its type parameter, so its type resolves to System.Object.
			// Array.Exists returns bool, so it keeps System.Boolean.
			Assert.Equal("System.Object", array.FindChild(new SearchCriteria("Find", Symbol.SymbolType.Method, null, true)).UnderlyingType.FullName);

			SymbolTree broken = new SymbolTree();
			// The path does not exist. Initialize reports the failed load in the returned
			// collection instead of throwing: one entry, a FileNotFoundException.
			ProjectAssembly missing = new ProjectAssembly(false, false, false, "Missing", null, "/nonexistent/Missing.dll");
			errors = broken.Initialize(new ProjectAssembly[] { Framework("mscorlib"), missing });
			Assert.Equal(1, errors.Count);
			Assert.IsAssignableFrom<FileNotFoundException>(errors.Get(0));
		}

		/// <summary>
		/// Two return statements differ by design: the one on LineNumber 5 names nameX, which Hello
		/// does not declare, and the one on 6 names the parameter name.
		/// </summary>
		const string GreeterXml =
@"<SourceFile File='Greeter.vb' LineNumber='8'>
  <ImportsDirectiveCollection><ImportCollection LineNumber='1'><Import><ImportValue><Child>System</Child></ImportValue></Import></ImportCollection></ImportsDirectiveCollection>
  <RootNamespaceDeclaration><MemberCollection>
    <ClassTypeDeclaration LineNumber='2'><AccessModifier>Public</AccessModifier><Name>Greeter</Name><MemberCollection>
      <VariableDeclaration LineNumber='3'><AccessModifier>Public</AccessModifier><Declarator><Name>count</Name><TypeName><SimpleType>Integer</SimpleType></TypeName></Declarator></VariableDeclaration>
      <MethodDeclaration LineNumber='4'><AccessModifier>Public</AccessModifier><Name>Hello</Name>
        <ParameterCollection><Parameter><Modifier>ByVal</Modifier><Name>name</Name><TypeName><SimpleType>String</SimpleType></TypeName></Parameter></ParameterCollection>
        <Return><TypeName><SimpleType>String</SimpleType></TypeName></Return>
        <StatementCollection><StatementLine LineNumber='5'><ReturnStatement><InvocationTargetExpression><Child>nameX</Child></InvocationTargetExpression></ReturnStatement></StatementLine>
          <StatementLine LineNumber='6'><ReturnStatement><InvocationTargetExpression><Child>name</Child></InvocationTargetExpression></ReturnStatement></StatementLine></StatementCollection>
      </MethodDeclaration>
    </MemberCollection></ClassTypeDeclaration>
  </MemberCollection></RootNamespaceDeclaration>
</SourceFile>";

		[Fact]
		public void XMLSymbolTableResolvesNamesAndWritesSymbolsXml()
		{
			string dir = TempDir();
			string xmlFile = Path.Combine(dir, "Greeter.xml");
			File.WriteAllText(xmlFile, GreeterXml);
			SymbolTree tree;
			// The root namespace SampleProject makes Greeter resolve as SampleProject.Greeter, the
			// class compiled from above into ThisAssembly.
			IntermediateResult result = XMLSymbolTable.Process(new ArrayList { xmlFile },
				new ProjectAssembly[] { Framework("mscorlib"), ThisAssembly() }, new ArrayList(), "SampleProject", out tree);

			Assert.NotNull(tree);
			string symbolsFile = Path.Combine(dir, "Greeter.symbols.xml");
			// The single output is Greeter.symbols.xml, written beside the input file.
			Assert.Equal(new string[] { symbolsFile }, (string[])result.GetOutputFilesByStatusOK(true).ToArray(typeof(string)));
			XmlDocument doc = new XmlDocument();
			doc.Load(symbolsFile);
			Assert.Equal("SampleProject.Greeter", Attr(doc, "//ClassTypeDeclaration", "SymbolFullName"));
			Assert.StartsWith("SampleProject.Greeter.Hello", Attr(doc, "//MethodDeclaration", "SymbolFullName"));
			// The VB Integer of count resolves to System.Int32.
			Assert.Equal("System.Int32", Attr(doc, "//Declarator/TypeName", "SymbolFullName"));
			XmlNodeList returns = doc.SelectNodes("//ReturnStatement/InvocationTargetExpression");
			// The unresolved nameX gets SymbolId "?", while the parameter name gets a real id.
			Assert.Equal("?", ((XmlElement)returns[0]).GetAttribute("SymbolId"));
			Assert.NotEqual("?", ((XmlElement)returns[1]).GetAttribute("SymbolId"));
			// Process also writes Symboltree.xml into the same folder.
			Assert.True(File.Exists(Path.Combine(dir, "Symboltree.xml")));
		}

		[Fact]
		public void ResultDumpXMLWritesTheLog()
		{
			TranslatorResult result = new TranslatorResult();
			result.AddLogEntry(LevelEnum.Info, "first step", "a.vb", 3);
			result.AddHighLevelError("it broke");
			string log = Path.Combine(TempDir(), "run.log.xml");
			result.DumpXML(log);

			XmlDocument doc = new XmlDocument();
			doc.Load(log);
			XmlNodeList entries = doc.SelectNodes("//LogEntry");
			Assert.Equal(2, entries.Count);
			// LevelEnum.Info is written as "Information", and AddHighLevelError gives an entry of
			// level Error.
			Assert.Equal("Information", ((XmlElement)entries[0]).GetAttribute("Level"));
			Assert.Contains("first step", entries[0].InnerText);
			Assert.Equal("Error", ((XmlElement)entries[1]).GetAttribute("Level"));
			Assert.Contains("it broke", entries[1].InnerText);
		}

		static string Attr(XmlDocument doc, string xpath, string name)
		{
			return ((XmlElement)doc.SelectSingleNode(xpath)).GetAttribute(name);
		}

		internal static string TempDir()
		{
			// A GUID in "N" form (32 hex digits) makes each call return a new empty folder. The
			// folders are not deleted here.
			string dir = Path.Combine(Path.GetTempPath(), "vbt-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
}

/*
 * Checks the translator pipeline on inline VB samples. Each sample is written to a temporary
 * folder and converted to XML by VBToXML. The same source is also compiled with the VB compiler
 * into an assembly under root namespace Sample, and XMLSymbolTable resolves names against that
 * assembly and the framework. Some tests then write C# with XMLToCS and build it with mcs.
 * Assertions read XML shapes through small XPath helpers that join child names or attribute values
 * with spaces, or compare C# after all whitespace is collapsed. One test subscribes to the static
 * XMLVisitor event and removes its handler before returning.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using Common;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using VBTranslator;
using Xunit;

namespace VBTranslatorAddin.Tests
{
	// VB -> XML (VBToXML) -> symbols (XMLSymbolTable) -> C# (XMLToCS) as VBToCSTranslator.TranslateAllCodeFiles chains them.
	public class VBToXMLTests
	{
		// Writes the VB file as the translator leaves it (Windows-1252) and converts it; returns the result.
		static IntermediateResult Convert(string dir, string name, string vb)
		{
			// The sample texts contain ‘é’ and curly quotes, so the code page chosen here decides
			// whether the comment text survives the round trip that the Counter test checks.
			File.WriteAllText(Path.Combine(dir, name), vb, Encoding.GetEncoding(1252));
			// The result sorts output files by OK status, and the later stages read only the OK
			// ones.
			return VBToXML.Process(new ArrayList { Path.Combine(dir, name) });
		}

		// The project-level imports, given to the compiler and to XMLSymbolTable as the translator does.
		static readonly string[] Imports = { "System", "System.Collections" };

		// The project's own build output: the VB source compiled with root namespace Sample.
		static ProjectAssembly Compile(string dir, string vb)
		{
			// A GUID-based name gives every compiled sample its own assembly identity and dll
			// file, even when several samples are compiled in one test run.
			string name = "Vb" + Guid.NewGuid().ToString("N");
			string dll = Path.Combine(dir, name + ".dll");
			// System.dll is taken from the folder of the running core library, so both references
			// come from the same framework install.
			string fx = Path.GetDirectoryName(typeof(object).Assembly.Location);
			// Root namespace Sample is why every expected SymbolFullName begins with "Sample.".
			// Embedding the VB runtime means no Microsoft.VisualBasic reference is needed.
			VisualBasicCompilation compilation = VisualBasicCompilation.Create(name, new[] { VisualBasicSyntaxTree.ParseText(vb) },
				new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location), MetadataReference.CreateFromFile(Path.Combine(fx, "System.dll")) },
				new VisualBasicCompilationOptions(OutputKind.DynamicallyLinkedLibrary, rootNamespace: "Sample", embedVbCoreRuntime: true,
					globalImports: GlobalImport.Parse(Imports)));
			var emitted = compilation.Emit(dll);
			// On failure the message lists the compiler diagnostics, so a broken sample shows why
			// it did not build.
			Assert.True(emitted.Success, string.Join("\n", emitted.Diagnostics));
			return new ProjectAssembly(true, false, true, name, null, dll);
		}

		// VB -> XML -> symbols for one file; returns the symbol-annotated document.
		static XmlDocument ToSymbols(string vb, out string dir)
		{
			dir = CoreTests.TempDir();
			IntermediateResult xml = Convert(dir, "Code.vb", vb);
			// Exactly one OK output is required, which makes the [0] index below refer to this
			// file.
			Assert.Single(xml.GetOutputFilesByStatusOK(true));
			SymbolTree tree;
			// References go framework first, then the project's own assembly. The imports and root
			// namespace match the ones Compile used.
			IntermediateResult symbols = XMLSymbolTable.Process(xml.GetOutputFilesByStatusOK(true),
				new ProjectAssembly[] { CoreTests.Framework("mscorlib"), CoreTests.Framework("System"), Compile(dir, vb) }, new ArrayList(Imports), "Sample", out tree);
			XmlDocument doc = new XmlDocument();
			doc.Load((string)symbols.GetOutputFilesByStatusOK(true)[0]);
			return doc;
		}

		static string Text(XmlNode doc, string xpath)
		{
			// A null result fails with the XPath named in the message, instead of a
			// NullReferenceException further on.
			XmlNode node = doc.SelectSingleNode(xpath);
			Assert.True(node != null, "missing " + xpath);
			return node.InnerText;
		}

		// Declaration elements whose names stayed unresolved.
		static string Unresolved(XmlDocument doc, string xpath)
		{
			string names = "";
			// Collects every element whose SymbolId is "?" as "Name:text ". For example, an
			// unresolved declarator x gives "Declarator:x ", so an empty string means everything
			// matched resolved.
			foreach (XmlElement e in doc.SelectNodes(xpath + "[@SymbolId='?']")) names += e.Name + ":" + e.InnerText + " ";
			return names;
		}

		/// <summary>
		/// The sample covers an Option directive, Imports, a comment line, a blank line, a region,
		/// an attribute, a field with a trailing comment, a property and a method with an Optional
		/// ByRef parameter.
		/// </summary>
		const string CounterVb =
@"Option Strict On
Imports System.Text
' Counts things ‘é’

#Region ""Main""
<Serializable()> Public Class Counter
    Private total As Integer ' the sum
    Public Property Name() As String
        Get
            Return ""x""
        End Get
        Set(ByVal value As String)
        End Set
    End Property
    Public Function Add(ByVal n As Integer, Optional ByRef s As String = Nothing) As Integer
        Return n
    End Function
End Class
#End Region
";

		[Fact]
		public void ClassWithFieldPropertyAndMethodHasTheSchemaShapeAndResolves()
		{
			string dir;
			XmlDocument doc = ToSymbols(CounterVb, out dir);
			XmlElement root = doc.DocumentElement;
			Assert.Equal("SourceFile", root.Name);
			// The root carries the source line count. This sample has 19 lines, and its final
			// newline adds none.
			Assert.Equal("19", root.GetAttribute("LineNumber"));
			// "Option Strict On" splits into the Option text "Strict" and the Setting text "On".
			Assert.Equal("Strict On", Text(root, "OptionDirectiveCollection/OptionDirective[@LineNumber='1']/Option") + " " + Text(root, "OptionDirectiveCollection/OptionDirective/Setting"));
			Assert.Equal("System.Text", ((XmlElement)root.SelectSingleNode("ImportsDirectiveCollection/ImportCollection[@LineNumber='2']/Import")).GetAttribute("SymbolFullName"));

			XmlNode members = root.SelectSingleNode("RootNamespaceDeclaration/MemberCollection");
			// Comments, blank lines and region directives sit as siblings of the class, in source
			// order.
			Assert.Equal("CommentLine BlankLine Directive ClassTypeDeclaration Directive", ChildNames(members));
			Assert.Equal("Counts things ‘é’", Text(members, "CommentLine[@LineNumber='3']"));
			Assert.Equal("\"Main\"", Text(members, "Directive[@LineNumber='5']/StartRegionDirective/Name"));
			Assert.NotNull(members.SelectSingleNode("Directive/EndRegionDirective"));

			XmlElement counter = (XmlElement)members.SelectSingleNode("ClassTypeDeclaration");
			Assert.Equal("AttributeCollection AccessModifier Name MemberCollection", ChildNames(counter));
			Assert.Equal("Sample.Counter", counter.GetAttribute("SymbolFullName"));
			Assert.Equal("System.SerializableAttribute", ((XmlElement)counter.SelectSingleNode("AttributeCollection/Attribute/TypeName")).GetAttribute("SymbolFullName"));
			Assert.Equal("VariableDeclaration PropertyDeclaration MethodDeclaration", ChildNames(counter["MemberCollection"]));

			XmlElement field = counter["MemberCollection"]["VariableDeclaration"];
			// The trailing comment becomes a ClosingComment child whose text has the apostrophe
			// and leading space stripped.
			Assert.Equal("AccessModifier Declarator ClosingComment", ChildNames(field));
			Assert.Equal("the sum", field["ClosingComment"].InnerText);
			Assert.Equal("Sample.Counter.total", field["Declarator"].GetAttribute("SymbolFullName"));

			XmlElement property = counter["MemberCollection"]["PropertyDeclaration"];
			Assert.Equal("AccessModifier Name ParameterCollection TypeName MemberCollection", ChildNames(property));
			Assert.Equal("GetDeclaration SetDeclaration", ChildNames(property["MemberCollection"]));
			Assert.Equal("ParameterCollection StatementCollection", ChildNames(property.SelectSingleNode("MemberCollection/SetDeclaration")));
			// Symbol ids are opaque, so this only checks that they are not the unresolved marker.
			Assert.NotEqual("?", property.GetAttribute("SymbolId"));
			Assert.NotEqual("?", ((XmlElement)property.SelectSingleNode("MemberCollection/GetDeclaration")).GetAttribute("SymbolId"));

			XmlElement method = counter["MemberCollection"]["MethodDeclaration"];
			Assert.Equal("AccessModifier Name ParameterCollection Return StatementCollection", ChildNames(method));
			Assert.Equal("Modifier Name TypeName", ChildNames(method.SelectSingleNode("ParameterCollection/Parameter")));
			// Each VB modifier becomes its own Modifier element, kept in source order.
			Assert.Equal("Optional ByRef", Text(method, "ParameterCollection/Parameter[2]/Modifier[1]") + " " + Text(method, "ParameterCollection/Parameter[2]/Modifier[2]"));
			Assert.NotNull(method.SelectSingleNode("ParameterCollection/Parameter[2]/Value"));
			Assert.StartsWith("Sample.Counter.Add", method.GetAttribute("SymbolFullName"));
			// Every element except InvocationTargetExpression must have resolved.
			Assert.Equal("", Unresolved(doc, "//*[not(self::InvocationTargetExpression)]"));
		}

		/// <summary>
		/// The sample holds one of each declaration kind: interface, generic delegate, enum with a
		/// base type, structure with operators, abstract class with events, Declare, constructors,
		/// Handles and Implements, and a module.
		/// </summary>
		const string DeclarationsVb =
@"Namespace Shapes
    Public Interface IShape
        Function Area() As Double
        Event Changed As EventHandler
    End Interface
    Public Delegate Function Combine(Of T)(ByVal a As T, ByVal b As T) As T
    Public Enum Kind As Byte
        Round = 1
        Square
    End Enum
    Public Structure Point
        Public X, Y As Integer
        Public Shared Operator +(ByVal a As Point, ByVal b As Point) As Point
        End Operator
        Public Shared Operator =(ByVal a As Point, ByVal b As Point) As Boolean
        End Operator
        Public Shared Operator <>(ByVal a As Point, ByVal b As Point) As Boolean
        End Operator
    End Structure
    Public MustInherit Class Shape
        Implements IShape
        Protected WithEvents Timer As System.Timers.Timer
        Private items As New System.Collections.Generic.List(Of String)(4), grid(2, 3) As Integer
        Public Custom Event Resized As EventHandler
            AddHandler(ByVal value As EventHandler)
            End AddHandler
            RemoveHandler(ByVal value As EventHandler)
            End RemoveHandler
            RaiseEvent(ByVal sender As Object, ByVal e As EventArgs)
            End RaiseEvent
        End Event
        Public Event Changed As EventHandler Implements IShape.Changed
        Declare Auto Function GetTickCount Lib ""kernel32"" Alias ""GetTickCount"" () As Integer
        Shared Sub New()
        End Sub
        Protected Sub New(ByVal ParamArray names() As String)
        End Sub
        Public MustOverride Function Area() As Double Implements IShape.Area
        Private Sub OnTick(ByVal sender As Object, ByVal e As System.Timers.ElapsedEventArgs) Handles Timer.Elapsed, Me.Changed
        End Sub
    End Class
    Module Util
        Function Twice(ByVal n As Integer) As Integer
        End Function
    End Module
End Namespace
";

		[Fact]
		public void DeclarationsResolveAgainstTheCompiledAssembly()
		{
			string dir;
			XmlDocument doc = ToSymbols(DeclarationsVb, out dir);
			// The XPath covers every element whose name contains "Declaration", plus every
			// Declarator and TypeName.
			Assert.Equal("", Unresolved(doc, "//*[contains(name(), 'Declaration') or self::Declarator or self::TypeName]"));
			XmlNode ns = doc.SelectSingleNode("//NamespaceDeclaration/MemberCollection");
			Assert.Equal("InterfaceTypeDeclaration DelegateTypeDeclaration EnumTypeDeclaration StructTypeDeclaration ClassTypeDeclaration ModuleTypeDeclaration", ChildNames(ns));
			// A generic type's full name carries the metadata arity suffix, here `1 for one type
			// parameter.
			Assert.Equal("Sample.Shapes.Combine`1", ((XmlElement)ns.SelectSingleNode("DelegateTypeDeclaration")).GetAttribute("SymbolFullName"));
			Assert.Equal("T", Text(ns, "DelegateTypeDeclaration/GenericTypeCollection/GenericType"));
			Assert.Equal("Byte", Text(ns, "EnumTypeDeclaration/SimpleType"));
			// The operator symbols +, = and <> become the names Add, Equal and NotEqual.
			Assert.Equal("Add Equal NotEqual", Attrs(ns, "StructTypeDeclaration//OperatorOverLoadDeclaration/Name", "Operator"));
			// An operator's full name uses the metadata method name with its parameter names in
			// parentheses, for example op_Addition(a,b).
			Assert.Equal("Sample.Shapes.Point.op_Addition(a,b)", ((XmlElement)ns.SelectSingleNode("StructTypeDeclaration//OperatorOverLoadDeclaration")).GetAttribute("SymbolFullName"));
			// "Public X, Y As Integer" gives one shared TypeName followed by one Declarator per
			// name.
			Assert.Equal("TypeName Declarator Declarator", ChildNames(ns.SelectSingleNode("StructTypeDeclaration//GroupTypeNameOverride")));

			XmlNode shape = ns.SelectSingleNode("ClassTypeDeclaration/MemberCollection");
			Assert.Equal("AccessModifier WithEvents Declarator", ChildNames(shape.SelectSingleNode("VariableDeclaration")));
			XmlElement items = (XmlElement)shape.SelectSingleNode("VariableDeclaration/Declarator[Name='items']");
			Assert.Equal("Name TypeName GenericList ArgumentCollection", ChildNames(items));
			// "As New List(...)(4)" marks the declarator with Create="true" and records which
			// constructor was chosen.
			Assert.True(items.GetAttribute("Create") == "true" && items.HasAttribute("ConstructorSymbolId"));
			Assert.Equal("Name ArrayType", ChildNames(shape.SelectSingleNode("VariableDeclaration/Declarator[Name='grid']")));
			Assert.Equal("AccessModifier Name TypeName AddHandlerDeclaration RemoveHandlerDeclaration RaiseEventDeclaration", ChildNames(shape.SelectSingleNode("CustomEventDeclaration")));
			Assert.Equal("\"kernel32\" \"GetTickCount\" Auto", Text(shape, "ExternalMethodDeclaration/Library") + " " + Text(shape, "ExternalMethodDeclaration/Alias") + " " + Text(shape, "ExternalMethodDeclaration/Charset"));
			// The Shared Sub New maps to .cctor() and the instance constructor to .ctor(names), so
			// parameter names are part of the key.
			Assert.Equal("Sample.Shapes.Shape..cctor() Sample.Shapes.Shape..ctor(names)", Attrs(shape, "ConstructorDeclaration", "SymbolFullName"));
			Assert.Equal("ByVal ParamArray", Text(shape, "ConstructorDeclaration[2]//Modifier[1]") + " " + Text(shape, "ConstructorDeclaration[2]//Modifier[2]"));
			// "Implements IShape.Area" is stored as two Child parts, which the assertion joins
			// back together with a dot.
			Assert.Equal("IShape.Area", Text(shape, "MethodDeclaration[Name='Area']/ImplementsCollection/Implements/Child[1]") + "." + Text(shape, "MethodDeclaration[Name='Area']/ImplementsCollection/Implements/Child[2]"));
			// "Timer.Elapsed" gives two Child parts. "Me.Changed" gives a Parent holding a
			// MeExpression, then a Child.
			Assert.Equal("Child Child|Parent Child", ChildNames(shape.SelectSingleNode("MethodDeclaration/HandledEventCollection/HandledEvent[1]")) + "|"
				+ ChildNames(shape.SelectSingleNode("MethodDeclaration/HandledEventCollection/HandledEvent[2]")));
			Assert.NotNull(shape.SelectSingleNode("MethodDeclaration/HandledEventCollection/HandledEvent[2]/Parent/MeExpression"));
		}

		/// <summary>
		/// The method body uses nearly every VB statement kind, one per line, so the StatementLine
		/// order lines up with the expected list.
		/// </summary>
		const string StatementsVb =
@"Public Class Worker
    Public Event Done(ByVal n As Integer)
    Private data() As Integer
    Private total As Integer
    Public Sub New()
        MyBase.New()
    End Sub
    Public Function Run(ByVal n As Integer, ByVal items As ArrayList) As Integer
        Dim i As Integer, s As String = ""a""""b""
        Const Limit As Integer = 10
        total += n : total -= 1 ' two
        If n > Limit Then n = Limit Else n = 0
        If n = 0 Then
            Return 0
        ElseIf n < 0 Then
            n = -n
        Else
            n = n * 2
        End If
        Select Case n
            Case 1, 2
                n = 3
            Case 5 To 7, Is > 100
                Exit Select
            Case Else
        End Select
        For i = 1 To n Step 2
            Continue For
        Next
        For Each o As Object In items
            Console.WriteLine(o)
        Next
        Do While n > 0
            n -= 1
        Loop
        Do
            Exit Do
        Loop Until n > 5
        While n > 0
            Exit While
        End While
        Try
            Throw New ArgumentException(""x"")
        Catch ex As ArgumentException When n > 0
            Throw
        Finally
            n = 2
        End Try
        With items
            .Add(1) ' add
        End With
        Using w As New System.IO.StringWriter()
            w.Write(1)
        End Using
        SyncLock Me
            total = 0
        End SyncLock
        ReDim Preserve data(10)
        Erase data
        RaiseEvent Done(n)
        AddHandler Me.Done, AddressOf OnDone
        Call OnDone(1)
        GoTo Skip
Skip:
        Return n
    End Function
    Private Sub OnDone(ByVal n As Integer)
        Exit Sub
    End Sub
End Class
";

		[Fact]
		public void StatementsHaveTheWrappersAndShapesTheReadersUse()
		{
			string dir;
			XmlDocument doc = ToSymbols(StatementsVb, out dir);
			Assert.Null(doc.SelectSingleNode("//InternalError"));
			Assert.Equal("", Unresolved(doc, "//*"));
			XmlNode run = doc.SelectSingleNode("//MethodDeclaration[Name='Run']/StatementCollection");
			// MyBase.New() inside a constructor becomes a ForwardConstructor statement.
			Assert.Equal("ForwardConstructor", doc.SelectSingleNode("//ConstructorDeclaration/StatementCollection/StatementLine/*").Name);
			// FirstChildren takes the first child of each StatementLine, so the expected string
			// has one entry per statement line.
			Assert.Equal("LocalDeclarationStatement LocalDeclarationStatement AssignmentStatement AssignmentStatement IfLineStatement IfBlockStatement SelectStatement ForStatement "
				+ "ForEachStatement DoLoopEvaluateFirstStatement DoLoopEvaluateLastStatement WhileLoopStatement TryCatchFinallyStatement WithStatement UsingStatementBlock "
				+ "SynchronizationStatement ReDimPreserveStatement EraseStatement RaiseEventStatement AttachDelegateStatement InvocationStatement GoToStatement Label ReturnStatement", FirstChildren(run));
			Assert.Equal("Dim Declarator Declarator|Constant Declarator", ChildNames(run.SelectSingleNode("StatementLine[1]/*")) + "|" + ChildNames(run.SelectSingleNode("StatementLine[2]/*")));
			// "total += n : total -= 1 ' two" becomes two StatementLines. The first is marked
			// ColonSeperated, and the second carries the trailing comment.
			Assert.Equal("AssignmentStatement ColonSeperated|AssignmentStatement ClosingComment", ChildNames(run.SelectSingleNode("StatementLine[3]")) + "|" + ChildNames(run.SelectSingleNode("StatementLine[4]")));
			Assert.Equal("Add Subtract", Text(run, "StatementLine[3]//AssignOperator") + " " + Text(run, "StatementLine[4]//AssignOperator"));
			Assert.Equal("Condition StatementCollection ElseLineClause", ChildNames(run.SelectSingleNode("StatementLine/IfLineStatement")));
			Assert.Equal("Condition StatementCollection ElseIfClause ElseClause", ChildNames(run.SelectSingleNode("StatementLine/IfBlockStatement")));
			XmlNode select = run.SelectSingleNode("StatementLine/SelectStatement");
			Assert.Equal("Condition CaseClause CaseClause CaseElseClause", ChildNames(select));
			// "Case 5 To 7, Is > 100" gives a range followed by a comparison. The "Is >"
			// comparison is stored as Operator="GreaterThan".
			Assert.Equal("CaseExpressionRange CaseExpressionCompare StatementCollection|GreaterThan", ChildNames(select.SelectSingleNode("CaseClause[2]")) + "|" + Attrs(select, ".//CaseExpressionCompare", "Operator"));
			Assert.Equal("Counter InitialValue FinalValue IncrementValue StatementCollection", ChildNames(run.SelectSingleNode("StatementLine/ForStatement")));
			Assert.Equal("LoopDeclarator", run.SelectSingleNode("StatementLine/ForEachStatement/LoadInto/*").Name);
			// "Do While" puts its While before the body, and "Loop Until" puts its Until after it.
			Assert.Equal("While StatementCollection|StatementCollection Until", ChildNames(run.SelectSingleNode("StatementLine/DoLoopEvaluateFirstStatement")) + "|" + ChildNames(run.SelectSingleNode("StatementLine/DoLoopEvaluateLastStatement")));
			Assert.Equal("Exception Condition StatementCollection", ChildNames(run.SelectSingleNode("StatementLine/TryCatchFinallyStatement/CatchClause")));
			Assert.Equal("Prefix StatementCollection", ChildNames(run.SelectSingleNode("StatementLine/WithStatement")));
			// Inside With, ".Add" has a Parent element with no content, because the With prefix is
			// implied rather than written.
			Assert.Equal("", run.SelectSingleNode("StatementLine/WithStatement//InvocationTargetExpression[Child='Add']/Parent").InnerXml);
			Assert.Equal("Declarator StatementCollection", ChildNames(run.SelectSingleNode("StatementLine/UsingStatementBlock")));
			Assert.Equal("Expression ArgumentCollection", ChildNames(run.SelectSingleNode("StatementLine/ReDimPreserveStatement/RedimClause")));
			Assert.Equal("EventExpression EventHandler|DelegateArgumentExpression", ChildNames(run.SelectSingleNode("StatementLine/AttachDelegateStatement")) + "|" + run.SelectSingleNode("StatementLine/AttachDelegateStatement/EventHandler/*").Name);
			Assert.Equal("Skip Skip", Text(run, "StatementLine/GoToStatement/Name") + " " + Text(run, "StatementLine/Label/Name"));
		}

		/// <summary>
		/// The first two Dim lines hold one literal of each kind with type suffixes. Later lines
		/// exercise operator precedence, casts, member access, the "!" dictionary lookup,
		/// AddressOf, a named argument and a user-defined ^ operator.
		/// </summary>
		const string ExpressionsVb =
@"Public Class Calc
    Private items As New Hashtable()
    Public Property Size() As Integer
        Get
            Return 3
        End Get
        Set(ByVal value As Integer)
        End Set
    End Property
    Public Function Run(ByVal x As Integer, ByVal o As Object, ByVal s As String) As Double
        Dim l As Long = 42L, h As Long = &HFF&, oc As Short = &O17S, f As Single = 1.5E+3F, m As Decimal = -2.5D
        Dim c As Char = ""q""c, t As String = ""say """"hi"""""", b As Boolean = True, dt As Date = #1/2/2003 3:04:05 PM#, n As Object = Nothing
        s = x \ 2 Mod 3 + x ^ 2 - -x * 4 / 5 & s
        b = Not (x > 1 AndAlso x < 10) OrElse x = 5 Or x <> 4 And x <= 3 Xor x >= 2
        b = TypeOf o Is String AndAlso o Is Nothing AndAlso o IsNot s
        x = CInt(o) + CType(o, Integer) + DirectCast(o, Integer)
        s = TryCast(o, String) & GetType(String).Name
        Me.Size = items.Count + Size
        items!key = New Integer() {1, 2}
        Dim e As EventHandler = AddressOf OnEvent
        Console.WriteLine(String.Format(""{0}"", arg0:=x), Integer.MaxValue)
        Return CDbl(x)
    End Function
    Private Sub OnEvent(ByVal sender As Object, ByVal e As EventArgs)
    End Sub
    Public Shared Operator ^(ByVal a As Calc, ByVal b As Calc) As Calc
        Return a
    End Operator
End Class
";

		[Fact]
		public void LiteralsKeepValueAndTypeAndExpressionsHaveTheirShapes()
		{
			string dir;
			XmlDocument doc = ToSymbols(ExpressionsVb, out dir);
			Assert.Null(doc.SelectSingleNode("//InternalError"));
			Assert.Equal("", Unresolved(doc, "//*"));
			XmlNode run = doc.SelectSingleNode("//MethodDeclaration[Name='Run']/StatementCollection");
			string literals = "";
			// position() < 3 limits the scan to the two Dim lines. Each literal is recorded as
			// Name:InnerText:SymbolFullName.
			foreach (XmlElement literal in run.SelectNodes("StatementLine[position() < 3]//VariableInitializer/*"))
			{
				literals += literal.Name + ":" + literal.InnerText + ":" + literal.GetAttribute("SymbolFullName") + " ";
			}
			// InnerText joins the text of a literal's child elements, so prefixes and markers are
			// not written back. &HFF& reads "FF&", 1.5E+3F reads "1.5+3F", and #1/2/2003 3:04:05
			// PM# reads 2003 1 2 15 4 5 run together. Nothing resolves to System.Void.
			Assert.Equal("IntegralLiteral:42L:System.Int64 HexadecimalLiteral:FF&:System.Int64 OctalLiteral:17S:System.Int16 FloatingPointLiteral:1.5+3F:System.Single "
				+ "FloatingPointLiteral:-2.5D:System.Decimal CharacterLiteral:'q':System.Char StringLiteral:\"say \"\"hi\"\"\":System.String BooleanLiteral:True:System.Boolean "
				+ "DateLiteral:2003121545:System.DateTime LiteralNothing::System.Void ", literals);
			// The exponent keeps its sign as "+3", while the sign of -2.5D is stored in its own
			// LiteralSign element.
			Assert.Equal("+3 -", Text(run, "//FloatingPointLiteral/LiteralExponent") + " " + Text(run, "//FloatingPointLiteral[LiteralType='D']/LiteralSign"));
			// Operators appear in document order, outermost first. VB parses the first line as
			// ((((x\2) Mod 3) + x^2) - (-x*4)/5) & s, so the list starts with StringConcatenation,
			// then Subtract, then Add, and so on down to Multiply.
			Assert.Equal("StringConcatenation Subtract Add Modulus IntegerDivide Exponent Divide Multiply|Xor Or OrElse AndAlso GreaterThan LessThan Equal And NotEqual LessThanOrEqual GreaterThanOrEqual",
				Attrs(run, "StatementLine[3]//BinaryOperatorExpression", "Operator") + "|" + Attrs(run, "StatementLine[4]//BinaryOperatorExpression", "Operator"));
			Assert.Equal("Subtract Not", Attrs(run, "StatementLine[3]//UnaryOperatorExpression", "Operator") + " " + Attrs(run, "StatementLine[4]//UnaryOperatorExpression", "Operator"));
			// "TypeOf ... Is" keeps the object and a TypeName, while Is and IsNot keep two
			// operands named Object and Reference.
			Assert.Equal("Object TypeName|Object Reference|Object Reference", ChildNames(run.SelectSingleNode("//TypeOfIsExpression")) + "|"
				+ ChildNames(run.SelectSingleNode("//IsExpression")) + "|" + ChildNames(run.SelectSingleNode("//IsNotExpression")));
			// CInt, CType and DirectCast all become CastExpression, and each TypeName "Integer"
			// resolves to System.Int32.
			Assert.Equal("Integer System.Int32 System.Int32 System.Int32", Text(run, "StatementLine[6]//CastExpression/TypeName") + " " + Attrs(run, "StatementLine[6]//CastExpression/TypeName", "SymbolFullName"));
			Assert.Equal("ObjectToTryCast TypeName|TypeName", ChildNames(run.SelectSingleNode("//CastExpression[ObjectToTryCast]")) + "|" + ChildNames(run.SelectSingleNode("//GetTypeExpression")));
			XmlElement size = (XmlElement)run.SelectSingleNode("StatementLine[8]/AssignmentStatement/AssignTo/InvocationTargetExpression");
			// Me.Size is an InvocationTargetExpression: a Parent holding a MeExpression, a Child,
			// and the resolved property name.
			Assert.Equal("Parent Child|MeExpression|Sample.Calc.Size", ChildNames(size) + "|" + size["Parent"].FirstChild.Name + "|" + size.GetAttribute("SymbolFullName"));
			// items!key becomes a DictionaryAccessExpression whose key is the string literal
			// "key".
			Assert.Equal("Parent StringLiteral|\"key\"|ArrayType ArrayElementInitializerCollection", ChildNames(run.SelectSingleNode("//DictionaryAccessExpression")) + "|"
				+ Text(run, "//DictionaryAccessExpression/StringLiteral") + "|" + ChildNames(run.SelectSingleNode("StatementLine[9]//CreationExpression")));
			Assert.Equal("InvocationTargetExpression", run.SelectSingleNode("//DelegateArgumentExpression/*").Name);
			XmlNode call = run.SelectSingleNode("StatementLine[11]/InvocationStatement/IndexOrInvocationExpression");
			// "arg0:=x" gives an Argument with Name and Value children, and Integer.MaxValue
			// resolves to System.Int32.MaxValue.
			Assert.Equal("Expression ArgumentCollection|Name Value|System.Int32.MaxValue", ChildNames(call) + "|" + ChildNames(call.SelectSingleNode(".//Argument[Name]"))
				+ "|" + ((XmlElement)call.SelectSingleNode("ArgumentCollection/Argument[2]/Value/*")).GetAttribute("SymbolFullName"));
		}

		/// <summary>
		/// Square derives from Polygon, which derives from Shape, and Canvas overloads Draw for
		/// both Shape and Polygon. The locals use type arguments that are nested in a module,
		/// arrays of such types, and arrays of the type parameter.
		/// </summary>
		const string GenericsVb =
@"Imports System.Collections.Generic
Public Module Palette
    Public Enum Color
        Red
    End Enum
    Public Class Swatch
    End Class
End Module
Public Class Shape
End Class
Public Class Polygon
    Inherits Shape
End Class
Public Class Square
    Inherits Polygon
End Class
Public Class Canvas(Of T)
    Private walks As New List(Of List(Of Integer).Enumerator)
    Public Sub Draw(ByVal shape As Shape)
    End Sub
    Public Sub Draw(ByVal polygon As Polygon)
    End Sub
    Public Function Run() As Integer
        Draw(New Square())
        Dim colors As List(Of Color), swatches As List(Of Swatch()), items As List(Of T())
        Return walks.Count
    End Function
End Class
";

		[Fact]
		public void OverloadsAndGenericDeclarationsResolve()
		{
			string dir;
			XmlDocument doc = ToSymbols(GenericsVb, out dir);
			// The overload whose parameter the argument converts to most closely: Square is a Polygon before it is a Shape.
			Assert.Equal("Sample.Canvas`1.Draw(polygon)", Attrs(doc, "//InvocationStatement/IndexOrInvocationExpression", "SymbolFullName"));
			// Type arguments the table cannot name (a module's nested types) or arrays of a type parameter still declare the locals.
			Assert.Equal("Sample.Canvas`1.Run.colors Sample.Canvas`1.Run.swatches Sample.Canvas`1.Run.items", Attrs(doc, "//LocalDeclarationStatement/Declarator", "SymbolFullName"));
			// A list of a generic list's enumerator loads its members.
			Assert.EndsWith(".Count", Attrs(doc, "//ReturnStatement//InvocationTargetExpression[Child='Count']", "SymbolFullName"));
		}

		static string FirstChildren(XmlNode collection)
		{
			string names = "";
			// Names are joined with single spaces and no leading or trailing space.
			foreach (XmlNode line in collection.SelectNodes("StatementLine")) names += (names == "" ? "" : " ") + line.FirstChild.Name;
			return names;
		}

		/// <summary>
		/// GetAttribute returns "" for a missing attribute, so a node without it still adds an
		/// empty slot to the list.
		/// </summary>
		static string Attrs(XmlNode node, string xpath, string name)
		{
			string values = "";
			foreach (XmlElement e in node.SelectNodes(xpath)) values += (values == "" ? "" : " ") + e.GetAttribute(name);
			return values;
		}

		static string ChildNames(XmlNode node)
		{
			string names = "";
			// ChildNodes includes text nodes, which show up as "#text". The element-only shapes in
			// the assertions depend on that.
			foreach (XmlNode child in node.ChildNodes) names += (names == "" ? "" : " ") + child.Name;
			return names;
		}

		/// <summary>
		/// A file that fails to parse must not stop the files after it.
		/// </summary>
		[Fact]
		public void FileThatDoesNotParseFailsWithoutOutputAndOthersGoOn()
		{
			string dir = CoreTests.TempDir();
			File.WriteAllText(Path.Combine(dir, "Bad.vb"), "Public Class Bad\n  Public Sub X(\nEnd Class\n");
			File.WriteAllText(Path.Combine(dir, "Good.vb"), "Public Module Good\r\nEnd Module");
			int events = 0;
			// Counts only VBToXML events. Two are expected, one for each file, including the one
			// that fails.
			XMLVisitor.XMLVisitorEventHandler handler = delegate (XMLVisitor.XMLVisitorEventArgs e) { if (e.name == "VBToXML") events++; };
			XMLVisitor.XMLVisitorEvent += handler;
			IntermediateResult result;
			try
			{
				result = VBToXML.Process(new ArrayList { Path.Combine(dir, "Bad.vb"), Path.Combine(dir, "Good.vb") });
			}
			finally
			{
				// The event is static, so the handler is removed even when Process throws, keeping
				// it from counting events in later tests.
				XMLVisitor.XMLVisitorEvent -= handler;
			}
			Assert.Equal(2, events);
			// The failing file is reported by the .xml path it would have had, but no file is
			// written there.
			Assert.Equal(new object[] { Path.Combine(dir, "Bad.xml") }, result.GetOutputFilesByStatusOK(false).ToArray());
			Assert.False(File.Exists(Path.Combine(dir, "Bad.xml")));
			string good = (string)result.GetOutputFilesByStatusOK(true)[0];
			XmlDocument doc = new XmlDocument();
			doc.Load(good);
			// "Public Module Good\r\nEnd Module" is two lines, which gives LineNumber 2 and
			// LocTotal 2.
			Assert.Equal("2", doc.DocumentElement.GetAttribute("LineNumber"));
			FileResult fileResult = (FileResult)result.GetOutputFileResultsByStatusOK(true)[0];
			Assert.Equal(2, fileResult.Statistics.LocTotal);
		}

		// VB -> XML -> symbols -> C# as TranslateAllCodeFiles chains the three stages; returns the C# and the writer's result.
		static string ToCSharp(string vb, out IntermediateResult result)
		{
			string dir = CoreTests.TempDir();
			IntermediateResult xml = Convert(dir, "Code.vb", vb);
			SymbolTree tree;
			IntermediateResult symbols = XMLSymbolTable.Process(xml.GetOutputFilesByStatusOK(true),
				new ProjectAssembly[] { CoreTests.Framework("mscorlib"), CoreTests.Framework("System"), Compile(dir, vb) }, new ArrayList(Imports), "Sample", out tree);
			// IncludeSourceComments is turned on, which is why VB comments such as "the sum" show
			// up in the expected C#. Code.cs is read from the same folder as Code.vb.
			result = XMLToCS.Process(symbols.GetOutputFilesByStatusOK(true), new ArrayList(Imports), new Hashtable { { "IncludeSourceComments", true } }, tree, "Sample", Path.Combine(dir, "issues.htm"), "Sample");
			return File.ReadAllText(Path.Combine(dir, "Code.cs"));
		}

		// Compiles the C# with Mono's mcs; the writer's output must be valid C#.
		static void AssertCompiles(string cs)
		{
			string file = Path.Combine(CoreTests.TempDir(), "Code.cs");
			File.WriteAllText(file, cs);
			// The library is written beside the source as Code.cs.dll. Only standard output is
			// redirected.
			ProcessStartInfo start = new ProcessStartInfo("mcs", "-nologo -target:library -out:" + file + ".dll " + file);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			using (Process mcs = Process.Start(start))
			{
				string messages = mcs.StandardOutput.ReadToEnd();
				mcs.WaitForExit();
				// On failure the message shows the compiler output followed by the C# that failed
				// to build.
				Assert.True(mcs.ExitCode == 0, messages + cs);
			}
		}

		static string Squeeze(string cs)
		{
			// Collapses every run of whitespace to one space, so "{\n\t\treturn" compares as "{
			// return" whatever the indentation or line breaks.
			return System.Text.RegularExpressions.Regex.Replace(cs, @"\s+", " ");
		}

		[Fact]
		public void ClassTranslatesToCSharpThatCompiles()
		{
			IntermediateResult result;
			// The Optional ByRef parameter is rewritten as plain ByRef before translating.
			// WatcherVb is appended so both classes go through one file and one compile.
			string cs = ToCSharp(CounterVb.Replace("Optional ByRef s As String = Nothing", "ByRef s As String") + WatcherVb, out result);
			AssertCompiles(cs);
			cs = Squeeze(cs);
			Assert.Contains("using System.Text;", cs);
			Assert.Contains("namespace Sample{ // Counts things ‘é’", cs);
			Assert.Contains("#region \"Main\" [Serializable()] public class Counter {", cs);
			Assert.Contains("private int total; // the sum", cs);
			Assert.Contains("public string Name { get { return \"x\"; } set { } }", cs);
			Assert.Contains("public int Add(int n, ref string s) { return n; } } #endregion", cs);
			// The Handles clause on OnChanged turns into an event subscription that is placed
			// inside the constructor body.
			string wiring = "// events handled by OnChanged /* TRANSWARNING: check EventHandler assignment */ this.Changed += new EventHandler(OnChanged); }";
			Assert.Contains("public Watcher() { " + wiring, cs);
			// This constructor calls Me.New(start), becomes ": this(start)" and gets no wiring,
			// because the called constructor already has it.
			Assert.Contains("public Watcher(int start, int offset) : this(start) { count += offset; }", cs);
			Assert.Contains("public Watcher(int start) { count = start; " + wiring, cs);
			Assert.Equal(0, result.TransErrorCount);
		}

		// Handles wiring goes into each constructor that does not call another.
		const string WatcherVb =
@"Public Class Watcher
    Public Event Changed As EventHandler
    Private count As Integer
    Public Sub New()
    End Sub
    Public Sub New(ByVal start As Integer, ByVal offset As Integer)
        Me.New(start)
        count += offset
    End Sub
    Public Sub New(ByVal start As Integer)
        count = start
    End Sub
    Private Sub OnChanged(ByVal sender As Object, ByVal e As EventArgs) Handles Me.Changed
        count += 1
    End Sub
End Class
";

		const string FlowVb =
@"Imports System.Collections.Generic
Public Class Flow
    Private total As Integer
    Public Function Run(ByVal n As Integer, ByVal items As ArrayList) As Integer
        Dim i As Integer
        total = 0 : total += n
        If n > 10 Then n = 10 Else n = n + 1
        If n = 0 Then
            Return 0
        ElseIf n < 0 Then
            n = -n
        Else
            n = n * 2
        End If
        Select Case n
            Case 1, 2
                n = 3
            Case Else
                n = 4
        End Select
        For i = 1 To n Step 2
            total += i
        Next
        For Each o As Object In items
            total += 1
        Next
        Do While n > 0
            n -= 1
        Loop
        Do
            n += 1
        Loop Until n > 5
        Try
            Throw New ArgumentException(""x"")
        Catch ex As ArgumentException
            total = 0
        Finally
            total += 1
        End Try
        Using w As New System.IO.StringWriter()
            w.Write(n)
        End Using
        Dim a(5) As Integer, g(,) As Integer
        Dim l As List(Of Integer) = New List(Of Integer)()
        Dim half As Double = l(0) / 2
        Dim pairs As Dictionary(Of String, List(Of Integer))
        If pairs Is Nothing Then total = CInt(half)
        ReDim a(5)
        ReDim Preserve a(n)
        ReDim g(1, n)
        SyncLock Me
            Return total
            total = 1
        End SyncLock
    End Function
    Public Function Pick(ByVal n As Integer, ByVal lists As System.Collections.Generic.List(Of System.Collections.Generic.List(Of Integer))) As Integer
        Dim first, last As System.Collections.Generic.List(Of Integer)
        For Each l As System.Collections.Generic.List(Of Integer) In lists
            n += l.Count
        Next
        If n > 10 Then
            n = 1
        ElseIf True Then
            Return 2
        End If
        Return n
    End Function
End Class
";

		[Fact]
		public void StatementsTranslateToCSharpThatCompiles()
		{
			IntermediateResult result;
			string cs = ToCSharp(FlowVb, out result);
			AssertCompiles(cs);
			cs = Squeeze(cs);
			// Worked cases: "ReDim a(5)" gives new int[6] because VB bounds are inclusive. "ReDim
			// Preserve a(n)" gives a new array of n + 1 elements and copies min(old, new) elements
			// into it. "Step 2" becomes i+=2 with <=. "Loop Until n > 5" becomes while (!(n > 5)).
			// The line after Return inside SyncLock is dropped with a warning.
			foreach (string expected in new string[] {
				"int i = 0; total = 0; total += n; if (n > 10){ n = 10; } else { n = n + 1; }",
				"if (n == 0) { return 0; } else if (n < 0) { n = -n; } else { n = n * 2; }",
				"switch (n) { case 1: case 2: n = 3; break; default: n = 4; break; }",
				"for ( i=1; i <= n; i+=2 ) { total += i; } foreach ( object o in items ) { total += 1; }",
				"while (n > 0) { n -= 1; } do { n += 1; } while ( ! (n > 5));",
				"try { throw new ArgumentException(\"x\"); } catch (ArgumentException ex) { total = 0; } finally { total += 1; }",
				"using (System.IO.StringWriter w = new System.IO.StringWriter()){ w.Write(n); }",
				"a = new int[ 6 ]; // TRANSWARNING: was ReDim Preserve - check",
				"int[] transTemp0 = new int[ n + 1 ]; System.Array.Copy( a, transTemp0, Math.Min( a.Length, transTemp0.Length ) );",
				"g = new int[ 2, n + 1 ];",
				"double half = (double)l[0] / 2; Dictionary<string, List<int>> pairs = null;",
				"lock (this) { return total; // TRANSWARNING: Unreachable code detected and removed }",
				"System.Collections.Generic.List<int> first, last; foreach ( System.Collections.Generic.List<int> l in lists ) { n += l.Count; }",
				"if (n > 10) { n = 1; } else if (true) { return 2; } return n; }" })
			{
				Assert.Contains(expected, cs);
			}
			Assert.Equal(0, result.TransErrorCount);

			// A local of a structure nested in a generic class has a generic default value but no GenericTypeDeclarator.
			cs = Squeeze(ToCSharp(NestedVb, out result));
			StringWriter errors = new StringWriter();
			result.DumpLogEntries(errors, LevelEnum.Error);
			Assert.Equal("", errors.ToString());
			// The pattern accepts any spelling of the type after "new" and only requires the
			// default to be a parameterless construction.
			Assert.Matches(@"Inner r = new [^;]*\(\); int s = n;", cs);
		}

		const string NestedVb =
@"Public Class Outer(Of T)
    Public Structure Inner
        Public Value As T
    End Structure
End Class
Public Class Nested
    Public Function Pick(ByVal n As Integer) As Integer
        Dim r As Outer(Of Integer).Inner
        Dim s As Integer = n
        Return s
    End Function
End Class
";

		[Fact]
		public void ExpressionsTranslateToCSharpThatCompiles()
		{
			IntermediateResult result;
			string cs = ToCSharp(ExpressionsVb, out result);
			AssertCompiles(cs);
			cs = Squeeze(cs);
			// Octal 17 is written as 0XF with a note giving 15 decimal. Because VB's OrElse, Or
			// and Xor bind left to right at the levels shown, the condition comes out as ((!(...)
			// || x == 5) | x != 4 & x <= 3) ^ x >= 2.
			foreach (string expected in new string[] {
				"long l = 42L; long h = 0XFFL; short oc = 0XF/* was 17 oct (15 dec) */; float f = 1.5E+3F; decimal m = -2.5M;",
				"char c = 'q'; string t = \"say \\\"hi\\\"\"; bool b = true; DateTime dt = new DateTime( 2003, 1, 2, 15, 4, 5 ); object n = null;",
				"b = ((!( (x > 1 && x < 10) ) || x == 5) | x != 4 & x <= 3) ^ x >= 2;",
				"b = o is string && o == null && o != s;",
				"x = System.Convert.ToInt32(o) + System.Convert.ToInt32(o) + System.Convert.ToInt32(o);",
				"s = o as string + typeof(string).Name; this.Size = items.Count + Size; items[\"key\"] = new int[] { 1, 2 };",
				"EventHandler e = new EventHandler(OnEvent);",
				"System.Int32.MaxValue); return System.Convert.ToDouble(x);",
				"//TRANSERROR: Exponent is not supported in c#" })
			{
				Assert.Contains(expected, cs);
			}
			// The sample uses ^ twice, once in Run's expression and once as the declared Operator
			// ^, and the writer must log exactly two errors.
			Assert.Equal(2, result.TransErrorCount);
		}
	}
}

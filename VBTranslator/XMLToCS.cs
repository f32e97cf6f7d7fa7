/*
 * Translates a VB syntax tree, held as XML, into C# source text by walking it in preorder. One
 * large switch dispatches on each element's name. Each case writes C# tokens through Write and
 * WriteLine and recurses into chosen children through Visit(node, path) and helpers such as
 * VisitFull, VisitPre, VisitParentheses, VisitSquare and VisitCurly, raising and lowering Indent
 * around block bodies. Many cases also change the tree while it is being written: they add
 * synthetic nodes, rewrite InnerText and move Handles clauses into constructors, so the order of
 * visits matters and most nodes can be visited only once. Instance state carries over between
 * calls, including Indent, className, the constructor flags, isDead, isCustomEvent, TempCount and
 * the error and warning counters. Any exception is logged to result rather than rethrown.
 */
using System;
using System.Collections;

namespace VBTranslator {
	/// <summary>
	/// Summary description for XMLToCS.
	/// </summary>
	public partial class XMLToCS: VBTranslator.XMLVisitor {

		/// <summary>
		/// Visit abstract syntax tree node in preorder
		/// </summary>
		/// <param name="node">root node of subtree to visit</param>
		/// <returns>true to continue walking, false to abort</returns>
		private bool Visit(System.Xml.XmlElement node) {

			// abort if the node isn't an element
			if (node == null) {
				// A null element writes nothing and returns false, so callers can pass node["X"]
				// for an optional child without checking for it first.
				return false;
			}

			// continue walking the tree if we get here
			bool result = true;
			// Scratch name shared by the ForEach, ReDim Preserve and Select cases, which store a
			// generated temporary variable name or an element type name in it.
			string temp = null;

			// Everything below runs inside one try, so a failure in any case is logged and the
			// method still returns; any text already written for this node stays in the output.
			try {

			// do common pre-order walking behaviors (if any)
			System.Xml.XmlElement parent = node.ParentNode as System.Xml.XmlElement;

			// The node and its SymbolTable child are touched before any case runs, and the symbol
			// table XML is passed to VisitXml only when IncludeSymbolTables is set.
			Touch(node);
			Touch(node, "SymbolTable");
			if(IncludeSymbolTables){
				VisitXml(node, "SymbolTable");
			}
			// An InternalError child is visited before the node's own text, so its error marker
			// appears in front of the C# for the construct it belongs to.
			Visit(node, "InternalError");

			// source information
			if (AddSourceLineNumbers && node.HasAttribute("LineNumber") && node.Name != "Directive" && node.Name != "SourceFile") {
				Write("/* L:{0} */", node.GetAttribute("LineNumber"));
			}

			// handle the various node types
			switch (node.Name) {

				// These elements write nothing, and their children are not visited either.
				case "CurrentAssembly":
				case "File":
				case "GlobalReference":
					break;

				case "AccessModifier":
					// The second index is the text written when the lookup has no entry for the
					// node; here it is an error marker that carries the unknown modifier text.
					Write(accessLookup[node, Error(@"unknown access modifier: " + node.InnerText)]);
					break;

				case "AddHandlerDeclaration":
					// The first Indent++ here is not undone in this case; the Indent-- in
					// CustomEventDeclaration balances it once both accessors have been written.
					Indent++;
					// Set only while the add accessor body is being written and cleared right
					// after it, so code run during InsertDefaultDelegate and the statement visits
					// can tell they are inside a custom event accessor.
					isCustomEvent = true;
					Write("add");
					if (IsProfessional && AddNewlineBeforeCurly) {
						WriteLine("");
					}
					WriteLine("{ ");
					Indent++;
					InsertDefaultDelegate(node);
					Visit(node, "StatementCollection");
					Indent--;
					WriteLine("} ");
					isCustomEvent = false;
					break;

				case "Argument":
					// VisitError reports a named argument (name := value) and returns true when
					// one is present, and only then is the count raised.
					if(VisitError(@"named argument: ", node, "Name", null, ":=", null)) {
						errorCounter[node, "named argument"]++;
					}
                    // An argument whose grandparent is an ArrayType is an array bound, so only its
                    // value is written, with no ref or out prefix and no missing-argument marker.
                    if ((parent != null) && (parent.ParentNode != null)
                        && (("ArrayType").Equals(parent.ParentNode.Name))) {
                        Visit(node, "Value");
                    }
                    else {
                        // IsOut takes priority over IsRef, so an argument with both attributes is
                        // written as "out x". An argument with no Value child writes the error
                        // marker instead, as with an omitted optional argument.
                        string ArgumentPrefix = null;
                        if (node.HasAttribute("IsOut")) {
                            ArgumentPrefix = "out ";
                        }
                        else if (node.HasAttribute("IsRef")) {
                            ArgumentPrefix = "ref ";
                        }
                        VisitFull(ArgumentPrefix, node, "Value", null, null, Error(@"missing (optional?) argument"));
                    }
					break;

				case "ArgumentCollection":
					// The constructor symbol is tried first, so for a creation expression the
					// arguments are judged against the constructor rather than against the type.
					Symbol parentSymbol = GetConstructorSymbolForNode(parent);
					if (parentSymbol == null) {
						parentSymbol = GetSymbolForNode(parent);
					}
					// Brackets are used for array types, ReDim clauses and indexed access. With
					// RankOnly, only the rank is written: three arguments give rank 2 and "[,,]",
					// and zero arguments give -1, which is clamped to 0, giving "[]".
					if ("ArrayType" == parent.Name || "RedimClause" == parent.Name || node.HasAttribute("Index") || parent.HasAttribute("Index")) {
						if (parent.HasAttribute("RankOnly")) {
							int rank = node.SelectNodes("Argument").Count - 1;
							if (0 > rank) {
								rank = 0;
							}
							Write("[" + "".PadRight(rank, ',') + "]");
						} else {
							// Otherwise the real bounds are written as "[ a, b ]", or as "[]" when
							// the collection has no Argument children.
							VisitFull("[ ", node, "Argument", ", ", " ]", "[]");
						}
					} else {
						if (null != parentSymbol) {
							System.Xml.XmlNodeList Arguments = node.SelectNodes("Argument");
							bool IsDeclaration = ("PropertyDeclaration" == parent.Name);

							// A default property that is used rather than declared becomes indexer
							// brackets. Any other property with arguments gets parentheses plus an
							// error, because C# has no parameterized properties. A property with
							// no arguments writes nothing, so "obj.Prop()" turns into "obj.Prop".
							PropertySymbol member = parentSymbol as PropertySymbol;
							if ((null != member) && (!IsDeclaration) && (member.IsDefault)) {
								VisitSquare(node, "Argument");
							} else if ((null == member) || (0 < Arguments.Count)) {
								VisitParentheses(node, "Argument");
								if (null != member) {
									// parameterized properties don't exist in C#
									Write(Error(@"Property called with parameters"));
									errorCounter[node, "Property called with parameters"]++;
								}
							}
						} else {
							// When no symbol resolves for the parent, call syntax with parentheses
							// is assumed.
							VisitParentheses(node, "Argument");
						}
					}
					break;

				case "ArrayElementInitializerCollection":
					// All children are written comma separated inside braces, and "{}" is written
					// when the collection is empty.
					VisitFull("{ ", node, "*", ", ", " }", "{}");
					break;

				case "ArrayType":
					Visit(node["TypeName"]);
					Visit(node, "ArgumentCollection|RankListCount");
					break;

				case "AssignmentStatement":
					// This path finds the VB Mid statement form, where Mid(...) is the target of
					// an assignment. It has no C# equivalent and is flagged with an error.
					System.Xml.XmlElement midNode = node.SelectSingleNode("AssignTo/IndexOrInvocationExpression/Expression/InvocationTargetExpression") as System.Xml.XmlElement;
					if(midNode != null) {
						midNode = midNode.FirstChild as System.Xml.XmlElement;
					}
					if (midNode != null && "Child" == midNode.Name) {
						// The name is compared in lower case, so Mid, MID and Mid$ are all caught.
						if (midNode.InnerText.ToLower().Equals("mid") || midNode.InnerText.ToLower().Equals("mid$")) {
							WriteLine(Error(@"map VB Mid()"));
							errorCounter[node, "Mid()"]++;
						}
					}
					// Compound exponent assignment has no C# operator, so "x ^= y" becomes "x =
					// Math.Pow( x, y )". The AssignTo subtree is written twice, once as the target
					// and once as the first argument.
					if (node["AssignOperator"] != null && "Exponent" == node["AssignOperator"].InnerText) {
						Touch(node, "AssignOperator");
						Visit(node, "AssignTo");
						Write(" = Math.Pow( ");
						Visit(node, "AssignTo");
						Write(", ");
						Visit(node, "AssignFrom");
						Write(" )");
					} else {
						Visit(node["AssignTo"]);
						// The operator is written with spaces on both sides, and " = " is written
						// when no AssignOperator child exists.
						VisitFull(" ", node, "AssignOperator", null, " ", " = ");
						if (node["AssignOperator"] != null && node["AssignOperator"].InnerText == "IntegerDivide") {
							// The warning is added because VB integer division (\) is mapped to C#
							// division, whose result is integral only when both operands are
							// integral.
							Write(Warning(@"Check integer division is ok"));
							warningCounter[node, "Integer Division"]++;
						}
						// The value is written through VisitCast, with the target node passed
						// along so the conversion can take the target's type into account.
						VisitCast(node["AssignFrom"], node["AssignTo"]);
					}
					Write("; ");
					break;

				case "AssignOperator":
					Write(assignOpLookup[node, Error(@"unknown assignment operator: " + node.InnerText)]);
					break;

				case "AttachDelegateStatement":
					// AddHandler becomes "+=" on the event expression; DetachDelegateStatement
					// below uses "-=" in the same way.
					Visit(node, "EventExpression|HandledEvent");
					Write(" += ");
					Visit(node, "EventHandler");
					Write("; ");
					break;

				case "Attribute":
					Visit(node, "AttributeType");
					Visit(node, "TypeName");
					Visit(node, "AttributeArgumentCollection");
					break;

				case "AttributeArgumentCollection":
					VisitParentheses(node, "*");
					break;

				case "AttributeCollection":
					VisitSquare(node, "Attribute");
					// Attributes on parameters, return types and variables stay on the same line
					// as the item they decorate; all other attribute blocks end with a newline.
					if (("Parameter" == parent.Name) || ("Return" == parent.Name) || ("VariableDeclaration" == parent.Name)) {
						// no newline
					} else {
						WriteLine("");
					}
					break;

				case "AttributeNamedArgument":
					Visit(node["Name"]);
					Write("=");
					Visit(node["Value"]);
					break;

				case "AttributeType":
					// For example an AttributeType of "Assembly" writes "assembly: " as the
					// attribute target.
					Write(node.InnerText.ToLower() + @": ");
					break;

				case "BinaryOperatorExpression":
					HandleBinaryOperatorExpression(node);
					break;

				case "BlankLine":
					// Blank source lines are reproduced only when IncludeSourceBlankLines is set.
					if (IncludeSourceBlankLines) {
						InsertMetaNewLine(node);
						WriteLine("");
					}
					break;

				case "BooleanLiteral":
					Write(booleanLookup[node, Error(@"unknown boolean literal: " + node.InnerText)]);
					break;

				case "CaseClause":
					// UseSwitch is set by SelectStatement when no clause uses Is-comparisons or
					// ranges. The labels are chained as "case a: case b:".
					if (parent.HasAttribute("UseSwitch")) {
						Touch(node, "CaseExpression");
						// handle redundant conversions explicitly
						string conversion = "";
						Symbol caseExpressionSymbol = GetSymbolForNode(node.SelectSingleNode("CaseExpression").FirstChild);
						Symbol conditionSymbol = GetSymbolForNode(node.ParentNode.SelectSingleNode("Condition").FirstChild);
						// The types are compared using the first CaseExpression and the Select
						// condition. When they differ, every label is cast to the condition's
						// type, so an Int16 label under an Int32 condition is written as "case
						// (System.Int32)1:".
						if(caseExpressionSymbol != null && conditionSymbol != null && caseExpressionSymbol.UnderlyingType != conditionSymbol.UnderlyingType) {
							conversion = "(" + conditionSymbol.UnderlyingType.FullName + ")";
						}
						VisitFull("case " + conversion, node, "CaseExpression/*", @": case " + conversion, ":", null);
						// Clauses marked DuplicateLocalVariable (marked before the clauses are
						// visited, in the SelectStatement case) get their own braces, which gives
						// locals that repeat across cases a separate scope.
						if (node.HasAttribute("DuplicateLocalVariable")) {
							VisitCurly(node, "StatementCollection");
						} else {
							WriteLine("");
							VisitIndent(node, "StatementCollection");
						}
						// A break line is added only where IsBreakNeededForCase asks for one,
						// because C# does not allow one case section to fall through into the
						// next.
						if (IsBreakNeededForCase(node)) {
							Indent++;
							WriteLine("break;");
							Indent--;
						}
					} else {
						// This is the if-chain form. "Case 1, 2" becomes "if ( ( selectVal == 1 )
						// || ( selectVal == 2 ) ) { ... }", and "else " is added when another
						// clause follows so the chain continues.
						VisitFull("if ( ( ", node, "CaseExpression|CaseExpressionCompare|CaseExpressionRange", " ) || ( ", " ) ) ", null);
						VisitCurly(node, "StatementCollection");
						WriteLine("");
						if (null != node.NextSibling) {
							Write(@"else ");
						}
					}
					break;

				case "CaseExpression":
					// Each plain case value is compared with the selectVal variable that the
					// if-chain form of SelectStatement declares.
					VisitPre("selectVal == ", node, "*");
					break;

				case "CaseExpressionCompare":
					// For example "Case Is > 5" becomes "selectVal > 5", with the operator taken
					// from operatorLookup.
					Write(@"selectVal " + operatorLookup[node.Attributes["Operator"], Error(@"unknown operator: " + node.InnerText)] + @" ");
					Visit(node, "*");
					break;

				case "CaseExpressionRange":
					// For example "Case 1 To 5" becomes "( 1 <= selectVal ) && ( selectVal <= 5
					// )".
					VisitPre("( ", node, "Min");
					Write(" <= selectVal ) && ( selectVal <= ");
					VisitPost(node, "Max", " )");
					break;

				case "CaseElseClause":
					// In the switch form Case Else becomes "default:" with its own break check. In
					// the if-chain form it is just a block, which follows the "else " written by
					// the previous clause.
					if (parent.HasAttribute("UseSwitch")) {
						WriteLine("default:");
						VisitIndent(node, "StatementCollection");
						if (IsBreakNeededForCase(node)) {
							Indent++;
							WriteLine("break;");
							Indent--;
						}
					} else {
						VisitCurly(node, "StatementCollection");
					}
					break;

				case "CastExpression":
					bool isUnchecked = false;
					// The cast is treated as unchecked only when the attribute text is exactly
					// "true".
					if (node.HasAttribute("Unchecked") && ("true" == node.GetAttribute("Unchecked"))) {
						isUnchecked = true;
					}
					if (false == isUnchecked) {
						System.Xml.XmlElement fromNode = node.SelectSingleNode("ObjectToCast") as System.Xml.XmlElement;
						System.Xml.XmlElement toNode = node.SelectSingleNode("ArrayType|TypeName") as System.Xml.XmlElement;
						Symbol toSymbol = GetSymbolForNode(toNode.FirstChild);
						if (null != fromNode && null != toNode) {
							Symbol fromSymbol = GetSymbolForNode(fromNode.FirstChild);
							if (null != fromSymbol && null != toSymbol && null != fromSymbol.UnderlyingType && null != toSymbol.UnderlyingType) {
								string fromName = fromSymbol.UnderlyingType.FullName;
								string toName = toSymbol.UnderlyingType.FullName;
								string convertMethod = @"System.Convert.";
								// The target's .NET type name picks the System.Convert method. Any
								// target not in this list clears convertMethod and falls through
								// to the plain cast below.
								switch (toName) {
									case "System.Boolean":
										convertMethod += @"ToBoolean";
										break;
									case "System.Byte":
										convertMethod += @"ToByte";
										break;
									case "System.Char":
										convertMethod += @"ToChar";
										break;
									case "System.DateTime":
										convertMethod += @"ToDateTime";
										break;
									case "System.Decimal":
										convertMethod += @"ToDecimal";
										break;
									case "System.Double":
										convertMethod += @"ToDouble";
										break;
									case "System.Int16":
										convertMethod += @"ToInt16";
										break;
									case "System.Int32":
										convertMethod += @"ToInt32";
										break;
									case "System.Int64":
										convertMethod += @"ToInt64";
										break;
									case "System.SByte":
										convertMethod += @"ToSByte";
										break;
									case "System.Single":
										convertMethod += @"ToSingle";
										break;
									case "System.String":
										convertMethod += @"ToString";
										break;
									case "System.UInt16":
										convertMethod += @"ToUInt16";
										break;
									case "System.UInt32":
										convertMethod += @"ToUInt32";
										break;
									case "System.UInt64":
										convertMethod += @"ToUInt64";
										break;
									default:
										convertMethod = "";
										break;
								}
								if ("" != convertMethod) {
									bool isConstantDefinedByConvert = false;
									// A Convert call cannot appear in a C# constant expression.
									// Inside a Const declaration, or in a local marked Constant, a
									// plain C# cast to the mapped type name is written instead.
									if (GetParentNode(node, "ConstantDeclaration") != null) {
										isConstantDefinedByConvert = true;
									} else {
										System.Xml.XmlNode parentStatement = GetParentNode(node, "LocalDeclarationStatement");
										if (parentStatement != null && parentStatement["Constant"] != null) {
											isConstantDefinedByConvert = true;
										}
									}

									if (isConstantDefinedByConvert) {
										Write("( ");
										Write("( " + MapToCSharpTypeName(toName) + " )");
										VisitParentheses(node, "ObjectToCast");
										Write(" )");
									} else {
										// No conversion is written when the source type is already
										// the target type. A String source becomes "Target.Parse"
										// applied to the operand. Any other source becomes the
										// Convert method applied to the operand, as in
										// "System.Convert.ToInt32" for CInt on a Double.
										if (toName == fromName) { // if already target type
											Visit(node, "ObjectToCast");
										} else {
											if ("System.String" == fromName) {
												Visit(toNode);
												Write(".Parse");
												VisitParentheses(node, "ObjectToCast");
											} else {
												Write(convertMethod);
												VisitParentheses(node, "ObjectToCast");
											}
										}
									}
									// This break leaves the case once a conversion has been
									// written; when no Convert method matched, control reaches the
									// plain cast instead.
									break;
								}
							}
						} else {
							// A TryCast node has ObjectToTryCast in place of ObjectToCast, so it
							// is written as "x as T".
							System.Xml.XmlElement objectToTryCast = node.SelectSingleNode("ObjectToTryCast") as System.Xml.XmlElement;
							if(objectToTryCast != null) {
							    GetSymbolForNode(objectToTryCast.FirstChild);
							    Visit(objectToTryCast);
							    Write(@" as ");
							    Visit(node, "ArrayType|TypeName");
							    Visit(node, "ObjectToCast");
							    break;
							}
						}
					}
					// The plain cast form is "( (T)(x) )", wrapped in "unchecked ( ... )" when the
					// node is marked Unchecked.
					if (isUnchecked) {
						Write("unchecked ( ");
					}
					Write("( ");
					VisitParentheses(node, "ArrayType|TypeName");
					VisitParentheses(node, "ObjectToCast");
					Write(" )");
					if (isUnchecked) {
						Write(" )");
					}
					break;

				case "CatchClause":
					WriteLine("");
					Write(@"catch ");
					VisitParentheses(node, "Exception", (string)null);
					Write(" ");
					// C# catch clauses written here have no filter. A When condition is moved into
					// the catch body as an if around the statements, with a warning to check for
					// overlapping clauses.
					if (true == Touch(node, "Condition")) {
						if (AddNewlineBeforeCurly) {
							WriteLine("");
						}
						WriteLine("{ ");
						Indent++;
						WriteLine(Warning("check for overlapping When clause(s)"));
						Write("if ");
						VisitParentheses(node, "Condition");
						Write(" ");
						VisitCurly(node, "StatementCollection");
						WriteLine("");
						Indent--;
						Write(@"}");
						warningCounter[node, "when Condition"]++;
					} else {
						VisitCurly(node, "StatementCollection");
					}
					break;

				case "ClassTypeDeclaration":
					VisitAttributeCollection(node);
	
					// The default access starts as the mapping for Friend and is replaced by the
					// resolved symbol's visibility when the class symbol is found.
					string defaultAccess = accessLookup["Friend", ""];
					Symbol ts = GetSymbolForNode(node);
	
					TypeSymbol webPage = symbolTree.ResolveFullyQualifiedName("System.Web.UI.Page") as TypeSymbol;
					TypeSymbol webUserControl = symbolTree.ResolveFullyQualifiedName("System.Web.UI.UserControl") as TypeSymbol;
					
					isVS2005Web = IsWebApplicaion((TypeSymbol)ts);			
	
					// constructorHashTable maps a class name to the files that declare its
					// constructors. The isConstructorExists and isConstructorInCurrentFile fields
					// set here stay on the instance, and the MemberCollection case reads
					// isConstructorExists to decide whether Handles clauses can be moved into a
					// constructor.
					if ((null != node["Name"]) && constructorHashTable.ContainsKey(node["Name"].InnerText)) {
						isConstructorExists = true;
						ArrayList constructorFiles = (ArrayList)constructorHashTable[node["Name"].InnerText];
						foreach (string constructorFile in constructorFiles) {
							if (inputFile.Equals(constructorFile)) {
								isConstructorInCurrentFile = true;
								break;
							}
							isConstructorInCurrentFile = false;
						}
					} else {
						isConstructorExists = false;
						isConstructorInCurrentFile = false;
					}
	
					if (null != ts) {
						// className is kept on the instance; RaiseEventStatement combines it with
						// the event name to recognise custom events.
						className = ts.FullName;
						defaultAccess = accessLookup[ts.GetVisibility().ToString(), ""];
					}
	
					// A partial class with no access modifier gets none written, rather than the
					// default access.
					if(HasPartialModifier(node)) {
						VisitAlt(node, "AccessModifier", "");
					} else {
						VisitAlt(node, "AccessModifier", defaultAccess);
					}

                    AddAttributeForPartail(node);

					Visit(node, "OtherModifier");

					// The ISPartial attribute is checked right after AddAttributeForPartail has
					// run on this node.
					if(node.HasAttribute("ISPartial")) {
			    		Write(@"partial ");
					}
			    	
					Write(@"class ");

					
					Visit(node["Name"]);
					Write(" ");

					InsertGenerics(node);
 					if(!IsVS2003) {
						if(fileName == "Application.Designer.cs") {
							Write(@" : Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase");
						}
					}
					Indent++;
					MoveMeta(node["MemberCollection"]);
					VisitMeta(node);
					// VisitPre returns true when a base class was written. Interfaces then
					// continue with ", " instead of ": ", as in "class A : Base, IFoo".
					if (true == VisitPre(": ", node, "ClassInherits")) {
						VisitPre(", ", node, "InterfaceImplementsCollection");
					} else {
						VisitPre(": ", node, "InterfaceImplementsCollection");
					}
					InsertGenericConstraints(node);
					Indent--;

					TypeSymbol classType = GetSymbolForNode(node) as TypeSymbol;
					if (null != classType) { 
						// Web pages and user controls that have an InitializeComponent method but
						// no OnInit method get an OnInit override built from XML nodes; it is
						// written later together with the other members.
						if (classType.InheritsFrom(webUserControl) || classType.InheritsFrom(webPage)) {
							bool insertOnInit = true;
							foreach (System.Xml.XmlElement child in node.SelectNodes(@"MemberCollection/MethodDeclaration")) {
								if ((null != child["Name"])
								&& IsSameSymbolName(@"OnInit", child["Name"].InnerText)) {
									insertOnInit = false;
								}
							}
							Symbol initMethod = classType.FindChild(new SearchCriteria(@"InitializeComponent", Symbol.SymbolType.MethodDeclaration, (Symbol[])null, true));
							if (insertOnInit && (null != initMethod)) {
								string[] choices = new string[]{@"""" + @" Web Form Designer Generated Code "+ @"""", 
																 @"""" + @" Web Forms Designer Generated Code " + @"""" };

								System.Xml.XmlElement region = null;
								// Both region names are tried. When neither exists, a new region
								// is appended at the end of the members; otherwise the region's
								// parent Directive is used, so OnInit is inserted right after the
								// #region line.
								foreach(string testRegionName in choices) {
									region = node.SelectSingleNode(@"MemberCollection/Directive/StartRegionDirective[Name='"+testRegionName+"']") as System.Xml.XmlElement;
									if(null != region) {
										break;
									}
								}
								if (null == region) {
									region = node["MemberCollection"].AppendChild(NewXmlElement(@"VerbatimLine", @"#region " + choices[0])) as System.Xml.XmlElement;
									node["MemberCollection"].AppendChild(NewXmlElement(@"VerbatimLine", @"#endregion "));
								} else {
									region = region.ParentNode as System.Xml.XmlElement;
								}
								string startup = null;
								System.Xml.XmlNodeList initHandlers = node.SelectNodes(@"MemberCollection/MethodDeclaration/HandledEventCollection/HandledEvent");
								// The first method with a Handles clause on MyBase.Init supplies
								// the handler name. That HandledEvent is removed, and its
								// collection too once it is empty, so the event is wired only
								// through the generated OnInit.
								for (int index = 0; index < initHandlers.Count; ++index) {
									System.Xml.XmlNode initHandler = initHandlers[index];
									if ((null != initHandler["Child"]) && (@"Init" == initHandler["Child"].InnerText)
									    && (null != initHandler.SelectSingleNode(@"Parent/MyBase"))) {
										System.Xml.XmlNode statementCollection = initHandler.ParentNode;
										startup = statementCollection.ParentNode["Name"].InnerText;
										statementCollection.RemoveChild(initHandler);
										if (0 == statementCollection.ChildNodes.Count) {
											statementCollection.ParentNode.RemoveChild(statementCollection);
										}
										break;
									}
								}
								System.Xml.XmlElement onInit = NewXmlElement(@"MethodDeclaration", false, 
												NewXmlElement(@"Name", "OnInit"),
												NewXmlElement(@"AccessModifier", "Protected"),
												NewXmlElement(@"OtherModifier", "Overrides"  ),
												NewXmlElement(@"ParameterCollection", false,
																NewXmlElement(@"Parameter", false,
																	NewXmlElement(@"Name", "e"),
																	NewXmlElement(@"TypeName", false, NewXmlElement(@"SimpleType", "EventArgs")))),
												NewXmlElement(@"StatementCollection", false,
																NewXmlElement(@"VerbatimLine", "//"),
																NewXmlElement(@"VerbatimLine", "// CODEGEN: This call is required by the ASP.NET Web Form Designer."),
																NewXmlElement(@"VerbatimLine", "//"),
																NewXmlElement(@"VerbatimLine", @"base.Init += new System.EventHandler( " + startup + @" );"),
																NewXmlElement(@"VerbatimLine", "base.OnInit( e );")));
								// The generated method is inserted right after the region line, so
								// it is written when MemberCollection is visited below.
								node["MemberCollection"].InsertAfter(onInit, region);
							}
						}
					}
					// A Main method is appended for the Windows startup form when the form has no
					// Main of its own and this is not a .Designer.cs file, giving "[STAThread]"
					// and "Application.Run( new Form1() )" for a form named Form1.
					if (null != this.StartupForm
					    && this.StartupForm.EndsWith(node["Name"].InnerText)
					    && null != node["MemberCollection"]
					    && IsWindowsApplication(ts as TypeSymbol)
					    && false == Touch(node, @"MemberCollection/MethodDeclaration[Name=""Main""]")
					    && false == fileName.EndsWith(".Designer.cs")) {
							node["MemberCollection"].AppendChild(NewXmlElement(@"VerbatimLine", "[STAThread]"));
							node["MemberCollection"].AppendChild(NewXmlElement(@"VerbatimLine", "public static void Main() { Application.Run( new " + node["Name"].InnerText + "() ); }"));
					}

					if(!IsVS2003) {
						if(IsWindowsApplication(ts as TypeSymbol)) {
							if(false == fileName.ToLower().EndsWith(".designer.cs")) {
								InsertDefaultObject(node);
							}
						}
					}
					
					Write(" ");
					VisitCurly(node, "MemberCollection");
					WriteLine("");
					WriteLine("");
					break;

				case "ClosingComment":
					if (true == IncludeSourceComments) {
						Write("// " + node.InnerText);
					}
					break;

				case "ColonSeperated":
					Write(@""); // so blank lines in VB that go into this aren't messed up
					break;

				case "CommentLine":
					if (true == IncludeSourceComments) {
						// Comments go through XmlComment when IsVS2003 is false, and are written
						// as "// text" lines otherwise.
						InsertMetaNewLine(node);
						if(false == IsVS2003) {
							XmlComment(node);
						} else {
							WriteLine("// " + node.InnerText);
						}
					}
					break;

				case "ConstantDeclaration":

					VisitAttributeCollection(node);
					// Constants default to private access when the source gives none.
					VisitAlt(node, "AccessModifier", accessLookup["Private", ""]);
					Visit(node, "OtherModifier");
					Write(@"const ");

					// resolve Variant to something else
					Symbol constantSymbol = null;
					if (node["Value"] != null)
					{
						constantSymbol = GetSymbolForNode(node["Value"].FirstChild);
					}
					// An untyped Const, whose type is recorded as UNKNOWN, takes its C# type from
					// the value's symbol. Const X = 5 therefore gets the mapped name of the
					// literal's type. A Nothing value gives no type and falls back to the TypeName
					// child.
					if (node.SelectSingleNode("TypeName/SimpleType") != null
						&& @"UNKNOWN" == node.SelectSingleNode("TypeName/SimpleType").InnerText
						&& constantSymbol != null 
						&& false == constantSymbol.IsNothing) {
							Write(MapToCSharpTypeName(constantSymbol.FullName));
					} else {
						Visit(node, "TypeName");
					}
												
					VisitPre(@" ", node, "Name");
					VisitPre(@" = ", node, "Value");
					Write(@"; ");
					Visit(node, "ClosingComment");
					WriteLine("");
					break;

				case "ConstDirective":
					Write(@"#define ");
					Visit(node, "Name");
					// A C# #define carries no value, so any expression after the name is written
					// behind an error marker and counted.
					if (VisitPre(@" " + ErrorStart(@"UNIMPLEMENTED expression: "), node, "Expression")) {
						errorCounter[node, "expression"]++;
					}
					break;

				case "ConstructorDeclaration":
					InsertEventHandler(node);
					// The declaration's grandparent is the type, so a constructor inside a VB
					// module becomes a static constructor.
					bool IsModule = ("ModuleTypeDeclaration" == parent.ParentNode.Name);

					VisitAttributeCollection(node);

					System.Xml.XmlElement sharedModifier = node.SelectSingleNode(@"OtherModifier") as System.Xml.XmlElement;
					// No access modifier is written for Shared constructors or for constructors in
					// modules, because a C# static constructor takes none.
					if ((null == sharedModifier) || ((@"Shared" != sharedModifier.InnerText))) {
						if (false == IsModule) {
							VisitAlt(node, "AccessModifier", accessLookup["Public", ""]);
						}
					}

					Visit(node, "OtherModifier");

					if (IsModule) {
						Write(@"static ");
					}

					// The constructor is named after the enclosing type's Name two levels up.
					Visit(node, "../../Name");
					VisitAlt(node, "ParameterCollection", "()");
					Write(" ");
					// A MyBase.New or Me.New call in the body is moved to be a child of the
					// declaration; AppendChild removes it from the statements. It is then written
					// as the ": base(...)" initializer before the body instead of as a statement.
					System.Xml.XmlElement forwardConstructor = node.SelectSingleNode("StatementCollection/StatementLine/ForwardConstructor") as System.Xml.XmlElement;
					if (null != forwardConstructor) {
						node.AppendChild(forwardConstructor);
					}
					Visit(node, "ForwardConstructor");
					Indent++;
					MoveMeta(node["StatementCollection"]);
					VisitMeta(node);
					Indent--;
					VisitCurly(node, "StatementCollection");
					WriteLine("");
					break;

				case "ContinueDoStatement":
				case "ContinueForStatement":
				case "ContinueWhileStatement":
					// Continue Do, For and While all become plain continue; the warning is there
					// because C# continue targets the innermost loop of any kind.
					Write(@"continue; " + Warning(@"check that continue is in correct scope"));
					warningCounter[node]++;
					break;

				case "CreationExpression":
					bool add = false;
					// VB array bounds are upper indices while C# takes element counts, so each
					// literal bound is raised by one: "New Integer(4) {}" gives "new int[5]". A
					// bound that is not a literal, or whose text does not parse as an int, gets a
					// Verbatim " + 1" appended, so n becomes "n + 1". The tree is changed in
					// place.
					if (null != node.SelectSingleNode("ArrayType")) {
						System.Xml.XmlNodeList indices = node.SelectNodes("ArrayType/ArgumentCollection/Argument");
						foreach(System.Xml.XmlNode index in indices) {
							bool couldUpdate = false;
							System.Xml.XmlNode old = index.SelectSingleNode("Value/IntegralLiteral/LiteralValue");
							if ((null != old) && (0 < old.InnerText.Length)) {
								// update index values (measured by element count vs. index
								try {
									int value = int.Parse(old.InnerText) + 1;
									old.InnerText = value.ToString();
									add = true;
									couldUpdate = true;
								} catch {}//explicitly ignored
							}
							if (false == couldUpdate) {
								// complex expression, so add a +1...
								System.Xml.XmlNode valueNode = index.SelectSingleNode("Value");
								if (null != valueNode) {
									System.Xml.XmlElement value = NewXmlElement("Verbatim", @" + 1");
									valueNode.AppendChild(value);
									couldUpdate = true;
								}
							}
							if (couldUpdate) {
								add = true;
							}
						}
					}

					Write(@"new ");

					Visit(node, "TypeName|ArrayType");
					if(false == IsVS2003) {
						InsertGenerics(node);
						InsertGenericConstraints(node);
					}
					Visit(node, "ArgumentCollection");

					// "()" is added only when there is neither an array type nor an argument list,
					// so "New Foo" becomes "new Foo()".
					if (false == Touch(node, "ArrayType|ArgumentCollection")) {
						Write(@"()");
					}

					System.Xml.XmlNode xmlChildren = node.SelectSingleNode("ArrayElementInitializerCollection");
					// The condition reduces to "no initializer, or bounds were adjusted and the
					// initializer is empty". "New Integer(4) {}" gives "new int[5]" with no
					// braces, while "New Integer() {}" keeps its " {}".
					if ((null == xmlChildren) || (add && (false == add || false == xmlChildren.HasChildNodes))) {
						// watch out for empty collections...
					} else {
						VisitPre(" ", node, "ArrayElementInitializerCollection");
					}
					break;

				case "CustomEventDeclaration":
					WriteLine("/* TRANSINFO: CustomEvent AddHandler and RemoveHandler blocks */");
					
					if (null == node.SelectSingleNode("ancestor::InterfaceTypeDeclaration")) {
						VisitAlt(node, "AccessModifier", accessLookup["Public", ""]);
					}
					Visit(node, "OtherModifier");

					if (@"ModuleTypeDeclaration" == parent.ParentNode.Name) {
						Write(@"static ");
					}

					Write(@"event ");
					// Without an explicit delegate type the event type is the name plus
					// "EventHandler", so event Changed is typed ChangedEventHandler.
					if (false == Visit(node, "TypeName")) {
						VisitPost(node, "Name", "EventHandler");
					}
					Write(" ");
					Visit(node, "Name");
					if (IsProfessional && AddNewlineBeforeCurly) {
						WriteLine("");
					}
					WriteLine("{ ");
					Visit(node, "AddHandlerDeclaration");
					Visit(node, "RemoveHandlerDeclaration");
					// This Indent-- balances the extra Indent++ left by the AddHandlerDeclaration
					// case.
					Indent--;
					Visit(node, "ClosingComment");
					Visit(node, "ImplementsCollection");
					WriteLine("}");

					WriteLine("/* TRANSINFO: CustomEvent RaiseEvent block */");
					// The RaiseEvent block is written after the event as a separate method;
					// RaiseEventStatement calls it by the same TransCustomRaiseEvent_ name.
					Visit(node, "RaiseEventDeclaration");

					break;

				case "DateLiteral":
					// Each date component is written as a constructor argument in the order year,
					// month, day, hour, minute, second.
					Write("new DateTime( ");
					Visit(node["Year"]);
					Write(", ");
					Visit(node["Month"]);
					Write(", ");
					Visit(node["Day"]);
					Write(", ");
					Visit(node["Hour"]);
					Write(", ");
					Visit(node["Minute"]);
					Write(", ");
					Visit(node["Second"]);
					Write(" )");
					break;

				case "Declarator":
					// An unreferenced private field gets a dead-code header. The following "// "
					// turns the rest of the declaration, written on the same line, into a comment.
					if (IsProfessional && CommentDeadPrivateFields && false == HasReference(node) && null != node.ParentNode && node.ParentNode.FirstChild.Name == "AccessModifier") {
						System.Xml.XmlElement fieldName = node["Name"];
						WriteLine(@"// " + DeadLabel + @": Private Member Variable " + fieldName.InnerText);
						Write(@"// ");
					}
					bool comesFromGroupType = false;
					System.Xml.XmlElement declaration = null;
					// Outside a GroupTypeNameOverride the parent is the declaration. Inside one,
					// when the previous declarator carries a TypeName, this declarator continues a
					// comma list, so modifiers are not written again. Otherwise the group's parent
					// holds the modifiers.
					if ("GroupTypeNameOverride" != parent.Name) {
						declaration = parent;
					}
					else if (Touch(node.PreviousSibling as System.Xml.XmlElement, "TypeName")) {
						comesFromGroupType = true;
					}
					else {
						declaration = parent.ParentNode as System.Xml.XmlElement;
						comesFromGroupType = true;
					}
					if (null != declaration) {
						// Fields default to public access, get readonly for ReadOnly, and get
						// static when they belong to a VB module three levels up.
						if ("VariableDeclaration" == declaration.Name) {
							Visit(declaration, "AttributeCollection");
							VisitAlt(declaration, "AccessModifier", accessLookup["Public", ""]);
							Visit(declaration, "OtherModifier");
							if (Touch(declaration, "OtherModifier[.=\"ReadOnly\"]")) {
								Write(@"readonly ");
							}
							if ("ModuleTypeDeclaration" == declaration.ParentNode.ParentNode.Name) {
								Write(@"static ");
							}
							Visit(declaration, "WithEvents");
						} else if ("LocalDeclarationStatement" == declaration.Name) {
							if (Touch(declaration, "Constant")) {
								Write(@"const ");
							}
							// A static local has no C# equivalent, so an error marker is written
							// in place of a modifier.
							if (Touch(declaration, "Static")) {
								Write(Error(@"map static local variable to static field"));
								errorCounter[node, "static local"]++;
							}
						} else if (@"UsingStatementBlock" != parent.Name) {
							Write(Error(@"unexpected " + declaration.Name));
						}
					}
					System.Xml.XmlElement arrayType = node["ArrayType"];
					// RankOnly is set only while the declared type is written, so "Dim a(4, 5) As
					// Integer" declares "int[,] a". The attribute is removed again so that the
					// creation expression built below writes the real bounds.
					if (null != arrayType) {
						arrayType.SetAttribute("RankOnly", "true");
						Visit(arrayType);
						arrayType.Attributes.RemoveNamedItem("RankOnly");
					}
					else if (null != declaration) {
						Visit(node, "TypeName");
					}

					Touch(node, "TypeName");
					if (false == IsVS2003 && null != declaration && null != node["GenericTypeDeclarator"]) {
						InsertGenerics(node["GenericTypeDeclarator"]);
						InsertGenericConstraints(node["GenericTypeDeclarator"]);
					}
					Write(" ");
					Visit(node["Name"]);
					// A declarator marked Create (As New), or one with array bounds, gets " = new
					// ..." from a synthetic CreationExpression built from its own children.
					// ConstructorSymbolId is copied over so argument handling on the synthetic
					// node sees the same constructor.
					if (@"true" == node.GetAttribute("Create") || Touch(node, "ArrayType/ArgumentCollection/Argument/*")) {
						System.Xml.XmlElement xmlNode = NewXmlElement("CreationExpression", true, node.SelectNodes("*"));
						xmlNode.SetAttribute("ConstructorSymbolId", node.GetAttribute("ConstructorSymbolId"));

						VisitPre(" = ", xmlNode, ".");
						Touch(node, "ArgumentCollection");
					}
					else {
						Symbol symbol = GetSymbolForNode(node);
						// An explicit initializer wins: first one of the declarator's own, then
						// one that follows it as a sibling.
						if (node.SelectSingleNode("VariableInitializer") != null) {
							VisitPre(" = ", node, "VariableInitializer");
						}
						else if (!IsVS2003 && node.NextSibling != null && node.NextSibling.Name == "VariableInitializer") {
							VisitPre(" = ", (System.Xml.XmlElement)node.ParentNode, "VariableInitializer");
						} else if (null != symbol) {
							// Without an initializer, locals get their type's default value,
							// because C# requires a local to be definitely assigned before it is
							// read, while fields do not need one.
							if ((null != declaration && @"LocalDeclarationStatement" == declaration.Name)
							    || (GetParentNode(node, "LocalDeclarationStatement") != null && comesFromGroupType == true)) {
								bool writeDefaultValue = true;
								string dVal = GetDefaultValue(symbol);
								// A generic default value ending in "<>()" is cut at the first
								// backtick and rebuilt from the declarator's generic arguments.
								// For a value shaped like "List`1<>()" this writes " = List"
								// followed by the generic list and "()" or the declarator's own
								// argument list.
								if (false == IsVS2003 && dVal.EndsWith("<>()")) {
									Symbol dType = null;
									if (null != node.SelectSingleNode("TypeName")) {
										dType = GetSymbolForNode(node.SelectSingleNode("TypeName"));
									}
									if (null != dType && Symbol.SymbolType.EnumTypeDeclaration != dType.Type) {
										dVal = dVal.Substring(0, dVal.IndexOf('`'));
										Write(" = " + dVal);
										if( null != node["GenericTypeDeclarator"]) {
											InsertGenerics(node["GenericTypeDeclarator"]);
										}
										if (null != node["GenericTypeDeclarator"] && node["GenericTypeDeclarator"].NextSibling != null
											&& node["GenericTypeDeclarator"].NextSibling.Name == "ArgumentCollection") {
											Visit((System.Xml.XmlElement)node["GenericTypeDeclarator"].NextSibling);
										} else {
											Write("()");
										}
									}
									writeDefaultValue = false;
								}
								if (writeDefaultValue) {
									Write(" = " + dVal);
								}
							}
						}
					}
					// Inside a group, every declarator that has a following sibling and no
					// ArrayType ends in ",". In a multi-declarator using block it opens a new
					// "using ( " line instead. Otherwise using declarators close with " ) " and
					// ordinary ones end in "; ".
					if ("GroupTypeNameOverride" == parent.Name && !Touch(node, "ArrayType") && null != node.NextSibling) {
						if (node.HasAttribute("UsingBlock")) {
							Indent++;
							WriteLine("using ( ");
						} else {
							Write(",");
						}
					} else if (node.HasAttribute("UsingBlock")) {
						Write(" ) ");
					} else if ("UsingStatementBlock" != parent.Name) {
						Write("; ");
					}
					break;

				case "DelegateArgumentExpression":
					// AddressOf inside a New expression usually takes its delegate type from that
					// expression. A Thread constructor is the exception, and its argument is
					// wrapped in a ThreadStart.
					System.Xml.XmlNode creator = node.SelectSingleNode(@"ancestor::CreationExpression");
					if (creator != null) {
						Symbol creatorSymbol = GetSymbolForNode(creator);
						if(creatorSymbol == null && creator["TypeName"] != null) {
							creatorSymbol = GetSymbolForNode(creator["TypeName"]);
						}
						if (null != creatorSymbol && creatorSymbol.FullName == @"System.Threading.Thread") {
							Write(@"new System.Threading.ThreadStart( ");
							Visit(node, "*");
							Write(" )");
						} else {
							Visit(node, "*");
						}
					} else {					
						// Outside a New expression the delegate type comes from the node's own
						// symbol, as in "new DelegateType( Method )". When it is unresolved,
						// System.EventHandler is used for web projects when IsVS2003 is false; all
						// other cases get an error placeholder.
						Symbol symbol = GetSymbolForNode(node);
						string createDelegate = null;
						if (symbol == null) {

							// .vb VS2005 .designer.vb file workaround
							if(false == IsVS2003 && this.isVS2005Web) {
								createDelegate = @"System.EventHandler";
							} else {
								createDelegate = Error(@"replace with correct delegate")+@"UnknownDelegate";
								errorCounter[node, "unknown delegate"]++;
							}
						} else {
							createDelegate = AdjustQualifiedName(node, symbol);
						}
						Write(@"new " + createDelegate);
						VisitParentheses(node, "*");
					}
					break;

				case "DelegateTypeDeclaration":
					VisitAttributeCollection(node);
					VisitAlt(node, "AccessModifier", accessLookup["Public", ""]);
					Visit(node, "OtherModifier");
					Write(@"delegate ");
					// A delegate with no Return child is a Sub delegate, so its return type is
					// written as void.
					VisitAlt(node, "Return", "void");
					VisitPre(@" ", node, "Name");
					InsertGenerics(node);
					VisitAlt(node, "ParameterCollection", "()");
					InsertGenericConstraints(node);
					WriteLine(@";");
					break;

				case "DetachDelegateStatement":
					Visit(node, "EventExpression|HandledEvent");
					Write(" -= ");
					Visit(node, "EventHandler");
					Write("; ");
					break;

				case "DictionaryAccessExpression":
					Visit(node["Parent"]);
					// The dictionary access a!b becomes the parent expression followed by the
					// StringLiteral key in square brackets.
					VisitSquare(node, "StringLiteral");
					break;

				case "Directive":
					InsertMetaNewLine(node);
					Visit(node, "*");
		    		WriteLine("");
					break;

				case "DoLoopEvaluateFirstStatement":
					// Do While and Do Until with the test at the top become a C# while. An Until
					// condition is written negated by the Until case.
					Write("while ");
					VisitParentheses(node, "Until|While");
					Write(@" ");
					VisitCurly(node, "StatementCollection");
					break;

				case "DoLoopEvaluateLastStatement":
				case "DoLoopInfiniteStatement":
					// Loops tested at the end become do { } while (...), and an endless Do...Loop
					// gets "( true )" as its condition.
					Write(@"do ");
					VisitCurly(node, "StatementCollection");
					WriteLine("");
					Write(@"while ");
					VisitParentheses(node, "Until|While", @"( true )");
					Write(@"; ");
					break;

				case "ElseDirective":
					Write(@"#else ");
					break;

				case "ElseIfDirective":
					Write(@"#elif ");
					// An ElseIf directive expression that IsValidPreProcessorExpression rejects is
					// marked and counted but still written after the marker.
					if (!IsValidPreProcessorExpression(node)) {
						Write(@" " + ErrorStart(@"Invalid preprocessor expression: "));
						errorCounter[node, "expression"]++;
					}
					Visit(node, "Expression");
					break;

				case "ElseIfClause":
					WriteLine("");
					Write(@"else if ");
					VisitParentheses(node, "Condition");
					Write(@" ");
					VisitCurly(node, "StatementCollection");
					break;

				case "ElseClause":
					WriteLine("");
					Write(@"else ");
					VisitCurly(node, "StatementCollection");
					break;

				case "ElseLineClause":
					Write(@"else { ");
					Visit(node, "StatementCollection");
					Write(@"} ");
					break;

				case "EndIfDirective":
					Write(@"#endif ");
					break;

				case "EndRegionDirective":
					Write(@"#endregion ");
					VisitPost(node, "Name", " ");
					break;

				case "EndStatement":
					// End becomes a process exit with code 0.
					Write("System.Environment.Exit( 0 ); ");
					break;

				case "EnumMember":
					VisitAttributeCollection(node);
					Visit(node["Name"]);
					VisitPre(" = ", node, "Value");
					// Every member ends in ",", the last one included, which C# accepts in enum
					// bodies.
					WriteLine(",");
					break;

				case "EnumTypeDeclaration":
					VisitAttributeCollection(node);
					VisitAlt(node, "AccessModifier", accessLookup["Public", ""]);
					Visit(node, "OtherModifier");
					VisitPre("enum ", node, "Name");
					VisitPre(" : ", node, "SimpleType");
					Write(@" ");
					Indent++;
					MoveMeta(node["MemberCollection"]);
					VisitMeta(node);
					Indent--;
					VisitCurly(node, "MemberCollection");
					WriteLine("");
					WriteLine("");
					break;

				case "EraseStatement":
					// "Erase a, b" becomes "a = null;" and "b = null;" on separate lines.
					foreach (System.Xml.XmlElement child in node.SelectNodes(@"*")) {
						Visit(child);
						Write(@" = null; ");
						if (null != child.NextSibling) {
							WriteLine("");
						}
					}
					break;

				case "ErrorStatement":
					Write(ErrorStart("NOT IMPLEMENTED: Error"));
					Visit(node, "*");
					errorCounter[node]++;
					break;

				case "Event":
					VisitFull(null, node, "Parent|Child", ".", null, null);
					break;

				case "EventDeclaration":
					// An event declared with a parameter list and no delegate type first gets a
					// generated "delegate void NameEventHandler(...)". The event below then uses
					// that type name.
					if (false == Touch(node, "TypeName")) {
						if (null == node.SelectSingleNode("ancestor::InterfaceTypeDeclaration")) {
							VisitAlt(node, "AccessModifier", accessLookup["Public", ""]);
						}
						Write(@"delegate void ");
						VisitPost(node, "Name", "EventHandler");
						VisitAlt(node, "ParameterCollection", "()");
						WriteLine("; " + Warning(@"check implied delegate for event"));
						warningCounter[node, "implied delegate"]++;
					}
					Visit(node, "AttributeCollection");
					if (null == node.SelectSingleNode("ancestor::InterfaceTypeDeclaration")) {
						VisitAlt(node, "AccessModifier", accessLookup["Public", ""]);
					}
					Visit(node, "OtherModifier");
					if (@"ModuleTypeDeclaration" == parent.ParentNode.Name) {
						Write(@"static ");
					}
					Write(@"event ");
					if (false == Visit(node, "TypeName")) {
						VisitPost(node, "Name", "EventHandler");
					}
					Write(@" ");
					Visit(node, "Name");
					Write("; ");
					Visit(node, "ClosingComment");
					Visit(node, "ImplementsCollection");
					WriteLine("");
					break;

				case "EventExpression":
					VisitFull(null, node, "Parent|Child", ".", null, null);
					break;

				case "Exception":
					// A catch variable with no type in the clause refers to an existing variable.
					// The exception is caught as exTransTemp, and an assignment into the named
					// variable is prepended to the next sibling, which is the catch body.
					if (null == node["TypeName"]) {
						Write(@"Exception exTransTemp");
						if (null != node.NextSibling) {
							node.NextSibling.PrependChild(NewXmlElement(@"VerbatimLine", node["Name"].InnerText + " =  exTransTemp;"));
						}
					} else {
						Visit(node["TypeName"]);
						VisitPre(" ", node, "Name");
					}
					break;

				case "ExitDoStatement":
				case "ExitForStatement":
				case "ExitSelectStatement":
				case "ExitWhileStatement":
					// All these Exit forms become break, and a warning is added because break
					// leaves the innermost loop or switch.
					Write(@"break; " + Warning("check that break is in correct scope"));
					warningCounter[node]++;
					break;

				case "ExitFunctionStatement":
				case "ExitPropertyStatement":
					// to avoid within nested blocks
					System.Xml.XmlNode methodNode = node.SelectSingleNode(@"ancestor::SetDeclaration|ancestor::GetDeclaration|ancestor::MethodDeclaration");
					// Exit Property inside a setter is a plain return, since a C# setter returns
					// nothing.
					if (@"SetDeclaration" == methodNode.Name) {
						Write(@"return; ");
						break;
					}
					string exitValue = @"";
					Symbol returnSymbol = GetSymbolForNode(methodNode);
					if (null != returnSymbol) {
						// A function exit returns the variable recorded in the method's
						// ReturnVariableName attribute, or else the default value of the method's
						// return type.
						exitValue = ((System.Xml.XmlElement)methodNode).GetAttribute("ReturnVariableName");
                        if (@"" == exitValue) {
                            exitValue = GetDefaultValue(returnSymbol);
                        }
					}
					// When neither exists, "return( null )" is written with an error so the exit
					// value can be set by hand.
					if ((null == exitValue) || @"" == exitValue)
					{
						Write("return( null " + Error(@"set default Exit value from return type") + " ); ");
						errorCounter[node]++;
					}
					else
					{
						Write("return " + exitValue + "; ");
					}
					break;

				case "ExitSubStatement":
					Write(@"return; ");
					break;

				case "ExitTryStatement":
					Write(Error("NOT IMPLEMENTED: Exit Try"));
					errorCounter[node]++;
					break;

				case "ExternalMethodDeclaration":
					VisitAttributeCollection(node);
					if (null != node["Library"]) {
						// A Declare becomes a DllImport attribute with the Library text written as
						// given and the Alias as EntryPoint. Without a Library child, any Alias or
						// Charset parts are reported through VisitError and counted.
						Write(@"[System.Runtime.InteropServices.DllImport(" + node["Library"].InnerText);
						if (null != node["Alias"]) {
                            Write(@",EntryPoint = " + node["Alias"].InnerText);
						}
						WriteLine(")]");
					} else if( VisitError(null, node, "Alias|Charset|Library", ", ", null, null)) {
						errorCounter[node, "alias/charset/library"]++;
					}
					VisitAlt(node, "AccessModifier", accessLookup["Public", ""]);
					Visit(node, "OtherModifier");
					// Shared members and members of VB modules both become static.
					if (HaveModifier(node, "shared")) {
						Write("static ");
					} else if (@"ModuleTypeDeclaration" == parent.ParentNode.Name) {
						Write("static ");
					}

					if (HaveModifier(node, "extern")) {
						Write("extern ");
					}
					VisitAlt(node, "Return", "void");
					Write(@" ");
					Visit(node["Name"]);
					InsertGenerics(node);
					Visit(node, "ParameterCollection");
					InsertGenericConstraints(node);
					Write("; ");
					Visit(node, "ClosingComment");
					WriteLine("");
					break;

				case "FinallyClause":
					WriteLine("");
					Write(@"finally ");
					VisitCurly(node, "StatementCollection");
					break;

				case "FloatingPointLiteral":
					// The literal is written as sign, digits, "E" plus the exponent, and the C#
					// suffix looked up for the type marker.
					Visit(node, "LiteralSign");
					Visit(node, "LiteralValue");
					Visit(node, "LiteralExponent");
					Visit(node, "LiteralType");
					break;

				case "ForEachStatement":
					System.Xml.XmlNode expression = node["LoadInto"];
					// The element type of the foreach comes from the symbol of the LoadInto
					// expression.
					Symbol collectionElementTypeSymbol = GetSymbolForNode(expression.FirstChild);

					string collectionElementTypeName = null;
					if (collectionElementTypeSymbol != null) {
						collectionElementTypeName = AdjustQualifiedName(expression.FirstChild, collectionElementTypeSymbol.UnderlyingType);
					}
					Write("foreach ( ");

					// The && operators bind tighter than ||. A generic element type, or (when
					// IsVS2003 is false) an unresolved one, takes its name from AdjestGenericName
					// on the loop declarator; a name that is still empty becomes an error marker
					// with Object.
					if((false == IsVS2003 && null == collectionElementTypeSymbol)
					   || null != collectionElementTypeSymbol
					   && null != collectionElementTypeSymbol.UnderlyingType
					   && collectionElementTypeSymbol.UnderlyingType.IsGeneric) {
						collectionElementTypeName = AdjestGenericName(expression.SelectSingleNode(@"LoopDeclarator") as System.Xml.XmlElement);
					}
					if ((null == collectionElementTypeName) || (@"" == collectionElementTypeName)) {
						collectionElementTypeName = Error(@"fix iterator type in foreach") + @"Object";
						errorCounter[node, "iterator type inference"]++;
					}

					// When the loop variable is not declared in the For Each header it is an
					// existing variable. A fresh TempPrefix name with the TempCount number (which
					// is then raised) is iterated, and the body first assigns it to the existing
					// variable, with a warning.
					bool addTempVar = null == expression["LoopDeclarator"];
					if (addTempVar) {
						temp = TempPrefix + TempCount++;
					} else if (null != collectionElementTypeSymbol
					        && ! collectionElementTypeSymbol.UnderlyingType.IsGeneric) {
						// A declared loop variable whose type is not generic takes its name from
						// the element symbol; otherwise the declarator's Name text is used.
						temp = collectionElementTypeSymbol.Name;
					} else {
						temp = expression["LoopDeclarator"]["Name"].InnerText;
					}
					Write(collectionElementTypeName + " " + temp + @" in ");
					Visit(node, "ReadFrom");
					Write(" ) ");

					if (AddNewlineBeforeCurly) {
						WriteLine("");
					}
					WriteLine("{ ");
					Indent++;
					if (addTempVar) {
						Visit(node, "LoadInto");
						WriteLine(" = " + temp + "; " + Warning(@"check temp variable in foreach"));
						warningCounter[node, "iterator temp variable"]++;
					}
					Visit(node, "StatementCollection");
					Indent--;
					Write("}");
					break;

				case "LoopDeclarator":
					Write( node["Name"].InnerText );
					break;

				case "ForStatement":
					Write( @"for ( " );

					System.Xml.XmlNode counter = node.SelectSingleNode("Counter/LoopDeclarator");
					// A counter declared in the For header has its resolved type name written in
					// front, so the C# for declares the variable.
					if(null != counter) {
						Symbol symbol = GetSymbolForNode(counter);
						if(null != symbol) {
							string conversionTypeName = AdjustQualifiedName(counter, symbol.UnderlyingType);
							Write(conversionTypeName + @" ");
						}
					}

					Visit(node, "Counter");
					Write("=");
					Visit(node, "InitialValue");
					Write("; ");
					Visit(node, "Counter");
					// "For i = 1 To 10" becomes "for ( i=1; i <= 10; i++ )". When DecrementLoop
					// reports a descending loop, ">=" is used instead. A Step value becomes "i+="
					// followed by the step.
					if (DecrementLoop(node)) {
						Write(@" >= ");
					} else {
						Write(@" <= ");
					}
					Visit(node, "FinalValue");
					Write("; ");
					Visit(node, "Counter");
					if (false == VisitPre("+=", node, "IncrementValue")) {
						Write(@"++");
					}
					Write(@" ) ");
					VisitCurly(node, "StatementCollection");
					break;

				case "ForwardConstructor":
					// The constructor chain becomes ": this(...)" or ": base(...)", and "()" is
					// written when the call has no argument list.
					Write(@": ");
                    Visit(node, "MeExpression|MyBase|MyClass");
					VisitAlt(node, "ArgumentCollection", @"()");
					Write(@" ");
					Visit(node, "ClosingComment");
					VisitMeta(node);
					break;

				case "GenericList":
					// Angle brackets are written only when the first child is a GenericType, so
					// array ranks stored here produce no "<>".
					if (node.FirstChild.Name == "GenericType") {
						// Only println this if it is really gneric..int32[] etc should not be printed
						Write("<");
						VisitComma(node, "GenericType");
						Write(">");
					}
					break;

				case "GenericType":
					// A GenericType is written from its first child: a TypeName, an ArrayType, a
					// nested GenericList or GenericType, or a GenericTypeCollection. A bare
					// identifier is scrubbed and written as is.
					if (node.FirstChild.Name == "TypeName") {
						Visit(node["TypeName"]);
					}
					if (node.FirstChild.Name == "ArrayType") {
						Visit(node["ArrayType"]);
						break;
					} else if (node.FirstChild.Name == "GenericList") {
						Visit((System.Xml.XmlElement)node.FirstChild, "GenericList");
						break;
					} else if (node.Name.Equals("GenericType") && node.FirstChild != null && node.FirstChild.Name.Equals("GenericType")) {
						Visit(node, "GenericType");
						break;
					} else if (node.FirstChild.Name == "GenericType") {
						Visit((System.Xml.XmlElement)node.FirstChild, "GenericType");
						break;
					} else if (node.Name == "GenericType") {
						if (node.FirstChild != null && node.FirstChild.Name == "TypeName") {
							Visit((System.Xml.XmlElement)node.FirstChild, "TypeName");
							break;
						} else if (node.FirstChild != null && node.FirstChild.Name == "GenericTypeCollection") {
							Visit(node, "GenericTypeCollection");
							break;
						} else {
							Write(ScrubIdentifier(node));
							break;
						}                        
					}
					Visit(node, "*");
					break;

				case "GenericTypeCollection":
					if(true == IsVS2003)
						break;
					// Type parameters are written comma separated. Each one followed by a
					// GenericConstraint sibling then gets an indented "where T : constraint" line.
					VisitComma(node, "GenericType");
					System.Xml.XmlNodeList genericNodes = node.SelectNodes("GenericType");
					foreach (System.Xml.XmlElement genericNode in genericNodes) {
						if (genericNode.NextSibling != null && genericNode.NextSibling.Name == "GenericConstraint") {
							Indent++;
							WriteLine(" ");
							Write(@"where " + genericNode.InnerText + @" : ");
							Visit((System.Xml.XmlElement)(genericNode.NextSibling.FirstChild));
							Indent--;
						}
					}
					break;

				case "GetDeclaration":
					// ProcessUnreachableCode runs first. AddReturnStatement then gets the property
					// name from the getter symbol's parent, so the return it adds is part of the
					// statements written below.
					ProcessUnreachableCode(node);

					Symbol getTypeOwner = GetSymbolForNode(node);
					if (null != getTypeOwner) {
						AddReturnStatement(node, getTypeOwner.Parent.Name);
					}

					VisitAttributeCollection(node);
					Visit(node["AccessModifier"]);
					Write(@"get ");

					Indent++;
					MoveMeta(node["StatementCollection"]);
					VisitMeta(node);
					Indent--;
					VisitCurly(node, "StatementCollection");
					WriteLine("");
					break;

				case "GetTypeExpression":
					// GetType(T) becomes typeof(T).
					Write("typeof");
					VisitParentheses(node, "*");
					break;

				case "GlobalAttributeCollection":
					// Each global attribute is written in its own brackets, "[ a ] [ b ]"; the
					// target prefix such as "assembly: " comes from AttributeType.
					VisitFull("[ ", node, "GlobalAttribute", " ] [ ", " ]", null);
					WriteLine("");
					break;

				case "GoToStatement":
					Write(@"goto ");
					// The label name is adjusted the same way in the Label case, so a goto and its
					// label keep matching names.
					AdjustLabelName(node["Name"]);
					Visit(node, "Name");
					Write(@"; ");
					break;

				case "GroupTypeNameOverride":
					// The shared type is not written here; the Declarator case writes it for each
					// declarator in the group.
					Touch(node, "ArrayType|TypeName");
					Visit(node, "Declarator");
					break;

				case "HandledEvent":
					if(!IsVS2003) {
						// When IsVS2003 is false, an empty event source name in a web project is
						// filled with Page.
						if( null != node.FirstChild && node.FirstChild.Name.Equals("Child") && node.FirstChild.InnerText == "" && isVS2005Web) {
							node.FirstChild.InnerText = "Page";
						}
					}
					VisitFull(null, node, "Parent|Child", ".", null, null);
					break;

				case "HandledEventCollection":
					// A Handles clause becomes "+=" statements. It is only in place once
					// MemberCollection has moved it into a constructor body, whose parent is a
					// StatementCollection and which has the method Name cloned in first. Anywhere
					// else, each line is commented out and counted as an error.
					bool mustRelocate = (@"StatementCollection" != parent.Name);
					System.Xml.XmlElement nameNode = node["Name"];
					if (null == nameNode) {
						mustRelocate = true;
					}
					Write(@"// events handled by ");
					Visit(nameNode);
					WriteLine("");

					if (mustRelocate) {
						WriteLine(Error("move EventHandler assignment(s) to appropriate scope"));
					} else {
						WriteLine(Warning("check EventHandler assignment"));
					}

					foreach (System.Xml.XmlElement child in node.SelectNodes(@"HandledEvent")) {
						Touch(child);
						if (mustRelocate) {
							errorCounter[node, "relocate HandledEvent with " + (("Parent" == child.FirstChild.Name) ? "MyBase" : "identifier")]++;
							Write("// ");
						}
						// For each handled event a synthetic "Event += new Delegate( Method )"
						// statement is built and visited at once. The handled symbol's underlying
						// type id is stored as SymbolId, so the delegate lookup on the synthetic
						// node can find the delegate type.
						System.Xml.XmlElement xmlNode = NewXmlElement("DelegateArgumentExpression", true, nameNode);

						Symbol methodSymbol = GetSymbolForNode(child);
						if (null != methodSymbol) {
							xmlNode.SetAttribute("SymbolId", methodSymbol.UnderlyingType.Id.ToString());
							
						}
						Visit(NewXmlElement("AttachDelegateStatement", false, child.CloneNode(true) as System.Xml.XmlElement,
										NewXmlElement("EventHandler", false, xmlNode)));
					}
					WriteLine("");
					break;

				case "HexadecimalLiteral":
					Visit(node, "LiteralSign");
					// "&H" hex literals become sign, then "0X", then the digits and any type
					// suffix.
					Write(@"0X");
					Visit(node, "LiteralValue");
					Visit(node, "LiteralType");
					break;

				case "IfDirective":
					Write("#if ");
					// An invalid #If expression is marked and counted but still written.
					if (false == IsValidPreProcessorExpression(node)) {
						Write(@" " + ErrorStart(@"Invalid preprocessor expression: "));
						errorCounter[node, "expression"]++;
					}
					VisitPost(node, "Expression", " ");
					break;

				case "IfBlockStatement":
					Write(@"if ");
					VisitParentheses(node, "Condition");
					Write(@" ");
					VisitCurly(node, "StatementCollection");
					Visit(node, "ElseIfClause");
					Visit(node, "ElseClause");
					break;

				case "IfLineStatement":
					// A single-line If gets braces. When the next sibling is a ColonSeperated
					// node, the statement line that follows belongs to the same If ("If x Then a :
					// b"). It is written inside the braces and then emptied so it is not written
					// again.
					Write(@"if ");
					VisitParentheses(node, "Condition");
					if (AddNewlineBeforeCurly) {
						WriteLine("");
					}
					WriteLine("{ ");
					Indent++;
					Visit(node, "StatementCollection");
					WriteLine("");
                    if (null != node.NextSibling)
                    {
                        if (node.NextSibling.Name.Equals("ColonSeperated"))
                        {
                            Visit((System.Xml.XmlElement)node.ParentNode.NextSibling);
                            node.ParentNode.NextSibling.InnerText = ("");
                        }
                    }
                   
					Indent--;
					Write(@"} ");
					Visit(node, "ElseLineClause");
					break;

				case "Implements":
					VisitFull(null, node, "Parent|Child", ".", null, null);
					break;

				case "ImplementsCollection":
					// A VB member can implement an interface member under another name. Each
					// Implements entry becomes a forwarding member named after the interface
					// member, such as "int IBar.Baz() { return Foo(); }" for Foo Implements
					// IBar.Baz.
					switch (parent.Name) {

						case "MethodDeclaration":
							Write(@"// interface methods implemented by ");
							Visit(parent["Name"]);
							WriteLine("");
							foreach (System.Xml.XmlElement child in node.SelectNodes(@"Implements")) {
								Visit(parent["AttributeCollection"]);
								// Modifiers other than MustOverride and Overridable are copied
								// onto the forwarder, and static is added for VB modules.
								Visit(parent, @"OtherModifier[.!='MustOverride' and .!='Overridable']");
								if (@"ModuleTypeDeclaration" == parent.ParentNode.ParentNode.Name) {
									Write(@"static ");
								}
								VisitAlt(parent, "Return", "void");
								Write(@" ");
								Visit(child);
								VisitAlt(parent, "ParameterCollection", "()");
								if (AddNewlineBeforeCurly) {
									WriteLine("");
								}
								WriteLine("{ ");
								Indent++;
								if (Touch(parent, "Return")) {
									Write(@"return ");
								}
								Visit(parent["Name"]);
								VisitParentheses(parent, "ParameterCollection/Parameter/Name");
								WriteLine(@";");
								Indent--;
								WriteLine("}");
							}
							break;

						case "PropertyDeclaration":
							// A default property with Implements is not forwarded; its Implements
							// entries are reported through VisitError and counted.
							if (Touch(parent, "OtherModifier[.=\"Default\"]")) {
								errorCounter[parent, "ImplementsCollection - default property"]++;
								VisitError("default property Implements ", node, ".//Implements", ", ", null, null);
								break;
							}

							Write(@"// interface properties implemented by ");
							Visit(parent["Name"]);
							WriteLine("");
							foreach (System.Xml.XmlElement child in node.SelectNodes(@"Implements")) {
								Visit(parent["AttributeCollection"]);
								Visit(parent, @"OtherModifier[.!='MustOverride' and .!='Overridable']");
								if (@"ModuleTypeDeclaration" == parent.ParentNode.ParentNode.Name) {
									Write(@"static ");
								}
								VisitPost(parent, "ArrayType|TypeName", " ");
								Visit(child);
								VisitSquare(parent, "ParameterCollection/*");
								if (AddNewlineBeforeCurly) {
									WriteLine("");
								}
								WriteLine("{ ");
								Indent++;
								// The property forwarder gets a get and a set that call the named
								// property, with the property's parameter names as indexer
								// arguments, each only when the VB property declares that
								// accessor.
								if (null != parent.SelectSingleNode("MemberCollection/GetDeclaration")) {
									WriteLine("get");
									WriteLine("{");
									Indent++;
									Write(@"return ");
                                    Visit(parent["Name"]);
									VisitSquare(parent, "ParameterCollection/Parameter/Name");
									WriteLine(";");
									Indent--;
									WriteLine("}");
								}
								if (null != parent.SelectSingleNode("MemberCollection/SetDeclaration")) {
									WriteLine("set ");
									WriteLine("{");
									Indent++;
                                    Visit(parent["Name"]);
									VisitSquare(parent, "ParameterCollection/Parameter/Name");
									WriteLine(" = value;");
									Indent--;
									WriteLine("}");
								}
								Indent--;
								WriteLine("}");
							}
							break;

						default:
							errorCounter[parent, "ImplementsCollection"]++;
							VisitError("Implements ", node, ".//Implements", ", ", null, null);
							break;
					}
					break;

				case "Import":
					bool invalidImport = false;
					Symbol importSymbol = GetSymbolForNode(node);
					if(null != importSymbol) {
						if (Symbol.SymbolType.NamespaceDeclaration != importSymbol.Type
						    && false == Touch(node, "Alias")) {
							invalidImport = true;
						}
					}
					if (invalidImport) {
						Write( Error("cannot import type without alias") + "/* ");
					}
					Write(@"using ");
					VisitPost(node, "Alias", @" = " );
					Visit(node["ImportValue"]);
					Write(@"; ");
					if (invalidImport) {
						Write("*/ ");
					}
					break;

				case "ImportCollection":
					Visit(node, "*");
					WriteLine("");
					break;

				case "ImportValue":
					System.Xml.XmlNode names = node.ParentNode;
					if ((null != names) && (@"Import" == names.Name)) {
						Symbol foundSymbol = GetSymbolForNode(names);
						if (null != foundSymbol) {
							// An alias import is resolved to the symbol it names before names are
							// compared.
							IAlias context = foundSymbol as IAlias;
							if ((null != context) && context.IsAlias) {
								foundSymbol = context.AliasedSymbol;
							}

							System.Xml.XmlNodeList valueNames = node.SelectNodes("Child");
							Symbol symbol = foundSymbol;
							// The dotted parts are walked from right to left alongside the
							// symbol's parent chain. A part that matches a symbol name except for
							// letter case takes the symbol's spelling, so "Imports system.text"
							// becomes "System.Text".
							for (int index = valueNames.Count - 1; index >= 0; index--) {
								System.Xml.XmlNode valueName = valueNames[index];
								string childName = valueName.InnerText;
								if ((0 == string.Compare(childName, symbol.Name, true))
								    && (0 != string.Compare(childName, symbol.Name, false))) {
									valueName.InnerText = symbol.Name;
								}
								symbol = symbol.Parent;
							}
						}
					}

					VisitFull(null, node, "Parent|Child", ".", null, null);
					break;

				case "IndexOrInvocationExpression":
					Visit(node, "Expression");
					Visit(node, "GenericList");
					Visit(node, "ArgumentCollection");
					break;

				case "IntegralLiteral":
					Visit(node, "LiteralSign");
					Visit(node, "LiteralValue");
					Visit(node, "LiteralType");
					break;

				case "OctalLiteral":
					Visit(node, "LiteralSign");
					Touch(node, "LiteralValue");
					ulong octalValue = ParseOctalValue(node["LiteralValue"].InnerText);
					Write("0X{0:X}", octalValue);
					Visit(node, "LiteralType");
					Write("/* was ");
					Visit(node, "LiteralValue");
					Write(" oct (" + octalValue + " dec) */");
					break;

                case "CharacterLiteral":
					string characterLiteral = node.InnerText;
					// A backslash character literal is escaped and a single quote literal is
					// escaped; all other text is written unchanged.
					switch (characterLiteral) {
						case @"'\'":
							characterLiteral = @"'\\'";
							break;
						case @"'''":
							characterLiteral = @"'\''";
							break;
						case "'\"'":
							characterLiteral = "'\"'";
							break;
					}
					Write(characterLiteral);
					break;

				case "InterfaceImplements":

					// Generic arguments of an implemented interface are written when IsVS2003 is
					// false; the TypeName list and any constraints follow.
					if (false == IsVS2003) {
						if (node.SelectNodes("GenericTypeCollection").Count > 0) {
							VisitComma(node, "GenericTypeCollection");
						} else if (node.SelectNodes("GenericType").Count > 0) {
							Visit(node, "GenericType");
						}
					}

					VisitComma(node, "TypeName");
					InsertGenericConstraints(node);
					break;

				case "InterfaceImplementsCollection":
					VisitComma(node, "InterfaceImplements");
					VisitMeta(node);
					break;

				case "InterfaceInherits":
					VisitComma(node, "TypeName");
					break;

				case "InterfaceInheritsCollection":
					VisitComma(node, "InterfaceInherits");
					VisitMeta(node);
					break;

				case "InterfaceTypeDeclaration":
					VisitAttributeCollection(node);
					VisitAlt(node, "AccessModifier", accessLookup["Public", ""]);
					Visit(node, "OtherModifier");
					Write(@"interface ");
					Visit(node["Name"]);
					InsertGenerics(node);
					InsertGenericConstraints(node);
					Indent++;
					MoveMeta(node["MemberCollection"]);
					VisitMeta(node);
					VisitPre(" : ", node, "InterfaceInheritsCollection");
					Indent--;
					Write(@" ");
					VisitCurly(node, "MemberCollection");
					WriteLine("");
					WriteLine("");
					break;

				case "InternalError":
					Write(Error(node.InnerText));
					break;

				case "InvocationStatement":
					Visit(node, "*");
					Write(@"; ");
					break;

				case "InvocationTargetExpression":
					// A target marked VBEquivalent is preceded by an info comment naming the
					// Microsoft.VisualBasic equivalent.
					if (node.HasAttribute("VBEquivalent") && node.GetAttribute("VBEquivalent") == "true")
						Write(" /* TRANSINFO: .NET Equivalent of Microsoft.VisualBasic NameSpace */ ");
					// When IsVS2003 is false, a Global qualifier is removed from the tree and
					// written as "global::".
					if(!IsVS2003 && node.HasAttribute("Global")) {
						if(null != node.FirstChild) {
							node.RemoveChild(node.FirstChild);
							Write("global::");
						}
					}
					Symbol invokedSymbol = GetSymbolForNode(node);
					System.Xml.XmlNode invokedChild = node.SelectSingleNode("Child");
					// RemoveDateAndTime can replace the resolved symbol through its ref parameter,
					// and the replacement is used for everything below.
					RemoveDateAndTime(ref invokedSymbol, node, invokedChild);
					// Children marked NameOverride, such as the "value" written by SetDeclaration,
					// are left alone by the renaming below.
					if (null != invokedSymbol && null != invokedChild && false == ((System.Xml.XmlElement)invokedChild).HasAttribute("NameOverride")) {
						if (IsProfessional && this.EliminateDependenciesOnVisualBasic) {
							// When dependencies on Microsoft.VisualBasic are to be removed, vbCrLf
							// becomes the string literal "\r\n" and vbNullString becomes an empty
							// string literal.
							if ((invokedSymbol.FullName == @"Microsoft.VisualBasic.vbCrLf")) {
								invokedChild.InnerText = @"""\r\n""";
							} else if ((invokedSymbol.FullName == @"Microsoft.VisualBasic.vbNullString")) {
								invokedChild.InnerText = @"""""";
							}
						}
						// A reference to a property setter's Value parameter is renamed to C#'s
						// value keyword.
						if (@"Value" == invokedSymbol.Name
						    && Symbol.SymbolType.Parameter == invokedSymbol.Type
						    && Symbol.SymbolType.PropertyDeclaration == invokedSymbol.Parent.Parent.Type
						    && null != GetParentNode(node, @"SetDeclaration")) {
							invokedChild.InnerText = "value";
						} else {
							string invokedName = invokedSymbol.Name;
							if (node.HasAttribute(@"AvoidVBNameSpace") && @"True" == node.GetAttribute(@"AvoidVBNameSpace")) {
								invokedName = node.FirstChild.InnerText;
							}
							if (node.HasAttribute("BaseSymbolName")) {
								invokedName = node.GetAttribute("BaseSymbolName");
							}
							// Otherwise the name takes the symbol's spelling when it differs only
							// in case. So "console" becomes "Console", since C# names are case
							// sensitive. AvoidVBNameSpace and BaseSymbolName can supply the name
							// to use instead.
							if (0 == string.Compare(invokedChild.InnerText, invokedName, true)) {
								invokedChild.InnerText = invokedName;
							}
						}
					}

					if (null != invokedSymbol && null != invokedChild) {
						bool swapStaticTypeName = false;
						System.Xml.XmlNode targetSubtree = node.ParentNode.ParentNode;
						// When this node qualifies a static member, C# requires the type name, not
						// an expression. The qualifier is rewritten to System.Array for array
						// types, or else to the type's full name when its namespace is neither the
						// root namespace nor imported, or else to the short type name.
						if (@"InvocationTargetExpression" == targetSubtree.Name) {
							MemberSymbol member = GetSymbolForNode(targetSubtree) as MemberSymbol;
							if ((null != member) && member.IsStatic) {
								TypeSymbol memberType = invokedSymbol.UnderlyingType as TypeSymbol;
								if ((null != memberType) && memberType.IsArray) {
									invokedChild.InnerText = @"System.Array";
									UpdateSymbolAttributes(node, GetTypeSymbol(@"System.Array"));
								} else {
									// for VB.NET having Fully Qualified Names not being Resolved Symbols
									NamespaceSymbol space = null;
									if(invokedSymbol.UnderlyingType is TypeSymbol && 1 == node.ChildNodes.Count) {
										space = GetNamespace((TypeSymbol)invokedSymbol.UnderlyingType);
									}
									if(null != space && space.FullName != rootNamespace && false == IsInImportList(space.FullName)) {
										invokedChild.InnerText = invokedSymbol.UnderlyingType.FullName;
										swapStaticTypeName = true;
									} else {
										invokedChild.InnerText = invokedSymbol.UnderlyingType.Name;
									}
									
									UpdateSymbolAttributes(node, invokedSymbol.UnderlyingType);

								}
								// needed to avoid dup of Parent and other children
								invokedSymbol = GetSymbolForNode(node);
								System.Xml.XmlNode target = node.SelectSingleNode("Parent/InvocationTargetExpression");
								if (null != target) {
									Symbol foundSymbol = GetSymbolForNode(target);
									if (foundSymbol == invokedSymbol) {
										node.RemoveChild(node["Parent"]);
										if (null != target["Parent"]) {
											InsertFirst(node, target["Parent"]);
										}
									}
								}
							}
						}

						// A lone name whose parent type passes IsTypeSymbolInImportList gets
						// Parent/InvocationTargetExpression/Child nodes built for each enclosing
						// symbol up to the root namespace. For Foo in namespace A.B the chain
						// writes "A.B.Foo". Each new target carries symbol attributes so it
						// resolves when visited.
						if (! swapStaticTypeName && (1 == node.ChildNodes.Count) && IsTypeSymbolInImportList(invokedSymbol.Parent)) {
							Symbol work = invokedSymbol.Parent;
							System.Xml.XmlNode current = node;
							while (null != work && Symbol.SymbolType.RootNamespaceDeclaration != work.Type) {
								System.Xml.XmlNode fill = NewXmlElement("Parent");
								current.InsertBefore(fill, current.FirstChild);

								System.Xml.XmlElement invocationTarget = NewXmlElement("InvocationTargetExpression");
								NodeResolvers.NodeResolver.AddSymbolAttributesToNode(invocationTarget, work, true);
								fill.AppendChild(invocationTarget);

			    				System.Xml.XmlElement childNode = NewXmlElement("Child");
								childNode.InnerText = work.Name;
								invocationTarget.AppendChild(childNode);

								work = work.Parent;
								current = invocationTarget;
							}
						}
					}

					MemberSymbol invokedMember = invokedSymbol as MemberSymbol; 
                    SearchCriteria defaultPropertyCriteria = new SearchCriteria(null, Symbol.SymbolType.Parameter);
                    // A default property with one parameter that is called by name loses its name
                    // child. "obj.Item(1)" is then written as "obj[1]" through the
                    // default-property check in ArgumentCollection.
                    if ((null != invokedMember) && invokedMember.IsDefault && (Symbol.SymbolType.PropertyDeclaration == invokedMember.Type) && (1 == invokedMember.FindChildren(defaultPropertyCriteria).Length)
                        && (null != invokedChild) && (invokedChild.InnerText == invokedMember.Name)) {
                        node.RemoveChild(invokedChild);
                    }

					Symbol symbolForNode = GetSymbolForNode(node);
					// When IsVS2003 is false, a reference to a Windows application type is
					// redirected through TransDefaultForm. The node's text is read before the
					// child is overwritten, so for a form Form1 in NS the child becomes
					// "NS.Form1.TransDefaultFormForm1".
					if (!IsVS2003 && null != symbolForNode && IsWindowsApplication(symbolForNode as TypeSymbol)) {
						if (node.FirstChild != null && node.FirstChild.Name == "Child") {
							node.FirstChild.InnerText
								= symbolForNode.FullName + ".TransDefaultForm" + node.InnerText;
						}
					}
					// A bare nested namespace name is prefixed with its parent namespace's full
					// name; names spelled My and System.Array are excluded.
					if ((null != invokedChild) && (null == node.SelectSingleNode("Parent")) && (null != invokedSymbol) && (Symbol.SymbolType.NamespaceDeclaration == invokedSymbol.Type) && (null != invokedSymbol.Parent)
						&& (Symbol.SymbolType.NamespaceDeclaration == invokedSymbol.Parent.Type)
						&& (@"My" != invokedChild.InnerText) && symbolForNode.FullName != "System.Array") {
						Write(invokedSymbol.Parent.FullName + @".");
					}
					if (!IsVS2003) {
						// The My objects (Computer, Application, User, Settings, Resources) are
						// written as the temporary or settings name stored on the node when
						// IsMyObject accepts them, and as the normal dotted name otherwise.
						if(invokedChild.InnerText == @"Computer" || invokedChild.InnerText == @"Application"
						   || invokedChild.InnerText == @"User" || invokedChild.InnerText == @"Settings"
						   || invokedChild.InnerText == @"Resources") {
							if(this.IsMyObject(invokedChild)) {
								// for CreationExpression
								if(((System.Xml.XmlElement)invokedChild).HasAttribute("IsMyObjectChild")) {
									Write(TempPrefix + ((System.Xml.XmlElement)invokedChild).GetAttribute("IsMyObjectChild"));
								} else if(node.HasAttribute("IsMyObjectChild")) {
									Write(TempPrefix + node.GetAttribute("IsMyObjectChild"));
								} else if(node.HasAttribute("MySettings")) {
									Write(node.GetAttribute("MySettings"));
								}
							} else {
								VisitFull(null, node, "Parent|Child", ".", null, null);
							}
						}else {
							VisitFull(null, node, "Parent|Child", ".", null, null);
						}
					} else {
						VisitFull(null, node, "Parent|Child", ".", null, null);
					}
					bool isIndexed = false;
					if (@"IndexOrInvocationExpression" == parent.ParentNode.Name && null != parent.ParentNode.Attributes["Index"]) {
						isIndexed = true;
					}
					// A method named without an argument list, and not used as an AddressOf
					// operand, gets "()", so "obj.Refresh" becomes "obj.Refresh()". The SymbolType
					// values are tested as bit flags.
					if (null != symbolForNode 
					    && (@"IndexOrInvocationExpression" != parent.ParentNode.Name || isIndexed)
					    && ("DelegateArgumentExpression" != parent.Name)) {
						bool isMethod = (0 < ((((int)symbolForNode.Type) & ((int)Symbol.SymbolType.ConstructorDeclaration)) | (((int)symbolForNode.Type) & ((int)Symbol.SymbolType.MethodDeclaration))));
						if (isMethod) {
							Write("()");
						}
					}
					break;

				case "IsExpression":
					Visit(node, "Object");
					// Is and IsNot compare references, so they become == and !=.
					Write(@" == ");
					Visit(node, "Reference");
					break;

				case "IsNotExpression":
					Visit(node, "Object");
					Write(@" != ");
					Visit(node, "Reference");
					break;

				case "Label":
					AdjustLabelName(node["Name"]);
					VisitPost(node, "Name", ": ");
					// A C# label must be followed by a statement. A label on the last statement
					// line of a block therefore gets an empty "{}" after it.
					if (null != node.ParentNode && null == node.ParentNode.NextSibling) {
						// programmer may use this to mark the end of a block
						Write("{}");
					}
					break;

				case "LiteralExponent":
					Write("E"+node.InnerText);
					break;

				case "LiteralNothing":
					Write("null");
					break;

				case "LiteralType":
                    Write(literalTypeLookup[node, Error(@"unknown type marker: " + node.InnerText)]);
                    break;

				case "LocalDeclarationStatement":
					Touch(node, "Dim");
					Visit(node, "Declarator|GroupTypeNameOverride");
					break;

				case "MeExpression":
					Write(@"this");
					break;

				case "MemberCollection":
					// Handles clauses are moved into a constructor-like body before the members
					// are written. The body chosen is a Load handler's body in web projects when
					// IsVS2003 is false, or else InitializeComponent's body. When no constructor
					// exists in another file, one is created when the type has none and reused
					// when it has exactly one.
					if(0 < node.SelectNodes(@"MethodDeclaration/HandledEventCollection").Count) {

						bool hasErrorHasBeenWritten = false;
						System.Xml.XmlElement constructorStatementCollection = null;

						if (!IsVS2003 && isVS2005Web) {
							foreach(System.Xml.XmlElement eventNode in node.SelectNodes(@"MethodDeclaration/HandledEventCollection")) {
								if(eventNode.LastChild != null && eventNode.LastChild.LastChild != null
								   && eventNode.LastChild.LastChild.Name == "Child" && eventNode.LastChild.LastChild.InnerText.Equals("Load")) {
									constructorStatementCollection = eventNode.ParentNode["StatementCollection"];
									break;
								}
							}
						}

						foreach(System.Xml.XmlElement initNode in node.SelectNodes(@"MethodDeclaration/Name")) {
							if(this.IsSameSymbolName(initNode.InnerText, @"InitializeComponent")) {
								constructorStatementCollection = initNode.ParentNode["StatementCollection"];
								break;
							}
						}
						
						if(null == constructorStatementCollection && false == isConstructorExists) {

							switch(node.SelectNodes(@"ConstructorDeclaration").Count) {
								case 0:
									// InsertAfter with a null reference node puts the new
									// constructor first among the members.
									node.InsertAfter(NewXmlElement(@"ConstructorDeclaration", false,
										NewXmlElement(@"StatementCollection", false)), null);
									constructorStatementCollection = node.SelectSingleNode(@"ConstructorDeclaration/StatementCollection") as System.Xml.XmlElement;
									hasErrorHasBeenWritten = InsertDefaultFormInstance(constructorStatementCollection, node, hasErrorHasBeenWritten);
									break;
								case 1:
									constructorStatementCollection = node.SelectSingleNode(@"ConstructorDeclaration/StatementCollection") as System.Xml.XmlElement;
									break;
								default:
									break;
							}
						}
						// Each collection gets a clone of its method's Name first, so the
						// HandledEventCollection case can name the handler, and AppendChild then
						// moves it into the chosen body. Without a body it is visited here, where
						// it is written commented out with errors.
						if(false == isConstructorExists) {						
							foreach(System.Xml.XmlElement eventNode in node.SelectNodes(@"MethodDeclaration/HandledEventCollection")) {
								eventNode.InsertAfter(eventNode.ParentNode[@"Name"].CloneNode(true), null);
								if (null != constructorStatementCollection) {
									constructorStatementCollection.AppendChild(eventNode);
								} else {
									Visit(eventNode);
								}
							}
						}
					}
					Visit(node, "*");
					break;

				case "MethodDeclaration":
					
					// An unreferenced private method gets a dead-code header when it is marked
					// TransNotUsed and is not an initializer, interface implementation or
					// P/Invoke. isDead stays true while the method is written and is cleared at
					// the end.
					if(IsProfessional) {
						if (CommentDeadPrivateFields && false == HasReference(node) && (Convert.ToString(node.GetAttribute("VerbatimMessage")) == "TransNotUsed") 
							// for Initialized Form Methods
							&& false == IsInitializedMethod(node)
							// for Implemented Methods
							&& 1 > node.SelectNodes("ImplementsCollection").Count
							// for P/Invoke
							&& false == IsPInvokeMethod(node)
							) {
							System.Xml.XmlElement MethodName = (System.Xml.XmlElement)node["Name"];
							WriteLine(@"// " + DeadLabel + @": Private Method " + MethodName.InnerText);
							isDead = true;
							WriteLine("");
						}
					}
					ProcessUnreachableCode(node);

					VisitAttributeCollection(node);

                    // Finalize becomes a destructor "~TypeName()", and any statement line whose
                    // whole text is Finalize is removed from the body.
                    if (@"Finalize" == node["Name"].InnerText) {
						Touch(node, @"Name|ParameterCollection");
						Write(@"~");
						Visit(node, "../../Name");
						InsertGenerics(node);
						Write(@"()");
                        
						InsertGenericConstraints(node);
                        
						if((node.SelectNodes("descendant::StatementLine").Count > 0))
						{
							System.Xml.XmlNodeList statementLine = node.SelectNodes("descendant::StatementLine");
							foreach(System.Xml.XmlNode finalizeLine in statementLine)
							{
								if((finalizeLine.InnerText == "Finalize") && (finalizeLine.ParentNode != null))
								{
									finalizeLine.ParentNode.RemoveChild(finalizeLine);
								}
							}
						}
						
					} else {
						if (null == node.SelectSingleNode("ancestor::InterfaceTypeDeclaration")) {
							VisitAlt(node, "AccessModifier", accessLookup["Public", ""]);
						}
						Visit(node, "OtherModifier");
						// P/Invoke methods get static and extern from their own modifiers; other
						// methods are static only inside VB modules.
						if (IsPInvokeMethod(node)) {
							if(HaveModifier(node, "shared")) {
								Write("static ");
							}
							if(HaveModifier(node, "extern")) {
								Write("extern ");
							}
						}
						else if (@"ModuleTypeDeclaration" == parent.ParentNode.Name) {
							Write(@"static ");
						}
						VisitAlt(node, "Return", "void");
						Write(@" ");
                        Visit(node["Name"]);
						InsertGenerics(node);
						VisitAlt(node, "ParameterCollection", "()");
						InsertGenericConstraints(node);
					}
					// A P/Invoke method ends in ";" with no body.
					if (IsPInvokeMethod(node)) {
						Write(";");
					} else {
						if (Touch(node, "StatementCollection")) {
							Write(" ");
						}
						Indent++;
						MoveMeta(node["StatementCollection"]);
						VisitMeta(node);
						Indent--;
						Symbol methodSymbol = GetSymbolForNode(node);
						if (null != methodSymbol) {
							// AddReturnStatement runs with the method's name before the body is
							// written, so the return it adds is part of the output.
							AddReturnStatement(node, methodSymbol.Name);
						}
						// VisitCurly is given ";" as its alternative, and a newline is added when
						// it returns true.
						if(VisitCurly(node, "StatementCollection", ";")) {
							WriteLine("");
						}
					}
					Visit(node, "ImplementsCollection");
					if(isDead) {
						isDead = false;
					}
					WriteLine("");
					break;

				case "Modifier":
					Write(modifierLookup[node, Error(@"unhandled modifier: " + node.InnerText)]);
					break;

				case "ModuleTypeDeclaration":
					WriteLine("// following class was VB module");
					// A VB module becomes a sealed class carrying the StandardModule attribute
					// unless excludeVbNameSpace is set. Its members get static through their own
					// checks on the grandparent.
					if (false == excludeVbNameSpace) {
						WriteLine("[Microsoft.VisualBasic.CompilerServices.StandardModule]");
					}
					VisitAttributeCollection(node);
					Write(@"sealed ");
					VisitAlt(node, "AccessModifier", accessLookup["Public", ""]);
					Visit(node, "OtherModifier");
					VisitPre("class ", node, "Name");
					Write(" ");
					Indent++;
					MoveMeta(node["MemberCollection"]);
					VisitMeta(node);
					Indent--;
					VisitCurly(node, "MemberCollection");
					WriteLine("");
					WriteLine("");
					break;

				case "MyBase":
					Write(@"base");
					break;

				case "MyClass":
					// MyClass has no C# equivalent; this is written with an error marker.
					Write(Error(@"was MyClass") + "this");
					errorCounter[node]++;
					break;

				case "RootNamespaceDeclaration":
				case "NamespaceDeclaration":

					// The root namespace wraps the output only when it is set and the declaration
					// has members.
					bool addRootNamespaceContainer = ("RootNamespaceDeclaration" == node.Name) && node["MemberCollection"].HasChildNodes && null != rootNamespace && 0 < rootNamespace.Length;

					if (addRootNamespaceContainer) {
						Write(@"namespace " + rootNamespace);
						if (true == AddNewlineBeforeCurly) {
							WriteLine("");
						}
						WriteLine("{");
						Indent++;
					}

					Touch(node, "Namespace");
					// Each dotted part opens its own namespace, so "Namespace A.B" becomes
					// "namespace A {" followed by "namespace B {". The loop after the members
					// closes one brace per part, and the root brace closes last.
					foreach (System.Xml.XmlElement child in node.SelectNodes(@"Namespace/Child")) {
						VisitPre(@"namespace ", child, ".");
						if (true == AddNewlineBeforeCurly) {
							WriteLine("");
						}
						WriteLine("{");
						Indent++;
					}
					MoveMeta(node["MemberCollection"]);
					VisitMeta(node);
					Visit(node, "MemberCollection");
        		    

					foreach (System.Xml.XmlElement child in node.SelectNodes(@"Namespace/Child")) {
						Touch(child);
						Indent--;
						WriteLine("} ");
					}

					if (addRootNamespaceContainer) {
						Indent--;
						WriteLine("} ");
					}
					break;

				case "NewLine":
					WriteLine("");
					break;

				case "ObjectToTryCast":
					Visit(node, "*");
					break;

				case "OnErrorGoToStatement":
					Write(ErrorStart("NOT IMPLEMENTED: On Error GoTo"));
					errorCounter[node]++;
					Visit(node, "Name");
					Write(@" ");
					break;
                
				case "OnErrorResumeNextStatement":
					Write(ErrorStart("NOT IMPLEMENTED: On Error Resume Next"));
					errorCounter[node]++;
					break;

				case "OpeningComment":
					if (true == IncludeSourceComments) {
						Write("// " + node.InnerText);
						WriteLine("");
					}
					break;

				case "OperatorOverLoadDeclaration":
					string operatorType = node["Name"].Attributes["Operator"].Value;
					// These operators have no C# form. The declaration is preceded by an error
					// line and its header is commented out, and isNotSupported stays set until the
					// end of this case.
					if ((operatorType == "CType") || (operatorType == "IsTrue") || (operatorType == "IsFalse") || (operatorType == "Exponent") || (operatorType == "Like")) {
						WriteLine(string.Format("//TRANSERROR: {0} is not supported in c#", operatorType));
						Write("// ");
						isNotSupported = true;
					}

					ProcessUnreachableCode(node);

					// An operator with no Return statement gets a "return null;" line appended,
					// which is written after the body by the Visit of VerbatimLine below.
					if(node.SelectNodes("descendant::ReturnStatement").Count == 0)
					{
						System.Xml.XmlElement returnNode = NewXmlElement("VerbatimLine");
						returnNode.InnerText = "return null;";
						if(null != node.LastChild)
						{
							node.InsertAfter(returnNode, node.LastChild);
						}
						else
						{
							node.AppendChild(returnNode);
						}
					}
					// Shadows is removed from the modifiers and recorded as an attribute. Like a
					// ConversionType, it only produces a warning line.
					if(null != node["OtherModifier"])
					{
						System.Xml.XmlNodeList otherModifier = node.SelectNodes("OtherModifier");
						foreach(System.Xml.XmlElement comp in otherModifier)
						{
							if(comp.InnerText == "Shadows")
							{
								node.RemoveChild(comp);
								node.SetAttribute("IsShadows", "true");
								break;
							}
						}
					}
					if(null != node["ConversionType"] || node.HasAttribute("IsShadows"))
					{
						string conversionType = "Shadows";
						if(null != node["ConversionType"])
						{
							conversionType = node["ConversionType"].InnerText;
						}
						WriteLine(string.Format("//TRANSWARNING: {0} is not supported in C#", conversionType));
						warningCounter[node]++;
					}
					VisitAttributeCollection(node);
					if(null == node.SelectSingleNode("ancestor::InterfaceTypeDeclaration"))
						VisitAlt(node, "AccessModifier", accessLookup["Public", ""]);
					Visit(node, "OtherModifier");
					VisitAlt(node, "Return", "void");
					Write(@" ");
					Write("operator ");
					if(null != node["Name"])
					Write( operatorLookup[node["Name"].Attributes["Operator"], node["Name"].Attributes["Operator"].Value] );
					VisitAlt(node, "ParameterCollection", "()");
					if (Touch(node, "StatementCollection")) {
						Write(" ");
					}
					if (IsProfessional && AddNewlineBeforeCurly) {
						WriteLine("");
					}
					WriteLine("{");
					Indent++;
					Visit(node, "StatementCollection");
					Visit(node, "VerbatimLine");
					Indent--;
					WriteLine("}");
					if(isNotSupported) {
						isNotSupported = false;
					}
					WriteLine("");
					break;

				case "OptionDirective":
					Write(InfoStart("Option"));
					Visit(node, "Option");
					Write(" ");
					Visit(node, "Setting");
					WriteLine("");
					break;

				case "OtherModifier":
					Write(modifierLookup[node, Error(@"unknown modifier: " + node.InnerText)]);
				    break;
			
				case "Parameter":

					// out is special in VB
					bool isOut = false;
					// "<Out()> ByRef x" becomes "out x": the Out attribute and the ByRef modifier
					// are both removed, so the modifier lookup does not also write its ByRef form.
					System.Xml.XmlNode attributeNode = node.SelectSingleNode("AttributeCollection/Attribute/TypeName/Child[.=\"Out\"]");
					if (null != attributeNode) {
						isOut = true;
						System.Xml.XmlNode collectionNode = node["AttributeCollection"];
						System.Xml.XmlNode attributeToRemove = attributeNode.ParentNode.ParentNode;
						collectionNode.RemoveChild(attributeToRemove);
						System.Xml.XmlNode byrefNode = node.SelectSingleNode("Modifier[.=\"ByRef\"]");
						if (null != byrefNode) {
							node.RemoveChild(byrefNode);
						}
					}
					VisitAttributeCollection(node);
					
					Visit(node, "Modifier");
					if (isOut) {
						Write( "out ");
					}
					VisitPost(node, "TypeName|ArrayType", " ");
					InsertGenerics(node);
					InsertGenericConstraints(node);
					Visit(node["Name"]);
					// An Optional parameter's default value is reported through VisitError and
					// counted.
					if(null != node["Value"]) {
						VisitError(@"default parameter value: ", node, "Value", null, null, null);
						errorCounter[node, "default Value"]++;
					}
					break;

				case "ParameterCollection":
					VisitParentheses(node, "*");
					break;

				case "ParenthesizedExpression":
					VisitParentheses(node, "*");
					break;

				case "PropertyDeclaration":
					if(IsProfessional && CommentDeadPrivateFields && false == HasReference(node)
					   && 1 > node.SelectNodes("ImplementsCollection").Count) {
						System.Xml.XmlElement propName = (System.Xml.XmlElement)node["Name"];
						WriteLine( @"// " + DeadLabel + @": Private Property " + propName.InnerText);
						isDead = true;
						WriteLine("");
					}
					
					int parameterCount = 0;
					Symbol declarationSymbol = GetSymbolForNode(node);
					if(null != declarationSymbol) {
						// The property's parameter count decides whether it is an indexer. A
						// non-default property with parameters still becomes one, and gets an
						// error.
						parameterCount = declarationSymbol.FindChildren(new SearchCriteria(null, Symbol.SymbolType.Parameter)).Length;
					}
					if(false == Touch(node, "OtherModifier[.=\"Default\"]") && 0 < parameterCount) {
						Write(Error(@"non-default property converted to indexer"));
						errorCounter[node, "default"]++;
					}
					VisitAttributeCollection(node);
					if (null == node.SelectSingleNode("ancestor::InterfaceTypeDeclaration")) {
						VisitAlt(node, "AccessModifier", accessLookup["Public", ""]);
					}
					Visit(node, "OtherModifier");
					if (@"ModuleTypeDeclaration" == parent.ParentNode.Name) {
						Write(@"static ");
					}
					VisitPost(node, "ArrayType|TypeName", " ");
					InsertGenerics(node);
					Touch(node, "ParameterCollection");
					// A property with parameters is written as "this" with the VB name in a
					// warning and the parameters in square brackets.
					if ( Touch(node, "ParameterCollection/*") ) {
						Write(@"this ");
						VisitWarning(@"was ", node, "Name", null, null, null);
						VisitSquare(node, "ParameterCollection/*");
					} else {
						Visit(node["Name"]);
					}
					Write(@" ");
					Indent++;
					MoveMeta(node["MemberCollection"]);
					VisitMeta(node);
					Indent--;
					if (Touch(node, "MemberCollection")) {
						VisitCurly(node, "MemberCollection");
					} else {
						// A property with no accessors becomes an automatic property. set is left
						// out for ReadOnly and get is left out for WriteOnly.
						Write("{ ");
						if (false == Touch(node, "OtherModifier[.=\"ReadOnly\" ]")) {
							Write("set; ");
						}
						if (false == Touch(node, "OtherModifier[.=\"WriteOnly\"]")) {
							Write("get; ");
						}
						Write("}");
					}
					Visit(node, "ImplementsCollection");
					if(isDead) {
						isDead = false;
					}
					WriteLine("");
					break;

				case "RaiseEventStatement":
					string eventName = node["Event"].InnerText;
					// RaiseEvent statement for Custom Event
					if ((NodeResolvers.CustomEventResolver.CustomEventHash.ContainsValue(eventName))
					    && (NodeResolvers.CustomEventResolver.CustomEventHash.ContainsKey(eventName + className))) {
						WriteLine("/* TRANSINFO: RaiseEvent statement for Custom Event*/");
						Write("TransCustomRaiseEvent_" + eventName);
					} else {
						Write("if ( null != ");
						Visit(node, "Event");
						Write(" ) ");
						Visit(node, "Event");
					}
					Visit(node, "ArgumentCollection");
					Write("; ");
					break;

				case "RaiseEventDeclaration":
					if (null != node.ParentNode) {
				    	string tempName = "TransCustomRaiseEvent_" + node.ParentNode["Name"].InnerText;
						Write("public void "+tempName);
				    	Visit(node, "ParameterCollection");
						
						if (IsProfessional && AddNewlineBeforeCurly) {
							WriteLine("");
						}
						WriteLine("{ ");
						Indent++;
						Visit(node, "StatementCollection");
						Indent--;
						WriteLine("} ");
					}
					break;

				case "RankListCount":
					// A rank count n gives n-1 commas, so 2 becomes "[,]".
					Write( @"[" + "".PadRight(Convert.ToInt16(node.InnerText) - 1, ',') + @"]" );
					break;

				case "RedimClause":
					string collectionName = null;
					System.Xml.XmlNode collectionExpressionNode = node["Expression"].FirstChild;
					Symbol ReDimCollectionSymbol = GetSymbolForNode(collectionExpressionNode);
					if (null != ReDimCollectionSymbol){
						collectionName = AdjustQualifiedName(collectionExpressionNode, ReDimCollectionSymbol.UnderlyingType);
					}
					if ((null == collectionName) || (@"" == collectionName)) {
						collectionName = Error(@"set type for ReDim") + @"Object";
						errorCounter[node, "ReDimStatement - set type"]++;
					}
					// Bounds are raised by one as in CreationExpression, so "ReDim a(9)" becomes
					// "a = new T[10];". TrimArrayInfoFromTypeName strips the array part from the
					// element type name.
					foreach (System.Xml.XmlNode bound in node.SelectNodes("ArgumentCollection/Argument/Value")) {
						// upper bounds become element counts, as in CreationExpression
						System.Xml.XmlNode literal = bound.SelectSingleNode("IntegralLiteral/LiteralValue");
						int upper;
						if ((null != literal) && int.TryParse(literal.InnerText, out upper)) {
							literal.InnerText = (upper + 1).ToString();
						} else {
							bound.AppendChild(NewXmlElement("Verbatim", @" + 1"));
						}
					}
					if ("ReDimStatement" == parent.Name) {
						Visit(node, "Expression");
						Write(@" = new " + TrimArrayInfoFromTypeName(collectionName));
						Visit(node, "ArgumentCollection");
						Write("; ");
						if(null != node.NextSibling) {
							WriteLine("");
						}
					} else if ("ReDimPreserveStatement" == parent.Name) {
						WriteLine(WarningStart("was ReDim Preserve - check"));
						WriteLine("// create temp variable for copying values ");
						// ReDim Preserve creates a new array under a fresh temporary name, copies
						// the smaller of the two lengths from the old array and then assigns the
						// new array back.
						temp = TempPrefix + TempCount++;

						System.Xml.XmlElement reDimArgumentNode = node["ArgumentCollection"];
						int argmumentCount = reDimArgumentNode.SelectNodes("Argument").Count - 1;
						if (0 > argmumentCount) {
							argmumentCount = 0;
						}
						Write(collectionName + @" " + temp + @" = new " + TrimArrayInfoFromTypeName(collectionName));
						Visit(node, "ArgumentCollection");
							WriteLine("; ");
						Write(@"System.Array.Copy( ");
						Visit(node, "Expression");
						Write( @", " + temp + @", Math.Min( ");
						Visit(node, "Expression");
						WriteLine( @".Length, " + temp + @".Length ) ); ");
						Visit(node, "Expression");
						Write(@" = " + temp + @"; "); 
					}
					break;

				case "RemoveHandlerDeclaration":
					Write(@"remove");
					isCustomEvent = true;
					if (IsProfessional && AddNewlineBeforeCurly) {
						WriteLine("");
					}
					WriteLine("{ ");
					Indent++;
					InsertDefaultDelegate(node);
					Visit(node, "StatementCollection");
					Indent--;
					WriteLine("} ");
					isCustomEvent = false;
					break;

				case "ResumeStatement":
					Write(ErrorStart(@"NOT IMPLEMENTED: Resume"));
					errorCounter[node]++;
					Visit(node, "*");
					break;

				case "ResumeNextStatement":
					Write(ErrorStart(@"NOT IMPLEMENTED: Resume Next"));
					errorCounter[node]++;
					break;

				case "Return":
					// Attributes on a return type are reported through VisitWarning and counted.
					if(VisitWarning(null, node, "AttributeCollection", null, null, null)) {
						warningCounter[node, "AttributeCollection"]++;
					}
					Visit(node, "ArrayType|TypeName");
					InsertGenerics(node);
					break;

				// return statements evaluate an expression
				case "ReturnStatement":
					Write(@"return ");
                    bool shouldVisitChildren = true;
					// "Return Nothing" in a function whose return type has a non-empty default
					// value writes that default. Generic return types write null.
					if(node.FirstChild!= null && node.FirstChild.Name == "LiteralNothing")
                    {
                        Symbol returnTypeSymbol = GetReturnTypeSymbol(node);
                        string defaultValue = GetDefaultValue(returnTypeSymbol);
						if (defaultValue != null && defaultValue != "") {
                            if (returnTypeSymbol.IsGeneric) {
                                Write("null");
                                shouldVisitChildren = false;
                            }
                            else {
                                Write(defaultValue);
                                shouldVisitChildren = false;
                            }
						}
                    }
					
                    if (shouldVisitChildren) {
						Visit(node, "*");
					}
					Write(@"; ");
					break;

				case "SelectStatement":

					// The descendant search decides the form. With no Is-comparison or range
					// clauses a C# switch is written. Otherwise a typed selectVal local is
					// declared from the condition and the clauses become an if-chain.
					System.Xml.XmlNodeList nonSimpleCaseNodes = node.SelectNodes(".//CaseExpressionCompare|.//CaseExpressionRange");
					if (0 == nonSimpleCaseNodes.Count) {

						node.SetAttribute("UseSwitch", "true");

						Write(@"switch ");
						VisitParentheses(node, "Condition");
						Write(@" ");
										
						if (AddNewlineBeforeCurly) {
							WriteLine("");
						}
						WriteLine("{");
						Indent++;

						SetAttributeForRepeaingCaseLocalVariable(node);
						Visit(node, "CaseClause");
						Visit(node, "CaseElseClause");

						Indent--;
						WriteLine("}");
					} else {
						// coerce any selectVal into discrete variable
						temp = null;
						System.Xml.XmlNode conditionNode = node["Condition"].FirstChild;
						Symbol localSelectSymbol = GetSymbolForNode(node["Condition"].FirstChild);
						if (null != localSelectSymbol) {
							temp = AdjustQualifiedName(conditionNode, localSelectSymbol.UnderlyingType);
						}
						// When the condition's type cannot be found, selectVal is declared as
						// Object with an error; otherwise a warning asks for its type and name to
						// be checked.
						if ((null == temp) || (@"" == temp)) {
							WriteLine(ErrorStart(@"fix selectVal type/name in Select"));
							errorCounter[node, "selectVal type and name"]++;
							temp = @"Object";
						} else {
							WriteLine(WarningStart(@"check selectVal type/name in Select"));
							warningCounter[node, "selectVal type and name"]++;
						}
						Write(temp + @" selectVal = ");
						Visit(node, "Condition");
						WriteLine("; ");

						Visit(node, "CaseClause");
						Visit(node, "CaseElseClause");
					}
					break;

				case "SetDeclaration":

					ProcessUnreachableCode(node);

					VisitAttributeCollection(node);
					Visit(node["AccessModifier"]);
					Write("set");
					Touch(node, "ParameterCollection");
					Write(@" ");

					Indent++;

					// handle Property setter's use of "Value" if it appears in the property body
					Symbol setTypeOwner = GetSymbolForNode(node);
					System.Xml.XmlElement setStatements = node["StatementCollection"];
					if (null != setTypeOwner) {
						Symbol[] SetChildren = setTypeOwner.FindChildren(new SearchCriteria(null, Symbol.SymbolType.Parameter));
						if (0 < SetChildren.Length) {
							Symbol setChild = SetChildren[SetChildren.Length - 1];
							System.Xml.XmlNodeList setProperties = setStatements.SelectNodes(@"descendant::InvocationTargetExpression[@SymbolId='" + setChild.Id + @"']/Child[.='" + setChild.Name + @"']");


							foreach (System.Xml.XmlNode setStatement in setProperties) {
								setStatement.InnerText = "value";
								((System.Xml.XmlElement)setStatement).SetAttribute("NameOverride", "true");
							}
						}
					}
					MoveMeta(setStatements);
					VisitMeta(node);
					Indent--;
					VisitCurly(node, "StatementCollection");
					WriteLine("");
					break;

				case "SimpleType":
					// Type names missing from typeLookup are written as they appear.
					Write(typeLookup[node, node.InnerText]);
					break;

				case "StartRegionDirective":
					Write(@"#region ");
					VisitPost(node, "Name", " ");
					break;

				case "StatementLine":

					// Statement lines marked IsMyObject go through CheckMyObject before their
					// contents are written; each line ends with a newline.
					if(node.HasAttribute("IsMyObject")) {
						this.CheckMyObject(node);
					}
					Visit(node, "*");
					WriteLine("");
					break;

				case "StopStatement":
					Write(Error("NOT IMPLEMENTED: Stop "));
					errorCounter[node]++;
					break;

				case "StringLiteral":
					Write(ScrubStringLiteral(node.InnerText));
					break;

				case "StructTypeDeclaration":
					VisitAttributeCollection(node);
					VisitAlt(node, "AccessModifier", accessLookup["Public", ""]);
					
					AddAttributeForPartail(node);
			    
					Visit(node, "OtherModifier");

					if(node.HasAttribute("ISPartial")) {
			    		Write(@"partial ");
					}
			    	
					Write(@"struct ");
				
					Visit(node["Name"]);

					Write(" ");

					InsertGenerics(node);
					InsertGenericConstraints(node);
					Indent++;
					MoveMeta(node["MemberCollection"]);
					VisitMeta(node);
					VisitPre(": ", node, "InterfaceImplementsCollection");
					Indent--;
					VisitCurly(node, "MemberCollection");
					WriteLine("");
					WriteLine("");
					break;

				case "SymbolTable":
					// The symbol table's children are touched but never written here.
					Touch(node, "*");
					break;

				case "SynchronizationStatement":
					Write("lock ");
					VisitParentheses(node, "LockObject");
					Write(" ");
					VisitCurly(node, "StatementCollection");
					break;

				case "ThrowExceptionStatement":
					Write(@"throw ");
					Visit(node, "*");
					Write(@"; ");
					break;

				// add nested block for TryClause
				case "TryCatchFinallyStatement":
					Write( @"try " );
					// The Try body is written in braces, followed by each Catch and then the
					// Finally.
					VisitCurly(node, "TryClause", (string)null);
					Visit(node, "CatchClause");
					Visit(node, "FinallyClause");
					break;

				case "TypeName":
					// When IsVS2003 is false, a leading Global part is removed and written as
					// "global::".
					if(false == IsVS2003 && node.FirstChild.InnerText == @"Global") {
						node.RemoveChild(node.FirstChild);
						Write(@"global::");
					}
					System.Xml.XmlElement typeChild = node.FirstChild as System.Xml.XmlElement;
					if (null != typeChild && @"Child" == typeChild.Name) { 
						Symbol typeSymbol = GetSymbolForNode(typeChild);
						// A type whose first part resolves to a namespace, or a nested type whose
						// parent type passes IsTypeSymbolInImportList, is written by its full
						// name.
						if (null != typeSymbol && 0 < (((int)typeSymbol.Type) & ((int)Symbol.SymbolType.NamespaceDeclaration))
						    && typeSymbol.Name != typeSymbol.FullName) {
                            typeChild.InnerText = typeSymbol.FullName;
                        }
                        else {
							typeSymbol = GetSymbolForNode(node);
							if (null != typeSymbol 
								&& null != typeSymbol.Parent 
								&& 0 < (((int)typeSymbol.Parent.Type) & ((int)(Symbol.SymbolType.ClassTypeDeclaration | Symbol.SymbolType.StructTypeDeclaration | Symbol.SymbolType.InterfaceTypeDeclaration | Symbol.SymbolType.EnumTypeDeclaration)))
								&& IsTypeSymbolInImportList(typeSymbol.Parent)) {
								typeChild.InnerText = typeSymbol.FullName;
							}
						}
					}
                    
					VisitFull(null, node, "Parent|Child", ".", null, null);
					// Generic arguments are siblings of the TypeName in the tree, so they are read
					// from the parent node.
					Visit(node.ParentNode["GenericList"]);
					Visit(node.ParentNode as System.Xml.XmlElement, "GenericType");
					Visit(node, "ArrayType|SimpleType");
					break;

				case "TypeOfIsExpression":
					// TypeOf x Is T becomes "x is T".
					Visit(node, "Object");
					Write(@" is ");
					Visit(node, "ArrayType|TypeName");
					break;

				case "UnaryOperatorExpression":
					// Not is followed by parentheses so the whole operand stays grouped under the
					// looked-up operator.
					bool needsParentheses = @"not" == node.GetAttribute("Operator").ToLower();
					Write(operatorLookup[node.Attributes["Operator"], Error(@"unknown operator: " + node.InnerText)]);
					if (needsParentheses) {
						Write("( ");
					}
					Visit(node, "*");
					if (needsParentheses) {
						Write(" )");
					}
					break;

				case "Until":
					Write( " ! " );
					VisitParentheses(node, "*");
					break;

				case "UsingStatementBlock":
					// When IsVS2003 is set, nothing is written for the Using block.
					if(IsVS2003) {
						break;
					}
					Write("using ");

					// With more than one declarator, the block and each declarator are marked
					// UsingBlock so the Declarator case writes the using separators.
					if(1 < node.SelectNodes("Declarator").Count) {
						node.SetAttribute("UsingBlock", "true");
						foreach(System.Xml.XmlElement declarator in node.SelectNodes("Declarator")) {
							declarator.SetAttribute("UsingBlock", "true");
						}
					}
					VisitParentheses(node, "Declarator");
					VisitCurly(node, "StatementCollection");
					WriteLine("");
					break;

				case "VariableDeclaration":
					this.CheckMyObject(node);
					Visit(node, "Declarator|GroupTypeNameOverride");
					Visit(node, "ClosingComment");
					WriteLine("");
					break;

				case "Verbatim":
					// use this if need to refer to items actual in AST tree
					if (node.HasAttribute("VBEquivalent") && node.GetAttribute("VBEquivalent") == "true") {
						Write(" /* TRANSINFO: .NET Equivalent of Microsoft.VisualBasic NameSpace */ ");
						this.CorrectAvoidVBNameSpaceStatement(node);
					} else {
						Write(node.InnerText);
					}
					break;

				case "VerbatimError":
					Write(Error(node.InnerText));
					break;

				case "VerbatimInfo":
					Write(Info(node.InnerText));
					break;

				case "VerbatimWarning":
					Write(Warning(node.InnerText));
					break;

				// used mainly to embed C# comments and new lines
				case "VerbatimLine":
					WriteLine(node.InnerText);
					break;

				case "VerbatimLineError":
					WriteLine(ErrorStart(node.InnerText));
					break;

				case "VerbatimLineInfo":
					WriteLine(InfoStart(node.InnerText));
					break;

				case "VerbatimLineWarning":
					WriteLine(WarningStart(node.InnerText));
					break;

				case "WhileLoopStatement":
					Write("while ");
					VisitParentheses(node, "Condition");
					Write(" ");
					VisitCurly(node, "StatementCollection");
					break;

				case "WithEvents":
					Write(Info("WithEvents"));
					break;

				case "WithStatement":
					// The Prefix is visited first. It declares the temporary the With body uses
					// and stores its name on the Prefix node, which the Parent case reads when it
					// meets ".member" references.
					Visit(node, "Prefix");
					WriteLine("");
					Visit(node, "OpeningComment");
					if (node.SelectSingleNode("OpeningComment") != null) {
						// A newline follows an opening comment so the body does not continue on
						// the comment's line.
						WriteLine("");//if there is a comment, add a newline like in C# other-wise comment and code will be appended without new line
					}                    
					Visit(node, "StatementCollection");
					Visit(node, "ClosingComment");
					break;

				case "Child":
				case "Name":
				case "OperatorName":
					// Identifiers are passed through ScrubIdentifier before they are written.
					Write(ScrubIdentifier(node));
					break;

                case "Alias":
				case "Charset":
				case "Day":
				case "Hour":
				case "Library":
				case "LiteralSign":
				case "LiteralValue":
				case "Minute":
				case "Month":
				case "Option":
				case "Second":
				case "Setting":
				case "Year":
					// These leaf elements are written exactly as their text appears.
					Write(node.InnerText);
					break;

				// internal nodes of the abstract syntax tree
				case "#document":
				case "AssignFrom":
				case "AssignTo":
				case "Condition":
				case "Counter":
				case "EventHandler":
				case "Expression":
				case "FinalValue":
				case "GlobalAttribute":
				case "GlobalAttributeStatementCollection":
				case "ImportsDirectiveCollection":
				case "IncrementValue":
				case "ClassInherits":
				case "InitialValue":
				case "Length":
				case "LoadInto":
				case "LockObject":
				case "Max":
				case "Min":
                case "Object":
				case "ObjectToCast":
				case "OptionDirectiveCollection":
				case "ReadFrom":
				case "ReDimStatement":
				case "ReDimPreserveStatement":
				case "Reference":
				case "Replacement":
				case "SourceFile":
				case "Start":
				case "StatementCollection":
				case "Target":
				case "TryClause":
				case "Value":
				case "VariableInitializer":
				case "While":
	            	// These structural elements write nothing themselves and only visit their
	            	// children in order.
	            	Visit(node, "*");
					break;

				case "Parent":
					// An empty Parent is the leading dot inside a With body. The search climbs to
					// the nearest WithStatement and reads TempVariable from its first child. A dot
					// inside a With's own Prefix climbs two extra levels, so it refers to the
					// enclosing With.
					if (node.InnerXml == "") {
						string tempVariable = null;
						System.Xml.XmlNode check = node;
						System.Xml.XmlElement parentValue = null;
						while(null == tempVariable && null != check) {
							if(@"Prefix" == check.Name) {
								check = check.ParentNode.ParentNode;
							}
							if(@"WithStatement" == check.Name) {
								parentValue = check.FirstChild as System.Xml.XmlElement;
								if(null == parentValue) {
									break;
								}
								tempVariable = parentValue.GetAttribute("TempVariable").ToString();
								break;
							}
							check = check.ParentNode;
						}
						if(null == tempVariable) {
							break;
						} else if (0 < tempVariable.Length) {
							Write(tempVariable);
							break;
						} else {
							Visit(parentValue, "*");
							break;
						}
					}
					Visit(node, "*");
					break;

                case "Prefix":
                    Symbol variableSymbol = GetSymbolForNode(node.FirstChild);
                    if(null != variableSymbol) {
						string localVariable = "";
						// Fields are used directly. Any other expression is copied once into a
						// fresh temporary of its type, as in "T tmp = expr;". The name, or an
						// empty string for fields, is stored for the Parent case.
						if (0 < ((int)variableSymbol.Type & (int)Symbol.SymbolType.FieldDeclaration)) {
							// don't use a temporary variable if we don't have to
							localVariable = "";
						} else {
							localVariable = TempPrefix + TempCount++;
							Write( "{0} {1} = ", variableSymbol.UnderlyingType.FullName, localVariable );
							Visit(node, "*");
							Write(";");
						}
						node.SetAttribute("TempVariable", localVariable);
					}
        	        break;

				default:
					// An unknown element name writes an error line, is counted, has its raw XML
					// passed to VisitXml and its children touched, and makes Visit return false.
					WriteLine( Error(node.Name) );
					errorCounter[node]++;
					VisitXml(node, @".");
        	        Touch(node, "*");
					result = false;
					break;
			}
			if (UseUnTouchedCounts) {
				// The diagnostic line gives the number of children without a Touched attribute,
				// the number with one, and the total, such as "// Name: 1 2 3".
				WriteLine("// " + node.Name + ": " + node.SelectNodes("*[not(@Touched)]").Count + " " + node.SelectNodes("*/@Touched").Count + " " + node.SelectNodes("*").Count);
			}

			} catch (System.Exception ex) {
				// The exception's message and stack trace are logged when a result log exists. The
				// method then returns normally with result unchanged.
				if (null != this.result) {
					string message = " Visit Method Error ( XML To C# ) \r\n" + ex.Message + "\r\n" + ex.StackTrace;
					this.result.AddLogEntry(Common.LevelEnum.Error, message);
				}
			}
			return result;
		}
	}
}

/*
 * Walks the parse XML depth-first and labels nodes with the symbols they refer to. Each node whose
 * name matches an entry in the static resolver table is passed to that resolver. The resolver
 * returns a symbol and can make it the scope for the node's children. The result is stored on the
 * node as SymbolId and SymbolFullName attributes, and usage counts of methods, properties and
 * fields are kept in step with those attributes. Nodes that already carry a SymbolId, or are
 * marked unknown, are not resolved again, but their children still are. The static helpers shared
 * by the resolvers search enclosing scopes, default members and imports, resolve dotted type
 * names, and read, add or replace the attributes.
 */
namespace VBTranslator.NodeResolvers
{
	using System;
	using System.Collections;
	using System.Xml;

	using VBTranslator;
	using Common;

	public class NodeResolver
	{
		private const string SYMBOL_ID_ATTRIBUTE = "SymbolId";
		private const string SYMBOL_FULL_NAME_ATTRIBUTE = "SymbolFullName";

		/// <summary>
		/// Set by ResolveAll and shared by every resolver; ResolveNode uses it to log exceptions
		/// from child nodes, and skips logging while it is null.
		/// </summary>
		private static Common.IntermediateResult result = null;
		/// <summary>
		/// A node is matched by exact name in table order, and the first match wins.
		/// ModuleTypeDeclaration and DelegateTypeDeclaration are searched as Class, and the four
		/// custom-event and operator-style declarations are searched as Method.
		/// </summary>
		private static NodeResolver[] nodeResolvers = new NodeResolver[]
		    {
				new DeclaratorResolver("Declarator"),
				new DeclaratorResolver("LoopDeclarator"),
				new DeclaratorResolver("Exception"),
				new TypeDeclarationResolver("ClassTypeDeclaration", Symbol.SymbolType.Class),
				new TypeDeclarationResolver("ModuleTypeDeclaration", Symbol.SymbolType.Class),
				new TypeDeclarationResolver("DelegateTypeDeclaration", Symbol.SymbolType.Class),
				new TypeDeclarationResolver("EnumTypeDeclaration", Symbol.SymbolType.Enum),
				new TypeDeclarationResolver("StructTypeDeclaration", Symbol.SymbolType.Struct),
				new TypeDeclarationResolver("InterfaceTypeDeclaration", Symbol.SymbolType.Interface),
				new TypeNameResolver(),
				new NamespaceDeclarationResolver(),
				new MemberDeclarationResolver("ConstructorDeclaration", Symbol.SymbolType.Constructor),
				new MemberDeclarationResolver("MethodDeclaration", Symbol.SymbolType.Method),				
				new MemberDeclarationResolver("OperatorOverLoadDeclaration", Symbol.SymbolType.Method),
				new MemberDeclarationResolver("ExternalMethodDeclaration", Symbol.SymbolType.Method),				
				new MemberDeclarationResolver("PropertyDeclaration", Symbol.SymbolType.Property),
				new GetOrSetDeclarationResolver("GetDeclaration"),
				new GetOrSetDeclarationResolver("SetDeclaration"),
				new CreationExpressionResolver(),
				new GetTypeExpressionResolver(),
				new SelfExpressionResolver("MeExpression"),
				new SelfExpressionResolver("MyClass"),
				new SelfExpressionResolver("MyBase"),
				new DelegateArgumentExpressionResolver(),
				new CastExpressionResolver(),
				new HandledEventResolver(),
				new ImportResolver(),
				new ExpressionResolver("UnaryOperatorExpression"),
				new ExpressionResolver("ParenthesizedExpression"),
				new TargetExpressionResolver("InvocationTargetExpression"),
				new TargetExpressionResolver("EventExpression"),
				new SimpleTypeResolver(),
				new IndexOrInvocationExpressionResolver(),
				new DictionaryAccessExpressionResolver(),
				new IsExpressionResolver("IsExpression"),
				new IsExpressionResolver("IsNotExpression"),
				new IsExpressionResolver("TypeOfIsExpression"),
				new WithStatementResolver(),
				new StatementBlockResolver("ForStatement"),
				new StatementBlockResolver("ForEachStatement"),
				new StatementBlockResolver("IfBlockStatement"),
				new StatementBlockResolver("SynchronizationStatement"),
				new StatementBlockResolver("CaseClause"),
				new StatementBlockResolver("DoLoopEvaluateFirstStatement"),
				new StatementBlockResolver("DoLoopEvaluateLastStatement"),
				new StatementBlockResolver("DoLoopInfiniteStatement"),
				new StatementBlockResolver("WhileLoopStatement"),
				new StatementBlockResolver("TryClause"),
				new StatementBlockResolver("CatchClause"),
				new StatementBlockResolver("FinallyClause"),
				new BinaryOperatorExpressionResolver(),
                new NumericLiteralResolver("IntegralLiteral", "System.Int32", 
					new NumericLiteralResolver.LiteralTypeToTypeName("S", "System.Int16"),
					new NumericLiteralResolver.LiteralTypeToTypeName("L&", "System.Int64")),
                new NumericLiteralResolver("OctalLiteral", "System.Int32", 
					new NumericLiteralResolver.LiteralTypeToTypeName("S", "System.Int16"),
					new NumericLiteralResolver.LiteralTypeToTypeName("L&", "System.Int64")),
                new NumericLiteralResolver("HexadecimalLiteral", "System.Int32", 
					new NumericLiteralResolver.LiteralTypeToTypeName("S", "System.Int16"),
					new NumericLiteralResolver.LiteralTypeToTypeName("L&", "System.Int64")),
                new NumericLiteralResolver("FloatingPointLiteral", "System.Double", 
					new NumericLiteralResolver.LiteralTypeToTypeName("F!", "System.Single"),
					new NumericLiteralResolver.LiteralTypeToTypeName("D@", "System.Decimal")),
				new FixedResolver("StringLiteral", "System.String"),
				new FixedResolver("BooleanLiteral", "System.Boolean"),
				new FixedResolver("CharacterLiteral", "System.Char"),
				new FixedResolver("DateLiteral", "System.DateTime"),
				new FixedResolver("LiteralNothing", "System.Void"),
				new CustomEventResolver("AddHandlerDeclaration", Symbol.SymbolType.Method),
				new CustomEventResolver("RemoveHandlerDeclaration", Symbol.SymbolType.Method),
				new CustomEventResolver("RaiseEventDeclaration", Symbol.SymbolType.Method)
			};

		private string nodeName = null;

		protected NodeResolver(string nodeName)
		{
			this.nodeName = nodeName;
		}

		protected string NodeName
		{
			get
			{
				return this.nodeName;
			}
		}

		/// <summary>
		/// The base version returns null. An override returns the node's symbol and may clear
		/// symbolIsNewScope, which arrives as true, to keep children in the current scope.
		/// </summary>
		protected virtual Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			return null;
		}

		/// <summary>
		/// The walk starts in the root namespace's symbol when one is given and found, otherwise at
		/// the tree root, so names inside the root namespace resolve without qualification.
		/// </summary>
		public static void ResolveAll(SymbolTree symbolTree, XmlDocument xmlDoc, Symbol[] allImports, string rootNamespace, Common.IntermediateResult baseResult)
		{
			result = baseResult;
			Symbol currentScope = symbolTree;
			if (rootNamespace != null && rootNamespace.Length > 0)
			{
				Symbol namespaceSymbol = symbolTree.ResolveFullyQualifiedName(rootNamespace);
				if (namespaceSymbol != null)
					currentScope = namespaceSymbol;
			}
			ResolveNode(currentScope, xmlDoc, allImports);
		}

		protected static Symbol ResolveNode(Symbol currentScope, XmlNode node, Symbol[] allImports)
		{
			Symbol resolvedSymbol = null;

			bool hasMarkedAttribute;
			int symbolId = GetSymbolId(node, out hasMarkedAttribute);
			bool symbolIsNewScope = false;

			bool shouldHaveResolved;
			
			// Only unlabelled nodes are resolved. This lets a resolver call ResolveNode on a
			// subtree early, for example on arguments or parameters, without the later walk
			// resolving that subtree a second time.
			if (symbolId == Symbol.UNKNOWN_SYMBOL_ID && !hasMarkedAttribute )
			{
				resolvedSymbol = ResolveSymbol(currentScope, node, allImports, out shouldHaveResolved, out symbolIsNewScope);

				if (resolvedSymbol != null) resolvedSymbol.IsUsed = true;

				// If no resolver handled this node name, nothing is written. If a resolver handled
				// it but returned null, the node is marked unknown so later passes skip it.
				AddSymbolAttributesToNode(node, resolvedSymbol, shouldHaveResolved);
			}

			// E.g. a class declaration resolves to its class symbol, and its member declarations
			// are then resolved inside that class.
			Symbol newScope = symbolIsNewScope ? resolvedSymbol : currentScope;

			foreach(XmlNode childNode in node.ChildNodes)
			{
				// An exception in one child is logged, and the remaining siblings are still
				// processed; an exception raised for this node itself goes up to the parent's
				// catch.
				try
				{
					ResolveNode(newScope, childNode, allImports);
				}
				catch (Exception e)
				{
					string diagnosticInfo = "Resolve Node Error (XML Symbol Analysis) \r\n" + e.Message + "\r\n" + e.StackTrace;
					if (result != null) result.AddLogEntry(LevelEnum.Error, diagnosticInfo);
				}
			}
						
			return resolvedSymbol;
		}

		private static Symbol ResolveSymbol(Symbol currentScope, XmlNode node, Symbol[] allImports, out bool shouldHaveResolved, out bool symbolIsNewScope)
		{
			Symbol resolvedSymbol = null;

			// Starts as true so that a resolver only has to clear it to keep the current scope.
			symbolIsNewScope = true;
			shouldHaveResolved = false;

			foreach(NodeResolver nodeResolver in nodeResolvers)
			{
				if (node.Name == nodeResolver.nodeName)
				{
					shouldHaveResolved = true;
					resolvedSymbol = nodeResolver.Resolve(currentScope, node, allImports, ref symbolIsNewScope);

					break;
				}
			}

			// A null result never becomes a scope, whatever the resolver set.
			if (resolvedSymbol == null)
				symbolIsNewScope = false;
				
			return resolvedSymbol;
		}

		/// <summary>
		/// For each child of currentScope with this name, of any kind, it looks through that
		/// child's underlying type for a member flagged IsDefault, then looks up that member's name
		/// with the given arguments. The first hit is returned, and the named child is passed back
		/// as baseSymbol. This lets a variable stand for its type's default member.
		/// </summary>
		protected static Symbol ResolveWithDefaultMember(Symbol currentScope, string name, Symbol[] arguments, out Symbol baseSymbol)
		{
			baseSymbol = null;

			Symbol[] symbols = currentScope.FindChildren(new SearchCriteria(name));
			
			foreach(Symbol symbol in symbols)
			{
				Symbol[] children = symbol.UnderlyingType.GetAllChildren();

				foreach(Symbol child in children)
				{
					MemberSymbol memberChild = child as MemberSymbol;
					if (memberChild != null && memberChild.IsDefault)
					{
						Symbol member = symbol.UnderlyingType.FindChild(new SearchCriteria(memberChild.Name, Symbol.SymbolType.All, arguments));
						if (member != null)
						{
							baseSymbol = symbol;
							return member;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Searches outward from currentScope through its parents. At each level it tries a direct
		/// child first and then a default member. Only when no enclosing scope yields anything does
		/// it ask each import. Among the import hits, it keeps the one that IsBetterMatchThanSymbol
		/// ranks above the current choice, starting from the first hit.
		/// </summary>
		protected static Symbol SearchScopesForSymbol(Symbol currentScope, SearchCriteria searchCriteria, XmlNode node, Symbol[] allImports)
		{
			Symbol child = null;
			
			while (child == null && currentScope != null)
			{
				child = currentScope.FindChild(searchCriteria);
				
				// if no such symbol yet, then consider whether there is a default member in currentScope that might be the containing symbol we are looking for.
				if (child == null)
				{
					Symbol baseSymbol;
					child = ResolveWithDefaultMember(currentScope, searchCriteria.Name, searchCriteria.Arguments, out baseSymbol);
					// BaseSymbolName is written, and the base marked used, only when a default
					// member was actually found.
					AddBaseSymbolToNode(baseSymbol, node);
				}

				if (child == null) currentScope = currentScope.Parent;
			}

			// Is the found symbol really the best possible match for our search criteria?
			if (child == null)
			{
				ArrayList foundSymbols = new ArrayList();

				for (int i = 0; i < allImports.Length; i++)
				{
					Symbol importChild = allImports[i].FindChild(searchCriteria);
					if (importChild != null) foundSymbols.Add(importChild);
				}
				
				if (foundSymbols.Count > 0)
				{
					child = foundSymbols[0] as Symbol;
					for (int i = 0; i < foundSymbols.Count; i++)
					{
						Symbol currentSymbol = foundSymbols[i] as Symbol;
						if (currentSymbol.IsBetterMatchThanSymbol(child, searchCriteria)) child = currentSymbol;
					}
				}
			}
			return child;
		}

		protected static void AddBaseSymbolToNode(Symbol baseSymbol, XmlNode node)
		{
			if (baseSymbol != null && node != null)
			{
				((XmlElement)node).SetAttribute("BaseSymbolName", baseSymbol.Name);
				baseSymbol.IsUsed = true;
			}
		}

		/// <summary>
		/// Built-in simple types are tried first. Otherwise each Child node of the TypeName is one
		/// dotted part, resolved left to right. The first part is searched through scopes and
		/// imports, and each later part only inside the previous result; once a later part fails,
		/// the result stays null. E.g. System.Collections.ArrayList finds System through scopes,
		/// then Collections inside System, then ArrayList inside Collections.
		/// </summary>
		protected static TypeSymbol ResolveType(Symbol currentScope, XmlNode typeNameNode, Symbol[] allImports)
		{
			Symbol child = null;
			
			XmlNode simpleTypeNode = typeNameNode.SelectSingleNode("SimpleType");
			child = SimpleTypeResolver.ResolveSimpleType(currentScope.GetRoot(), simpleTypeNode);

			if (child == null)
			{
				XmlNodeList nodeIds = typeNameNode.SelectNodes("Child");
				for (int i = 0; i < nodeIds.Count; i++)
				{
					XmlNode childNode = nodeIds[i];

					// A leading Global part is skipped, so the part after it (index 1) is searched
					// through scopes the way a first part would be.
					if (childNode.InnerText.ToLower() != "global")
					{
						string compoundName = childNode.InnerText + CreateArrayBrackets(childNode);
					
						// The last part of a type name used in an attribute gets the "Attribute"
						// suffix unless it already ends with it, e.g. Serializable becomes
						// SerializableAttribute.
						if (i == nodeIds.Count - 1 && 
							typeNameNode.ParentNode != null && 
							typeNameNode.ParentNode.Name == "Attribute"	&&
							!compoundName.ToLower().EndsWith("attribute"))
						{
								compoundName += "Attribute";
						}

						SearchCriteria searchCriteria = new SearchCriteria(compoundName, 
							Symbol.SymbolType.Namespace | Symbol.SymbolType.Class | 
							Symbol.SymbolType.Enum | Symbol.SymbolType.Struct | 
							Symbol.SymbolType.Interface,
							TargetExpressionResolver.ResolveArguments(currentScope.GetRoot(), childNode));

						Symbol newChild;
							
						// This tests the first sibling of the part's node, not the part itself.
						if (childNode.ParentNode.FirstChild.InnerText.ToLower() == "global" && i == 1)
						{
							// there is a "Global" in this type name, and we have found the second child.
							newChild = SearchScopesForSymbol(currentScope, searchCriteria, childNode, allImports);
							if (newChild != null)
							{
								currentScope = newChild;
								child = newChild;
							}
						}
						else if (i == 0)
						{
							// Take first child resolved.
							newChild = SearchScopesForSymbol(currentScope, searchCriteria, childNode, allImports);
							if (newChild != null)
							{
								currentScope = newChild;
								child = newChild;
							}
						}
						else 
						{
							// Only search currentScope for the next name specified.
							newChild = (child == null) ? null : currentScope.FindChild(searchCriteria);
							if (newChild == null) child = null;
							else
							{
								currentScope = newChild;
								child = newChild;
							}
						}
						 
						// Each part's own node is labelled with what that part resolved to, or
						// marked unknown when it resolved to nothing.
						if (GetSymbolId(childNode) == Symbol.UNKNOWN_SYMBOL_ID) AddSymbolAttributesToNode(childNode, newChild, true);
					}
				}
			}

			if (child != null)
			{
				// A path that ends on a namespace is not a TypeSymbol, so the caller gets null.
				return child as TypeSymbol;
			}

			return null;
		}

		/// <summary>
		/// Only the last part gets brackets, with the rank taken from the ArrayType three levels
		/// up. Each ArgumentCollection with n arguments gives "[" with n-1 commas and then "]";
		/// e.g. two bounds give "[,]". Without arguments, RankListCount sets the rank the same way;
		/// e.g. 3 gives "[,,]", and 0 or 1 gives "[]".
		/// </summary>
		protected static string CreateArrayBrackets(XmlNode childNode)
		{
			string arrayBrackets = "";
			if (childNode.NextSibling == null)
			{
				// Do not create arrayBrackets for childnodes that have more than one child.
				XmlNodeList argumentNodes = childNode.SelectNodes("../../../ArrayType/ArgumentCollection");
				if (argumentNodes.Count > 0)
				{
					foreach (XmlNode argumentNode in argumentNodes)
					{
						arrayBrackets = arrayBrackets + "[" + "".PadRight(Math.Max(0, argumentNode.ChildNodes.Count - 1), ',') + "]";
					}
				}
				else
				{
					XmlNodeList rankListCountNodes = childNode.SelectNodes("../../../ArrayType/RankListCount");
					foreach (XmlNode rankListCountNode in rankListCountNodes)
					{
						// int.Parse throws if the rank text is not a number.
						int rankListCount = int.Parse(rankListCountNode.InnerText);
						arrayBrackets = arrayBrackets + "[" + "".PadRight(Math.Max(0, rankListCount - 1), ',') + "]";
					}
				}
			}
			return arrayBrackets;
		}

		/// <summary>
		/// Walks down first children until it reaches a node with a SymbolId. Nodes marked unknown
		/// are walked past like unlabelled ones. The result is null when no such node exists.
		/// </summary>
		protected static Symbol FindSymbol(SymbolTree symbolTree, XmlNode node)
		{
			Symbol symbol = null;

			if (node != null)
			{
				int symbolId = GetSymbolId(node);
				if (symbolId != Symbol.UNKNOWN_SYMBOL_ID)
				{
					symbol = symbolTree.FindSymbolById(symbolId);
				}
				else
				{
					symbol = NodeResolver.FindSymbol(symbolTree, node.FirstChild);
				}
			}

			return symbol;
		}

		/// <summary>
		/// Replaces a node's symbol. It decrements the usage count of the old symbol, found by id
		/// through the given symbol, removes both attributes, then adds the new ones, which
		/// increments the new symbol's count.
		/// </summary>
		public static void UpdateSymbolAttributes(XmlNode node, Symbol symbol, bool shouldHaveResolved)
		{
			if (node != null && symbol != null)
			{
				UpdateSymbolUsageCount(symbol.FindSymbolById(GetSymbolId(node)), false);
				node.Attributes.RemoveNamedItem(SYMBOL_ID_ATTRIBUTE);
				node.Attributes.RemoveNamedItem(SYMBOL_FULL_NAME_ATTRIBUTE);
				RemoveSymbolAttributesFromNode(node, symbol);

				AddSymbolAttributesToNode(node, symbol, shouldHaveResolved);
			}
		}

		/// <summary>
		/// Only methods, properties and fields carry usage counts; any other symbol, including
		/// null, is ignored.
		/// </summary>
		private static void UpdateSymbolUsageCount(Symbol symbol, bool increment)
		{
			if (symbol is MethodSymbol || symbol is PropertySymbol || symbol is FieldSymbol)
			{
				if (increment)
				{
					((MemberSymbol)symbol).IncrementUsageCount();
				}
				else
				{
					((MemberSymbol)symbol).DecrementUsageCount();
				}
			}
		}

		/// <summary>
		/// A node marked unknown gets UNKNOWN_ATTRIBUTE in both attributes. When no resolver
		/// handled the node, it gets no attributes at all.
		/// </summary>
		public static void AddSymbolAttributesToNode(XmlNode node, Symbol symbol, bool shouldHaveResolved)
		{
			if (symbol != null)
			{
				AddAttribute(node, SYMBOL_ID_ATTRIBUTE, symbol.Id.ToString());
				AddAttribute(node, SYMBOL_FULL_NAME_ATTRIBUTE, symbol.FullName);
				
				UpdateSymbolUsageCount(symbol, true);
			}
			else if (shouldHaveResolved)
			{
				AddAttribute(node, SYMBOL_ID_ATTRIBUTE, Symbol.UNKNOWN_ATTRIBUTE);
				AddAttribute(node, SYMBOL_FULL_NAME_ATTRIBUTE, Symbol.UNKNOWN_ATTRIBUTE);
			}
		}

		/// <summary>
		/// Only an unknown marker is removed; a node labelled with a real id is left as it is.
		/// </summary>
		protected static void RemoveSymbolAttributesFromNode(XmlNode node, Symbol symbol)
		{
			bool hasMarkedAttribute;
			if (node != null && GetSymbolId(node, out hasMarkedAttribute) == Symbol.UNKNOWN_SYMBOL_ID)
			{
				if (hasMarkedAttribute)
				{
					node.Attributes.RemoveNamedItem(SYMBOL_ID_ATTRIBUTE);
					node.Attributes.RemoveNamedItem(SYMBOL_FULL_NAME_ATTRIBUTE);

					UpdateSymbolUsageCount(symbol, false);
				}
			}
		}

		public static int GetSymbolId(XmlNode node)
		{			
			bool dummy;
			return GetSymbolId(node, out dummy);
		}
        
		/// <summary>
		/// Returns UNKNOWN_SYMBOL_ID both when the attribute is absent and when it is marked
		/// unknown; the out flag tells these two cases apart. int.Parse throws on any other value
		/// that is not a number.
		/// </summary>
		private static int GetSymbolId(XmlNode node, out bool isMarkedUnknown)
		{
			int symbolId = Symbol.UNKNOWN_SYMBOL_ID;

			isMarkedUnknown = false;
			
			if (node != null)
			{
				XmlAttributeCollection attributes = node.Attributes;
				
				if (attributes != null)
				{
					XmlAttribute symbolIdAttribute = (XmlAttribute)attributes.GetNamedItem(SYMBOL_ID_ATTRIBUTE);

					if (symbolIdAttribute != null)
					{
						if (symbolIdAttribute.Value == Symbol.UNKNOWN_ATTRIBUTE)
						{
							isMarkedUnknown = true;
						}
						else
						{
							symbolId = int.Parse(symbolIdAttribute.Value);
						}
					}
				}
			}

			return symbolId;
		}

		///<summary>
		/// Adds a specified attribute with the supplied value to the specified node.
		///</summary>
		///<param name="node">The node that the attribute is valid for.</param>
		///<param name="attributeName">The name of the attribute.</param>
		///<param name="attributeValue">The value of the attribute.</param>
		private static void AddAttribute(XmlNode node, string attributeName, string attributeValue)
		{
			// Find the owning document object from the current node (which may be deeply nested).
			XmlDocument document = node.OwnerDocument;

			// Creat a new attribute object.
			XmlAttribute attribute = document.CreateAttribute(attributeName);

			// Set the attribute value.
			attribute.Value = attributeValue;

			// Create the attribute in the current node.
			node.Attributes.Append(attribute);
		}

		/// <summary>
		/// Null input gives null; null entries in the list are kept as null elements of the array.
		/// </summary>
		protected static Symbol[] ConvertArrayListToSymbolArray(ArrayList arrayList)
		{
			if (arrayList == null) return null;
			return (Symbol[])(arrayList.ToArray(typeof(Symbol)));
		}
	}
}

/*
 * Resolves a declarator node to the symbol it declares. Inside a method, constructor or code block
 * it creates a LocalSymbol of the declared type and adds it to that block. Inside a type body it
 * looks up the existing field or property of that name. A generic declaration gets a
 * GenericTypeSymbol built from the resolved type arguments. When the node is marked Create, its
 * arguments are resolved first, and once the symbol is known, the id of a matching constructor on
 * the declared type is written back onto the node as ConstructorSymbolId.
 */
using System;
using System.Xml;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;

namespace VBTranslator.NodeResolvers
{
	/// <summary>
	/// Summary description for DeclaratorResolver.
	/// </summary>
	public class DeclaratorResolver : NodeResolver
	{
		public DeclaratorResolver(string nodeName) : base(nodeName)
		{
		}

		#region Resolve
		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			Symbol resolvedSymbol = null;
			bool createNewObject = false;

			// Check for "Create" new object
			XmlNode createNode = node.Attributes.GetNamedItem("Create");
			// The attribute must be exactly "true"; any other value, or no attribute, means no
			// constructor is looked up.
			if(createNode != null && createNode.Value == "true")
			{
				createNewObject = true;

				// Method will resolve arguments but not use them...
				ResolveArgumentCollection(currentScope, node, allImports);
			}

			// Resolve node into symbol
			XmlNode ID = node.SelectSingleNode("Name");
			XmlNode typeNameNode = node.SelectSingleNode("ArrayType/TypeName|TypeName");
			XmlNode genericParamNode = node.SelectSingleNode("GenericTypeDeclarator");	//catch code that declares a generic, e.g. IEnumerable(Of Integer)
			GenericTypeSymbol resolvedGenericType = null;

			if (ID != null && genericParamNode != null)
			{
				
				TypeSymbol typeSymbol = ResolveType(currentScope, typeNameNode, allImports);

				//type is generic, also resolve the generic parameters
				if (typeSymbol != null && typeSymbol.IsGenericType)
				{
					//add the generic typelist (System.Type[]) to the new symbol
					System.Type[] genericParams = ResolveGenericParameters(currentScope, genericParamNode, allImports);
					// The generic symbol combines the open type's DataType with one Type per
					// argument; e.g. IEnumerable(Of Integer) yields IEnumerable's type with a
					// one-element array.
					resolvedGenericType = new GenericTypeSymbol(currentScope, typeSymbol.DataType, genericParams);
				}


			}


			if (ID != null && typeNameNode != null)
			{
				string symbolName = ID.InnerText;
				// The generic symbol is reused when present, so the type name is not resolved a
				// second time.
				TypeSymbol typeSymbol = (resolvedGenericType != null) ? resolvedGenericType : ResolveType(currentScope, typeNameNode, allImports);

				if (typeSymbol != null)
				{
					// Method and Constructor are compared exactly, while CodeBlock and Type are
					// bit-tested as flag groups; the cast requires such scopes to implement
					// ICodeBlock.
					if (currentScope.Type == Symbol.SymbolType.Method || currentScope.Type == Symbol.SymbolType.Constructor || (currentScope.Type & Symbol.SymbolType.CodeBlock) != 0)
					{
						// Add Symbol as a local symbol to the block that it was declared in
						LocalSymbol localSymbol = new LocalSymbol(currentScope, ID.InnerText, typeSymbol);

						((ICodeBlock)currentScope).Add(localSymbol);
						resolvedSymbol = localSymbol;
					}
					else if ((currentScope.Type & Symbol.SymbolType.Type) != 0)
					{
						// A declarator in a type body names a field or property that is already in
						// the tree, so it is looked up rather than created; the result is null
						// when no field or property of that name is found.
						resolvedSymbol = currentScope.FindChild(new SearchCriteria(symbolName, Symbol.SymbolType.Field | Symbol.SymbolType.Property));
					}
				}
			}

			// Make associations
			if (resolvedSymbol != null)
			{
				// The constructor search needs the resolved symbol's UnderlyingType, so it runs
				// only after a symbol was found.
				if (createNewObject)
				{
					ResolveConstructor(currentScope, node, resolvedSymbol, false);
				}					
			}

			return resolvedSymbol;
		}

		/// <summary>
		/// Builds one Type per outermost GenericType node, since the XPath excludes nested ones;
		/// e.g. Dictionary(Of String, List(Of Integer)) gives two entries. An entry stays null when
		/// its type cannot be resolved, and the whole result is null when there is no generic node.
		/// </summary>
		private Type[] ResolveGenericParameters(Symbol currentScope, XmlNode genericTypeNode, Symbol[] allImports)
		{
			Type[] genericParams = null;
			if (genericTypeNode != null)
			{
				// Get all generic params
				XmlNodeList genericNameNodes = genericTypeNode.SelectNodes("descendant::GenericType[not(ancestor::GenericType)]");
				if (genericNameNodes != null)
				{
					genericParams = new Type[genericNameNodes.Count];

					// Resolve each generic param, note that this doesnt support a generic param array
					for (int i = 0; i < genericNameNodes.Count; i++)
					{
						XmlNode genericNode = genericNameNodes[i];

						if (genericNode.SelectNodes("TypeName").Count > 0)
						{
							XmlNode genericTypenameNode = genericNode.SelectSingleNode("TypeName/SimpleType");
							// Built-in simple types are checked against the tree root first, and
							// their runtime Type is loaded from the symbol's full name;
							// Type.GetType returns null if that name cannot be loaded.
							Symbol resolvedSymbol = SimpleTypeResolver.ResolveSimpleType(currentScope.GetRoot(), genericTypenameNode);

							if (resolvedSymbol != null)
							{
								// Its a system type
								genericParams[i] = Type.GetType(resolvedSymbol.FullName);
							}
							else
							{
								// Its a declared type, possibly called by a namespace declared in the this same file,
								// same assembly, or any anassembly referenced..
								XmlNode typeNameNode = genericNode.SelectSingleNode("ArrayType/TypeName|TypeName");
								TypeSymbol typeSymbol = ResolveType(currentScope, typeNameNode, allImports);
								genericParams[i] = (typeSymbol == null) ? null : typeSymbol.DataType;							
							}					
						}
						else if (genericNode.SelectNodes("ArrayType").Count > 0)
						{
							//its an array type (Type,)
							TypeSymbol arrayTypeSymbol = ResolveType(currentScope, genericNode.SelectSingleNode("descendant::TypeName"), allImports);
							bool isGenericParameter = true;
							if (arrayTypeSymbol != null)
								genericParams[i] = arrayTypeSymbol.CreateArrayType("[]", out isGenericParameter);
						}
					}
				}
			}
			return genericParams;
		}

		private void ResolveArgumentCollection(Symbol currentScope, XmlNode node, Symbol[] allImports)
		{
			// Find Arguments to constructor
			XmlNode argumentsNode = node.SelectSingleNode("ArgumentCollection|ArrayType/ArgumentCollection");
			if (argumentsNode != null)
			{
				ResolveNode(currentScope, argumentsNode, allImports);
			}
		}

		/// <summary>
		/// The constructor is searched by kind and argument symbols only (the name is null), on the
		/// declared symbol's UnderlyingType; Resolve always passes ignoreArgument as false.
		/// </summary>
		private void ResolveConstructor(Symbol currentScope, XmlNode node, Symbol resolvedSymbol, bool ignoreArgument)
		{
			// See if there is a constructor for this declaration
			SymbolTree symbolTree = currentScope.GetRoot();
			Symbol[] argumentSymbols = GetArgumentSymbols(symbolTree, node);
			SearchCriteria criteria = new SearchCriteria(null, Symbol.SymbolType.Constructor, argumentSymbols, ignoreArgument);
			Symbol constructorCandidate = resolvedSymbol.UnderlyingType.FindChild(criteria);

			if (constructorCandidate != null)
			{
				((XmlElement)node).SetAttribute("ConstructorSymbolId", Convert.ToString(constructorCandidate.Id));
			}
		}

		/// <summary>
		/// Only direct ArgumentCollection/Argument children are read. An argument that resolves to
		/// nothing adds a null slot only when it has no child nodes; an unresolved argument with
		/// children adds no entry, so the array can be shorter than the argument list.
		/// </summary>
		private Symbol[] GetArgumentSymbols(SymbolTree symbolTree, XmlNode declNode)
		{
			XmlNodeList argumentNodes = declNode.SelectNodes("ArgumentCollection/Argument");

			ArrayList symbols = new ArrayList();
			foreach (XmlNode argNode in argumentNodes)
			{
				Symbol argumentSymbol = FindSymbol(symbolTree, argNode);
				if (argumentSymbol == null)
				{
					if (!argNode.HasChildNodes)
					{
						symbols.Add(null);
					}
				}
				else
				{
					symbols.Add(argumentSymbol);
				}
			}
			return ConvertArrayListToSymbolArray(symbols);
		}
		#endregion
	}
}

/*
 * Resolves an object creation node in steps. It resolves the argument and array initializer
 * children first, then the created type, then the matching constructor, whose id is written onto
 * the node. If the type resolves and a delegate argument sits anywhere below the node, the
 * arguments are resolved a second time. The created type's symbol is returned, or null when no
 * type name is found or it does not resolve.
 */
namespace VBTranslator.NodeResolvers
{
	using System;
	using System.Collections;
	using System.Xml;
   
	
	public class CreationExpressionResolver : NodeResolver
	{
		public CreationExpressionResolver() : base("CreationExpression")
		{
		}
		
		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			Symbol resolvedSymbol = null;

			// resolve argumentCollection and arrayElementInitializerCollection
			// they might contain references to delegate creations.
			ResolveArgumentCollection(currentScope, node, allImports);
			
			XmlNode arrayElementInitializerCollections = node.SelectSingleNode("ArrayElementInitializerCollection");
			if (arrayElementInitializerCollections != null)
				ResolveNode(currentScope, arrayElementInitializerCollections, allImports);

			// resolve the type being created in the "new" statement
			// and then resolve the constructor.
			
			XmlNode newTypeNode = node.SelectSingleNode("TypeName|ArrayType/TypeName");
			
			// The union path matches both a plain type name and an array creation whose TypeName
			// sits under ArrayType.
			if (newTypeNode != null)
			{
				resolvedSymbol = ResolveType(currentScope, newTypeNode, allImports);

				if (resolvedSymbol != null)
				{
					// Reresolve DelegateArgumentExpression, since this kind of constructor delegates to a method. 
					// (it is possible that the method call could not be resolved to the correct overloaded method, since we did not know the type).
					XmlNode delegateNode = node.SelectSingleNode("descendant::DelegateArgumentExpression");
					if (delegateNode != null)
					{
						// The second argument pass runs only after the type is known, so it can
						// use that type when choosing among overloads.
						NodeResolver.RemoveSymbolAttributesFromNode(delegateNode, resolvedSymbol);
						ResolveArgumentCollection(currentScope, node, allImports);
					}
				}
			}

			// Constructor lookup needs the resolved type, and ignoreArgument is false so argument
			// symbols take part in the match.
			if (resolvedSymbol != null)
				ResolveConstructor(currentScope, node, resolvedSymbol, false);
            
			return resolvedSymbol;
		}

		private void ResolveArgumentCollection(Symbol currentScope, XmlNode node, Symbol[] allImports)
		{
            XmlNode argumentCollectionsNode = node.SelectSingleNode("ArgumentCollection|ArrayType/ArgumentCollection");
            if (argumentCollectionsNode != null)
				ResolveNode(currentScope, argumentCollectionsNode, allImports);
		}

		/// <summary>
		/// Searches the children of the created type's UnderlyingType for a constructor matching
		/// the argument symbols; on success its Id is stored as ConstructorSymbolId, otherwise the
		/// node is left unchanged.
		/// </summary>
		private void ResolveConstructor(Symbol currentScope, XmlNode node, Symbol resolvedSymbol, bool ignoreArgument)
		{
			SymbolTree symbolTree = currentScope.GetRoot();

			Symbol[] argumentSymbols = GetArgumentSymbols(symbolTree, node);
			
			SearchCriteria searchCriteria = new SearchCriteria(null, Symbol.SymbolType.Constructor, argumentSymbols, ignoreArgument);

			// Resolve Constructor
			Symbol resolvedConstructor = resolvedSymbol.UnderlyingType.FindChild(searchCriteria);

			if (resolvedConstructor != null)
			{
				((XmlElement)node).SetAttribute("ConstructorSymbolId", Convert.ToString(resolvedConstructor.Id));
			}
		}

		private Symbol[] GetArgumentSymbols(SymbolTree symbolTree, XmlNode creationNode)
		{
			XmlNodeList argumentNodes = creationNode.SelectNodes("ArgumentCollection/Argument");

			ArrayList argumentSymbols = new ArrayList();

			foreach (XmlNode childNode in argumentNodes)
			{
				Symbol argumentSymbol = NodeResolver.FindSymbol(symbolTree, childNode);
				
				// An unresolved argument with no child nodes still adds a null entry, keeping its
				// position; one with children but no symbol is dropped. E.g. three arguments where
				// only an empty second one fails give [s1, null, s3].
				if (argumentSymbol == null)
				{
					if (!childNode.HasChildNodes)
					{
						argumentSymbols.Add(null);
					}
				}
				else
				{
					argumentSymbols.Add(argumentSymbol);
				}
			}

			return NodeResolver.ConvertArrayListToSymbolArray(argumentSymbols);
		}
	}
}

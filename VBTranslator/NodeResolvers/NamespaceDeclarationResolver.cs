/*
 * Resolves a namespace declaration, or any dotted name passed to ResolveImport, to a symbol by
 * walking its Child parts in order.
 */
namespace VBTranslator.NodeResolvers
{
	using System;
	using System.Xml;
 
	public class NamespaceDeclarationResolver : NodeResolver
	{
		public NamespaceDeclarationResolver() : base("NamespaceDeclaration")
		{
		}
	
		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			XmlNode namespaceNode = node.SelectSingleNode("Namespace");

			if (namespaceNode != null)
			{
				return ResolveImport(currentScope, namespaceNode, allImports);
			}
			return null;
		}

		/// <summary>
		/// The first part is searched through all scopes and imports, and later parts only inside
		/// the symbol found for the previous part. A part that is missing while the scope is a
		/// namespace is added there. So A.B with neither known creates A, then B beneath it, and
		/// returns B.
		/// </summary>
		public static Symbol ResolveImport(Symbol currentScope, XmlNode node, Symbol[] allImports)
		{
			XmlNodeList childNodes = node.SelectNodes("Child");

			Symbol child = null;

			bool firstTime = true;
			foreach (XmlNode childNode in childNodes)
			{
				SearchCriteria searchCriteria = new SearchCriteria(childNode.InnerText, Symbol.SymbolType.Namespace |
					Symbol.SymbolType.Class | Symbol.SymbolType.Enum |
					Symbol.SymbolType.Struct | Symbol.SymbolType.Interface);

				if (firstTime)
				{
					// Search in all scopes.
					child = SearchScopesForSymbol(currentScope, searchCriteria, node, allImports);
					firstTime = false;
				}
				else
				{
					// Only search current scope.
					child = currentScope.FindChild(searchCriteria);
				}

				if (child == null && currentScope is NamespaceSymbol)
				{
					child = ((NamespaceSymbol)currentScope).Add(childNode.InnerText);
				}

				currentScope = child;
			}

			return child;
		}
	}		
}

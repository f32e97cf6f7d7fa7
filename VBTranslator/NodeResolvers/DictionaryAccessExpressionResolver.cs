/*
 * Resolves a dictionary access expression to the default property of the parent's type. The parent
 * expression is resolved through the inherited GetSymbolForParent, which also covers the
 * With-block case. Null is returned when the parent or a suitable default property cannot be
 * found.
 */
using System;
using System.Xml;

namespace VBTranslator.NodeResolvers
{
	/// <summary>
	/// Summary description for DictionaryAccessExpressionResolver.
	/// </summary>
	public class DictionaryAccessExpressionResolver : TargetExpressionResolver
	{
		public DictionaryAccessExpressionResolver() : base("DictionaryAccessExpression")
		{
		}

		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			XmlNode parentNode = node.SelectSingleNode("Parent");
			if (parentNode != null)
			{
				Symbol symbolForParent = GetSymbolForParent(currentScope, parentNode, allImports);
				if (symbolForParent != null)
				{
					SymbolTree symbolTree = currentScope.GetRoot();
					// The key is always typed as System.String, so the candidate properties are
					// searched with that single argument type, and the first one flagged IsDefault
					// is returned.
					Symbol[] symbolArguments = new Symbol[] {symbolTree.ResolveFullyQualifiedName("System.String")};

					// Build search criteria
					Symbol[] defaultPropertySymbols = symbolForParent.UnderlyingType.FindChildren(
						new SearchCriteria(null, Symbol.SymbolType.Property, symbolArguments));

					foreach (Symbol symbol in defaultPropertySymbols)
					{
						PropertySymbol propertySymbol = (PropertySymbol)symbol;
						if (propertySymbol.IsDefault)
						{
							return propertySymbol;
						}
					}
				}
			}
			return null;
		}
	}
}

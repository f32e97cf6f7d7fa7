/*
 * Resolves a call or index expression to the symbol of its target, and swaps an array for its
 * element type when the expression is an index. The Index attributes written into the XML record
 * which argument lists and which expressions are indexing.
 */
using System;
using System.Xml;
using System.CodeDom;
using System.CodeDom.Compiler;

namespace VBTranslator.NodeResolvers
{
	/// <summary>
	/// Summary description for IndexOrInvocationExpressionResolver.
	/// </summary>
	public class IndexOrInvocationExpressionResolver : NodeResolver
	{
		public IndexOrInvocationExpressionResolver() : base("IndexOrInvocationExpression")
		{
		}

		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			XmlNode argCollectionNode = node.SelectSingleNode("ArgumentCollection");
			
			// Resolve argument types first so we can mark the methods
			ResolveNode(currentScope, argCollectionNode, allImports);

			XmlNode expressionNode = node.SelectSingleNode("Expression");

			// Resolve first child node type to find Array type
			Symbol resolvedSymbol = ResolveNode(currentScope, expressionNode.FirstChild, allImports);

			// Find out if the resolvedSymbol is an array index to set correct attributes
			if (expressionNode.SelectSingleNode("IndexOrInvocationExpression") != null)
			{
				((XmlElement)argCollectionNode).SetAttribute("Index", "true");
			}

			if (resolvedSymbol != null && argCollectionNode != null)
			{
				// The flag can come from the nested check above or from TargetExpressionResolver,
				// which sets it when the name it resolved is an array.
				if (((XmlElement)argCollectionNode).HasAttribute("Index"))
				{
					TypeSymbol typeSymbol = resolvedSymbol.UnderlyingType as TypeSymbol;
					if (typeSymbol != null && typeSymbol.IsArray)
					{				
						((XmlElement)node).SetAttribute("Index", "true");
						// Indexing an array of Integer yields an Integer, so the element type
						// replaces the array type as the expression's type.
						resolvedSymbol = typeSymbol.ElementType;
					}
				}
			}

			return resolvedSymbol;
		}
	}
}

/*
 * Resolves a With statement by typing its Prefix expression and wrapping the result in a new
 * WithBlockSymbol scope. That scope is returned so the block's statements resolve against it.
 */
using System.Xml;

namespace VBTranslator.NodeResolvers
{
	/// <summary>
	/// WithStatementResolver converts "WithStatement" nodes into their underlying 
	/// symbol in the tree.
	/// </summary>
	public class WithStatementResolver : StatementBlockResolver
	{
		public WithStatementResolver() : base("WithStatement")
		{
		}

		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			Symbol returnSymbol = null;
			XmlNode expressionNode = node.SelectSingleNode("Prefix");

			// Only the first child of Prefix is resolved. If it fails, no block is created and
			// null is returned.
			Symbol resolvedSymbol = ResolveNode(currentScope, expressionNode.FirstChild, allImports);

			if(resolvedSymbol != null)
			{
				BlockSymbol blockSymbol = new WithBlockSymbol(currentScope, resolvedSymbol);

				// The block is attached to the enclosing scope only when that scope is not a type
				// symbol.
				if ((currentScope is TypeSymbol) == false)
				{
					AddBlockSymbolToParent(currentScope, blockSymbol);
				}

				returnSymbol = blockSymbol;
			}

			return returnSymbol;
		}
	}
}

/*
 * Walks up from the current scope through Parent links to the nearest class or struct symbol and
 * returns it, or null when the chain ends without one.
 */
namespace VBTranslator.NodeResolvers
{
	using System;
	using System.Xml;
   
	public class SelfExpressionResolver : NodeResolver
	{
		public SelfExpressionResolver(string nodeName) : base(nodeName)
		{
		}

		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			while (currentScope != null)
			{
				// Type is tested bitwise, so a scope carrying either flag stops the walk.
				if ((currentScope.Type & (Symbol.SymbolType.Class | Symbol.SymbolType.Struct)) != 0) break;
			
				currentScope = currentScope.Parent;
			}

			return currentScope;
		}
	}
}

/*
 * Resolves the node's first child and returns that symbol's UnderlyingType, or null when the child
 * does not resolve.
 */
namespace VBTranslator.NodeResolvers
{
	using System.Xml;
   
	
	public class ExpressionResolver : NodeResolver
	{
		public ExpressionResolver(string nodeName) : base(nodeName)
		{
		}

		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			Symbol child = ResolveNode(currentScope, node.FirstChild, allImports);
			if (child != null) 
				child = child.UnderlyingType;
			return child;
		}
	}
}

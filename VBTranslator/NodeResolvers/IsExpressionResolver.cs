/*
 * Resolves every child node of the expression, then always gives System.Boolean as its type,
 * whatever the operands resolved to.
 */
using System;
using System.Xml;
using System.CodeDom;
using System.CodeDom.Compiler;

namespace VBTranslator.NodeResolvers
{
	public class IsExpressionResolver : NodeResolver
	{
		public IsExpressionResolver(string nodeName) : base(nodeName)
		{
		}

		#region Is Expression Resolution
		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			// Resolve Children
			this.ResolveChildren(currentScope, node, allImports);

			return currentScope.GetRoot().ResolveFullyQualifiedName("System.Boolean");
		}

		/// <summary>
		/// ChildNodes includes every child node, not only elements, and each one is passed to
		/// ResolveNode.
		/// </summary>
		private void ResolveChildren(Symbol currentScope, XmlNode node, Symbol[] allImports)
		{
			XmlNodeList nodeList = node.ChildNodes;
			foreach (XmlNode childNode in nodeList)
			{
				ResolveNode(currentScope, childNode, allImports);
			}
		}
		#endregion
	}
}

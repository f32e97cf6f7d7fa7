/*
 * Resolves a GetTypeExpression node to the System.Type symbol from the root scope, after resolving
 * its type child, whose result is discarded.
 */
using System;
using System.Xml;

namespace VBTranslator.NodeResolvers {
	public class GetTypeExpressionResolver : NodeResolver {
		public GetTypeExpressionResolver()
			: base("GetTypeExpression") {
		}
		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope) {
			XmlNode typeNode = node.FirstChild; // TypeName or ArrayType i.e. System.String or System.String() in e.g. System.String.GetType()
			// A missing child is skipped; the result is System.Type either way.
			if (typeNode != null) {
				ResolveNode(currentScope, typeNode, allImports);
			}
			return currentScope.GetRoot().ResolveFullyQualifiedName("System.Type");
		}
	}
}

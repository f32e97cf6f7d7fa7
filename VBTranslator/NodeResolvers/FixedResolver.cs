/*
 * Resolves every node of the given name to one fixed symbol, found by its fully qualified name
 * from the root scope.
 */
using System.Xml;

namespace VBTranslator.NodeResolvers {
	public class FixedResolver : NodeResolver {

		private string fullyQualifiedName;

		public FixedResolver(string nodeName, string fullyQualifiedName)
			: base(nodeName) {
			this.fullyQualifiedName = fullyQualifiedName;
		}

		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope) {
			return currentScope.GetRoot().ResolveFullyQualifiedName(fullyQualifiedName);
		}
	}
}

/*
 * Resolves an Import node through NamespaceDeclarationResolver.ResolveImport. When an Alias child
 * is present, it adds an aliased copy of the imported namespace or type to the root scope under
 * the alias name and returns that copy.
 */
using System;
using System.Xml;

namespace VBTranslator.NodeResolvers {
	public class ImportResolver : NodeResolver {

		public ImportResolver()
			: base("Import") {
		}

		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope) {
			XmlNode importValue = node.SelectSingleNode("ImportValue");
			Symbol importSymbol = NamespaceDeclarationResolver.ResolveImport(currentScope, importValue, allImports);
			XmlNode aliasNode = node.SelectSingleNode("Alias");
			if (aliasNode != null) {
				if (importSymbol.Type == Symbol.SymbolType.Namespace) {
					NamespaceSymbol namespaceSymbol = new NamespaceSymbol((NamespaceSymbol)importSymbol, aliasNode.InnerText);
					currentScope.GetRoot().Add(namespaceSymbol);
					importSymbol = namespaceSymbol;
				}
				else if ((importSymbol.Type & (Symbol.SymbolType.Class | Symbol.SymbolType.Struct | Symbol.SymbolType.Interface | Symbol.SymbolType.Enum)) != 0) {
					TypeSymbol typeSymbol = new TypeSymbol((TypeSymbol)importSymbol, aliasNode.InnerText);
					currentScope.GetRoot().Add(typeSymbol);
					typeSymbol.Initialize();
					importSymbol = typeSymbol;
				}
				else {
					// An alias for any other kind of symbol yields null.
					importSymbol = null;
				}
			}
			return importSymbol;
		}
	}
}

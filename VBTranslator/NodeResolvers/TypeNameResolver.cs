/*
 * Resolves a TypeName node to its type symbol through the inherited ResolveType, and never treats
 * the result as a new scope.
 */
using System.Xml;
using System.CodeDom;
using System.CodeDom.Compiler;

namespace VBTranslator.NodeResolvers
{
	/// <summary>
	/// Summary description for TypeNameResolver.
	/// </summary>
	public class TypeNameResolver : NodeResolver
	{
		public TypeNameResolver() :  base("TypeName")
		{
		}

		#region "Resolve TypeName"
		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			symbolIsNewScope = false;
			return ResolveType(currentScope, node, allImports);
		}
		#endregion
	}
}

/*
 * Maps a Get or Set accessor declaration to the accessor method of the property that is the
 * current scope.
 */
using System.Xml;
using System.CodeDom;
using System.CodeDom.Compiler;

namespace VBTranslator.NodeResolvers
{
	/// <summary>
	/// Summary description for GetOrSetDeclarationResolver.
	/// </summary>
	public class GetOrSetDeclarationResolver : NodeResolver
	{
		public GetOrSetDeclarationResolver(string nodeName) : base(nodeName)
		{
		}

		#region "Get or Set Declaration Resolution"
		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			// For a property named Count, GetDeclaration looks up the method get_Count; any other
			// node name leaves the name empty.
			string name = "";

			switch (this.NodeName)
			{
				case "GetDeclaration":
					name = "get_" + currentScope.Name;
					break;
				case "SetDeclaration":
					name = "set_" + currentScope.Name;
					break;
			}
			return currentScope.FindChild(new SearchCriteria(name, Symbol.SymbolType.Method, null, true));
		}
		#endregion
	}
}

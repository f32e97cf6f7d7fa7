/*
 * Resolves a handled-event reference by walking its Child nodes as a dotted path. The first name
 * is searched for through the enclosing scopes and imports. Each later name is looked up as a
 * member of the previous symbol's underlying type.
 */
using System.Xml;

namespace VBTranslator.NodeResolvers
{
	/// <summary>
	/// HandledEventResolver converts "HandledEvent" nodes into their underlying 
	/// symbol in the tree.
	/// </summary>
	public class HandledEventResolver : NodeResolver
	{
		public HandledEventResolver() : base("HandledEvent")
		{
		}

		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			XmlNodeList childNodes = node.SelectNodes("Child");
			Symbol returnSymbol = null;
			bool firstTime = true;

			foreach(XmlNode childNode in childNodes)
			{
				SearchCriteria criteria = new SearchCriteria(childNode.InnerText);

				if (firstTime)
				{
					returnSymbol = SearchScopesForSymbol(currentScope, criteria, node, allImports); 
					firstTime = false;
				}
				else
				{
					returnSymbol = returnSymbol.UnderlyingType.FindChild( criteria );
				}

				// Stopping at the first miss keeps the next step from dereferencing null. An empty
				// or broken path returns null.
				if (returnSymbol == null) break;
			}

			symbolIsNewScope = false; // the "new scope" is declared in the statementBlock so don't add it here.
			return returnSymbol;
		}
	}
}

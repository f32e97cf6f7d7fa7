/*
 * Resolves the add, remove and raise blocks of a custom event to the matching method symbol in the
 * current scope. The method name is built from the accessor kind and the parent event's name, and
 * the parameter types form the signature searched for. Each custom event is also recorded once in
 * a static table that all instances share.
 */
namespace VBTranslator.NodeResolvers
{
	using System.Collections;
	using System.Xml;
	
	public class CustomEventResolver : NodeResolver
	{
		private Symbol.SymbolType symbolType;
		private static Hashtable customEventHash = new Hashtable();

		public CustomEventResolver(string nodeName, Symbol.SymbolType symbolType) : base(nodeName)
		{
			this.symbolType = symbolType;
		}

		public static Hashtable CustomEventHash
		{
			get
			{
				return customEventHash;
			}
		}

		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			string name = "";

			switch (NodeName)
			{
				case "AddHandlerDeclaration":
					// E.g. an event named Changed inside an AddHandler block gives the name
					// add_Changed.
					name = "add_" + node.ParentNode["Name"].InnerText;
					break;
				case "RemoveHandlerDeclaration":
					name = "remove_" + node.ParentNode["Name"].InnerText;
					break;
				case "RaiseEventDeclaration":
					name = "raise_" + node.ParentNode["Name"].InnerText;
					break;
			}

			// Save name of custom event for each type.
			if (node.ParentNode != null && node.ParentNode.Name == "CustomEventDeclaration" && !customEventHash.ContainsKey(node.ParentNode["Name"].InnerText + currentScope.FullName))
			{
                // The key joins the event name and the scope's full name, e.g. Changed and
                // Ns.Form1 give ChangedNs.Form1, so one event name in different types is stored
                // separately; the ContainsKey guard avoids a duplicate-key exception on a repeat
                // visit.
                customEventHash.Add(node.ParentNode["Name"].InnerText + currentScope.FullName, node.ParentNode["Name"].InnerText);
			}

			XmlNode parameterCollectionNode = node.SelectSingleNode("ParameterCollection");
			
			ArrayList argumentSymbols = new ArrayList();
			if (parameterCollectionNode != null)
			{
				ResolveNode(currentScope, parameterCollectionNode, allImports);
				
				XmlNodeList parameterNodes = parameterCollectionNode.SelectNodes("Parameter");
				
				SymbolTree symbolTree = currentScope.GetRoot();
				
				foreach (XmlNode childNode in parameterNodes)
				{
					XmlNode typeNode = childNode.SelectSingleNode("TypeName|ArrayType/TypeName");

					Symbol argumentSymbol = NodeResolver.FindSymbol(symbolTree, typeNode);
					// A parameter whose type cannot be found is skipped, so the searched signature
					// is shorter than the parameter list.
					if (argumentSymbol != null) argumentSymbols.Add(argumentSymbol);
				}
			}

			SearchCriteria searchCriteria = new SearchCriteria(name, symbolType, NodeResolver.ConvertArrayListToSymbolArray(argumentSymbols), false);
			
			return currentScope.FindChild(searchCriteria);
		}
	}
}

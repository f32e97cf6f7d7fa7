/*
 * Resolves a type declaration node to the child of the current scope that has the declared name
 * and the symbol type given at construction. Along the way it records every declaration marked
 * Partial in a static table keyed by the enclosing scope's full name plus the type name. The table
 * is shared by all instances and is never cleared here.
 */
using System;
using System.Xml;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;

namespace VBTranslator.NodeResolvers
{
	/// <summary>
	/// Summary description for TypeDeclarationResolver.
	/// </summary>
	public class TypeDeclarationResolver : NodeResolver
	{
		public static Hashtable PartialClassHash
		{
			get
			{
				return TypeDeclarationResolver.partialClassHash;
			}
		}

		public TypeDeclarationResolver(string nodeName, Symbol.SymbolType symbolType) : base(nodeName)
		{
			this.symbolType = symbolType;
		}

		#region Type Declaration Resolution
		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			XmlNode id = node.SelectSingleNode("Name");
			if (id != null)
			{
				XmlNodeList otherModifierNodeList = node.SelectNodes("OtherModifier");
				foreach(XmlElement otherModifier in otherModifierNodeList)
				{

					if(otherModifier.InnerText == "Partial")
					{

						// A second Partial declaration of the same type, such as Ns.Form1 seen
						// twice, is skipped so that Hashtable.Add does not throw on the duplicate
						// key.
						if(!partialClassHash.ContainsKey(currentScope.FullName+"."+id.InnerText))
						{

							partialClassHash.Add(currentScope.FullName+"."+id.InnerText, id.InnerText);

						}

					}

				}

				return currentScope.FindChild(new SearchCriteria(id.InnerText, this.symbolType));
			}
			return null;
		}
		#endregion

		#region Private Members
		private static Hashtable partialClassHash = new Hashtable();

		private Symbol.SymbolType symbolType;
		#endregion
	}
}

/*
 * Types a numeric literal from its optional type-character suffix, falling back to a default type
 * name given at construction. The constructor takes an ordered table pairing sets of suffix
 * letters with type names. The first entry whose letters appear in the LiteralType text wins, and
 * the chosen name is resolved through the root of the symbol tree.
 */
using System;
using System.Xml;
using System.CodeDom;
using System.CodeDom.Compiler;

namespace VBTranslator.NodeResolvers
{
	public class NumericLiteralResolver : NodeResolver
	{
		private string defaultTypeName;
		private LiteralTypeToTypeName[] literalTypeToTypeNames;  //combinations of literalType chars (each on a different character i.e. SI) resolving to a specific type name

		public NumericLiteralResolver(string nodeName, string defaultTypeName, params LiteralTypeToTypeName[] literalTypeToTypeNames) : base(nodeName)
		{
			this.defaultTypeName = defaultTypeName;
			this.literalTypeToTypeNames = literalTypeToTypeNames;
		}

		#region Numeric Literal Resolution
		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			string resolvedTypeName = defaultTypeName;

			// Get the node assocated with "LiteralType" (S,F,D,I)
			XmlNode literalType = node.SelectSingleNode("LiteralType");
			if (literalType != null)
			{
				string literalTypeString = literalType.InnerText;
				// The table order settles overlaps: with entries ("S", Int16) before ("I", Int32),
				// the suffix SI picks Int16.
				foreach (LiteralTypeToTypeName pair in this.literalTypeToTypeNames)
				{
					if (pair.IsMatch(literalTypeString))
					{
						resolvedTypeName = pair.typeName;
						break;
					}
				}
			}
			return currentScope.GetRoot().ResolveFullyQualifiedName(resolvedTypeName);
		}

		public struct LiteralTypeToTypeName
		{
			readonly private string literalTypes;
			public readonly string typeName;

			public LiteralTypeToTypeName(string literalTypes, string typeName)
			{
				this.literalTypes = literalTypes;
				this.typeName = typeName;
			}

			public bool IsMatch(string literalType)
			{
				// Case-insensitive, and true if any letter of literalTypes occurs anywhere in
				// literalType; for example "ui" matches the set "I".
				return (literalType.ToUpper().IndexOfAny(this.literalTypes.ToUpper().ToCharArray()) >= 0);
			}
		}
		#endregion
	}
}

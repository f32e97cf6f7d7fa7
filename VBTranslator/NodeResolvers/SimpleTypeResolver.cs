/*
 * Turns a "SimpleType" XML node into the TypeSymbol it names in the symbol tree. The node text is
 * a VB type keyword. It is mapped case-insensitively to a System type name and given any array
 * suffix, and the result is then looked up from the tree root one dotted segment at a time. An
 * unmapped keyword or a failed lookup yields null.
 */
using System;
using System.Xml;

namespace VBTranslator.NodeResolvers
{
	/// <summary>
	/// SimpleTypeResolver converts "SimpleType" nodes into their underlying 
	/// symbol in the tree.
	/// </summary>
	public class SimpleTypeResolver : NodeResolver
	{
		public SimpleTypeResolver() : base("SimpleType")
		{
		}

		/// <summary>
		/// Ignores the scope's position and the imports. The lookup always starts from the root of
		/// the tree that holds currentScope, which works because the mapping only produces fully
		/// qualified System names.
		/// </summary>
		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			return ResolveSimpleType(currentScope.GetRoot(), node);
		}

		public static TypeSymbol ResolveSimpleType(SymbolTree symbolTree, XmlNode simpleTypeNode) 
		{ 
			TypeSymbol returnTypeSymbol = null; 

			if (simpleTypeNode != null && simpleTypeNode.Name == "SimpleType") 
			{ 
				string qualifiedName;

				// The text "UNKNOWN" is treated as System.Object instead of going through the
				// mapping, which would return null for it.
				if (simpleTypeNode.InnerText == "UNKNOWN")
				{
					qualifiedName = "System.Object";
				}
				else
				{
					qualifiedName = MapFromVBTypeName(simpleTypeNode.InnerText); 
				}

				if (qualifiedName != null) 
				{ 
					// Example: the text "Integer" with a suffix of "[]" becomes "System.Int32[]".
					// The tree resolves this by finding "Int32" and then building its array type.
					qualifiedName += CreateArrayBrackets(simpleTypeNode);
					returnTypeSymbol = (TypeSymbol) symbolTree.ResolveFullyQualifiedName(qualifiedName); 
				} 
			} 

			return returnTypeSymbol; 
		}

		private static string MapFromVBTypeName(string name)
		{
			string mappedName = null;

			// ToLower makes the match case-insensitive, so "INTEGER" and "integer" both give
			// System.Int32. Any other keyword leaves mappedName null.
			switch(name.ToLower())
			{
				case "boolean"    : mappedName = "System.Boolean"; break; 
				case "byte"       : mappedName = "System.Byte"; break;
				case "char"       : mappedName = "System.Char"; break;
				case "date"       : mappedName = "System.DateTime"; break;
				case "decimal"    : mappedName = "System.Decimal"; break;
				case "double"     : mappedName = "System.Double"; break;
				case "integer"    : mappedName = "System.Int32"; break;
				case "long"       : mappedName = "System.Int64"; break;
				case "object"     : mappedName = "System.Object"; break;
				case "sbyte"      : mappedName = "System.SByte"; break;
				case "short"      : mappedName = "System.Int16"; break;
				case "single"     : mappedName = "System.Single"; break;
				case "string"     : mappedName = "System.String"; break;
				case "type"       : mappedName = "System.Type"; break;
				case "uinteger"   : mappedName = "System.UInt32"; break;
				case "ulong"      : mappedName = "System.UInt64"; break;
				case "ushort"     : mappedName = "System.UInt16"; break;
				case "void"       : mappedName = "System.Void"; break;
			}

			return mappedName;
		}
	}
}

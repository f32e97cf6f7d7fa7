/*
 * Resolves a cast expression. It first resolves the expression being cast, which sits under
 * ObjectToCast or, when that is absent, under ObjectToTryCast, in the current scope. It then
 * resolves the target type name and returns it as the cast's symbol. Setting symbolIsNewScope
 * makes the node's children resolve inside that target type.
 */
using System.Xml;
using System.CodeDom;
using System.CodeDom.Compiler;

namespace VBTranslator.NodeResolvers
{
	/// <summary>
	/// Summary description for CastExpressionResolver.
	/// </summary>
	public class CastExpressionResolver : NodeResolver
	{
		public CastExpressionResolver() : base("CastExpression")
		{
		}

		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			// Resolve the object 
			XmlNode objectCastNode = node.SelectSingleNode("ObjectToCast");
			if (objectCastNode == null)
			{
				// Try ObjectToTryCast
				objectCastNode = node.SelectSingleNode("ObjectToTryCast");
			}

			if (objectCastNode != null && objectCastNode.FirstChild != null)
			{
				ResolveNode(currentScope, objectCastNode.FirstChild, allImports);
			}

			Symbol resolvedSymbol = null;
			XmlNode typeNameNode = node.SelectSingleNode("ArrayType/TypeName|TypeName");
			if (typeNameNode != null)
			{
				resolvedSymbol = ResolveNode(currentScope, typeNameNode, allImports);
				// Only set when a type name was found; when the method returns null, the caller
				// keeps the current scope anyway.
				symbolIsNewScope = true;
			}
			return resolvedSymbol;
		}
	}
}

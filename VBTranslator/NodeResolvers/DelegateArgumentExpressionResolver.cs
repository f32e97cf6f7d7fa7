/*
 * Works out the delegate type that a delegate argument must have by looking at where it sits in
 * the parse XML, because the argument by itself does not reveal it. Four contexts are tried in
 * order, each only when the earlier ones found nothing: the event of an enclosing attach or detach
 * statement, the target of an assignment, the declared type of a declarator or creation
 * expression, and the type of an enclosing Get or method declaration when the argument is
 * returned. The result is null when no context matches.
 */
using System.Xml;

namespace VBTranslator.NodeResolvers
{
	/// <summary>
	/// Summary description for DelegateArgumentExpressionResolver.
	/// </summary>
	public class DelegateArgumentExpressionResolver : NodeResolver
	{
		public DelegateArgumentExpressionResolver() : base("DelegateArgumentExpression")
		{
		}

		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			SymbolTree symbolTree = currentScope.GetRoot();
			Symbol resolvedSymbol = null;

			// First try to resolve through AddHandler or RemoveHandler statement
			XmlElement attachDelegateElement = node.SelectSingleNode("ancestor::AttachDelegateStatement|ancestor::DetachDelegateStatement") as XmlElement;
			if (attachDelegateElement != null)
			{
				// Find event node and resolve it
				XmlElement eventNode = attachDelegateElement.SelectSingleNode("EventExpression|HandledEvent") as XmlElement;
				if (eventNode != null)
				{
					Symbol eventSymbol = FindSymbol(currentScope.GetRoot(), eventNode);
					if (eventSymbol != null)
					{
						// An event symbol's UnderlyingType is its handler delegate type, which is
						// the type the argument has to match.
						resolvedSymbol = eventSymbol.UnderlyingType;
					}
				}
			}

			// Next try to resolve as an Assignment
			if (resolvedSymbol == null)
			{
				// Looks two levels up for a sibling AssignTo node and resolves its first child,
				// which is the assigned target.
				XmlNode assignToNode = node.SelectSingleNode("../../AssignTo");
				if (assignToNode != null)
				{
					Symbol assignToSymbol = FindSymbol(currentScope.GetRoot(), assignToNode.FirstChild);
					if (assignToSymbol != null)
					{
						resolvedSymbol = assignToSymbol.UnderlyingType;
					}
				}
			}

			// Next try to resolve as a member or local variable declaration with initializer
			if (resolvedSymbol == null)
			{
				// The two relative paths find a TypeName either four or two levels above the
				// argument; the parent-name check below accepts only Declarator and
				// CreationExpression owners.
				XmlNode typeNameNode = node.SelectSingleNode("../../../../TypeName|../../TypeName");
				if (typeNameNode != null)
				{
					if (typeNameNode.ParentNode.Name == "Declarator" || typeNameNode.ParentNode.Name == "CreationExpression")
					{
						Symbol typeSymbol = FindSymbol(symbolTree, typeNameNode);
						if (typeSymbol != null)
						{
							resolvedSymbol = typeSymbol.UnderlyingType;
						}
					}
				}
			}

			// Next try to resolve through a return statement
			if (resolvedSymbol == null && node.ParentNode != null && node.ParentNode.Name == "ReturnStatement")
			{
				XmlNode getDecl = node.SelectSingleNode("ancestor::GetDeclaration|ancestor::MethodDeclaration");
				if (getDecl != null)
				{
					MethodSymbol methodSymbol = FindSymbol(symbolTree, getDecl) as MethodSymbol;
					if (methodSymbol != null)
					{
						resolvedSymbol = methodSymbol.UnderlyingType;
					}
				}
			}

			// The result never opens a new scope, whether or not a type was found.
			symbolIsNewScope = false;
			return resolvedSymbol;
		}
	}
}

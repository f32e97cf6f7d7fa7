using System;
using System.Xml;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace VBTranslatorAddin
{
	/// <summary>
	/// VBToXML, part 3: expressions and literals.
	/// </summary>
	public partial class VBToXML
	{
		#region Expressions

		/// <summary>
		/// One expression element for the expression.
		/// </summary>
		private XmlElement Expr(ExpressionSyntax expression)
		{
			if (expression is IdentifierNameSyntax)
			{
				return E("InvocationTargetExpression", E("Child", Id(((IdentifierNameSyntax)expression).Identifier)));
			}
			return Unsupported("expression", expression);
		}

		/// <summary>
		/// `(a, x:=b, , c)`: ArgumentCollection of Argument > Name?, Value; an omitted argument is an empty Argument.
		/// </summary>
		private XmlElement Arguments(ArgumentListSyntax list)
		{
			XmlElement collection = E("ArgumentCollection");
			if (list != null)
			{
				foreach (ArgumentSyntax argument in list.Arguments)
				{
					SimpleArgumentSyntax simple = argument as SimpleArgumentSyntax;
					if (argument.IsKind(SyntaxKind.OmittedArgument))
					{
						collection.AppendChild(E("Argument"));
					}
					else if (simple == null)
					{
						collection.AppendChild(E("Argument", E("Value", Unsupported("argument", argument))));
					}
					else
					{
						collection.AppendChild(E("Argument", simple.NameColonEquals == null ? null : E("Name", Id(simple.NameColonEquals.Name.Identifier)),
							E("Value", Expr(simple.Expression))));
					}
				}
			}
			return collection;
		}

		#endregion
	}
}

/*
 * Turns Roslyn Visual Basic expression nodes into XmlElement trees. Expr switches on the syntax
 * kind and calls itself on sub-expressions. Names and member accesses become nested
 * InvocationTargetExpression chains, where each left side is the Parent and the rightmost
 * identifier is the Child. Three static tables give fixed names for operator tokens, conversion
 * keywords and type keywords. Argument lists become ArgumentCollection elements, and numeric
 * literal tokens are split into value, exponent and type suffix. A kind that no case handles goes
 * to Unsupported.
 */
using System;
using System.Globalization;
using System.Xml;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace VBTranslatorAddin
{
	/// <summary>
	/// VBToXML: expressions and literals.
	/// </summary>
	public partial class VBToXML
	{
		#region Expressions

		/// <summary>
		/// One expression element for the expression.
		/// </summary>
		private XmlElement Expr(ExpressionSyntax expression)
		{
			// Each case returns its element directly. An object creation with an initializer
			// breaks out of the switch, and so does any unlisted kind that is not a
			// BinaryExpressionSyntax; both reach Unsupported at the end.
			switch (expression.Kind())
			{
				case SyntaxKind.IdentifierName:
					// A bare name is a Child with no Parent. Qualified names and member accesses
					// nest the left side as Parent, so A.B.C becomes a Parent holding (Parent A,
					// Child B) with Child C.
					return E("InvocationTargetExpression", E("Child", Id(((IdentifierNameSyntax)expression).Identifier)));
				case SyntaxKind.GenericName:
					// Only the identifier is kept here. Type arguments are added by the
					// InvocationExpression case, and only when this name is the thing being
					// invoked.
					return E("InvocationTargetExpression", E("Child", Id(((GenericNameSyntax)expression).Identifier)));
				case SyntaxKind.GlobalName:
					return E("InvocationTargetExpression", E("Child", "Global"));
				case SyntaxKind.QualifiedName:
					QualifiedNameSyntax qualified = (QualifiedNameSyntax)expression;
					return E("InvocationTargetExpression", E("Parent", Expr(qualified.Left)), E("Child", Id(qualified.Right.Identifier)));
				case SyntaxKind.PredefinedType:
					// Integer.MaxValue, String.Empty: the keyword as its System type
					string clrName = ClrTypeName(((PredefinedTypeSyntax)expression).Keyword.Kind());
					// For example, Integer.MaxValue: the Integer keyword maps to Int32, giving
					// Parent System and Child Int32. MaxValue is then the Child of the enclosing
					// member access.
					return E("InvocationTargetExpression", E("Parent", E("InvocationTargetExpression", E("Child", "System"))), E("Child", clrName));
				case SyntaxKind.SimpleMemberAccessExpression:
					MemberAccessExpressionSyntax access = (MemberAccessExpressionSyntax)expression;
					// Expression is null for a member access with no left side, such as `.Name`
					// inside a With block. Parent is then given null instead of a recursive
					// element.
					return E("InvocationTargetExpression", E("Parent", access.Expression == null ? null : Expr(access.Expression)), E("Child", Id(access.Name.Identifier)));
				case SyntaxKind.DictionaryAccessExpression:
					MemberAccessExpressionSyntax dictionary = (MemberAccessExpressionSyntax)expression;
					// For `d!Key` the key name is wrapped in double quotes, so the element holds
					// the same text a written "Key" string literal would.
					return E("DictionaryAccessExpression", E("Parent", dictionary.Expression == null ? null : Expr(dictionary.Expression)),
						E("StringLiteral", "\"" + dictionary.Name.Identifier.ValueText + "\""));
				case SyntaxKind.InvocationExpression:
					InvocationExpressionSyntax invocation = (InvocationExpressionSyntax)expression;
					// With no argument list the invocation is represented by its target alone.
					if (invocation.ArgumentList == null)
					{
						return Expr(invocation.Expression);
					}
					XmlElement ioie = E("IndexOrInvocationExpression", E("Expression", Expr(invocation.Expression)));
					// The name checked for type arguments is the member name of an access, or the
					// simple name itself. Any other target gives null, so no GenericList is added.
					SimpleNameSyntax name = invocation.Expression is MemberAccessExpressionSyntax ? ((MemberAccessExpressionSyntax)invocation.Expression).Name : invocation.Expression as SimpleNameSyntax;
					if (name is GenericNameSyntax)
					{
						XmlElement generics = E("GenericList");
						// For example, `Foo(Of Integer, String)(x)` adds a GenericList with two
						// entries, placed ahead of the ArgumentCollection.
						foreach (TypeSyntax argument in ((GenericNameSyntax)name).TypeArgumentList.Arguments)
						{
							generics.AppendChild(GenericType(argument));
						}
						ioie.AppendChild(generics);
					}
					ioie.AppendChild(Arguments(invocation.ArgumentList));
					return ioie;
				case SyntaxKind.MidExpression:
					// The Mid function form is written as an ordinary call of a target named Mid.
					return E("IndexOrInvocationExpression", E("Expression", E("InvocationTargetExpression", E("Child", "Mid"))), Arguments(((MidExpressionSyntax)expression).ArgumentList));
				case SyntaxKind.MeExpression:
					return E("MeExpression");
				case SyntaxKind.MyBaseExpression:
					return E("MyBase");
				case SyntaxKind.MyClassExpression:
					return E("MyClass");
				case SyntaxKind.ObjectCreationExpression:
					ObjectCreationExpressionSyntax creation = (ObjectCreationExpressionSyntax)expression;
					// `New T With {...}` and `New T From {...}` are not translated here.
					if (creation.Initializer != null)
					{
						break;
					}
					XmlElement created = Typed(E("CreationExpression"), creation.Type, "GenericList");
					if (creation.ArgumentList != null)
					{
						created.AppendChild(Arguments(creation.ArgumentList));
					}
					return created;
				case SyntaxKind.ArrayCreationExpression:
					ArrayCreationExpressionSyntax arrayCreation = (ArrayCreationExpressionSyntax)expression;
					XmlElement arrayType = Typed(E("ArrayType"), arrayCreation.Type, "GenericList");
					// For a range bound such as `(0 To 9)` only the upper bound is kept, the same
					// as `(9)`.
					if (arrayCreation.ArrayBounds != null)
					{
						XmlElement bounds = E("ArgumentCollection");
						foreach (ArgumentSyntax bound in arrayCreation.ArrayBounds.Arguments)
						{
							bounds.AppendChild(E("Argument", E("Value", Expr(bound is RangeArgumentSyntax ? ((RangeArgumentSyntax)bound).UpperBound : bound.GetExpression()))));
						}
						arrayType.AppendChild(bounds);
					}
					// One RankListCount is added per rank specifier. For example, `New
					// Integer(,)() {}` gives 2 and then 1.
					foreach (ArrayRankSpecifierSyntax rank in arrayCreation.RankSpecifiers)
					{
						arrayType.AppendChild(E("RankListCount", rank.Rank.ToString()));
					}
					// The initializer goes through the CollectionInitializer case below.
					return E("CreationExpression", arrayType, Expr(arrayCreation.Initializer));
				case SyntaxKind.CollectionInitializer:
					XmlElement initializers = E("ArrayElementInitializerCollection");
					foreach (ExpressionSyntax initializer in ((CollectionInitializerSyntax)expression).Initializers)
					{
						// Nested initializers recurse, so `{{1, 2}, {3, 4}}` gives an outer
						// collection holding two inner collections.
						initializers.AppendChild(Expr(initializer));
					}
					return initializers;
				case SyntaxKind.AddressOfExpression:
					return E("DelegateArgumentExpression", Expr(((UnaryExpressionSyntax)expression).Operand));
				case SyntaxKind.GetTypeExpression:
					return Typed(E("GetTypeExpression"), ((GetTypeExpressionSyntax)expression).Type, "GenericList");
				case SyntaxKind.TypeOfIsExpression:
				case SyntaxKind.TypeOfIsNotExpression:
					TypeOfExpressionSyntax typeOf = (TypeOfExpressionSyntax)expression;
					XmlElement typeOfIs = Typed(E("TypeOfIsExpression", E("Object", Expr(typeOf.Expression))), typeOf.Type, "GenericList");
					// `TypeOf x IsNot T` becomes a Not operation wrapped around the same
					// TypeOfIsExpression.
					return expression.IsKind(SyntaxKind.TypeOfIsExpression) ? typeOfIs : Operation("UnaryOperatorExpression", "Not", typeOfIs);
				case SyntaxKind.IsExpression:
				case SyntaxKind.IsNotExpression:
					BinaryExpressionSyntax isExpression = (BinaryExpressionSyntax)expression;
					// The element name is the kind name itself: IsExpression or IsNotExpression.
					return E(expression.Kind().ToString(), E("Object", Expr(isExpression.Left)), E("Reference", Expr(isExpression.Right)));
				case SyntaxKind.CTypeExpression:
				case SyntaxKind.DirectCastExpression:
				case SyntaxKind.TryCastExpression:
					CastExpressionSyntax cast = (CastExpressionSyntax)expression;
					// CType and DirectCast both use ObjectToCast; only TryCast uses
					// ObjectToTryCast.
					return Typed(E("CastExpression", E(expression.IsKind(SyntaxKind.TryCastExpression) ? "ObjectToTryCast" : "ObjectToCast", Expr(cast.Expression))), cast.Type, "GenericList");
				case SyntaxKind.PredefinedCastExpression:
					PredefinedCastExpressionSyntax predefined = (PredefinedCastExpressionSyntax)expression;
					// For example, `CInt(x)` becomes a CastExpression whose TypeName is SimpleType
					// Integer.
					return E("CastExpression", E("ObjectToCast", Expr(predefined.Expression)), E("TypeName", E("SimpleType", CastTypeName(predefined.Keyword.Kind()))));
				case SyntaxKind.ParenthesizedExpression:
					return E("ParenthesizedExpression", Expr(((ParenthesizedExpressionSyntax)expression).Expression));
				case SyntaxKind.NotExpression:
				case SyntaxKind.UnaryMinusExpression:
				case SyntaxKind.UnaryPlusExpression:
					UnaryExpressionSyntax unary = (UnaryExpressionSyntax)expression;
					XmlElement operand = Expr(unary.Operand);
					// The sign is folded into the literal only for + or − applied directly to a
					// numeric literal whose element is not IntegralLiteral. For example, -2.5
					// gives a FloatingPointLiteral with LiteralSign "-". -&HFF also takes a sign,
					// because its element is HexadecimalLiteral. -5 falls through to a Subtract
					// UnaryOperatorExpression.
					if (!expression.IsKind(SyntaxKind.NotExpression) && unary.Operand.IsKind(SyntaxKind.NumericLiteralExpression) && operand["LiteralSign"] == null && operand.Name != "IntegralLiteral")
					{
						// -2.5: the sign of the literal (an integer keeps its operator: the writer adds 1 to array bounds by LiteralValue)
						operand.PrependChild(E("LiteralSign", unary.OperatorToken.Text));
						return operand;
					}
					// The unary names reuse the binary vocabulary: Not, Subtract for −, Add for +.
					return Operation("UnaryOperatorExpression", expression.IsKind(SyntaxKind.NotExpression) ? "Not" : expression.IsKind(SyntaxKind.UnaryMinusExpression) ? "Subtract" : "Add", operand);
				case SyntaxKind.NumericLiteralExpression:
					return NumericLiteral(((LiteralExpressionSyntax)expression).Token);
				case SyntaxKind.StringLiteralExpression:
					// Token.Text is the literal as written, surrounding quotes and doubled-quote
					// escapes included.
					return E("StringLiteral", ((LiteralExpressionSyntax)expression).Token.Text);
				case SyntaxKind.CharacterLiteralExpression:
					// Token.Value is the character itself, wrapped in single quotes. For example,
					// "a"c gives 'a'.
					return E("CharacterLiteral", "'" + ((LiteralExpressionSyntax)expression).Token.Value + "'");
				case SyntaxKind.TrueLiteralExpression:
					return E("BooleanLiteral", "True");
				case SyntaxKind.FalseLiteralExpression:
					return E("BooleanLiteral", "False");
				case SyntaxKind.NothingLiteralExpression:
					return E("LiteralNothing");
				case SyntaxKind.DateLiteralExpression:
					// Each date component is written as a separate decimal element.
					DateTime date = (DateTime)((LiteralExpressionSyntax)expression).Token.Value;
					return E("DateLiteral", E("Year", date.Year.ToString()), E("Month", date.Month.ToString()), E("Day", date.Day.ToString()),
						E("Hour", date.Hour.ToString()), E("Minute", date.Minute.ToString()), E("Second", date.Second.ToString()));
				default:
					// Every remaining binary kind (arithmetic, comparison, logical, concatenation,
					// Like) lands here. Is and IsNot are also BinaryExpressionSyntax but are
					// caught by their own case above.
					BinaryExpressionSyntax binary = expression as BinaryExpressionSyntax;
					if (binary != null)
					{
						return Operation("BinaryOperatorExpression", BinaryOperator(binary.OperatorToken.Kind()), Expr(binary.Left), Expr(binary.Right));
					}
					break;
			}
			return Unsupported("expression", expression);
		}

		/// <summary>
		/// A Binary- or UnaryOperatorExpression with its Operator name.
		/// </summary>
		private XmlElement Operation(string name, string operatorName, params object[] operands)
		{
			// The operands become the children, in order, and the operator name is held as an
			// attribute.
			XmlElement element = E(name, operands);
			element.SetAttribute("Operator", operatorName);
			return element;
		}

		/// <summary>
		/// The operator names that BinaryOperatorExpressionResolver and the writer compare, by operator token.
		/// </summary>
		private static string BinaryOperator(SyntaxKind kind)
		{
			// This table also names the relational operators of Select Case clauses. A token not
			// listed falls back to its SyntaxKind name.
			switch (kind)
			{
				case SyntaxKind.PlusToken: return "Add";
				case SyntaxKind.MinusToken: return "Subtract";
				case SyntaxKind.AsteriskToken: return "Multiply";
				case SyntaxKind.SlashToken: return "Divide";
				case SyntaxKind.BackslashToken: return "IntegerDivide";
				case SyntaxKind.CaretToken: return "Exponent";
				case SyntaxKind.ModKeyword: return "Modulus";
				case SyntaxKind.AmpersandToken: return "StringConcatenation";
				case SyntaxKind.LessThanLessThanToken: return "ShiftLeft";
				case SyntaxKind.GreaterThanGreaterThanToken: return "ShiftRight";
				case SyntaxKind.EqualsToken: return "Equal";
				case SyntaxKind.LessThanGreaterThanToken: return "NotEqual";
				case SyntaxKind.LessThanToken: return "LessThan";
				case SyntaxKind.GreaterThanToken: return "GreaterThan";
				case SyntaxKind.LessThanEqualsToken: return "LessThanOrEqual";
				case SyntaxKind.GreaterThanEqualsToken: return "GreaterThanOrEqual";
				case SyntaxKind.LikeKeyword: return "StringPatternMatch";
				case SyntaxKind.AndKeyword: return "And";
				case SyntaxKind.OrKeyword: return "Or";
				case SyntaxKind.XorKeyword: return "Xor";
				case SyntaxKind.AndAlsoKeyword: return "AndAlso";
				case SyntaxKind.OrElseKeyword: return "OrElse";
			}
			return kind.ToString();
		}

		/// <summary>
		/// The VB type of a CInt-family conversion.
		/// </summary>
		private static string CastTypeName(SyntaxKind keyword)
		{
			// A keyword not listed, such as CObj, gives Object.
			switch (keyword)
			{
				case SyntaxKind.CBoolKeyword: return "Boolean";
				case SyntaxKind.CByteKeyword: return "Byte";
				case SyntaxKind.CCharKeyword: return "Char";
				case SyntaxKind.CDateKeyword: return "Date";
				case SyntaxKind.CDblKeyword: return "Double";
				case SyntaxKind.CDecKeyword: return "Decimal";
				case SyntaxKind.CIntKeyword: return "Integer";
				case SyntaxKind.CLngKeyword: return "Long";
				case SyntaxKind.CSByteKeyword: return "SByte";
				case SyntaxKind.CShortKeyword: return "Short";
				case SyntaxKind.CSngKeyword: return "Single";
				case SyntaxKind.CStrKeyword: return "String";
				case SyntaxKind.CUIntKeyword: return "UInteger";
				case SyntaxKind.CULngKeyword: return "ULong";
				case SyntaxKind.CUShortKeyword: return "UShort";
			}
			return "Object";
		}

		/// <summary>
		/// The System type named by a VB type keyword.
		/// </summary>
		private static string ClrTypeName(SyntaxKind keyword)
		{
			// Only the keywords whose System name differs are listed. Every other keyword takes
			// its kind name without the "Keyword" suffix, so StringKeyword gives String and
			// DoubleKeyword gives Double.
			switch (keyword)
			{
				case SyntaxKind.IntegerKeyword: return "Int32";
				case SyntaxKind.ShortKeyword: return "Int16";
				case SyntaxKind.LongKeyword: return "Int64";
				case SyntaxKind.UIntegerKeyword: return "UInt32";
				case SyntaxKind.UShortKeyword: return "UInt16";
				case SyntaxKind.ULongKeyword: return "UInt64";
				case SyntaxKind.DateKeyword: return "DateTime";
			}
			string name = keyword.ToString();
			// Removes the last seven characters, which assumes the kind name ends in "Keyword".
			return name.Substring(0, name.Length - "Keyword".Length);
		}

		/// <summary>
		/// `(a, x:=b, , c)`: ArgumentCollection of Argument > Name?, Value; an omitted argument is an empty Argument.
		/// </summary>
		private XmlElement Arguments(ArgumentListSyntax list)
		{
			XmlElement collection = E("ArgumentCollection");
			// A null list still yields an empty ArgumentCollection.
			if (list != null)
			{
				foreach (ArgumentSyntax argument in list.Arguments)
				{
					SimpleArgumentSyntax simple = argument as SimpleArgumentSyntax;
					// An omitted argument keeps its position as an empty Argument, so `(a, , c)`
					// gives three Arguments with the middle one empty.
					if (argument.IsKind(SyntaxKind.OmittedArgument))
					{
						collection.AppendChild(E("Argument"));
					}
					else if (simple == null)
					{
						// Other argument kinds, such as `0 To 9` ranges, are kept in place but
						// their Value is the Unsupported element.
						collection.AppendChild(E("Argument", E("Value", Unsupported("argument", argument))));
					}
					else
					{
						// A named argument `x:=b` adds Name x ahead of its Value.
						collection.AppendChild(E("Argument", simple.NameColonEquals == null ? null : E("Name", Id(simple.NameColonEquals.Name.Identifier)),
							E("Value", Expr(simple.Expression))));
					}
				}
			}
			return collection;
		}

		#endregion

		#region Literals

		/// <summary>
		/// 42L, &amp;HFF, &amp;O17, 1.5E+3F, 2.5D: the literal element with its digits, exponent and type character apart.
		/// </summary>
		private XmlElement NumericLiteral(SyntaxToken token)
		{
			// Digit separators are removed first, so 1_000 is read as 1000.
			string text = token.Text.Replace("_", "");
			// The digit set decides where the value ends. Whatever follows it is treated as
			// exponent and type suffix.
			string digits = "0123456789";
			string name = "IntegralLiteral";
			if (token.IsKind(SyntaxKind.IntegerLiteralToken) && text.StartsWith("&"))
			{
				// text[1] is the radix letter after the ampersand, upper-cased so that &h and &H
				// match. The prefix is then cut off.
				char radix = char.ToUpper(text[1]);
				text = text.Substring(2);
				if (radix == 'H')
				{
					name = "HexadecimalLiteral";
					digits = "0123456789ABCDEFabcdef";
				}
				else if (radix == 'O')
				{
					// Octal keeps the decimal digit set, which covers all octal digits.
					name = "OctalLiteral";
				}
				else
				{
					// &B101: written as its decimal value
					int end = 0;
					while (end < text.Length && (text[end] == '0' || text[end] == '1'))
					{
						end++;
					}
					text = System.Convert.ToUInt64(text.Substring(0, end), 2).ToString(CultureInfo.InvariantCulture) + text.Substring(end);
				}
			}
			else if (!token.IsKind(SyntaxKind.IntegerLiteralToken))
			{
				// Every non-integer literal token (floating or Decimal) becomes a
				// FloatingPointLiteral, and its digit set includes the point. For example, 2.5D
				// gives value 2.5 and type D.
				name = "FloatingPointLiteral";
				digits = "0123456789.";
			}
			int length = 0;
			while (length < text.Length && digits.IndexOf(text[length]) >= 0)
			{
				length++;
			}
			XmlElement literal = E(name, E("LiteralValue", text.Substring(0, length)));
			text = text.Substring(length);
			// E is not in the digit set, so the exponent is what stops the value scan. For
			// example, 1.5E+3F: value 1.5, rest "E+3F". The loop stops at F (index 3), giving
			// LiteralExponent "+3" and leaving "F".
			if (name == "FloatingPointLiteral" && text.Length > 0 && char.ToUpper(text[0]) == 'E')
			{
				int exponent = 1;
				while (exponent < text.Length && "+-0123456789".IndexOf(text[exponent]) >= 0)
				{
					exponent++;
				}
				literal.AppendChild(E("LiteralExponent", text.Substring(1, exponent - 1)));
				text = text.Substring(exponent);
			}
			// Whatever text remains is the type character or suffix, such as L in 42L, UL, or !.
			if (text.Length > 0)
			{
				literal.AppendChild(E("LiteralType", text));
			}
			return literal;
		}

		#endregion
	}
}

/*
 * Writes parts of the XML tree as C# text. The Visit helpers select elements by XPath, take a
 * snapshot of them, and visit each one with optional text before, between and after, so lists,
 * brackets and blocks all come from VisitFull or the same pattern. Binary expressions are written
 * with operands parenthesised from a C# precedence table, with special handling where VB operators
 * differ from C#, and assigned values can be wrapped in a conversion or a cast. Touch marks
 * consumed nodes with a Touched attribute. The comment helpers build the labelled error, warning
 * and info markers that UpdateTransProblemCounts later counts by label.
 */
using System;
using System.Collections;
using System.Xml;

namespace VBTranslator {
	/// <summary>
	/// XMLToCS: the visit helpers, Touch and the comment helpers.
	/// Each Visit helper selects the nodes of an XPath relative to the node, visits them in document order
	/// and returns true when at least one was visited.
	/// </summary>
	public partial class XMLToCS {

		#region Visit helpers

		/// <summary>
		/// The elements that the XPath selects, taken before any of them is visited (visits change the tree).
		/// </summary>
		private XmlElement[] Select(XmlElement node, string xPath) {
			// Only elements are kept, so text, whitespace and comment nodes among the matches are
			// skipped; a null node gives an empty array.
			ArrayList list = new ArrayList();
			if (null != node) {
				foreach (XmlNode match in node.SelectNodes(xPath)) {
					if (match is XmlElement) {
						list.Add(match);
					}
				}
			}
			return (XmlElement[])list.ToArray(typeof(XmlElement));
		}

		/// <summary>
		/// Visits each match.
		/// </summary>
		private bool Visit(XmlElement node, string xPath) {
			return VisitFull(null, node, xPath, null, null, null);
		}

		/// <summary>
		/// Writes pre, the matches separated by separator, then post; writes alt (if not null) when nothing matches.
		/// </summary>
		private bool VisitFull(string pre, XmlElement node, string xPath, string separator, string post, string alt) {
			XmlElement[] matches = Select(node, xPath);
			// With no match only alt is written; pre and post are skipped and false is returned.
			if (0 == matches.Length) {
				Write(alt);
				return false;
			}
			Write(pre);
			for (int i = 0; i < matches.Length; i++) {
				// The separator goes only between matches: three matches with ", " give a, b, c.
				if (0 < i) {
					Write(separator);
				}
				Visit(matches[i]);
			}
			Write(post);
			return true;
		}

		/// <summary>
		/// Visits the matches, or writes alt.
		/// </summary>
		private bool VisitAlt(XmlElement node, string xPath, string alt) {
			return VisitFull(null, node, xPath, null, null, alt);
		}

		/// <summary>
		/// Writes pre and visits the matches, only if there are any.
		/// </summary>
		private bool VisitPre(string pre, XmlElement node, string xPath) {
			return VisitFull(pre, node, xPath, null, null, null);
		}

		/// <summary>
		/// Visits the matches and writes post, only if there are any.
		/// </summary>
		private bool VisitPost(XmlElement node, string xPath, string post) {
			return VisitFull(null, node, xPath, null, post, null);
		}

		/// <summary>
		/// Visits the matches separated by commas.
		/// </summary>
		private bool VisitComma(XmlElement node, string xPath) {
			return VisitFull(null, node, xPath, ", ", null, null);
		}

		/// <summary>
		/// Writes [a, b] (indexers, attributes); nothing when nothing matches.
		/// </summary>
		private bool VisitSquare(XmlElement node, string xPath) {
			return VisitFull("[", node, xPath, ", ", "]", null);
		}

		/// <summary>
		/// Writes (a, b), or () when nothing matches.
		/// </summary>
		private bool VisitParentheses(XmlElement node, string xPath) {
			return VisitParentheses(node, xPath, "()");
		}

		/// <summary>
		/// Writes (a, b), or alt when nothing matches.
		/// </summary>
		private bool VisitParentheses(XmlElement node, string xPath, string alt) {
			return VisitFull("(", node, xPath, ", ", ")", alt);
		}

		/// <summary>
		/// Writes a block: { (on a line of its own with AddNewlineBeforeCurly), the matches indented, }.
		/// Writes "{ }" when nothing matches.
		/// </summary>
		private bool VisitCurly(XmlElement node, string xPath) {
			return VisitCurly(node, xPath, "{ }");
		}

		/// <summary>
		/// Writes a block of the matches, or alt when nothing matches.
		/// </summary>
		private bool VisitCurly(XmlElement node, string xPath, string alt) {
			XmlElement[] matches = Select(node, xPath);
			if (0 == matches.Length) {
				Write(alt);
				return false;
			}
			// With AddNewlineBeforeCurly, an opening brace that would follow text on the same line
			// moves to the next line.
			if (AddNewlineBeforeCurly && !atLineStart) {
				WriteLine("");
			}
			WriteLine("{");
			Indent++;
			foreach (XmlElement match in matches) {
				Visit(match);
			}
			// The last visited line is ended before Indent drops, so the closing brace starts a
			// fresh line at the outer indent.
			if (!atLineStart) {
				WriteLine("");
			}
			Indent--;
			Write("}");
			return true;
		}

		/// <summary>
		/// Visits the matches one level further indented (case bodies).
		/// </summary>
		private bool VisitIndent(XmlElement node, string xPath) {
			Indent++;
			bool visited = Visit(node, xPath);
			Indent--;
			return visited;
		}

		/// <summary>
		/// Like VisitFull, inside a TRANSERROR comment.
		/// </summary>
		private bool VisitError(string pre, XmlElement node, string xPath, string separator, string post, string alt) {
			return VisitComment(ErrorLabel, pre, node, xPath, separator, post, alt);
		}

		/// <summary>
		/// Like VisitFull, inside a TRANSWARNING comment.
		/// </summary>
		private bool VisitWarning(string pre, XmlElement node, string xPath, string separator, string post, string alt) {
			return VisitComment(WarningLabel, pre, node, xPath, separator, post, alt);
		}

		private bool VisitComment(string label, string pre, XmlElement node, string xPath, string separator, string post, string alt) {
			// Checking for matches first means an unmatched XPath writes only alt and never an
			// empty labelled comment; Select then runs a second time inside VisitFull.
			if (0 == Select(node, xPath).Length) {
				Write(alt);
				return false;
			}
			return VisitFull("/* " + label + ": " + pre, node, xPath, separator, post + " */ ", null);
		}

		/// <summary>
		/// Writes the raw XML of the matches as comments (symbol tables, unknown nodes).
		/// </summary>
		private bool VisitXml(XmlElement node, string xPath) {
			XmlElement[] matches = Select(node, xPath);
			foreach (XmlElement match in matches) {
				Touch(match);
				WriteLine("/* " + match.OuterXml.Replace("*/", "* /") + " */");
			}
			return 0 < matches.Length;
		}

		/// <summary>
		/// Writes the comment lines that belong to a declaration itself (between its header and its body);
		/// blank lines there are dropped.
		/// </summary>
		private void VisitMeta(XmlElement node) {
			Visit(node, "CommentLine");
			// Blank lines are touched without being written, which drops them from the output.
			Touch(node, "BlankLine");
		}

		/// <summary>
		/// Moves the blank lines that open a member or statement collection up to its declaration,
		/// so that a body does not start with an empty line.
		/// </summary>
		private void MoveMeta(XmlElement collection) {
			if (null == collection || null == collection.ParentNode) {
				return;
			}
			while (null != collection.FirstChild && "BlankLine" == collection.FirstChild.Name) {
				// InsertBefore on a node that is already in the tree moves it, so each pass
				// shortens the collection and the loop stops at the first child that is not blank.
				// Example: a body that opens with two BlankLines ends up with both placed just
				// before the collection.
				collection.ParentNode.InsertBefore(collection.FirstChild, collection);
			}
		}

		/// <summary>
		/// Starts blank lines, comments and directives on a line of their own.
		/// </summary>
		private void InsertMetaNewLine(XmlElement node) {
			if (!atLineStart) {
				WriteLine("");
			}
		}

		/// <summary>
		/// Writes the attributes of a declaration.
		/// </summary>
		private void VisitAttributeCollection(XmlElement node) {
			Visit(node, "AttributeCollection");
		}

		/// <summary>
		/// Visits the assigned expression, with an explicit conversion to the target's type
		/// when AddExplicitCasts is set and the types need one.
		/// </summary>
		private void VisitCast(XmlElement from, XmlElement to) {
			XmlElement expression = (null != from) ? from.FirstChild as XmlElement : null;
			XmlElement target = (null != to) ? to.FirstChild as XmlElement : null;
			TypeSymbol fromType = GetTypeOfNode(expression);
			TypeSymbol toType = GetTypeOfNode(target);
			// A conversion is added only when both types and their DataTypes are known, the value
			// is not a Nothing literal, the target is not a generic argument, and
			// DoNeedExplicitCast asks for one. Otherwise the value is visited unchanged.
			if (AddExplicitCasts && null != fromType && null != toType && null != fromType.DataType && null != toType.DataType
				&& "LiteralNothing" != expression.Name && !toType.IsGenericArgument && fromType.DoNeedExplicitCast(toType)) {
				// System.Convert is used for primitive, Decimal, DateTime and String targets,
				// except integral-to-numeric, which gets a plain cast. Example: a Double assigned
				// to a type whose Name is Int32 gives System.Convert.ToInt32(...), while an Int64
				// gets a cast.
				bool convert = !(fromType.IsNumericType && toType.IsNumericType && IsIntegral(fromType))
					&& (toType.DataType.IsPrimitive || "System.Decimal" == toType.FullName || "System.DateTime" == toType.FullName || "System.String" == toType.FullName);
				if (convert) {
					Write("System.Convert.To" + toType.Name + "(");
					Visit(from);
					Write(")");
				} else {
					Write("(" + AdjustQualifiedName(to, toType) + ")");
					// The wrapper is touched because only its child is visited. Passing Atomic
					// parenthesises any operand that is not atomic, so a + b is cast as a whole.
					Touch(from);
					VisitOperand(expression, Atomic, false);
				}
				return;
			}
			Visit(from);
		}

		#endregion

		#region Binary operators

		/// <summary>Precedence of a term that never needs parentheses.</summary>
		private const int Atomic = 100;

		/// <summary>
		/// Writes a binary expression; operands get parentheses where C# precedence differs from the VB tree.
		/// </summary>
		private void HandleBinaryOperatorExpression(XmlElement node) {
			string op = GetOperator(node);
			XmlElement[] operands = Select(node, "*");
			// With other than two operands an error is written and counted, and the operands are
			// still written comma-separated so no text is lost.
			if (2 != operands.Length) {
				Write(Error("binary operator " + op + " needs two operands"));
				errorCounter[node, "operands"]++;
				VisitComma(node, "*");
				return;
			}
			XmlElement left = operands[0];
			XmlElement right = operands[1];
			switch (op) {
				// Exponent and Like have no C# operator and become calls, whose arguments need no
				// precedence parentheses.
				case "Exponent":
					Write("Math.Pow(");
					Visit(left);
					Write(", ");
					Visit(right);
					Write(")");
					return;
				case "StringPatternMatch":
					Write("Microsoft.VisualBasic.CompilerServices.LikeOperator.LikeString(");
					Visit(left);
					Write(", ");
					Visit(right);
					Write(", Microsoft.VisualBasic.CompareMethod.Binary)");
					return;
			}
			string token = operatorLookup[op, null];
			// An unknown operator is reported and written as "," so both operands still appear.
			if (null == token) {
				Write(Error("unknown operator: " + op));
				errorCounter[node, "unknown operator"]++;
				token = ",";
			}
			int precedence = GetPrecedence(node);
			// When neither side is known to be a string, a leading "" + makes C# concatenate
			// instead of add: 1 & 2 becomes "" + 1 + 2, which is "12". An operand of unknown type
			// counts as not a string.
			if ("StringConcatenation" == op && !IsString(left) && !IsString(right)) {
				Write("\"\" + ");
			}
			// With integral operands the left side is cast to double and parenthesised as a whole,
			// so 7 / 2 becomes (double)7 / 2, which is 3.5, and (a + b) / c becomes (double)(a +
			// b) / c.
			if ("Divide" == op && IsIntegral(GetTypeOfNode(left)) && IsIntegral(GetTypeOfNode(right))) {
				// VB / always divides in floating point
				Write("(double)");
				VisitOperand(left, Atomic, false);
			} else {
				VisitOperand(left, precedence, false);
			}
			// Integer division with an operand that is not integral gets an inline warning,
			// counted under Integer Division.
			if ("IntegerDivide" == op && !(IsIntegral(GetTypeOfNode(left)) && IsIntegral(GetTypeOfNode(right)))) {
				Write(" " + Warning("check integer division"));
				warningCounter[node, "Integer Division"]++;
			}
			Write(" " + token + " ");
			VisitOperand(right, precedence, true);
		}

		/// <summary>
		/// Visits an operand, in parentheses when it binds less tightly than its context
		/// (or as tightly, on the right of a left-associative operator).
		/// </summary>
		private void VisitOperand(XmlElement operand, int contextPrecedence, bool isRight) {
			int precedence = GetPrecedence(operand);
			// On the right, equal precedence also needs parentheses because these operators
			// associate to the left. So a - (b - c) keeps its parentheses while (a - b) - c is
			// written a - b - c, and a * (b + c) keeps them because 12 < 13.
			bool parentheses = precedence < contextPrecedence || (isRight && precedence == contextPrecedence && Atomic != precedence);
			if (parentheses) {
				Write("(");
			}
			Visit(operand);
			if (parentheses) {
				Write(")");
			}
		}

		/// <summary>
		/// The C# precedence of the operator an expression is written with.
		/// </summary>
		private int GetPrecedence(XmlElement expression) {
			// Null, and any node other than the listed expressions, counts as atomic.
			if (null == expression) {
				return Atomic;
			}
			switch (expression.Name) {
				// Is and IsNot share equality's level 9, and TypeOf...Is shares the relational
				// level 10.
				case "IsExpression":
				case "IsNotExpression":
					return 9;
				case "TypeOfIsExpression":
					return 10;
				case "BinaryOperatorExpression":
					break;
				default:
					return Atomic;
			}
			switch (GetOperator(expression)) {
				case "Multiply": case "Divide": case "IntegerDivide": case "Modulus":
					return 13;
				case "Add": case "Subtract": case "StringConcatenation": case "Concatenate":
					return 12;
				case "ShiftLeft": case "ShiftRight":
					return 11;
				case "LessThan": case "LessThanOrEqual": case "GreaterThan": case "GreaterThanOrEqual":
					return 10;
				case "Equal": case "NotEqual":
					return 9;
				case "And":
					return 8;
				case "Xor":
					return 7;
				case "Or":
					return 6;
				case "AndAlso":
					return 5;
				case "OrElse":
					return 4;
				default:
					return Atomic;
			}
		}

		/// <summary>
		/// Only the eight integer types count; Char, Decimal and the floating-point types do not.
		/// </summary>
		private bool IsIntegral(TypeSymbol type) {
			if (null == type) {
				return false;
			}
			switch (type.FullName) {
				case "System.Byte": case "System.SByte": case "System.Int16": case "System.UInt16":
				case "System.Int32": case "System.UInt32": case "System.Int64": case "System.UInt64":
					return true;
			}
			return false;
		}

		private bool IsString(XmlElement expression) {
			TypeSymbol type = GetTypeOfNode(expression);
			return null != type && "System.String" == type.FullName;
		}

		#endregion

		#region Touch

		/// <summary>
		/// Marks a node as consumed.
		/// </summary>
		private bool Touch(XmlElement node) {
			if (null == node) {
				return false;
			}
			node.SetAttribute("Touched", "true");
			return true;
		}

		/// <summary>
		/// Marks the matches as consumed; true when there are any.
		/// </summary>
		private bool Touch(XmlElement node, string xPath) {
			XmlElement[] matches = Select(node, xPath);
			foreach (XmlElement match in matches) {
				Touch(match);
			}
			return 0 < matches.Length;
		}

		#endregion

		#region Comment helpers

		/// <summary>/* TRANSERROR: text */</summary>
		private string Error(string text) {
			return "/* " + ErrorLabel + ": " + CommentText(text) + " */ ";
		}

		/// <summary>/* TRANSWARNING: text */</summary>
		private string Warning(string text) {
			return "/* " + WarningLabel + ": " + CommentText(text) + " */";
		}

		/// <summary>/* TRANSINFO: text */</summary>
		private string Info(string text) {
			return "/* " + InfoLabel + ": " + CommentText(text) + " */";
		}

		/// <summary>// TRANSERROR: text (comments out the rest of the line)</summary>
		private string ErrorStart(string text) {
			return "// " + ErrorLabel + ": " + text + " ";
		}

		/// <summary>// TRANSWARNING: text (comments out the rest of the line)</summary>
		private string WarningStart(string text) {
			return "// " + WarningLabel + ": " + text + " ";
		}

		/// <summary>// TRANSINFO: text (comments out the rest of the line)</summary>
		private string InfoStart(string text) {
			return "// " + InfoLabel + ": " + text + " ";
		}

		private static string CommentText(string text) {
			// Null text gives an empty comment body.
			return (null == text) ? "" : text.Replace("*/", "* /");
		}

		/// <summary>
		/// Writes a comment line; a VB ''' documentation comment becomes /// (not for VS2003).
		/// </summary>
		private void XmlComment(XmlElement commentLine) {
			string text = commentLine.InnerText;
			// Text starting with two apostrophes becomes /// plus the rest, so "'' <summary>"
			// gives "/// <summary>". Text that already starts with a space gets "//" with no extra
			// space, so " note" and "note" both give "// note".
			if (!IsVS2003 && text.StartsWith("''")) {
				WriteLine("///" + text.Substring(2));
			} else {
				WriteLine((text.StartsWith(" ") ? "//" : "// ") + text);
			}
		}

		#endregion

	} // End of XMLToCS Class

} // End of namespace VBTranslator

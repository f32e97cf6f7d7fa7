/*
 * Works out the result type of a binary operator expression node. Resolve reads the Operator
 * attribute and resolves both child operand nodes to their underlying types. It then picks the
 * result by operator family: fixed types for comparison, concatenation and exponent, and a numeric
 * widening rule in GetSymbolWithGreatestRange for arithmetic and logical operators. Add and Divide
 * have their own rules. Every result type is looked up by full name in the root symbol tree, and a
 * missing Operator attribute or an unlisted operator yields null.
 */
using System;
using System.Xml;

namespace VBTranslator.NodeResolvers
{
	/// <summary>
	/// BinaryOperatorExpressionResolver converts "BinaryOperatorExpression" nodes into their underlying, 
	/// </summary>
	public class BinaryOperatorExpressionResolver : NodeResolver
	{
		public BinaryOperatorExpressionResolver() : base("BinaryOperatorExpression")
		{
		}

		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			Symbol returnSymbol = null;
			XmlNode operatorNode = node.Attributes["Operator"];

			if (operatorNode != null)
			{
				SymbolTree symbolTree = currentScope.GetRoot();
				// The array always has two entries, but an operand that cannot be resolved stays
				// null, so every rule below must tolerate null entries.
				Symbol[] arguementSymbols = GetArgumentSymbols(currentScope, node, allImports);

				switch(operatorNode.InnerText)
				{
					//
					// Bit operations
					//
					case "ShiftLeft":
					case "ShiftRight":
						// Shifts take the left operand's type, except that Byte and Int16 widen to
						// Int32. A null left operand leaves the result null.
						if (arguementSymbols[0] != null) 
						{
							returnSymbol = arguementSymbols[0].UnderlyingType;

							if ( returnSymbol.FullName == "System.Byte" | 
								returnSymbol.FullName == "System.Int16" )
							{
								returnSymbol = symbolTree.ResolveFullyQualifiedName("System.Int32");
							}
						}
						break;

					//
					// Logical operations
					//
					case "And":
					case "Or":
					case "AndAlso":
					case "OrElse":
					case "Xor":
						// When both operands are Boolean the result is Boolean. Otherwise the
						// widest numeric operand is used, capped at Int64: Int32 Or Double clamps
						// ladder index 5 down to 3, giving Int64.
						if ( GetUnderlyingFullName(arguementSymbols[0]) == "System.Boolean" &&
								GetUnderlyingFullName(arguementSymbols[1]) == "System.Boolean" )
						{
							returnSymbol = symbolTree.ResolveFullyQualifiedName("System.Boolean");
						}
						else
						{
							returnSymbol = GetSymbolWithGreatestRange(symbolTree, arguementSymbols, "System.Int64");
							// The result is null only when neither operand is on the numeric
							// ladder, for example two Strings. The first non-null operand's type
							// is then reused.
							if (returnSymbol == null)
							{
								if (arguementSymbols[0] != null)
									returnSymbol = arguementSymbols[0].UnderlyingType;
								else if (arguementSymbols[1] != null)
									returnSymbol = arguementSymbols[1].UnderlyingType;
							}
						}
						break;

					//
					// Comparison operations
					//
					case "GreaterThan":
					case "Equal":
					case "GreaterThanOrEqual":
					case "LessThan":
					case "NotEqual":
					case "LessThanOrEqual":
					case "StringPatternMatch":
					{
						returnSymbol = symbolTree.ResolveFullyQualifiedName("System.Boolean");
						break;
					}

					//
					// Miscellaneous operations
					//
					case "StringConcatenation":
						returnSymbol = symbolTree.ResolveFullyQualifiedName("System.String");
						break;
					case "Exponent":
						returnSymbol = symbolTree.ResolveFullyQualifiedName("System.Double");
						break;
					case "Divide":
						returnSymbol = ResolveDivide(symbolTree, arguementSymbols);
						break;
					case "IntegerDivide":
						// Integer division is floored at Int32 and capped at Int64, so Byte \ Byte
						// gives Int32 and Int64 \ Decimal gives Int64.
						returnSymbol = GetSymbolWithGreatestRange(symbolTree, arguementSymbols, "System.Int64", "System.Int32");
						if (returnSymbol == null) returnSymbol = symbolTree.ResolveFullyQualifiedName("System.Double");
						break;

					//
					// Arithmatic operations
					//
					case "Subtract":
					case "Modulus":
					case "Multiply":
						// There is no cap here, but results below Int32 are raised to it. So Byte
						// - Int16 gives Int32, while Int32 * Decimal gives Decimal.
						returnSymbol = GetSymbolWithGreatestRange(symbolTree, arguementSymbols, null, "System.Int32");
						if (returnSymbol == null) returnSymbol = symbolTree.ResolveFullyQualifiedName("System.Double");
						break;
					case "Add":
						returnSymbol = ResolveAdd(symbolTree, arguementSymbols);
						break;
				}
			}

			symbolIsNewScope = false; // the "new scope" is declared in the statementBlock so don't add it here.
			return returnSymbol;
		}

		/// <summary>
		/// Add also serves as concatenation: a String on either side, or two Chars, gives String.
		/// Otherwise the arithmetic widening rule with an Int32 floor applies.
		/// </summary>
		private Symbol ResolveAdd(SymbolTree symbolTree, Symbol[] argumentSymbols)
		{
			Symbol returnSymbol = null;

			if ( GetUnderlyingFullName(argumentSymbols[0]) == "System.String" || 
				GetUnderlyingFullName(argumentSymbols[1]) == "System.String" )
			{
				returnSymbol = symbolTree.ResolveFullyQualifiedName("System.String");
			}
			else if (IsCombination(argumentSymbols, "System.Char", "System.Char"))
			{
				returnSymbol = symbolTree.ResolveFullyQualifiedName("System.String");
			}
			else
			{
				returnSymbol = GetSymbolWithGreatestRange(symbolTree, argumentSymbols, null, "System.Int32");
			}

			return returnSymbol;
		}

		/// <summary>
		/// Compares the operand type names as an unordered pair, so (A, B) and (B, A) both match. A
		/// null operand compares as null and never matches a name.
		/// </summary>
		private bool IsCombination(Symbol[] argumentSymbols, string fullName1, string fullName2)
		{
			string[] names = { GetUnderlyingFullName(argumentSymbols[0]),
													GetUnderlyingFullName(argumentSymbols[1]) };

			return  ( names[0] == fullName1 && names[1] == fullName2 ) ||
							( names[1] == fullName1 && names[0] == fullName2 );
		}

		/// <summary>
		/// The result defaults to Double, and only Decimal / Decimal stays Decimal. A Single
		/// operand gives Single unless the other side is Double, so Single / Int32 is Single but
		/// Single / Double is Double.
		/// </summary>
		private Symbol ResolveDivide(SymbolTree symbolTree, Symbol[] argumentSymbols)
		{
			Symbol returnSymbol = symbolTree.ResolveFullyQualifiedName("System.Double");

			if ( IsCombination(argumentSymbols, "System.Decimal", "System.Decimal") )
			{
				returnSymbol = symbolTree.ResolveFullyQualifiedName("System.Decimal");
			}
			else if ( GetUnderlyingFullName(argumentSymbols[0]) == "System.Single" ||
								GetUnderlyingFullName(argumentSymbols[1]) == "System.Single" )
			{
				if ( GetUnderlyingFullName(argumentSymbols[0]) != "System.Double" && 
						 GetUnderlyingFullName(argumentSymbols[1]) != "System.Double")
				{
					returnSymbol = symbolTree.ResolveFullyQualifiedName("System.Single");
				}
			}

			return returnSymbol;
		}

		/// <summary>
		/// Returns null for an unresolved operand, so callers can compare names without their own
		/// null checks.
		/// </summary>
		private string GetUnderlyingFullName(Symbol symbol)
		{
			if (symbol != null)
				return symbol.UnderlyingType.FullName;
			return null;
		}

		/// <summary>
		/// Linear search giving the position on the ladder, or -1 when the name is absent or null.
		/// </summary>
		private int FindLowToHighIndex(string symbolFullName, string[] symbolFullNames)
		{
			for(int index = 0; index < symbolFullNames.Length; index++)
			{
				if (symbolFullNames[index] == symbolFullName)
				{
					return index;
				}
			}

			return -1;
		}

		private Symbol GetSymbolWithGreatestRange(SymbolTree symbolTree, Symbol[] argumentSymbols, string maxSymbolFullNameAllowed)
		{
			return GetSymbolWithGreatestRange(symbolTree, argumentSymbols, maxSymbolFullNameAllowed, null);
		}

		/// <summary>
		/// Maps each operand to its ladder position, clamps it between the floor and the cap, and
		/// keeps the largest. A final index of -1 means no operand was numeric and no floor was
		/// given, so the result is null.
		/// </summary>
		private Symbol GetSymbolWithGreatestRange(SymbolTree symbolTree, Symbol[] argumentSymbols, string maxSymbolFullNameAllowed, string minSymbolFullNameAllowed)
		{
			// ordered from low to high
			string[] symbolFullNames = { "System.Byte",
																	 "System.Int16",
																	 "System.Int32", 
																	 "System.Int64",
																	 "System.Single",
																	 "System.Double",
																	 "System.Decimal" };


			Symbol retunSymbol = null;
			// With no cap given, the top of the ladder, Decimal, is the limit.
			int maxIndex = symbolFullNames.Length-1;
			if (maxSymbolFullNameAllowed != null)
			{
				maxIndex = FindLowToHighIndex( maxSymbolFullNameAllowed, symbolFullNames );
			}

			// A floor of -1 has no effect, because Math.Max with -1 leaves any ladder index
			// unchanged.
			int minIndex = -1;
			if (minSymbolFullNameAllowed != null)
			{
				minIndex = FindLowToHighIndex( minSymbolFullNameAllowed, symbolFullNames );
			}

			int rangedIndex = -1;
			foreach(Symbol symbol in argumentSymbols)
			{
				// Unknown or null operands sit at -1, so a floor lifts them to it: with an Int32
				// floor, a String operand counts as Int32.
				rangedIndex = Math.Max(rangedIndex,
					 Math.Min(maxIndex,
						 Math.Max(minIndex, 
						 FindLowToHighIndex( GetUnderlyingFullName(symbol), symbolFullNames ) ) ) );
			}

			if (rangedIndex >= 0)
			{
				retunSymbol = symbolTree.ResolveFullyQualifiedName( symbolFullNames[rangedIndex] );
			}

			return retunSymbol;
		}

		private Symbol[] GetArgumentSymbols(Symbol currentScope, XmlNode node, Symbol[] allImports)
		{
			// Exactly the first two child nodes are taken as the left and right operands, and each
			// resolved symbol is replaced by its underlying type.
			Symbol[] argumentSymbols = new Symbol[2];

			for(int nodeIndex = 0; nodeIndex < 2; nodeIndex++)
			{
				argumentSymbols[nodeIndex] = ResolveNode(currentScope, node.ChildNodes[nodeIndex], allImports);
				if (argumentSymbols[nodeIndex] != null)
				{
					argumentSymbols[nodeIndex] = argumentSymbols[nodeIndex].UnderlyingType;
				}
			}

			return argumentSymbols;
		}
	}
}

/*
 * Resolves a name, optionally qualified by a parent expression, to the symbol it refers to. Names
 * inside If and ElseIf directives resolve to System.Object. Otherwise a qualified name is searched
 * among the members of the parent's underlying type, then through a default member, then as an
 * array. An unqualified name is searched through the scopes and imports, then as an array.
 * Arguments of an enclosing IndexOrInvocationExpression narrow the search unless the context makes
 * them unreliable, and array matches mark the argument list with Index="true".
 */
using System;
using System.Xml;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;

namespace VBTranslator.NodeResolvers
{
	/// <summary>
	/// Summary description for TargetExpressionResolver.
	/// </summary>
	public class TargetExpressionResolver : NodeResolver
	{
		public TargetExpressionResolver(string nodeName) : base(nodeName)
		{
		}

		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			Symbol determinedSymbol = null;
			SymbolTree symbolTree = currentScope.GetRoot();
			
			//check for a preprocessor directive first.
			determinedSymbol = ResolveInPreprocessorDirective(symbolTree, node);

			if (determinedSymbol == null)
			{
				// Get the left child node
				XmlNode parentNode = node.SelectSingleNode("Parent");
				// Get right child as current node
				XmlNode childNode = node.SelectSingleNode("Child");

				//detect the global name prefix case
				if (childNode.InnerText == "Global")
				{
					if (parentNode == null)
					{
						if (childNode.ParentNode != null)
						{
							if (childNode.ParentNode.ParentNode != null)
							{
								if (childNode.ParentNode.ParentNode.ParentNode != null)
								{
									((XmlElement)childNode.ParentNode.ParentNode.ParentNode).SetAttribute("Global", "true");
								}
							}
						}
					}
				}

				if(parentNode != null)
				{
					Symbol symbolForParent = GetSymbolForParent(currentScope, parentNode, allImports);
					if(symbolForParent != null)
					{
						// Resolve Arguments
						XmlNode argumentCollectionNode;
						// arguments is null unless the node is an InvocationTargetExpression two
						// levels under an IndexOrInvocationExpression that has an
						// ArgumentCollection; argumentCollectionNode is set only in that case.
						Symbol [] arguments = ResolveArguments(symbolTree, node, out argumentCollectionNode);

						bool ignoreArgument = false;

						//donot base the resolution on the arguments if the parentexpressionresolver
						//could not resolve the argument.	because it was passed by reference to
						//a delegate (addressof keyword)
						if (arguments == null && node.ParentNode != null && node.ParentNode.Name == "DelegateArgumentExpression")
						{
							ignoreArgument = true;
						}

						//donot base the resolution on the arguments either if the
						//method is generic.  because it will be confused with a simple parenthesized
						//expression
						if (symbolForParent.UnderlyingType != null)
						{
							if (symbolForParent.UnderlyingType.IsGeneric)
							{
								ignoreArgument = true;
							}
						}

						// Resolve member in parent
						SearchCriteria criteria = new SearchCriteria(childNode.InnerText, Symbol.SymbolType.All, arguments, ignoreArgument);						
						if (symbolForParent.UnderlyingType != null)
						{	
							determinedSymbol = symbolForParent.UnderlyingType.FindChild(criteria);

							// See if child has a default member
							if (determinedSymbol == null)
							{
								// Determine if there is a default member
								Symbol parentReferenceSymbol;
								// parentReferenceSymbol is recorded on the node through
								// AddBaseSymbolToNode whether or not a default member was found.
								determinedSymbol = ResolveWithDefaultMember(symbolForParent.UnderlyingType, childNode.InnerText, arguments, out parentReferenceSymbol);
								
								AddBaseSymbolToNode(parentReferenceSymbol, node);
							}

							// See if child is an array
							if (determinedSymbol == null)
							{
								// Retries by name alone, ignoring arguments, so x.Items(0) can
								// match a member Items whose type is an array.
								determinedSymbol = ResolveWithArray(currentScope, symbolForParent, childNode.InnerText, node, allImports);
								if (determinedSymbol != null)
								{
									((XmlElement)argumentCollectionNode).SetAttribute("Index", "true");
								}
							}						
						}
					}
				}
				else
				{
					bool ignoreArguments = false;
					if (node.ParentNode.Name == "DelegateArgumentExpression")
					{
						ignoreArguments = true;
					}

					// Determine the symbol based on the Current node only
					XmlNode argumentCollectionNode = null;
					Symbol [] arguments = ResolveArguments(symbolTree, node, out argumentCollectionNode);

					//if we have arguments, then the search has to be limited to only methods since the object itself was
					//not found
					Symbol.SymbolType symbolTypes = Symbol.SymbolType.All;
					if(arguments != null)
					{
						// Clears only the Type bit, so every other symbol kind can still be
						// matched.
						symbolTypes &= ~Symbol.SymbolType.Type;
					}

					//if we have a generic argument, then we cannot base the symbol on the arguments because the code that the xmlparser
					//built to understand it 'Signature (Of Resolved9)' is confused with a simple parenthesized expression
					if(arguments != null)
					{
						foreach (Symbol argumentSymbol in arguments)
						{
							if (argumentSymbol != null)
							{
								if (argumentSymbol.UnderlyingType != null)
								{
									if (argumentSymbol.UnderlyingType.IsGeneric)
									{ //the argument is generic --> the signature code will be incorrect
										ignoreArguments = true;
										break;
									}
								}
							}
						}
					}

					// Ignored arguments are also dropped from the criteria here, whereas the
					// qualified branch passes them along with the ignore flag.
					SearchCriteria criteria = new SearchCriteria(childNode.InnerText, symbolTypes, ignoreArguments ? null : arguments, ignoreArguments);
					determinedSymbol = SearchScopesForSymbol(currentScope, criteria, node, allImports);

					// See if its itself an array
					if (determinedSymbol == null)
					{
						// A null parent makes ResolveWithArray search the scopes the same way this
						// branch did.
						determinedSymbol = ResolveWithArray(currentScope, null, childNode.InnerText, node, allImports);
						if (determinedSymbol != null)
						{
							((XmlElement)argumentCollectionNode).SetAttribute("Index", "true");
						}
					}
				}
			}
			return determinedSymbol;
		}

		private Symbol ResolveInPreprocessorDirective(SymbolTree symbolTree, XmlNode node)
		{
			Symbol symbol = null;
			
			if (node.ParentNode != null && node.ParentNode.ParentNode != null)
			{
				string parentNodeParentName = node.ParentNode.ParentNode.Name;

				if (parentNodeParentName == "IfDirective" || parentNodeParentName == "ElseIfDirective")
				{
					symbol = symbolTree.ResolveFullyQualifiedName("System.Object");
				}
			}

			return symbol;
		}

		/// <summary>
		/// Searches by name alone, ignoring arguments, either in the scopes and imports or in the
		/// parent's underlying type, and keeps the candidate only if IsUnderlyingTypeAnArray
		/// accepts it.
		/// </summary>
		private Symbol ResolveWithArray(Symbol currentScope, Symbol parentSymbol, string childName, XmlNode node, Symbol[] allImports)
		{
			Symbol arrayCandidate = null;
			
			SearchCriteria criteria = new SearchCriteria(childName, Symbol.SymbolType.All, null, true);

			if(parentSymbol == null)
			{
				arrayCandidate = SearchScopesForSymbol(currentScope, criteria, node, allImports);
			}
			else
			{
				arrayCandidate = parentSymbol.UnderlyingType.FindChild(criteria);
			}

			if (!IsUnderlyingTypeAnArray(arrayCandidate))
			{
				arrayCandidate = null;
			}

			return arrayCandidate;
		}

		/// <summary>
		/// Returns true for an array type and also for a symbol whose underlying type is missing or
		/// is not a TypeSymbol; returns false for null.
		/// </summary>
		private bool IsUnderlyingTypeAnArray(Symbol symbol)
		{
			bool isArray = false;
			if (symbol != null)
			{
				//if the underlyingtype is null or an array --> true for both
				TypeSymbol underlyingTypeAsTypeSymbol = symbol.UnderlyingType as TypeSymbol;
				if(underlyingTypeAsTypeSymbol == null || underlyingTypeAsTypeSymbol.IsArray)
				{
					isArray = true;
				}
			}
			return isArray;
		}

		/// <summary>
		/// An empty Parent element, as in .Name inside a With block, takes the PrefixSymbol of the
		/// nearest enclosing WithBlock scope, walking up until one is found or the root is passed.
		/// Otherwise the parent expression is resolved through ResolveNode.
		/// </summary>
		protected Symbol GetSymbolForParent(Symbol currentScope, XmlNode parentNode, Symbol[] allImports)
		{
			Symbol parentSymbol = null;
			if (parentNode != null)
			{
				if(parentNode.FirstChild == null)
				{
					for(Symbol searchScope = currentScope ; parentSymbol == null && searchScope != null ; searchScope = searchScope.Parent)
					{
						if(searchScope.Type == Symbol.SymbolType.WithBlock)
						{
							parentSymbol = ((WithBlockSymbol) searchScope).PrefixSymbol;
						}
					}
				}
				else
				{
					parentSymbol = ResolveNode(currentScope, parentNode.FirstChild, allImports);
				}
			}
			return parentSymbol;
		}

		/// <summary>
		/// Returns Arguments for InvocationTargetExpression nodes
		/// </summary>
		/// <param name="node">Node to find child nodes for</param>
		/// <returns>Symbol assoicated with the child nodes</returns>
		public static Symbol[] ResolveArguments(SymbolTree symbolTree, XmlNode node)
		{
			ArrayList arguments = null;

			if (node.Name == "InvocationTargetExpression")
			{
				XmlNode ioie = node.ParentNode.ParentNode;
				if (ioie.Name == "IndexOrInvocationExpression")
				{
					XmlNode argCollection = ioie.SelectSingleNode("ArgumentCollection");
					if (argCollection != null)
					{
						arguments = new ArrayList();
						XmlNodeList argumentList = argCollection.SelectNodes("Argument");
						AddNodeListSymbolsToArrayList(symbolTree, argumentList, arguments);
					}
				}
			}
			// arguments stays null when there is no argument collection, while an empty collection
			// gives an empty list.
			return ConvertArrayListToSymbolArray(arguments);
		}


		private static Symbol[] ResolveArguments(SymbolTree symbolTree, XmlNode node, out XmlNode argumentCollectionNode)
		{
			argumentCollectionNode = null;
			ArrayList arguments = null;

			if (node.Name == "InvocationTargetExpression")
			{
				XmlNode ioie = node.ParentNode.ParentNode;
				if (ioie.Name == "IndexOrInvocationExpression")
				{
					argumentCollectionNode = ioie.SelectSingleNode("ArgumentCollection");
					if (argumentCollectionNode != null)
					{
						arguments = new ArrayList();
						XmlNodeList argumentList = argumentCollectionNode.SelectNodes("Argument");
						AddNodeListSymbolsToArrayList(symbolTree, argumentList, arguments);
					}
				}
			}
			return ConvertArrayListToSymbolArray(arguments);
		}

		/// <summary>
		/// An argument that fails to resolve but has child nodes is dropped, while an empty
		/// argument node, such as the omitted one in f(a, , c), adds a null placeholder; the list
		/// can therefore be shorter than the argument count.
		/// </summary>
		private static void AddNodeListSymbolsToArrayList(SymbolTree symbolTree, XmlNodeList nodeList, ArrayList arrayList)
		{
			Symbol argumentSymbol;
			foreach (XmlNode argNode in nodeList)
			{
				argumentSymbol = FindSymbol(symbolTree, argNode);
				if (argumentSymbol == null)
				{
					if (!argNode.HasChildNodes)
					{
						arrayList.Add(null);
					}
				}
				else
				{
					arrayList.Add(argumentSymbol);
				}
			}
		}
	}
}

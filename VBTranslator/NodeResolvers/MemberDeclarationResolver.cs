/*
 * Finds the existing member symbol for a constructor, method, operator, external method or
 * property declaration node, searching for the kind given at construction. The name comes from the
 * Name child. For constructors the name is ".cctor" when the constructor is Shared or sits inside
 * a module, and ".ctor" otherwise. Operator names are mapped to op_ method names. The resolved
 * parameter types are passed to the search so the right overload is picked. For external methods,
 * ref parameters that the declaration marks ByVal are switched to by-value.
 */
using System;
using System.Collections;
using System.Xml;

namespace VBTranslator.NodeResolvers {
	public class MemberDeclarationResolver : NodeResolver {

		private Symbol.SymbolType symbolType;

		public MemberDeclarationResolver(string nodeName, Symbol.SymbolType symbolType)
			: base(nodeName) {
			this.symbolType = symbolType;
		}

		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope) {
			string symbolName = null;

			XmlNode nameNode = node.SelectSingleNode("Name");

			if (nameNode != null) {
				symbolName = nameNode.InnerText;
			}
			else if (node.Name == "ConstructorDeclaration") {
				//Special handling for the constructor names
				if (node.SelectSingleNode("OtherModifier[.=\"Shared\"]") != null || node.ParentNode.ParentNode.Name == "ModuleTypeDeclaration"){
					symbolName = ".cctor";
				}
				else {
					symbolName = ".ctor";
				}
			}
			//C# does not allow method names that correspond to operators e.g. Or
			//so they have to be converted to a method name C# recognizes e.g. op_BitwiseOr
			if(node.Name == "OperatorOverLoadDeclaration") {
				symbolName = GetOperatorName(symbolName);
			}
			if (symbolName != null) {
				//Look in ParameterCollection for type info for resolving ambiguity
				XmlNode parameterCollection = node.SelectSingleNode("ParameterCollection");
				ArrayList parameterTypes = new ArrayList();
				if (parameterCollection != null) {
					// Resolving the parameter collection first puts SymbolId attributes on the
					// TypeName nodes, which FindSymbol then reads. Parameters whose type resolves
					// to nothing are skipped, so the list can be shorter than the declared
					// parameters.
					ResolveNode(currentScope, parameterCollection, allImports);
					XmlNodeList parameters = parameterCollection.SelectNodes("Parameter");
					SymbolTree root = currentScope.GetRoot();
					foreach (XmlNode parameter in parameters) {
						XmlNode typeName = parameter.SelectSingleNode("TypeName|ArrayType/TypeName");
						Symbol symbol = FindSymbol(root, typeName);
						if (symbol != null) parameterTypes.Add(symbol);
					}
				}
				SearchCriteria searchCriteria = new SearchCriteria(symbolName, symbolType, ConvertArrayListToSymbolArray(parameterTypes), false);
				Symbol memberSymbol = currentScope.FindChild(searchCriteria);
				if (node != null && memberSymbol != null && node.Name == "ExternalMethodDeclaration" && parameterCollection != null) {
					XmlNodeList parameters = parameterCollection.SelectNodes("Parameter");
					MethodSymbol methodSymbol = memberSymbol as MethodSymbol;
					// The method's children are expected to be one leading child followed by the
					// parameters in order, so XML parameter k is paired with child k+1; the
					// adjustment runs only when the counts agree.
					if (parameters.Count == methodSymbol.GetAllChildren().Length - 1) {
						int index = 1;
						Symbol[] childList = methodSymbol.GetAllChildren();
						foreach (XmlNode parameter in parameters) {
							ParameterSymbol parameterSymbol = childList[index] as ParameterSymbol;
							// The change goes only from ref to by-value, never the other way; the
							// Modifier text is compared case-insensitively.
							if (parameterSymbol.IsRef && parameter["Modifier"].InnerText.ToLower() == "byval") {
								parameterSymbol.IsRef = false;
							}
							index++;
						}
					}
				}
				return memberSymbol;
			}
			return null;
		}
		//Convert the operator names to corrosponding methods supported by C#
		private string GetOperatorName(string name) {
			// Names not in this list come back unchanged; e.g. "Add" becomes "op_Addition", while
			// an unlisted "Mod" stays "Mod".
			if (name == "Or") {
				name = "op_BitwiseOr";
			}
			else if (name == "Add") {
				name = "op_Addition";
			}
			else if (name == "Subtract") {
				name = "op_Subtraction";
			}
			else if (name == "Multiply") {
				name = "op_Multiply";
			}
			else if (name == "Divide") {
				name = "op_Division";
			}
			else if (name == "And") {
				name = "op_BitwiseAnd";
			}
			else if (name == "IntegerDivide") {
				name = "op_IntegerDivision";
			}
			else if (name == "Exponent") {
				name = "op_Exponent";
			} 
			else if (name == "Not") {
				name = "op_OnesComplement";
			}
			return name;
		}
	}
}

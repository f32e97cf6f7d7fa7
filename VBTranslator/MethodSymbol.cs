/*
 * Symbol for a reflected method or constructor, holding its parameter, generic-argument, local and
 * block symbols and its return type. For methods, the constructor also registers the return type
 * with the root symbol. It then creates a local symbol for the return value, named after the
 * method, or after the property for a get_ accessor. GetAllChildren combines these lists, which is
 * how MemberSymbol's argument matching finds the parameters. Aliases made by
 * CloneAsVBStandardMemberAlias share these same lists with the original, so symbols added through
 * either one appear in both.
 */
using System;
using System.Reflection;
using System.Collections;
using System.CodeDom.Compiler;
using Common;

namespace VBTranslator
{
	/// <summary>
	/// MethodSymbol saves a defined method in the symbol tree.
	/// </summary>
	public class MethodSymbol : MemberSymbol, ICodeBlock
	{
		private ArrayList parameterSymbols;
		private ArrayList genericTypeSymbols;
		private TypeSymbol returnType;
		/// <summary>
		/// Created here because the constructor overload for constructors never fills these lists,
		/// while Add, GetAllChildren and WriteData all use them.
		/// </summary>
		private ArrayList localSymbols = new ArrayList();
		private ArrayList blockSymbols = new ArrayList();
		private bool isGenericMethod;

		/// <param name="parent">parent scope</param>
		/// <param name="methodInfo">reflected method information</param>
		public MethodSymbol(Symbol parent, MethodInfo methodInfo) : base(parent, methodInfo.Name, Symbol.SymbolType.Method, InterpretVisibility(methodInfo), methodInfo)
		{

			parameterSymbols = LoadParameterSymbols(methodInfo.GetParameters());
			genericTypeSymbols = loadGenericTypeSymbols(methodInfo);

			if (methodInfo.IsGenericMethod)
			{
				isGenericMethod = true;
			}

			if (methodInfo.ReturnType != null)
			{
				returnType = GetRoot().AddSymbol(methodInfo.ReturnType);
			
				// a Return Method has the same name as the function, while
				// getters/setters have a return symbol named "value" for getters
				// and have no return symbol for setters.
				if (methodInfo.ReturnType.FullName != NOTHING)
				{
					string returnName = Name;
					// For a special-name getter such as get_Count, the return local is named
					// Count.
					if (methodInfo.IsSpecialName && Name.StartsWith("get_"))
					{
						returnName = Name.Substring("get_".Length);
					}

					DataSymbol returnSymbol = new LocalSymbol(this, returnName, returnType, true);

					// A return type that is one of the method's own generic parameters is replaced
					// by that parameter's base type, e.g. Object for an unconstrained T, and this
					// local is always added.
					if (methodInfo.IsGenericMethod && methodInfo.ReturnType.IsGenericParameter)
					{
						returnType = GetRoot().AddSymbol(methodInfo.ReturnType.BaseType);
						returnSymbol = new LocalSymbol(this, returnName, returnType, true);
						localSymbols.Add(returnSymbol);
					}
					else
					{
						// In every other case the return local is kept only when its type resolved
						// to a symbol.
						if (returnSymbol.UnderlyingType != null) 
						{
							localSymbols.Add(returnSymbol);
						}
					}
				}
			}

			SetIsStatic( methodInfo.IsStatic );
		}

		public bool IsGenericMethod
		{
			get { return isGenericMethod; }
		} 

		private ArrayList loadGenericTypeSymbols(MethodInfo methodInfo)
		{
			ArrayList typeSymbolList = new ArrayList();

			Type[] genericTypes = methodInfo.GetGenericArguments(); // returns array of generic types if it is a generic method
			foreach(Type type in genericTypes)
			{
				typeSymbolList.Add(new TypeSymbol(this, type));
			}

			return typeSymbolList;
		}

		/// <param name="parent">parent scope</param>
		/// <param name="constructorInfo">reflected constructor information</param>
		public MethodSymbol(Symbol parent, ConstructorInfo constructorInfo) : base(parent, constructorInfo.Name, Symbol.SymbolType.Constructor, InterpretVisibility(constructorInfo), constructorInfo)
		{
			// Constructors get no return type and no generic list, so UnderlyingType is null for
			// them and GetAllChildren takes its null-list branch.
			parameterSymbols = LoadParameterSymbols(constructorInfo.GetParameters());
		}

		/// <param name="parent">parent scope</param>
		/// <param name="methodSymbol">method symbol to copy</param>
		protected MethodSymbol(Symbol parent, MethodSymbol methodSymbol) : base(parent, methodSymbol)
		{
			parameterSymbols = methodSymbol.parameterSymbols;
			genericTypeSymbols = methodSymbol.genericTypeSymbols;
			localSymbols = methodSymbol.localSymbols;
			blockSymbols = methodSymbol.blockSymbols;
			returnType = methodSymbol.returnType;
			isGenericMethod = methodSymbol.isGenericMethod;
		}

		public override MemberSymbol CloneAsVBStandardMemberAlias(Symbol parent)
		{
			return new MethodSymbol(parent, this);
		}

		public void Add(LocalSymbol localSymbol)
		{
			localSymbols.Add(localSymbol);
		}
		
		public void Add(BlockSymbol blockSymbol)
		{
			blockSymbols.Add(blockSymbol);
		}

		/// <summary>
		/// Underlying returnType of the method (if method has a return value)
		/// </summary>
		public override Symbol UnderlyingType
		{
			get { return returnType; }
		}


		public override string FullName
		{
			get 
			{ 
				string parameterNames = "";
				// Parameter names, not types, go in the parentheses; for example, parameters a and
				// b append "(a,b)" to the base full name.
				for(int priorParamIndex = 0; priorParamIndex < parameterSymbols.Count; priorParamIndex++)
				{
					if (priorParamIndex > 0)
						parameterNames += ",";

					parameterNames += ((ParameterSymbol)parameterSymbols[priorParamIndex]).Name;
				}
				return base.FullName + "(" + parameterNames + ")"; 
			}
		}

		public override Symbol[] GetAllChildren()
		{
			if (genericTypeSymbols == null)
			{
				ArrayList[] symbolLists = { localSymbols, blockSymbols, parameterSymbols };
				return CombineSymbolArrays(symbolLists);
			}
			else
			{
				ArrayList[] symbolLists = { localSymbols, blockSymbols, parameterSymbols, genericTypeSymbols };
				return CombineSymbolArrays(symbolLists);
			}
		}


		/// <summary>
		/// Maps reflection access flags to Symbol.Visibility; any method that none of the tests
		/// match, including a public one, becomes Public.
		/// </summary>
		private static Symbol.Visibility InterpretVisibility(MethodBase methodBase)
		{
			Symbol.Visibility visibility;

			if (methodBase.IsFamilyOrAssembly)
			{
				visibility = Symbol.Visibility.ProtectedOrInternal;
			}
			else if (methodBase.IsFamily)
			{
				visibility = Symbol.Visibility.Protected;
			}
			else if (methodBase.IsAssembly)
			{
				visibility = Symbol.Visibility.Internal;
			}
			else if (methodBase.IsPrivate)
			{
				visibility = Symbol.Visibility.Private;
			}
			else
			{
				visibility = Symbol.Visibility.Public;
			}

			return visibility;
		}

		public override void WriteData(IndentedTextWriter textWriter)
		{
			textWriter.WriteLine("<MethodSymbol>");
			textWriter.Indent++;

			base.WriteData(textWriter);
			WriteSymbolArray("Parameters", parameterSymbols, textWriter);
			WriteSymbolId("ReturnSymbolId", returnType, textWriter);
			WriteSymbolArray("LocalSymbols", localSymbols, textWriter);
			WriteSymbolArray("BlockSymbols", blockSymbols, textWriter);

			textWriter.Indent--;
			textWriter.WriteLine("</MethodSymbol>");
		}
    
		protected override void SetIsUsed(bool isUsed)
		{
			base.SetIsUsed(isUsed);

			// Marking a method used or unused marks each of its parameters and its return type the
			// same way.
			foreach(ParameterSymbol parameter in parameterSymbols)
			{
				parameter.IsUsed = isUsed;
			}

			SetIsUsed(returnType, isUsed);
		}
	}
}

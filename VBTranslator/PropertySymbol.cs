/*
 * Builds a property symbol from reflection. Accessor method symbols are created first, and
 * visibility and static-ness are then read from the getter, falling back to the setter. The
 * property type is registered in the root tree and the index parameters are loaded as children.
 * Marking the property used also marks its parameters and accessors. A protected copy constructor
 * lets an alias share all of this under another parent.
 */
using System.Reflection;
using System.Collections;
using System.CodeDom.Compiler;
using Common;

namespace VBTranslator
{
	/// <summary>
	/// Create a properties and add it to the symbol tree
	/// </summary>
	public class PropertySymbol : DataSymbol
	{
		private MethodSymbol getMethod;
		private MethodSymbol setMethod;
		private ArrayList parameterSymbols;
   
		/// <param name="parent">parent scope</param>
		/// <param name="propertyInfo">reflected property information</param>
		public PropertySymbol(Symbol parent, PropertyInfo propertyInfo) : base(parent, propertyInfo.Name, SymbolType.Property, propertyInfo)
		{
			if (propertyInfo.CanRead)
			{
				try
				{
					// Passing true includes non-public accessors. A SecurityException leaves
					// getMethod null, and the property then takes its visibility and static flag
					// from the setter.
					MethodInfo getMethodInfo = propertyInfo.GetGetMethod(true);
					getMethod = new MethodSymbol(this, getMethodInfo);
				}
				catch(System.Security.SecurityException)
				{
					// We can't read the property, so just 
					// skip the assignment
				}
			}

			if (propertyInfo.CanWrite)
			{
				MethodInfo setMethodInfo = propertyInfo.GetSetMethod(true);
				setMethod = new MethodSymbol(this, setMethodInfo);
			}

			// Must come after the accessors are created, because both InterpretVisibility and
			// SetIsStaticFlag read getMethod and setMethod.
			SetVisibility( InterpretVisibility() );

			SymbolTree symbolTree = GetRoot();

			TypeSymbol returnTypeSymbol = symbolTree.AddSymbol(propertyInfo.PropertyType);
			SetDataType(returnTypeSymbol);
			
			SetIsStaticFlag();

			try
			{
				parameterSymbols = LoadParameterSymbols(propertyInfo.GetIndexParameters());
			}
			catch(System.Security.SecurityException)
			{
				// We can't read the property parameters, so just
				// skip the assignment
			}
		}

		/// <param name="parent">parent scope</param>
		/// <param name="propertySymbol">property symbol to copy</param>
		protected PropertySymbol(Symbol parent, PropertySymbol propertySymbol) : base(parent, propertySymbol)
		{
			// Copies references, so the alias and the original share the same accessor symbols and
			// the same parameter list object.
			getMethod = propertySymbol.getMethod;
			setMethod = propertySymbol.setMethod;
			parameterSymbols = propertySymbol.parameterSymbols;
		}

		public MethodSymbol GetMethod
		{
			get
			{
				return getMethod;
			}
		}

		public MethodSymbol SetMethod
		{
			get
			{
				return setMethod;
			}
		}

		public bool IsSupported
		{
			get
			{
				// Example: an indexer with a ByRef index argument gives false. Properties with no
				// index parameters, or whose parameters could not be read, count as supported. The
				// loop keeps scanning after a hit, which does not change the result.
				bool isSupported = true;

				if (parameterSymbols != null)
				{
					for(int priorParameterIndex = 0; priorParameterIndex < parameterSymbols.Count; priorParameterIndex++)
					{
						ParameterSymbol parameterSymbol = (ParameterSymbol)parameterSymbols[priorParameterIndex];

						if (parameterSymbol.IsRef || parameterSymbol.IsOut)
						{
							isSupported = false;
						}
					}
				}

				return isSupported;
			}
		}

		/// <summary>
		/// If the underlying method is a property, then indicate if the parmeters are specified
		/// </summary>
		public bool HasParameters
		{
			get 
			{
				bool hasParameters = false; 

				if (parameterSymbols != null)
				{
					hasParameters = parameterSymbols.Count > 0;
				}

				return hasParameters;
			}
		}

		/// <summary>
		/// Used when a VB standard module's members are aliased into the enclosing namespace; the
		/// alias differs from the original only in its parent.
		/// </summary>
		public override MemberSymbol CloneAsVBStandardMemberAlias(Symbol parent)
		{
			return new PropertySymbol(parent, this);
		}

		private void SetIsStaticFlag()
		{
			bool isStatic = false;
			
			if (getMethod != null)
			{
				isStatic = getMethod.IsStatic;
			}
			else if (setMethod != null)
			{
				isStatic = setMethod.IsStatic;
			}
		
			SetIsStatic(isStatic);
		}

		/// <summary>
		/// With neither accessor present, the property stays Public.
		/// </summary>
		private Symbol.Visibility InterpretVisibility()
		{
			Symbol.Visibility visibility = Symbol.Visibility.Public;

			if (getMethod != null)
			{
				visibility = getMethod.GetVisibility();
			}
			else if (setMethod != null)
			{
				visibility = setMethod.GetVisibility();
			}

			return visibility;
		}


		public override Symbol[] GetAllChildren()
		{
			ArrayList children = new ArrayList();

			if (parameterSymbols != null)
			{
				// Cloning keeps the stored parameter list from gaining the accessors added below.
				// Children come out as parameters first, then the getter, then the setter.
				children = (ArrayList)parameterSymbols.Clone();
			}

			if (getMethod != null) children.Add(getMethod);
			if (setMethod != null) children.Add(setMethod);

			ArrayList[] symbolLists = { children };
			return CombineSymbolArrays(symbolLists);
		}
    
		protected override void SetIsUsed(bool isUsed)
		{
			base.SetIsUsed(isUsed);

			if (parameterSymbols != null)
			{
				foreach(ParameterSymbol parameter in parameterSymbols)
				{
					parameter.IsUsed = isUsed;
				}
			}

			// The static helper skips accessors that are null.
			SetIsUsed( getMethod, isUsed );
			SetIsUsed( setMethod, isUsed );
		}

		public override void WriteData(IndentedTextWriter textWriter)
		{
			textWriter.WriteLine("<PropertySymbol>");
			textWriter.Indent++;

			base.WriteData(textWriter);
			WriteUsedSymbol("GetMethod", getMethod, textWriter);
			WriteUsedSymbol("SetMethod", setMethod, textWriter);
			WriteSymbolArray("Parameters", parameterSymbols, textWriter);

			textWriter.Indent--;
			textWriter.WriteLine("</PropertySymbol>");
		}
	}
}

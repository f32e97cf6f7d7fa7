/*
 * Abstract base for symbols of type members, adding static and default-member flags, a usage
 * counter and alias support to Symbol. It overrides IsMatch and IsBetterMatchThan to drive
 * overload choice. IsMatch checks that the call's argument types fit the member's parameters.
 * IsBetterMatchThan decides whether this member is preferred over another candidate for the same
 * arguments. Parameters are found among the symbols returned by GetAllChildren, so subclasses must
 * return their ParameterSymbols there.
 */
using System;
using System.Reflection;
using System.Collections;

namespace VBTranslator
{
	public abstract class MemberSymbol : Symbol
	{
		#region Constants, Constructors

		private bool			isStatic;
		private bool			isDefault;
		private Symbol			originalParent;
		private int usageCount;		// Number of times the member was accessed
		
        public abstract MemberSymbol CloneAsVBStandardMemberAlias(Symbol parent);

		public MemberSymbol(Symbol parent, string name, SymbolType type,
			Visibility visibility, MemberInfo memberInfo)
			: base (parent, name, type, visibility)
		{
			SetIsDefault(memberInfo);
		}

		public MemberSymbol(Symbol parent, string name, SymbolType type, MemberInfo memberInfo)
			: base (parent, name, type)
		{
			SetIsDefault(memberInfo);
		}

		public MemberSymbol(Symbol parent, string name, SymbolType type)
			: base (parent, name, type)
		{
			isDefault = false;
		}

		/// <summary>
		/// Name, type and the static and default flags are copied, but visibility and usage count
		/// are not; the source member's parent becomes the original parent, which marks the new
		/// symbol as an alias.
		/// </summary>
		protected MemberSymbol(Symbol parent, MemberSymbol memberSymbol)
			: base (parent, memberSymbol.Name, memberSymbol.Type)
		{
			isStatic = memberSymbol.isStatic;
			isDefault = memberSymbol.isDefault;
			
			originalParent = memberSymbol.Parent;
		}
		#endregion

		#region Get/Read/Write Methods

		public bool			IsStatic			{ get { return isStatic;							} }
		public bool			IsVBStandardMemberAlias { get { return originalParent != null;		} }
		public Symbol		OriginalParent		{ get { return originalParent;					} }
		public int			UsageCount			{ get { return usageCount;						} }


		public void IncrementUsageCount() { ++usageCount; }
		public void DecrementUsageCount() { --usageCount; }

		protected void SetIsStatic(bool isStatic)
		{
			this.isStatic = isStatic;
		}

		public bool IsDefault
		{
			get { return isDefault; }
		}
		
		private void SetIsDefault(MemberInfo memberInfo)
		{
			// Set member as default
			System.Type type = memberInfo.ReflectedType;
			// The member is default when it is one of the members that its reflected type reports
			// through GetDefaultMembers.
			MemberInfo[] defaultMembers = type.GetDefaultMembers();
			foreach (MemberInfo defaultMember in defaultMembers)
			{
				if (memberInfo == defaultMember)
				{
					isDefault = true;
					break;
				}
			}
		}
		#endregion
	
		#region IsMatch() / IsBetterMatchThan()

		protected override bool IsMatch(SearchCriteria searchCriteria)
		{
			bool		isMatch = base.IsMatch(searchCriteria);

			// Argument checks run only after the base match succeeds, and only when the criteria
			// do not ask to ignore arguments.
			if (isMatch && searchCriteria.IgnoreArguments == false)
				isMatch = DoArgumentsMatch(searchCriteria.Arguments);

			return isMatch;
		}

		protected override bool IsBetterMatchThan(Symbol symbol, SearchCriteria searchCriteria)
		{
			bool		isBetter = base.IsBetterMatchThan(symbol, searchCriteria);
			MemberSymbol	memberSymbol = symbol as MemberSymbol;

			if (isBetter && memberSymbol != null)
			{
				Symbol[]	arguments = searchCriteria.Arguments;
				// Without arguments the choice falls back to visibility: this member stays better
				// only when its visibility value is at least the other's.
				if (arguments == null)
					isBetter = GetVisibility() >= symbol.GetVisibility();
				else
				{
					ParameterSymbol[] parameters = GetParameters();
					ParameterSymbol[] otherParameters = memberSymbol.GetParameters();

					// If only the other member has exactly as many parameters as there are
					// arguments, this member loses and the loop below does not run.
					if (arguments.Length != parameters.Length && arguments.Length == otherParameters.Length)
						isBetter = false;

					for (int i = 0; i < arguments.Length && isBetter != false; i++)
					{
						if (arguments[i] != null)
						{
							Symbol		argumentType	= arguments[i].UnderlyingType;
							// Arguments past the last parameter reuse the last parameter, so a
							// trailing param array absorbs extra arguments and is compared by its
							// element type.
							ParameterSymbol parameter = parameters[Math.Min(i, parameters.Length - 1)];
							Symbol		parameterType	= parameter.UnderlyingType;
							if (parameter.IsParamArray && parameterType is TypeSymbol)
								parameterType = ((TypeSymbol)parameterType).ElementType;

							ParameterSymbol otherParameter = otherParameters[Math.Min(i, otherParameters.Length - 1)];
							Symbol		otherParameterType = otherParameter.UnderlyingType;
							if (otherParameter.IsParamArray && otherParameterType is TypeSymbol)
								otherParameterType = ((TypeSymbol)otherParameterType).ElementType;
						
							// This member loses here when the two parameter types differ (or only
							// the other member still has a parameter at this position), both are
							// types, the other's type converts to this one's, and this one's type
							// is not Object; the other parameter is then the narrower choice.
							if ((parameterType != otherParameterType || parameters.Length-1 < i && otherParameters.Length-1 >= i)
								&& parameterType is TypeSymbol && otherParameterType is TypeSymbol
								&& ((TypeSymbol)otherParameterType).CanConvertTo((TypeSymbol)parameterType)
								&& parameterType.FullName != "System.Object")   // If Parameter accepts an instance of OtherParameter?
							{
								isBetter = false;
							}
							else if (argumentType == otherParameterType)  // If Argument is an instance of OtherParameterType
							{
								isBetter = false;
							}
							else
							{
								// The first position that loses ends the loop, so this member
								// stays better only if every non-null argument reaches this
								// branch.
								isBetter = true;
							}
						}
					}
				}
			}
			return isBetter;
		}


		#region Arguments

		private bool DoArgumentsMatch(Symbol[] symbols)
		{
			bool		doMatch = true;
			if (symbols == null)
				symbols = new Symbol[0];
			ParameterSymbol[]	parameters = GetParameters();

			// If there are no parameters and we pass any arguments then we know they don't match
			if (parameters.Length == 0 && symbols.Length > 0)
				doMatch = false;
			// do a better check if they don't the same amount
			else if (parameters.Length != symbols.Length)
			{
				// find out if the optionals are set for any of the params
				bool hasOptionalParams = false;
				// A count mismatch is allowed only if some parameter is optional or a param array;
				// the loop below then checks each position.
				for (int i = 0; i < parameters.Length; i++)
				{
					if (parameters[i].IsOptional || parameters[i].IsParamArray)
					{
						hasOptionalParams = true;
						break;
					}
				}
				// if the params don't have optionals set and there parameters are not the same
				// length it can't be the correct parameter
				if (!hasOptionalParams)
					doMatch = false;
			}

			for (int i = 0; i < Math.Max(symbols.Length, parameters.Length) && doMatch != false; i++)
			{
				// parameters is never empty here, because an empty list either skips the loop or
				// has already failed. Example: three arguments against (string, params int[])
				// check the third argument against the param array.
				ParameterSymbol		parameter = parameters[Math.Min(i, parameters.Length - 1)];

				// We cannot pass less arguments unless all of the rest are optional
				if (i >= symbols.Length)
				{
					if (!parameter.IsOptional && !parameter.IsParamArray)
						doMatch = false;
				}
				else
				{
					Symbol			symbol = symbols[i];

					// A null entry in the argument list passes only against an optional parameter.
					if (symbol == null)
					{
						if (!parameter.IsOptional)
							doMatch = false;
					}
					else
					{
						Symbol		argType = symbol.UnderlyingType;	// UnderlyingType also resolves Parameters
						Symbol		paramType = parameter.UnderlyingType;	// UnderlyingType also resolves Parameters

						if (argType != null && paramType != null)
						{
							doMatch = DoTypeSymbolsMatch(argType, paramType);
							// A param array is retried against its element type, so a single int
							// argument can match a params int[] parameter.
							if (!doMatch && parameter.IsParamArray
								&& paramType.GetType() == typeof(TypeSymbol))
							{
								// if a param array doesn't match with the datatype try to match
								// it against the underlying array data type
								paramType = ((TypeSymbol)paramType).ElementType;
								doMatch = DoTypeSymbolsMatch(argType, paramType);
							}
						}
					}
				}
			}
			return doMatch;
		}

		private bool DoTypeSymbolsMatch(Symbol symbolOne, Symbol symbolTwo)
		{
			bool		doMatch = true;

			// Only symbols whose runtime class is exactly TypeSymbol are compared, so subclasses
			// such as GenericTypeSymbol give no match.
			if (symbolOne.GetType() == typeof(TypeSymbol)
				&& symbolTwo.GetType() == typeof(TypeSymbol))
			{
				if (symbolOne != symbolTwo)
				{
					TypeSymbol		argType = (TypeSymbol) symbolOne;
					TypeSymbol		paramType = (TypeSymbol) symbolTwo;

					// Types match when the argument converts to the parameter, or when one side is
					// numeric and the other an enum, in either direction.
					if ((argType.IsNumericType == false
						|| symbolTwo.Type != SymbolType.Enum)
						&& (paramType.IsNumericType == false
						|| symbolOne.Type != SymbolType.Enum)
						&& argType.CanConvertTo(paramType) == false)
							doMatch = false;
				}
			}
			else
				doMatch = false;

			return doMatch;
		}
		#endregion
		#endregion


		protected ArrayList LoadParameterSymbols(System.Reflection.ParameterInfo[] parameterInfos)
		{
			ArrayList			parameterSymbols = new ArrayList();

			foreach (ParameterInfo parameterInfo in parameterInfos)
				parameterSymbols.Add(new ParameterSymbol(this, parameterInfo));
			
			return parameterSymbols;
		}

		private ParameterSymbol[] GetParameters()
		{
			ArrayList		parameters = new ArrayList();
			Symbol[]		allChildren = GetAllChildren();
		
			foreach (Symbol child in allChildren)
			{
				if (child.Type == SymbolType.Parameter)
					parameters.Add(child);
			}
			return (ParameterSymbol[])parameters.ToArray(typeof(ParameterSymbol));
		}

		#region I/O

		public override void WriteData(System.CodeDom.Compiler.IndentedTextWriter textWriter)
		{
			textWriter.WriteLine("<MemberSymbol>");
			textWriter.Indent++;
			
			base.WriteData(textWriter);
				
			textWriter.WriteLine("<IsStatic>{0}</IsStatic>", IsStatic);
			textWriter.WriteLine("<IsDefault>{0}</IsDefault>", IsDefault);
			WriteSymbolId("OriginalParentSymbolId", originalParent, textWriter);


			textWriter.Indent--;
			textWriter.WriteLine("</MemberSymbol>");
		}

		#endregion
	}
}

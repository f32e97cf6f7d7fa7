/*
 * Wraps a reflected method parameter as a symbol, recording its type symbol, its by-ref, out,
 * optional and ParamArray flags, and its default value. The parameter's type is registered in the
 * root tree when the symbol is built. Marking the parameter used also marks that type used, and
 * lookups that carry call arguments never match a parameter.
 */
using System;
using System.Reflection;

namespace VBTranslator
{
	public class ParameterSymbol : Symbol, IData
	{
		private TypeSymbol		dataType;
		private bool			isOptional;
		private bool			isRef;
		private bool			isOut;
		private bool			isParamArray;
		private object			defaultValue;


		public ParameterSymbol(Symbol parent, ParameterInfo parameterInfo)
			: base(parent, parameterInfo.Name, SymbolType.Parameter)
		{
			SymbolTree			root = GetRoot();

			// AddSymbol unwraps by-ref types, so a "ref int" parameter gets the System.Int32
			// symbol. Whether the parameter is by-ref is kept separately in isRef.
			dataType = root.AddSymbol(parameterInfo.ParameterType);
			isOptional = parameterInfo.IsOptional;
			string typeName = parameterInfo.ParameterType.FullName;

			// For a generic parameter T, the type symbol becomes that of T's base type.
			// Type.FullName is null for generic parameters, so the plain Name is used instead.
			if (parameterInfo.ParameterType.IsGenericParameter)
			{
				dataType = root.AddSymbol(parameterInfo.ParameterType.BaseType);
				isOptional = parameterInfo.IsOptional;
				typeName = parameterInfo.ParameterType.Name;
			}

			if (typeName != null)
			{
				// By-ref types carry a trailing '&' in their names, e.g. "System.Int32&". Out
				// parameters are by-ref too, so they are excluded here and flagged only by isOut.
				// A parameter marked both IsOut and IsIn ends up with neither flag.
				isRef = !parameterInfo.IsOut && typeName.IndexOf("&") >= 0;
				isOut = parameterInfo.IsOut && !parameterInfo.IsIn;
			}

			// Check if has ParamArray att.
			object[]		customAttributes = parameterInfo.GetCustomAttributes(typeof(ParamArrayAttribute), false);
			isParamArray = customAttributes != null && customAttributes.Length > 0;

			// Null, DBNull.Value and Missing all mean "no default" and are stored as null; any
			// other value is kept raw.
			if (parameterInfo.DefaultValue == null
				|| parameterInfo.DefaultValue == DBNull.Value
				|| parameterInfo.DefaultValue.GetType() == typeof(Missing))
					defaultValue = null;
			else
				defaultValue = parameterInfo.RawDefaultValue;
		}


		public override Symbol UnderlyingType
		{
			get { return DataType;	}
		}
		
		public TypeSymbol DataType
		{	get { return dataType;		}		}
		public bool IsOptional
		{	get { return isOptional;	}		}
		
		public bool IsRef
		{
			get { return isRef;			}
			set { isRef = value;		}
		}
		public bool IsOut
		{
			get { return isOut;			}
		}

		public bool IsParamArray
		{	get { return isParamArray;	}		}

		public object DefaultValue
		{	get { return defaultValue;	}		}


		protected override void SetIsUsed(bool isUsed)
		{
			base.SetIsUsed(isUsed);
			Symbol.SetIsUsed(dataType, isUsed);
		}


		/// <summary>
		/// Refuses every match when the criteria carry arguments that are not ignored. A call
		/// lookup such as Foo(x) can reach methods but never a parameter named Foo.
		/// </summary>
		protected override bool IsMatch(SearchCriteria searchCriteria)
		{
			// Arguments should not be set when not searching for a method, property etc.
			if (searchCriteria.IgnoreArguments == false &&
				searchCriteria.Arguments != null)
					return false;

			return base.IsMatch (searchCriteria);
		}
		protected override bool IsBetterMatchThan(Symbol symbol, SearchCriteria searchCriteria)
		{
			// Arguments should not be set when not searching for a method, property etc.
			if (searchCriteria.IgnoreArguments == false &&
				searchCriteria.Arguments != null)
					return false;

			return base.IsBetterMatchThan(symbol, searchCriteria);
		}


		#region I/O

		/// <summary>
		/// Writes the data type as a symbol id reference rather than nesting it, and prints "null"
		/// when there is no default value.
		/// </summary>
		public override void WriteData(System.CodeDom.Compiler.IndentedTextWriter textWriter)
		{
			textWriter.WriteLine("<ParameterSymbol>");
			textWriter.Indent++;
			
			base.WriteData(textWriter);
				
			WriteSymbolId("DataSymbolId", dataType, textWriter);
			textWriter.WriteLine("<IsOptional>{0}</IsOptional>", IsOptional);
			textWriter.WriteLine("<IsRef>{0}</IsRef>", IsRef);
			textWriter.WriteLine("<IsOut>{0}</IsOut>", IsOut);
			textWriter.WriteLine("<DefaultValue>{0}</DefaultValue>",
				DefaultValue == null ? "null" : DefaultValue.ToString());

			textWriter.Indent--;
			textWriter.WriteLine("</ParameterSymbol>");
		}

		#endregion
	}
}

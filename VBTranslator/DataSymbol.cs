/*
 * Base for symbols that hold a value of some type, such as events and locals, keeping a reference
 * to the TypeSymbol of that value. Subclasses set the type after construction through SetDataType,
 * so DataType stays null until they do. The copy constructor carries the type over when a member
 * is cloned. The data type is also exposed as UnderlyingType, which the resolvers use to look up
 * members, and it is marked used together with the symbol itself.
 */
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;

namespace VBTranslator
{
	public abstract class DataSymbol : MemberSymbol, IData
	{
		private TypeSymbol dataType;

		/// <summary>
		/// Do not use this constructor outside of Symbol Subclasses.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="type"></param>
		/// <param name="parent"></param>
		public DataSymbol(Symbol parent, string name, SymbolType type, Visibility visibility, System.Reflection.MemberInfo memberInfo) : base(parent, name, type, visibility, memberInfo)
		{
		}

		/// <summary>
		/// Do not use this constructor outside of Symbol Subclasses.
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="name"></param>
		/// <param name="type"></param>
		/// <param name="memberInfo"></param>
		public DataSymbol(Symbol parent, string name, SymbolType type, System.Reflection.MemberInfo memberInfo) : base(parent, name, type, memberInfo)
		{
		}

		/// <summary>
		/// Do not use this constructor outside of Symbol Subclasses.
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="dataSymbol"></param>
		protected DataSymbol(Symbol parent, DataSymbol dataSymbol) : base(parent, dataSymbol)
		{
			// Only the data type is copied here; everything else about the source is handed to the
			// base constructor.
			this.dataType = dataSymbol.dataType;
		}

		/// <summary>
		/// Do not use this constructor outside of Symbol Subclasses.
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="name"></param>
		/// <param name="type"></param>
		public DataSymbol(Symbol parent, string name, SymbolType type) : base(parent, name, type)
		{
		}

		public TypeSymbol DataType 
		{ 
			get 
			{ 
				return this.dataType; 
			} 
		}

		protected void SetDataType(TypeSymbol dataType)
		{
			this.dataType = dataType;
		}

		/// <summary>
		/// Resolvers search children through UnderlyingType, so member lookups on a data symbol go
		/// to the type of its value rather than to the symbol itself.
		/// </summary>
		public override Symbol UnderlyingType
		{
			get
			{
				return this.DataType;
			}
		}

		protected override void SetIsUsed(bool isUsed)
		{
			base.SetIsUsed(isUsed);

			// Propagates the same flag to the data type through the static Symbol.SetIsUsed
			// helper, so marking a variable used also marks its type.
			Symbol.SetIsUsed(this.dataType, isUsed);
		}

		#region Debugging Methods
		public override void WriteData(System.CodeDom.Compiler.IndentedTextWriter textWriter)
		{
			textWriter.WriteLine("<DataSymbol>");
			textWriter.Indent++;

			base.WriteData(textWriter);

			// Write data element
			Symbol.WriteSymbolId("DataSymbolId", this.dataType, textWriter);

			textWriter.Indent--;
			textWriter.WriteLine("</DataSymbol>");
		}
		#endregion
	}
}

/*
 * Represents a local variable whose data type is known at creation, optionally flagged as the
 * return value of its enclosing member. Both public constructors set the type right away, and the
 * alias clone copies the flag along with the data type.
 */
using System.CodeDom;
using System.CodeDom.Compiler;

namespace VBTranslator
{
	public class LocalSymbol : DataSymbol
	{
		/// <summary>
		/// Equivalent to the four-argument form with isReturnValue left at its default of false.
		/// </summary>
		public LocalSymbol(Symbol parent, string name, TypeSymbol dataType) : base (parent, name, SymbolType.Local)
		{
			this.SetDataType(dataType);
		}

		public LocalSymbol(Symbol parent, string name, TypeSymbol dataType, bool isReturnValue) : base (parent, name, SymbolType.Local)
		{
			this.SetDataType(dataType);
			this.isReturnValue = isReturnValue;
		}

		protected LocalSymbol(Symbol parent, LocalSymbol localSymbol) : base(parent, localSymbol)
		{
			this.isReturnValue = localSymbol.isReturnValue;
		}

		public override MemberSymbol CloneAsVBStandardMemberAlias(Symbol parent)
		{
			return new LocalSymbol(parent, this);
		}

		public bool IsReturnValue
		{
			get
			{
				return isReturnValue;
			}
		}

		#region Private Members
		/// <summary>
		/// Assigned only in the constructors, so it never changes after creation.
		/// </summary>
		private bool isReturnValue;
		#endregion

		#region Debugging Methods
		public override void WriteData(System.CodeDom.Compiler.IndentedTextWriter textWriter)
		{
			textWriter.WriteLine("<LocalSymbol>");
			textWriter.Indent++;

			base.WriteData(textWriter);

			// Write data element
			textWriter.WriteLine("<IsReturnValue>{0}</IsReturnValue>", isReturnValue.ToString());

			textWriter.Indent--;
			textWriter.WriteLine("</LocalSymbol>");
		}
		#endregion
	}
}

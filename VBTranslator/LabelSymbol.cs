/*
 * Defines a named, always public symbol for a statement label; it carries no data beyond the base
 * symbol, and its debug output wraps the base fields in a LabelSymbol element.
 */
using System.CodeDom;
using System.CodeDom.Compiler;

namespace VBTranslator
{
	public class LabelSymbol : Symbol
	{
		public LabelSymbol(Symbol parent, string name) : base(parent, name, SymbolType.Label, Visibility.Public)
		{
		}

		#region Debugging Methods
		public override void WriteData(IndentedTextWriter textWriter)
		{
			textWriter.WriteLine("<LabelSymbol>");
			textWriter.Indent++;

			base.WriteData(textWriter);

			textWriter.Indent--;
			textWriter.WriteLine("</LabelSymbol>");
		}
		#endregion
	}
}

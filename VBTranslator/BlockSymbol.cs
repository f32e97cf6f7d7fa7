/*
 * Represents an unnamed, always public block scope in the symbol tree that keeps nested blocks and
 * local variables in two separate lists. Children go in through the Add overloads and come back
 * out through GetAllChildren and WriteData, with blocks listed before locals in both.
 */
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;

namespace VBTranslator
{
	public class BlockSymbol : Symbol, ICodeBlock
	{
		public BlockSymbol(Symbol parent) : base (parent, "", SymbolType.Block, Visibility.Public)
		{			
		}

		/// <summary>
		/// Same as the one-argument form, except the caller picks the symbol type instead of Block;
		/// the name stays empty and visibility stays public.
		/// </summary>
		public BlockSymbol(Symbol parent, SymbolType symbolType) : base (parent, "", symbolType, Visibility.Public)
		{			
		}

		public void Add(LocalSymbol localSymbol)
		{
			this.localSymbols.Add(localSymbol);
		}

		public void Add(BlockSymbol blockSymbol)
		{
			this.blockSymbols.Add(blockSymbol);
		}

		/// <summary>
		/// Nested blocks come before locals in the returned array, the same order WriteData uses.
		/// </summary>
		public override Symbol[] GetAllChildren()
		{
			return CombineSymbolArrays(new ArrayList[] {this.blockSymbols, this.localSymbols});
		}

		#region Private Members
		private ArrayList blockSymbols = new ArrayList();
		private ArrayList localSymbols = new ArrayList();
		#endregion

		#region Optional Debugging Methods
		public override void WriteData(System.CodeDom.Compiler.IndentedTextWriter textWriter)
		{
			textWriter.WriteLine("<BlockSymbol>");
			textWriter.Indent++;

			base.WriteData(textWriter);

			// Write data element
			WriteSymbolArray("Blocks", this.blockSymbols, textWriter);
			// Locals are written under the element name Fields.
			WriteSymbolArray("Fields", this.localSymbols, textWriter);

			textWriter.Indent--;
			textWriter.WriteLine("</BlockSymbol>");
		}
		#endregion
	}
}

/*
 * Represents a With block scope that holds the symbol its prefix expression resolved to.
 */
using System.CodeDom.Compiler;

namespace VBTranslator {
	public class WithBlockSymbol : BlockSymbol {
		private Symbol prefixSymbol;

		public WithBlockSymbol(Symbol parent, Symbol prefixSymbol)
			: base(parent, SymbolType.WithBlock) {
			this.prefixSymbol = prefixSymbol;
		}

		public Symbol PrefixSymbol {
			get {
				return this.prefixSymbol;
			}
		}

		public override void WriteData(IndentedTextWriter textWriter) {
			textWriter.WriteLine("<WithBlockSymbol>");
			textWriter.Indent++;
			base.WriteData(textWriter);
			// The prefix is written as a symbol id reference, inside the WithBlockSymbol element
			// and after the base block's data.
			Symbol.WriteSymbolId("PrefixSymbol", prefixSymbol, textWriter);
			textWriter.Indent--;
			textWriter.WriteLine("</WithBlockSymbol>");
		}
	}
}

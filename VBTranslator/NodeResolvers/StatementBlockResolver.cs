/*
 * Creates a BlockSymbol for a statement-block node under the current scope. Unless that scope is a
 * type, it also registers the block with the scope when the scope implements ICodeBlock. Blocks
 * placed directly inside a type, such as initialization blocks, still get a symbol but are not
 * added to the type.
 */
using System.Xml;

namespace VBTranslator.NodeResolvers
{
	/// <summary>
	/// Summary description for StatementBlockResolver.
	/// </summary>
	public class StatementBlockResolver : NodeResolver
	{
		public StatementBlockResolver(string nodeName) : base(nodeName)
		{
		}

		#region Resolve StatementBlock
		protected override Symbol Resolve(Symbol currentScope, XmlNode node, Symbol[] allImports, ref bool symbolIsNewScope)
		{
			BlockSymbol blockSymbol = new BlockSymbol(currentScope);

			//only add code blocks if their parent isn't a type.  ie. a codeblock in a method or constructor
			//(type symbol can have initialization blocks that are NOT in a constructor or method)
			if (!(currentScope is TypeSymbol))
			{
				AddBlockSymbolToParent(currentScope, blockSymbol);
			}

			return blockSymbol;
		}
		#endregion

		/// <summary>
		/// A parent that does not implement ICodeBlock is left unchanged, and the block then stays
		/// unregistered.
		/// </summary>
		protected static void AddBlockSymbolToParent(Symbol parent, BlockSymbol blockSymbol)
		{
			// Add symbol as a block symbol to parent
			ICodeBlock codeBlock = parent as ICodeBlock;
			if (codeBlock != null)
			{
				codeBlock.Add(blockSymbol);
			}
		}
	}
}

/*
 * Lets a code-block scope receive the local variables and nested blocks declared in it.
 */
namespace VBTranslator
{
	/// <summary>
	/// ICodeBlock denotes a block of code like an if statement or 
	/// scheduled expression for the read pointer. i.e. assign X = 7 + 2
	/// </summary>
	public interface ICodeBlock
	{
		void Add(LocalSymbol localSymbol);
		void Add(BlockSymbol blockSymbol);
	}
}

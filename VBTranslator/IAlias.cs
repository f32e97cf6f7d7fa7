/*
 * Lets a symbol report whether it stands in for another symbol, and switch that link off.
 */
namespace VBTranslator
{
	/// <summary>
	/// IAlias denotes a symbol that is an alias or
	/// representation of a different symbol
	/// </summary>
	public interface IAlias
	{
		bool IsAlias { get; }
		bool IsAliasActive { get; }
		Symbol AliasedSymbol { get; }
		void DeactivateAliases();
	}
}

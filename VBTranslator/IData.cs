/*
 * Exposes the type symbol that a data-carrying symbol evaluates to.
 */
namespace VBTranslator
{
	/// <summary>
	/// IData denotes a symbol that has a return type. i.e. WriteLine returns 
	/// a VariantType
	/// </summary>
	public interface IData
	{
		TypeSymbol DataType { get; }
	}
}

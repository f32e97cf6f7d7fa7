/*
 * Builds a symbol-tree entry for a field read through reflection. The public constructor takes the
 * name, visibility and static flag from the FieldInfo, and registers the field's type in the root
 * symbol tree so that the returned type symbol becomes the field's data type. The protected
 * constructor copies an existing field under another parent, and CloneAsVBStandardMemberAlias uses
 * it to make alias clones.
 */
using System.Reflection;
using System.CodeDom.Compiler;

namespace VBTranslator
{
	/// <summary>
	/// FieldSymbol saves a defined field in the symbol tree.
	/// </summary>
	public class FieldSymbol : DataSymbol
	{
		public FieldSymbol(Symbol parent, FieldInfo fieldInfo) : base(parent, fieldInfo.Name, SymbolType.Field, InterpretVisibility(fieldInfo), fieldInfo)
		{
			SymbolTree symbolTree = GetRoot();
			TypeSymbol returnTypeSymbol = symbolTree.AddSymbol(fieldInfo.FieldType);
			SetDataType(returnTypeSymbol);

			SetIsStatic(fieldInfo.IsStatic);
		}

		/// <param name="parent">parent scope</param>
		/// <param name="fieldSymbol">field symbol to copy</param>
		protected FieldSymbol(Symbol parent, FieldSymbol fieldSymbol) : base(parent, fieldSymbol)
		{
		}

		public override MemberSymbol CloneAsVBStandardMemberAlias(Symbol parent)
		{
			return new FieldSymbol(parent, this);
		}

		/// <summary>
		/// Family-or-assembly is tested before family and assembly alone. A field that matches none
		/// of the checks is treated as Public.
		/// </summary>
		private static Symbol.Visibility InterpretVisibility(FieldInfo fieldInfo)
		{
			Symbol.Visibility visibility;

			if (fieldInfo.IsFamilyOrAssembly)
			{
				visibility = Symbol.Visibility.ProtectedOrInternal;
			}
			else if (fieldInfo.IsFamily)
			{
				visibility = Symbol.Visibility.Protected;
			}
			else if (fieldInfo.IsAssembly)
			{
				visibility = Symbol.Visibility.Internal;
			}
			else if (fieldInfo.IsPrivate)
			{
				visibility = Symbol.Visibility.Private;
			}
			else
			{
				visibility = Symbol.Visibility.Public;
			}

			return visibility;
		}

		public override void WriteData(IndentedTextWriter textWriter)
		{
			textWriter.WriteLine("<FieldSymbol>");
			// The indent goes up by one for the base output and must come back down before the
			// closing tag, so later sibling entries stay at the right depth.
			textWriter.Indent++;

			base.WriteData(textWriter);

			textWriter.Indent--;
			textWriter.WriteLine("</FieldSymbol>");
		}
	}
}

/*
 * Builds an event symbol from a reflected EventInfo. Its data type is the event's handler delegate
 * type, registered in the root symbol tree, and its visibility is taken from the add accessor.
 * That accessor is kept as a MethodSymbol whose parent is this event, and it is shared with clones
 * made for standard-member aliases.
 */
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;

namespace VBTranslator
{
	public class EventSymbol : DataSymbol
	{
		public EventSymbol(Symbol parent, EventInfo eventInfo) : base(parent, eventInfo.Name, SymbolType.Event)
		{
			MethodInfo methodInfo = eventInfo.GetAddMethod();
			if(methodInfo != null)
			{
				this.addMethod = new MethodSymbol(this, methodInfo);
			}

			// The handler type is added through the tree root, so its TypeSymbol is available
			// before SetDataType stores it.
			SymbolTree symbolTree = GetRoot();
			TypeSymbol typeSymbol = symbolTree.AddSymbol(eventInfo.EventHandlerType);
			SetDataType(typeSymbol);

			SetVisibility(InterpretVisibility());
		}

		protected EventSymbol(Symbol parent, EventSymbol eventSymbol) : base(parent, eventSymbol)
		{
			// The clone reuses the source's add-method symbol, which was constructed with the
			// source event as its parent.
			this.addMethod = eventSymbol.addMethod;
		}

		public override MemberSymbol CloneAsVBStandardMemberAlias(Symbol parent)
		{
			return new EventSymbol(parent, this);
		}

		/// <summary>
		/// Falls back to Public when there is no add method symbol; otherwise the accessor's
		/// visibility is used.
		/// </summary>
		private Visibility InterpretVisibility()
		{
			Visibility visibility = Visibility.Public;

			if(this.addMethod != null)
			{
				visibility = this.addMethod.GetVisibility();
			}

			return visibility;
		}

		#region Private Members
		private MethodSymbol addMethod;

		#endregion

		#region Debugging Methods
		public override void WriteData(System.CodeDom.Compiler.IndentedTextWriter textWriter)
		{
			textWriter.WriteLine("<EventSymbol>");
			textWriter.Indent++;

			base.WriteData(textWriter);

			// Write data element
			Symbol.WriteUsedSymbol("AddMethod", this.addMethod, textWriter);

			textWriter.Indent--;
			textWriter.WriteLine("</EventSymbol>");
		}
		#endregion
	}
}

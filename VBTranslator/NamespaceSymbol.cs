/*
 * Represents a namespace in the symbol tree, keeping its child namespaces, types and members in
 * three separate lists. The same class can also act as an alias for another namespace. An alias
 * hangs under the root of the aliased namespace's tree and shares that namespace's list objects,
 * so children added through either one are seen by both, and marking the alias used also marks its
 * target. An alias can be found only while it is active; DeactivateAliases switches aliases off
 * down through child namespaces and types, and after that IsMatch and IsBetterMatchThan reject
 * them. WriteData writes either the children or, for an alias, only the target's id.
 */
using System.Collections;

namespace VBTranslator
{
	public class NamespaceSymbol : Symbol, IAlias
	{
		private bool			isAlias				= false;
		private bool			isAliasActive		= false;
		private NamespaceSymbol	aliasedNamespace	= null;

		/// <summary>
		/// The lists are kept apart so GetAllChildren can return namespaces, then types, then
		/// members; for an alias these fields refer to the aliased namespace's own list objects.
		/// </summary>
		private ArrayList		namespaceSymbols	= new ArrayList();
		private ArrayList		typeSymbols			= new ArrayList();
		private ArrayList		memberSymbols		= new ArrayList();

		#region Constructors

		public NamespaceSymbol(Symbol parent, string name, bool isRoot)
			: base(parent, name, isRoot ? SymbolType.Root : SymbolType.Namespace, Visibility.Public)
		{
		}

		/// <summary>
		/// An alias is parented to the tree root rather than to the namespace it stands for, and it
		/// starts out active.
		/// </summary>
		public NamespaceSymbol(NamespaceSymbol aliasedNamespace, string name)
			: base(aliasedNamespace.GetRoot(), name, Symbol.SymbolType.Namespace, Symbol.Visibility.Public)
		{
			isAlias			= true;
			isAliasActive	= true;

			this.aliasedNamespace = aliasedNamespace;
			// Because the list references are shared, calling Add on the alias adds to the
			// target's children as well.
			this.namespaceSymbols = aliasedNamespace.namespaceSymbols;
			this.typeSymbols = aliasedNamespace.typeSymbols;
			this.memberSymbols = aliasedNamespace.memberSymbols;

		}

		#endregion

		#region IAlias Implementation

		public bool IsAlias				{ get{ return isAlias;				} }
		public bool IsAliasActive		{ get{ return isAliasActive;		} }
		public Symbol AliasedSymbol	{ get { return aliasedNamespace;	} }

		public void DeactivateAliases()
		{
			// Only an alias changes its flag; an ordinary namespace just passes the call on to its
			// child namespaces and types (members are not visited).
			if (isAlias)
				isAliasActive = false;

			// Deactivate aliases of all children
			foreach (NamespaceSymbol childNamespace in namespaceSymbols)
				childNamespace.DeactivateAliases();
			foreach (TypeSymbol childType in typeSymbols)
				childType.DeactivateAliases();
		}

		#endregion

		/// <summary>
		/// Using an alias counts as using the namespace it stands for, so the used flag is passed
		/// on to the target.
		/// </summary>
		protected override void SetIsUsed(bool isUsed)
		{
			base.SetIsUsed(isUsed);
			if (isAlias)
				aliasedNamespace.SetIsUsed(isUsed);
		}

		#region Add Child Symbols

		public void Add(MemberSymbol memberSymbol)
		{
			memberSymbols.Add(memberSymbol);
		}
		public void Add(NamespaceSymbol namespaceSymbol)
		{
			namespaceSymbols.Add(namespaceSymbol);
		}
		public void Add(TypeSymbol typeSymbol)
		{
			typeSymbols.Add(typeSymbol);
		}

		#endregion


		/// <summary>
		/// Walks a dotted path from this namespace, reusing any child namespace that already exists
		/// and creating only the missing ones, then returns the last one; e.g. "A.B.C" with only A
		/// present finds A, creates B under A and C under B, and returns C.
		/// </summary>
		internal NamespaceSymbol Add(string fullNamespace)
		{
			string[]		namespaces = fullNamespace.Split(".".ToCharArray());
			NamespaceSymbol	parentNamespaceSymbol = this;
			NamespaceSymbol	namespaceSymbol;

			foreach (string nspace in namespaces)
			{
				namespaceSymbol = (NamespaceSymbol)parentNamespaceSymbol.FindChild(
					new SearchCriteria(nspace, SymbolType.Namespace));
				if (namespaceSymbol == null)
				{
					namespaceSymbol = new NamespaceSymbol(parentNamespaceSymbol, nspace, false);
					parentNamespaceSymbol.Add(namespaceSymbol);
				}
				parentNamespaceSymbol = namespaceSymbol;
			}
			return parentNamespaceSymbol;
		}

		/// <summary>
		/// The TypesOnly kind keeps a namespace with the same name from being returned; the result
		/// is cast to TypeSymbol.
		/// </summary>
		public TypeSymbol FindTypeChild(string name)
		{
			return (TypeSymbol)FindChild(new SearchCriteria(name, SymbolType.TypesOnly));
		}


		#region IsMatch() / IsBetterMatchThan()

		protected override bool IsMatch(SearchCriteria searchCriteria)
		{
			// Once deactivated, an alias matches no search at all, which hides it from lookups.
			if (isAlias && isAliasActive == false)
				return false;

			return base.IsMatch(searchCriteria);
		}

		protected override bool IsBetterMatchThan(Symbol symbol, SearchCriteria searchCriteria)
		{
			if (isAlias && isAliasActive == false)
				return false;

			// The namespace that holds a generic method's type parameters is named like the method's type: the type wins.
			if (symbol is TypeSymbol)
				return false;

			return base.IsBetterMatchThan(symbol, searchCriteria);
		}

		#endregion

		#region Tree Navigation

		public override Symbol[] GetAllChildren()
		{
			return CombineSymbolArrays(namespaceSymbols, typeSymbols, memberSymbols);
		}

		#endregion

		#region I/O

		public override void WriteData(System.CodeDom.Compiler.IndentedTextWriter textWriter)
		{
			textWriter.WriteLine("<NamespaceSymbol>");
			textWriter.Indent++;
			
			base.WriteData(textWriter);

			// An alias writes only its target's id, because its children are the target's and
			// would otherwise be written twice.
			if (isAlias)
				textWriter.WriteLine("<AliasSymbolId>{0}</AliasSymbolId>",
					aliasedNamespace.Id);
			else
			{
				WriteSymbolArray("Namespaces", namespaceSymbols, textWriter);
				WriteSymbolArray("Types", typeSymbols, textWriter);
				WriteSymbolArray("Members", memberSymbols, textWriter);
			}
			
			textWriter.Indent--;
			textWriter.WriteLine("</NamespaceSymbol>");
		}

		#endregion
	}
}

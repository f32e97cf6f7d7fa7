/*
 * Base class for every node of the symbol tree. Each node holds a sanitized name, a kind flag, a
 * visibility, a parent link and a used flag. Every instance also gets a process-wide id equal to
 * its position in a static list, which FindSymbolById indexes. Child lookup runs through the
 * virtual GetAllChildren, IsMatch and IsBetterMatchThan, which subclasses override. An array name
 * that matches nothing is retried without its brackets, and the array type is then made. WriteData
 * emits XML fragments and writes only symbols flagged as used.
 */
using System.Collections;

namespace VBTranslator
{
	public class Symbol
	{
		#region Constants, Constructors

		public const int					UNKNOWN_SYMBOL_ID		= -1;
		public const string					UNKNOWN_ATTRIBUTE		= "?";
		internal const string				NOTHING					= "System.Void";

		/// <summary>
		/// Shared by all trees in the process and never cleared, so ids keep growing and allSymbols
		/// keeps every symbol referenced.
		/// </summary>
		private static int					lastSymbolId			= 0;
		private static ArrayList			allSymbols				= new ArrayList();

		private Symbol						parent;
		private string						name;
		private SymbolType					type;
		private Visibility					visibility;
		private bool						isUsed					= false;
		private int							symbolId;
		private bool						isGeneric				= false;
		/// <summary>
		/// Each kind is a distinct bit so kinds can be combined. For example, TypesOnly is
		/// 4+8+16+32 = 60, and All sets every bit so it matches any kind.
		/// </summary>
		[System.Flags]
		public enum SymbolType : uint
		{
			Root					= 1,
			Namespace				= 2,
			Class					= 4, 
			Enum					= 8,
			Struct					= 16,
			Interface				= 32,
			Method					= 64,
			Constructor				= 128,
			Field					= 256,
			Property				= 512,
			Event					= 1024,
			Parameter				= 2048,
			Label					= 4096,
			Local					= 8192,
			Block					= 16384,
			WithBlock				= 32768,
			All						= 0xFFFFFFFF,
			BlocksOnly				= WithBlock + Block,
			TypesOnly				= Class + Enum + Struct + Interface,
			CodeBlock				= BlocksOnly,
			Type					= TypesOnly,
			RootNamespaceDeclaration	= Root,
			NamespaceDeclaration	= Namespace,
			ClassTypeDeclaration	= Class,
			EnumTypeDeclaration		= Enum,
			StructTypeDeclaration	= Struct,
			InterfaceTypeDeclaration	= Interface,
			MethodDeclaration		= Method,
			ConstructorDeclaration	= Constructor,
			FieldDeclaration		= Field,
			PropertyDeclaration		= Property,
		}

		/// <summary>
		/// Values rise from least visible to most visible.
		/// </summary>
		public enum Visibility
		{
			Private					= 1,
			Protected				= 2,
			Internal				= 3,
			ProtectedOrInternal		= 4,
			Public					= 5
		}

		public Symbol(Symbol parent, string name, SymbolType type, Visibility visibility)
		{
			Init(parent, name, type, visibility);
		}

		public Symbol(Symbol parent, string name, SymbolType type)
		{
			Init(parent, name, type, Visibility.Public);
		}

		private void Init(Symbol parent, string name, SymbolType type, Visibility visibility)
		{
			this.parent				= parent;
			this.name				= SearchCriteria.SanitizeName(name);
			this.type				= type;
			this.visibility			= visibility;
			// Id and list position stay equal because both start at zero and every symbol takes
			// its id and is appended in the same step.
			this.symbolId			= lastSymbolId++;
			allSymbols.Add(this);
		}

		#endregion


		#region Get/Set/Read/Write Methods

		public string			Name				{ get { return name;		} }
		public SymbolType		Type				{ get { return type;		} }
		public bool				IsUsed
		{
			get { return isUsed;	}
			set { SetIsUsed(value);	}
		}
		public bool				IsGeneric			{ get { return isGeneric;	}	set { isGeneric = value;				} }
		public bool				IsNothing			{ get { return FullName == NOTHING;							} }

		/// <summary>
		/// Propagates up the parent chain. The early exit when the value is unchanged stops the
		/// walk at the first ancestor already in that state. Clearing the flag on a child therefore
		/// also clears it on every parent that was set.
		/// </summary>
		protected virtual void	SetIsUsed(bool isUsed)
		{
			if (IsUsed != isUsed)
			{
				this.isUsed = isUsed;
				if (parent != null)
					parent.IsUsed = isUsed;
			}
		}

		public Symbol			Parent				{ get { return parent;		} }
		public int				Id					{ get { return symbolId;	} }
		public virtual Symbol	UnderlyingType		{ get { return this;		} }

		public Visibility GetVisibility()
		{
			return visibility;
		}
		protected void SetVisibility(Visibility visibility)
		{
			this.visibility = visibility;
		}

		public virtual string FullName
		{
			get
			{
				string fullName = Name;
				// Stops below the root, whose name is left out. Example: Int32 under System under
				// the tree gives "System.Int32".
				for (Symbol parent = this.parent; parent != null && parent.Type != SymbolType.Root; parent = parent.Parent)
					fullName = parent.Name + "." + fullName;
				return fullName;
			}
		}

		public virtual string DebuggerDisplay
		{
			get
			{
				return string.Format("{0}, Name={1}", GetType().FullName, Name);
			}
		}

		public Symbol FindSymbolById(int id)
		{
			if (id >= 0 && id < allSymbols.Count)
				return (Symbol)allSymbols[id];
			return null;
		}

		public override string ToString()
		{
			return FullName;
		}

		#endregion
	
		#region Tree Navigation Methods

		protected virtual bool IsMatch(SearchCriteria searchCriteria)
		{
			// Bitwise test: a Class symbol matches TypesOnly (4 & 60 = 4) but not Method.
			if ((Type & searchCriteria.SymbolTypeFlags) > 0)
			{
				// A null name matches every symbol of the wanted kinds. Names compare
				// case-insensitively against the sanitized search name, so "count%" finds "Count".
				if (searchCriteria.Name == null
					|| string.Compare(searchCriteria.SanitizedName, Name, true) == 0)
						return true;

				// Check for Generic versus non-Generic symbol names
				if (IsGeneric && Name.IndexOf('`') > 0
					&& string.Compare(searchCriteria.SanitizedName,
						Name.Substring(0, Name.IndexOf('`')), true) == 0)
							return true;
			}
			return false;
		}

		private Symbol[] FindChildrenInSymbolTree(SearchCriteria searchCriteria)
		{
			Symbol[]		allChildren = GetAllChildren();
			ArrayList		foundSymbols = new ArrayList();

			foreach (Symbol child in allChildren)
			{
				if (child.IsMatch(searchCriteria))
					foundSymbols.Add(child);
			}
			// Passing the Symbol type makes ArrayList.ToArray build a Symbol[] rather than an
			// object[].
			return (Symbol[])foundSymbols.ToArray(System.Type.GetType("VBTranslator.Symbol"));
		}

		public Symbol[] FindChildren(SearchCriteria searchCriteria)
		{
			Symbol[]		children = FindChildrenInSymbolTree(searchCriteria);

			// If we didn't find anything and searchname is an arrayname
			// try search for the type array without symbols like '()'
			if (children.Length == 0 && searchCriteria.IsArrayName
				&& searchCriteria.HideArrayBrackets == false)
			{
				// Brackets are hidden only for the retry and restored before ArrayBrackets is read
				// below, because ArrayBrackets returns "" while they are hidden. Example:
				// "Int32[]" finds nothing, the retry finds "Int32", and each type found is then
				// replaced by its array type.
				searchCriteria.HideArrayBrackets = true;
				children = FindChildrenInSymbolTree(searchCriteria);
				searchCriteria.HideArrayBrackets = false;

				// add the array symbol if it doesn't exist
				for (int i = 0; i < children.Length; i++)
				{
					TypeSymbol typeSymbol = children[i] as TypeSymbol;
					if (typeSymbol != null)
					{
						bool	isGenericParameter;
						
						// When reflection can build the array type, it is registered in the tree
						// without a duplicate check. For a generic parameter, or when no type
						// results, a TypeSymbol named e.g. "T[]" is created under the element
						// symbol and flagged as an array.
						System.Type newArrayType = typeSymbol.CreateArrayType(
							searchCriteria.ArrayBrackets, out isGenericParameter);
						if (!isGenericParameter && newArrayType != null)
						{
							TypeSymbol newTypeSymbol = GetRoot().AddSymbol(newArrayType, false);
							children[i] = newTypeSymbol;
						}
						else
						{
							TypeSymbol	childType = new TypeSymbol(typeSymbol,
								typeSymbol.Name + searchCriteria.ArrayBrackets);
							childType.IsArray = true;
							children[i] = childType;
						}
					}
				}
			}
			return children;
		}

		public Symbol FindChild(SearchCriteria searchCriteria)
		{
			Symbol		child = null;
			Symbol[] children = FindChildren(searchCriteria);

			if (children.Length > 0)
			{
				// Starts with the first match and returns the first child it is not better than.
				// The loop begins at index 0, so the first child is first compared with itself.
				// With the base IsBetterMatchThan, which always returns true, the result is the
				// first match. For [A, B], if A.IsBetterMatchThan(A) is true and
				// A.IsBetterMatchThan(B) is false, B wins. No match gives null.
				child = children[0];
				for (int i = 0; i < children.Length; i++)
				{
					if (child.IsBetterMatchThan(children[i], searchCriteria) == false)
					{
						child = children[i];
						break;	// Don't allow user to have even more general datatypes later
					}
				}
			}
			return child;
		}

		/// <summary>
		/// Public wrapper so code outside the class hierarchy can call the protected comparison.
		/// </summary>
		public bool IsBetterMatchThanSymbol(Symbol symbol, SearchCriteria searchCriteria)
		{
			return IsBetterMatchThan(symbol, searchCriteria);
		}

		protected virtual bool IsBetterMatchThan(Symbol symbol, SearchCriteria searchCriteria)
		{
			return true;
		}

		public SymbolTree GetRoot()
		{
			Symbol		currentSymbol = this;

			// Precondition: the parent chain must end in a Root-kind symbol that is a SymbolTree;
			// otherwise the walk reaches null or the cast throws.
			while (currentSymbol.Type != SymbolType.Root)
				currentSymbol = currentSymbol.Parent;
			return (SymbolTree)currentSymbol;
		}

		public virtual Symbol[] GetAllChildren()
		{
			return new Symbol[0];
		}

		#endregion

		#region I/O

		public virtual void WriteData(System.CodeDom.Compiler.IndentedTextWriter textWriter)
		{
			textWriter.WriteLine("<Symbol Id='{0}'>", symbolId);
			textWriter.Indent++;

			// Only '&' is escaped before the name goes into the XML text.
			string		antiSanitizedName = name.Replace("&", "&amp;");

			textWriter.WriteLine("<Name>{0}</Name>", antiSanitizedName);
			textWriter.WriteLine("<Type>{0}</Type>", type.ToString());
			textWriter.WriteLine("<Visibility>{0}</Visibility>", visibility.ToString());
			textWriter.Indent--;
			textWriter.WriteLine("</Symbol>");
		}

		protected static Symbol[] CombineSymbolArrays(params ArrayList[] arrayLists)
		{
			ArrayList		combinedList = new ArrayList();

			foreach (ArrayList arrayList in arrayLists)
			{
				// Null lists are skipped, so callers can pass lists that may be absent straight
				// in.
				if (arrayList != null)
					combinedList.AddRange(arrayList);
			}
			return (Symbol[])combinedList.ToArray(System.Type.GetType("VBTranslator.Symbol"));
		}
		protected static void SetIsUsed(Symbol symbol, bool isUsed)
		{
			if (symbol != null)
				symbol.IsUsed = isUsed;
		}
		protected static void WriteSymbolId(string name, Symbol symbol, System.CodeDom.Compiler.IndentedTextWriter textWriter)
		{
			string		symbolId = "";
			if (symbol != null)
				symbolId = symbol.Id.ToString();
			textWriter.WriteLine("<{0}>{1}</{0}>", name, symbolId);
		}
		/// <summary>
		/// The wrapper element is written even when nothing inside is used; the list itself must
		/// not be null.
		/// </summary>
		protected static void WriteSymbolArray(string name, ArrayList arrayList, System.CodeDom.Compiler.IndentedTextWriter textWriter)
		{
			textWriter.WriteLine("<{0}>", name);
			textWriter.Indent++;
			foreach (Symbol child in arrayList)
			{
				if (child.IsUsed == true)
					child.WriteData(textWriter);
			}
			textWriter.Indent--;
			textWriter.WriteLine("</{0}>", name);
		}
		protected static void WriteUsedSymbol(string name, Symbol symbol, System.CodeDom.Compiler.IndentedTextWriter textWriter)
		{
			textWriter.WriteLine("<{0}>", name);
			textWriter.Indent++;	
			if (symbol != null && symbol.IsUsed == true)
			{
				symbol.WriteData(textWriter);
			}
			textWriter.Indent--;
			textWriter.WriteLine("</{0}>", name);
		}

		#endregion
	}
}

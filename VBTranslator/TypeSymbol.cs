/*
 * Represents a reflected .NET Type as a node of the symbol tree, taking its name, kind and
 * visibility from the Type at construction. Initialize must run after construction: it fills the
 * array, value-type, element-type and standard-module data and builds the nested type symbols,
 * each initialized in turn. Members load lazily on the first GetAllChildren call. An alias is a
 * second symbol with its own name; it copies the aliased symbol's flags, shares its nested-type
 * and member lists, and can be switched off for searches. DoNeedExplicitCast and CanConvertTo
 * judge compatibility from reflection plus fixed name rules.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Reflection;

namespace VBTranslator {

	public class TypeSymbol : Symbol, IAlias {

		private ArrayList nestedTypes = new ArrayList();

		private ArrayList members = new ArrayList();

		private bool isArray;

		private int arrayRank;

		private bool isValueType;

		private bool isGenericType;

		private bool isGenericArgument;

		private bool isInstantiatedGenericType;

		/// <summary>
		/// Set by InterpretName while the base constructor arguments are evaluated, then read in
		/// the constructor body; being static, it only describes the type most recently named.
		/// </summary>
		private static bool isInstantiated = false;

		private bool isVBStandardModule;

		private TypeSymbol elementType;

		private Type type;

		private bool areMembersAdded;

		private bool isAlias;

		private bool isAliasActive;

		private TypeSymbol aliasedType;

		public TypeSymbol(Symbol parent, Type type)
			: base(parent, InterpretName(type), InterpretSymbolType(type), InterpretVisibility(type)) {
			this.type = type;
			this.IsGeneric = type.IsGenericType;
			this.isGenericArgument = type.IsGenericParameter;
			this.IsGenericType = type.IsGenericType;
			// The base arguments are evaluated before the body, so the flag here tells whether
			// this constructor's Type is a closed generic type.
			if (isInstantiated) {
				isInstantiatedGenericType = true;
			}
		}

		/// <summary>
		/// Builds the symbol name and resets, then sets, the static isInstantiated flag. A closed
		/// generic type loses its arity suffix and gets the full names of its arguments, e.g.
		/// List`1 over Int32 becomes "List&lt;System.Int32&gt;". Open generic types and all other
		/// types keep Type.Name, and a null type yields an empty name.
		/// </summary>
		private static string InterpretName(Type type) {
			string name = "";
			isInstantiated = false; 
			if (type != null) {
				name = type.Name;
				if (type.IsGenericType && name != null && !type.ContainsGenericParameters) {
					isInstantiated = true;
					// Cuts the backtick arity suffix; a name without a backtick is kept whole.
					name = ((name.IndexOf('`') < 0) ? name : name.Substring(0, name.IndexOf('`')))+"<";
					Type[] genericArguments = type.GetGenericArguments();
					for (int i = 0; i < genericArguments.Length; i++) {
						Type t = genericArguments[i];
						if (t != null) {
							name += t.FullName;
							if (i < genericArguments.Length - 1) {
								name += ",";
							}
						}
					}
					name += ">";
				}
			}
			return name;
		}


		/// Constructs an aliased type, such that the original symbol can be accessed through the 
		/// alias without changing the data it contains. 
		public TypeSymbol(TypeSymbol aliasedType, string name)
			: base(aliasedType.GetRoot(), name, InterpretSymbolType(aliasedType.type), InterpretVisibility(aliasedType.type)) {
			// Aliases start active; DeactivateAliases is the only code in this class that changes
			// the flag, and it only clears it.
			this.isAlias = true;
			this.isAliasActive = true;
			this.aliasedType = aliasedType;
			this.type = aliasedType.type;
		}

		/// <summary>
		/// An alias copies every flag from the aliased symbol at this moment, so the aliased symbol
		/// must already be initialized or the alias keeps default values.
		/// </summary>
		public void Initialize() {
			isArray = (isAlias ? aliasedType.isArray : type.IsArray);
			arrayRank = 0;
			if (isArray) {
				arrayRank = (isAlias ? aliasedType.ArrayRank : type.GetArrayRank());
			}
			isValueType = (isAlias ? aliasedType.isValueType : type.IsValueType);
			isVBStandardModule = (isAlias ? aliasedType.isVBStandardModule : IsStandardModule());
			if (type.HasElementType) {
				// Arrays, pointers and by-ref types register their element type with the root
				// symbol; an alias reuses the aliased symbol's element symbol.
				elementType = (isAlias ? aliasedType.elementType : GetRoot().AddSymbol(type.GetElementType()));
			}
			if (type.IsGenericType) {
				this.IsGeneric = true;
			}
			
			if (type.IsGenericParameter) {
				this.IsGeneric = true;
				this.isGenericArgument = true;
			}
			// Nested types are created and initialized recursively here, while members wait for
			// GetAllChildren.
			AddNestedTypes(type);
		}

		public bool IsInstantiatedGenericType {
			get { return isInstantiatedGenericType; }
		}

		public Type DataType {
			get { return type; }
		}

		public bool IsArray {
			get { return isArray; }
			set { isArray = value; }
		}

		public int ArrayRank {
			get { return arrayRank; }
		}

		/// <summary>
		/// Looks the array type up by name in the type's own assembly, e.g. System.Int32 with "[]"
		/// asks for "System.Int32[]"; a generic parameter uses its short name and sets
		/// isGenericParameter. GetType is told not to throw, so an unknown name returns null.
		/// </summary>
		public Type CreateArrayType(string brackets, out bool isGenericParameter) {
			isGenericParameter = false;
			string arrayTypeName = "";
			if (type.IsGenericParameter) {
				isGenericParameter = true;
				arrayTypeName = type.Name + brackets;
				return type.Assembly.GetType(arrayTypeName, false, false);
			}
			else {
				arrayTypeName = type.FullName + brackets;
				return type.Assembly.GetType(arrayTypeName, false, false);
			}

		}

		public bool IsGenericType {
			get { return isGenericType; }
			set { isGenericType = value; }
		}

		public bool IsGenericArgument {
			get { return isGenericArgument; }
			set { isGenericArgument = value; }
		}
      

		public bool IsValueType {
			get { return isValueType; }
		}

		public bool IsVBStandardModule {
			get { return isVBStandardModule; }
		}

		public TypeSymbol ElementType {
			get { return elementType; }
		}

		//Could be improved. For example f(1.5D) 1.5D is a Double and the f takes a Single,
		//then there will probably be a problem
		public bool DoNeedExplicitCast(TypeSymbol typeSymbol) {
			bool isMatch = true;
			if (typeSymbol != null) {
				isMatch = typeSymbol.type.IsAssignableFrom(this.type);
			    if (!isMatch) {
                    isMatch = typeSymbol.FixedIsAssignableFrom(this);
				}
				if (!isMatch && typeSymbol.IsNumericType && this.IsNumericType) {
					ArrayList numericTypesByWidth = new ArrayList();
					numericTypesByWidth.Add("System.Byte");
					numericTypesByWidth.Add("System.Int16");
					numericTypesByWidth.Add("System.Int32");
					numericTypesByWidth.Add("System.Int64");
					numericTypesByWidth.Add("System.Decimal");
					numericTypesByWidth.Add("System.Single");
					numericTypesByWidth.Add("System.Double");
					// Decimal to Single or Double still needs a cast, even though both follow
					// Decimal in the list.
					if (!(this.FullName == "System.Decimal" && (typeSymbol.FullName == "System.Single" || typeSymbol.FullName == "System.Double"))) {
						// Widening means the target sits later in the list: Int32 to Int64
						// compares 3 > 2 and needs no cast, while Int64 to Int32 compares 2 > 3
						// and still needs one.
						if (numericTypesByWidth.IndexOf(typeSymbol.FullName) > numericTypesByWidth.IndexOf(this.FullName)) {
							isMatch = true;
						}
					}
				}
                //I have no idea if the construction below is correct and if the semantics of 
                //the symboltree is established correctly everywhere
                if (!isMatch && typeSymbol.FullName == "System.String" && this.FullName == "System.Char[]" || (typeSymbol.FullName == "System.Char[]" && this.FullName == "System.String")) {
                    isMatch = true;
                }

                if (!isMatch && typeSymbol.FullName == "System.Object")
                {
                    isMatch = true;
                }
                // NOTHING goes to any reference type without a cast, but not to a value type.
                if (!isMatch && !typeSymbol.type.IsValueType && this.FullName == NOTHING)
                {
                    isMatch = true;
                }
			}
			return !isMatch;
		}

		/// <summary>
		/// Looser than DoNeedExplicitCast: every numeric pair converts in either direction, Char
		/// converts to String, and an Object source converts to anything, whereas
		/// DoNeedExplicitCast exempts Object only as the target. A null target gives false.
		/// </summary>
		public bool CanConvertTo(TypeSymbol typeSymbol) {
			bool isMatch = false;
			if (typeSymbol != null) {
				isMatch = typeSymbol.type.IsAssignableFrom(this.type);
				if (!isMatch) {
					isMatch = typeSymbol.FixedIsAssignableFrom(this);
				}
				if (!isMatch && typeSymbol.IsNumericType && this.IsNumericType) {
					isMatch = true;
				}
                if (!isMatch && typeSymbol.FullName == "System.String" && this.FullName == "System.Char") {
                    isMatch = true;
                }
                if (!isMatch && typeSymbol.FullName == "System.String" && this.FullName == "System.Char[]" || (typeSymbol.FullName == "System.Char[]" && this.FullName == "System.String")) {
                    isMatch = true;
                }
                if (!isMatch && this.FullName == "System.Object")
                {
                    isMatch = true;
                }
                if (!isMatch && !typeSymbol.type.IsValueType && this.FullName == NOTHING)
                {
                    isMatch = true;
                }
			}
			return isMatch;
		}

        /// The instance method IsAssignableFrom(Type c) checks for assignment compatibility based on inheritance and intefaces. 
        /// We wish to check against versions of the same object that in our context does not necessarily have the same AssemblyQualifiedName,
        /// notably generic objects. Therefore the method below replaces IsAssignableFrom(Type c), and should only be used for type reflences.
        private bool FixedIsAssignableFrom(TypeSymbol typeSymbol)
        {
            // Here this is the target and typeSymbol the source. The source and its base classes
            // are compared by assembly-qualified name, and interfaces are not examined. Types
            // whose AssemblyQualifiedName is null, such as generic parameters, never match.
            for(Type t = typeSymbol.type; t != null; t = t.BaseType)
            {
                if (t.AssemblyQualifiedName != null && t.AssemblyQualifiedName == this.type.AssemblyQualifiedName)
                {
                    return true;
                }
            }
            return false;
        }

		public bool IsNumericType {
			get {
               
				// Matching is by full name, so only these eleven built-in types count as numeric;
				// enums and Char do not.
				string[] numericTypes = {
					"System.Byte", "System.Int16", "System.Int32", "System.Int64",
					"System.Decimal", "System.Single", "System.Double", 
					"System.UInt16", "System.UInt32", "System.UInt64",
					"System.SByte"
				};
				foreach (string typeName in numericTypes) {
					if (this.FullName == typeName) return true;
				}

				return false;
			}
		}

		public bool InheritsFrom(TypeSymbol typeSymbol) {
			bool isMatch = false;
			if (typeSymbol != null) {
				// Starts at the base class, so a type never inherits from itself here. Only class
				// inheritance is followed, compared by full name; interfaces are not checked.
				Type baseType = this.type.BaseType;
				while (baseType != null && !isMatch) {
					if (baseType.FullName == typeSymbol.FullName) {
						isMatch = true;
					}
					else {
						baseType = baseType.BaseType;
					}
				}
			}
			return isMatch;
		}

		public bool IsAlias {
			get { return this.isAlias; }
		}

		public Symbol AliasedSymbol {
			get { return this.aliasedType; }
		}

		protected override void SetIsUsed(bool isUsed) {
			// Marking an alias used marks the aliased symbol too, so use of either name reaches
			// the original.
			base.SetIsUsed(isUsed);
			if (isAlias) {
				aliasedType.SetIsUsed(isUsed);
			}
		}

		protected override bool IsMatch(SearchCriteria searchCriteria) {
			// A deactivated alias never matches a search and never outranks another candidate.
			if (isAlias && !isAliasActive) return false;
			return base.IsMatch(searchCriteria);
		}

		protected override bool IsBetterMatchThan(Symbol symbol, SearchCriteria searchCriteria) {
			if (isAlias && !isAliasActive) return false;
			return base.IsBetterMatchThan(symbol, searchCriteria);
		}

		public bool IsAliasActive {
			get { return isAliasActive; }
		}

		public void DeactivateAliases() {
			if (isAlias) {
				isAliasActive = false;
			}
			// Recurses into nested types so a whole subtree is switched off; an alias shares its
			// nested list with the aliased type, so both walk the same nested symbols.
			foreach (TypeSymbol nestedType in nestedTypes) {
				nestedType.DeactivateAliases();
			}
		}

		public override Symbol[] GetAllChildren() {
			// Loads members on the first call; nested types come before members in the combined
			// array.
			AddMembers();
			return Symbol.CombineSymbolArrays(new ArrayList[] { this.nestedTypes, this.members });
		}

		private bool IsStandardModule() {
			object[] attributes = type.GetCustomAttributes(false);
			foreach (object attribute in attributes) {
				// The attribute's ToString is compared with the full name of the attribute type
				// the VB compiler puts on a Module.
				if (attribute.ToString() == "Microsoft.VisualBasic.CompilerServices.StandardModuleAttribute") {
					return true;
				}
			}
			return false;
		}

		private void AddNestedTypes(Type type) {
			if (isAlias) {
				// The alias takes the aliased list object itself, so nested types added to either
				// one later appear in both.
				this.nestedTypes = this.aliasedType.nestedTypes;
				return;
			}
			Type[] nestedTypes = type.GetNestedTypes(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
			foreach (Type nestedType in nestedTypes) {
				// Each nested type gets this symbol as its parent and is initialized right after
				// being added.
				TypeSymbol typeSymbol = new TypeSymbol(this, nestedType);
				this.nestedTypes.Add(typeSymbol);
				typeSymbol.Initialize();
			}
		}

		private void AddBaseNestedTypes() {
			Type baseType = type.BaseType;
			// Nested types of every base class, up to but not including System.Object, go into
			// this symbol's own nested list.
			while (baseType != null && baseType.FullName != "System.Object") {
				AddNestedTypes(baseType);
				baseType = baseType.BaseType;
			}
		}

		private void AddMembers() {
			if (!areMembersAdded) {
				// Set before loading, so a second call, even one made during loading, returns at
				// once.
				areMembersAdded = true;
				if (isAlias) {
					// The list object is shared rather than copied, so members the aliased type
					// loads later show through the alias, whichever of the two loads first.
					this.members = this.aliasedType.members;
					return;
				}
				ArrayList types = new ArrayList();
				types.Add(type);
				// Reflection does not list inherited interface members on an interface, so an
				// interface symbol also loads each interface it inherits.
				if (this.Type == SymbolType.Interface) {
					Type[] interfaces = type.GetInterfaces();
					foreach (Type interfaceType in interfaces) {
						types.Add(interfaceType);
					}
				}
				// Private members are loaded only when the type comes from the assembly being
				// translated; other assemblies contribute only non-private ones.
				bool loadPrivateMembers = GetRoot().IsCurrentAssembly(type.Assembly.FullName);
				foreach (Type typeToLoad in types) {
					AddGenericParameters(typeToLoad, loadPrivateMembers);
					AddFields(typeToLoad, loadPrivateMembers);
					AddMethods(typeToLoad, loadPrivateMembers);
					AddConstructors(typeToLoad, loadPrivateMembers);
					AddProperties(typeToLoad, loadPrivateMembers);
					AddEvents(typeToLoad);
				}
				AddBaseNestedTypes();
			}
		}

		private void AddGenericParameters(Type typeToLoad, bool loadPrivateMembers) {
			Type[] genericParameters = typeToLoad.GetGenericArguments();
			foreach (Type genericParameter in genericParameters) {
				members.Add(new TypeSymbol(this, genericParameter));
			}
		}

		private void AddMethods(Type type, bool loadPrivateMembers) {
			MethodInfo[] methodInfos = type.GetMethods(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
			foreach (MethodInfo methodInfo in methodInfos) {
				if (loadPrivateMembers || (!loadPrivateMembers && !methodInfo.IsPrivate)) {
					// Property accessors are skipped because AddProperties adds the properties
					// themselves.
					if (!(methodInfo.Name.StartsWith("get_") || methodInfo.Name.StartsWith("set_"))) {
						members.Add(new MethodSymbol(this, methodInfo));
					}
				}
			}
		}

		private void AddConstructors(Type type, bool loadPrivateMembers) {
			ConstructorInfo[] constructorInfo = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
			foreach (ConstructorInfo constructor in constructorInfo) {
				if (loadPrivateMembers || (!loadPrivateMembers && !constructor.IsPrivate)) {
					members.Add(new MethodSymbol(this, constructor));
				}
			}
		}

		private void AddProperties(Type type, bool loadPrivateMembers) {
			PropertyInfo[] propertyInfos = type.GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
			foreach (PropertyInfo propertyInfo in propertyInfos) {
				bool isPrivate = false;
				if (propertyInfo.GetGetMethod() != null && propertyInfo.GetGetMethod().IsPrivate) {
					isPrivate = true;
				}
				else if (propertyInfo.GetSetMethod() != null && propertyInfo.GetSetMethod().IsPrivate) {
					isPrivate = true;
				}
				if (loadPrivateMembers || (!loadPrivateMembers && !isPrivate)) {
					members.Add(new PropertySymbol(this, propertyInfo));
				}
			}
		}

		private void AddEvents(Type type) {
			EventInfo[] eventInfos = type.GetEvents(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
			foreach (EventInfo eventInfo in eventInfos) {
				// Events are added regardless of loadPrivateMembers.
				members.Add(new EventSymbol(this, eventInfo));
			}
		}

		private void AddFields(Type type, bool loadPrivateMembers) {
			FieldInfo[] fieldInfos = type.GetFields(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
			foreach (FieldInfo fieldInfo in fieldInfos) {
				if (loadPrivateMembers || (!loadPrivateMembers && !fieldInfo.IsPrivate)) {
					members.Add(new FieldSymbol(this, fieldInfo));
				}
			}
		}

		public static SymbolType InterpretSymbolType(Type type) {
			SymbolType typeType;
			// Delegates and other classes answer IsClass first, and interfaces are abstract
			// non-classes. Enums are tested before IsValueType because they are value types too.
			if (type.IsClass) {
				typeType = SymbolType.Class;
			}
			else if (type.IsAbstract) {
				if (type.IsInterface) {
					typeType = SymbolType.Interface;
				}
				else {
					typeType = SymbolType.Class;
				}
			}
			else if (type.IsEnum) {
				typeType = SymbolType.Enum;
			}
			else if (type.IsValueType) {
				typeType = SymbolType.Struct;
			}
			else {
				typeType = SymbolType.Class;
			}
			return typeType;
		}

		private  static Visibility InterpretVisibility(Type type) {
			if (type.IsNestedPrivate) {
				return Visibility.Private;
			}
			else if (type.IsNestedPublic) {
				return Visibility.Public;
			}
			else if (type.IsNestedFamORAssem) {
				return Visibility.ProtectedOrInternal;
			}
			else if (type.IsNestedFamily) {
				return Visibility.Protected;
			}
			else if (type.IsNestedAssembly) {
				return Visibility.Internal;
			}
			else {
				// A type that is not nested is reported as Public, whatever its accessibility.
				return Visibility.Public;
			}
		}

		public override void WriteData(IndentedTextWriter textWriter) {
			textWriter.WriteLine("<TypeSymbol>");
			textWriter.Indent++;
			base.WriteData(textWriter);
			// An alias writes only the Id of the symbol it stands for; the full data is written
			// once, under the original.
			if (isAlias) {
				textWriter.WriteLine("<AliasSymbolId>{0}</AliasSymbolId>", aliasedType.Id);
			}
			else {
				textWriter.WriteLine("<IsArray>{0}</IsArray>", isArray);
				textWriter.WriteLine("<IsValueType>{0}</IsValueType>", isValueType);
				textWriter.WriteLine("<IsGenericType>{0}</IsGenericType>", isGenericType);
				textWriter.WriteLine("<isGenericArgument>{0}</isGenericArgument>", isGenericArgument);
				textWriter.WriteLine("<IsVBStandardModule>{0}</IsVBStandardModule>", isVBStandardModule);
				WriteSymbolArray("NestedTypes", nestedTypes, textWriter);
				// Members appear only if GetAllChildren has already loaded them.
				WriteSymbolArray("Members", members, textWriter);
			}
			textWriter.Indent--;
			textWriter.WriteLine("</TypeSymbol>");
		}
	}
}

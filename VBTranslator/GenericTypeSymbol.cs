/*
 * Type symbol for a generic type together with its type arguments. The constructor closes an open
 * generic definition over the arguments when every argument is known. It also builds a readable
 * name such as System.Collections.Generic.List<Int32> and registers the resulting type with the
 * root symbol.
 */
using System;
using System.CodeDom.Compiler;

namespace VBTranslator{
    class GenericTypeSymbol: TypeSymbol {
        private Type type;
        private string genericTypeName;
        private Type[] genericParameters;
        public Type UnderLyingGenericType {
            get { return type; }
        }
        public string InstantiatedGenericTypeName {
            get { return genericTypeName; }
        }
        public Type[] InstatiatedGenericParameters {
            get { return genericParameters; }
        }
        /// <summary>
        /// The base constructor receives the same instantiated type that is computed below, so the
        /// base type and this.type agree.
        /// </summary>
        public GenericTypeSymbol(Symbol parent, Type type, Type[] genericParameters): base(parent, GetInstatiateGenericType(type,genericParameters)) {
            if (type.IsGenericTypeDefinition) {
                this.type=GetInstatiateGenericType(type, genericParameters);
            }
            else {
                this.type=type;
            }
            this.genericParameters=genericParameters;
            genericTypeName=GetNameOfGenericType(type, genericParameters);
            GetRoot().AddSymbol(this.type);
        }
        private static Type GetInstatiateGenericType(Type type, Type[] genericParameters) {
            if (type != null && type.IsGenericTypeDefinition) {
                foreach (Type t in genericParameters) {
                    // If any argument is null, the open definition is returned unchanged, because
                    // MakeGenericType rejects a null argument.
                    if (t == null) return type;
                }
                return type.MakeGenericType(genericParameters);
            }
            return type;
        }
        private string GetNameOfGenericType(Type type, Type[] genericParameters) {
            string genericTypeName="";
            if (type != null) {
                if (type.IsGenericType) {
                    // Keeps the part of FullName before the backtick arity marker, e.g.
                    // System.Collections.Generic.Dictionary`2 becomes
                    // System.Collections.Generic.Dictionary.
                    genericTypeName=(type.FullName.IndexOf('`') < 0) ? type.FullName : type.FullName.Substring(0,type.FullName.IndexOf('`'));
                }
                else {
                    genericTypeName=type.FullName;
                }
            }
            if (genericParameters != null && genericParameters.Length>0) {
                genericTypeName+="<";
                for (int i = 0; i < genericParameters.Length; i++) {
                    Type t=genericParameters[i];
                    // A null argument leaves an empty slot between the commas, e.g.
                    // Dictionary<String,>, so the argument count stays visible.
                    if (t != null) genericTypeName+=t.Name;
                    if (i < genericParameters.Length-1) {
                        genericTypeName+=",";
                    }
                }
                genericTypeName+=">";
            }
            return genericTypeName;
        }

    }
}

/*
 * Root of the symbol tree. Initialize loads the project assemblies, retrying until the number of
 * failures stops changing, records which assemblies are being converted, collects load errors and
 * then adds a TypeSymbol for each type taken from them. AddSymbol places a type under its
 * namespace; a generic parameter goes under a namespace named by its declaring type, and a nested
 * type under its declaring type's symbol, with missing parents built first.
 * ResolveFullyQualifiedName walks dotted names down from the root. IsCurrentAssembly works only
 * once Initialize has run.
 */
using System;
using System.Collections;
using System.Reflection;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Common;

namespace VBTranslator 
{
	/// <summary>
	/// SymbolTree is the root of a tree of symbols that represents all possible parents
	/// (root, symbols, namespaces, classes), children, methods, constructors, members and fields
	/// that were loaded from the assembly.
	/// </summary>
	public class SymbolTree : NamespaceSymbol
	{
		private string[] currentAssemblyFullNames;

		public SymbolTree() : base(null, "", true)
		{
			string domainName = AppDomain.CurrentDomain.FriendlyName;
			Trace.WriteLine("SymbolTree Domain Name: " + domainName);
		}

		/// <summary>
		/// Determine if <paramref name="assemblyFullName"/> is one of the assemblies we
		/// are currently converting.
		/// </summary>
		/// <param name="assemblyFullName">Assembly.FullName of the assembly</param>
		/// <returns>Returns true if assemblyFull is a current, false otherwise</returns>
		public bool IsCurrentAssembly(string assemblyFullName)
		{
			// Initialize sets currentAssemblyFullNames. Before that it is null and this loop
			// throws. The comparison is exact and case-sensitive.
			foreach(string fullName in currentAssemblyFullNames)
				if (fullName == assemblyFullName)
				{
					return true;
				}

			return false;
		}

		public ExceptionCollection Initialize(ProjectAssembly[] projectAssemblies)
		{
			ExceptionCollection loadAssemblyExceptions = new ExceptionCollection("Unable to load some assemblies");

			// The first pass sets the count, and further passes run while the count differs from
			// the one before. Zero failures on the first pass means no further pass, since 0 != 0
			// is false. Counts of 3, 1, 1 stop after the third pass.
			int failedAssemblyCount = LoadAllAssemblies(projectAssemblies);
			for(int priorFailedAssemblyCount = 0; 
				priorFailedAssemblyCount != failedAssemblyCount;
				failedAssemblyCount = LoadAllAssemblies(projectAssemblies))
			{
				priorFailedAssemblyCount = failedAssemblyCount;
			}

			currentAssemblyFullNames = GetCurrentAssemblyFullNames(projectAssemblies);

			AddLoadErrorsToExceptionCollection(projectAssemblies, loadAssemblyExceptions);

			// Symbols are loaded only after all passes, and LoadAssembly is called again for each
			// entry. An exception from one assembly is recorded and the rest still load.
			LoadAllSymbols(projectAssemblies, loadAssemblyExceptions);

			return loadAssemblyExceptions;
		}

		private void LoadAllSymbols(ProjectAssembly[] projectAssemblies, ExceptionCollection exceptions)
		{
			foreach(ProjectAssembly projectAssembly in projectAssemblies)
			{
				try
				{
					Assembly assembly = projectAssembly.LoadAssembly();

					if (assembly != null)
					{
						LoadSymbols(assembly, projectAssembly.IsCurrentAssembly);
					}
				}
				catch(Exception ex)
				{
					exceptions.Add(new TranslateException("Unable to load project assembly: " + projectAssembly.Name, ex));
				}
			}
		}

		private string[] GetCurrentAssemblyFullNames(ProjectAssembly[] projectAssemblies)
		{ 
			ArrayList fullNameList = new ArrayList();

			foreach(ProjectAssembly projectAssembly in projectAssemblies)
			{
				if (projectAssembly.IsCurrentAssembly)
				{
					fullNameList.Add(projectAssembly.FullName);
				}
			}

			return (string[])fullNameList.ToArray(typeof(string));
		}

		private void AddLoadErrorsToExceptionCollection(ProjectAssembly[] projectAssemblies, ExceptionCollection exceptions)
		{
			foreach (ProjectAssembly projectAssembly in projectAssemblies)
			{
				if (projectAssembly.LoadError != null)
					exceptions.Add(projectAssembly.LoadError);
			}
		}

		/// <summary>
		/// Iteratively load references assemblies until no assemblies are loaded in an iteration
		/// and return the number of assemblies not loaded.
		/// </summary>
		/// <remarks>
		/// If there are still assemblies not loaded after the load sequence completes, then the
		/// <see cref="AddLoadErrorsToExceptionCollection"/> method is called to save the load errors
		/// for later reporting.</remarks>
		/// <seealso cref="AddLoadErrorsToExceptionCollection"/>
		/// <param name="projectAssemblies">All project assemblies</param>
		/// <returns>Returns the number of assemblies not successfully loaded</returns>
		private int LoadAllAssemblies(ProjectAssembly[] projectAssemblies)
		{
			int pendingAssemblyCount = 0;
			
			foreach(ProjectAssembly projectAssembly in projectAssemblies)
			{
				Assembly assembly = projectAssembly.LoadAssembly();
				if (assembly == null)
				{
					pendingAssemblyCount += 1;
				}
			}

			return pendingAssemblyCount;
		}

		private void LoadSymbols(Assembly assembly, bool includeAllVisibility)
		{
			try
			{
				Type[] types = assembly.GetTypes();

				foreach(Type type in types)
				{
					// All types of assemblies being converted are loaded. From other assemblies
					// only public top-level types are taken, since Type.IsPublic is false for
					// nested types.
					if ( includeAllVisibility ||
						(!includeAllVisibility && type.IsPublic) )
					{
						AddSymbol(type);
					}
				}
			}
			catch( System.Reflection.ReflectionTypeLoadException reflectionTypeLoaderException )
			{
				Trace.WriteLine("ReflectionTypeLoaderException" + reflectionTypeLoaderException.ToString());
				throw reflectionTypeLoaderException;
			}
		}
		
		public TypeSymbol AddSymbol(Type type)
		{
			return AddSymbol(type, true);
		}

		public TypeSymbol AddSymbol(Type type, bool checkForDuplicates)
		{
			TypeSymbol typeSymbol = null;

			if (type != null)
			{
				// By-ref and pointer types are reduced to their element type, e.g. "Int32&"
				// becomes Int32.
				if (type.IsByRef || type.IsPointer)
				{
					type = type.GetElementType();
				}

				if (type.DeclaringType == null)
				{
					// Closed generic types carry their arguments in the name, so List<int> and
					// List<string> become separate symbols.
					string typeName = GetName(type);
					SymbolTree symbolTree = GetRoot();
					NamespaceSymbol namespaceSymbol = symbolTree;

					if (type.Namespace != null)
					{
						namespaceSymbol = Add(type.Namespace);
					}

					// Duplicates are found by name within the namespace. With checkForDuplicates
					// false, a second symbol of the same name can be added.
					if (checkForDuplicates)
					{
						typeSymbol = namespaceSymbol.FindTypeChild(typeName);
					}

					if (typeSymbol == null)
					{
						//
						// Type hasn't been loaded, so create new type
						//
						typeSymbol = new TypeSymbol(namespaceSymbol, type);
						Trace.WriteLine("Adding Type: " + typeName);
						
						namespaceSymbol.Add(typeSymbol);

						typeSymbol.Initialize();

						// Public and Internal members of a VB standard module are also cloned into
						// the enclosing namespace, so they can be found there without the module
						// name.
						if (typeSymbol.IsVBStandardModule)
						{
							Symbol[] symbols = typeSymbol.GetAllChildren();
							foreach(Symbol aliasedSymbol in symbols)
							{
								MemberSymbol aliasedMemberSymbol = aliasedSymbol as MemberSymbol;
								
								if (aliasedMemberSymbol != null)
								{
									if ( aliasedMemberSymbol.GetVisibility() == Symbol.Visibility.Public || 
										aliasedMemberSymbol.GetVisibility() == Symbol.Visibility.Internal)
									{
										MemberSymbol memberAliasSymbol = aliasedMemberSymbol.CloneAsVBStandardMemberAlias(namespaceSymbol);
										namespaceSymbol.Add(memberAliasSymbol);
									}
								}
							}
						}
					}
				}
				else if (type.IsGenericParameter)
				{
					// Reached only by generic parameters that have a declaring type, since those
					// without one take the first branch. The parameter is stored under a namespace
					// named by the declaring type's FullName and found by its plain name, such as
					// "T".
					SymbolTree symbolTree = GetRoot();
					NamespaceSymbol namespaceSymbol = symbolTree;

					if (type.DeclaringType != null && type.DeclaringType.Namespace != null)
					{
						namespaceSymbol = Add(type.DeclaringType.FullName);
					}

					if (checkForDuplicates)
					{
						typeSymbol = namespaceSymbol.FindTypeChild(type.Name);
					}

					if (typeSymbol == null)
					{
						//
						// Type hasn't been loaded, so create new type
						//
						typeSymbol = new TypeSymbol(namespaceSymbol, type);
						Trace.WriteLine("Adding Type: " + type.Name);
						
						namespaceSymbol.Add(typeSymbol);

						typeSymbol.Initialize();
					}
				}
				else
				{
					// A nested type recurses to add its declaring types first, then takes the
					// nested type from that symbol's children by name. If no child matches, null
					// is returned.
					TypeSymbol nestedParentTypeSymbol = AddSymbol(type.DeclaringType);
					typeSymbol = (TypeSymbol)nestedParentTypeSymbol.FindChild(new SearchCriteria(type.Name, SymbolType.TypesOnly) );
				}

				if (typeSymbol != null)
				{
					// The flags are set on every call, including when an existing symbol was
					// found.
					if (type.IsGenericType)
					{
						typeSymbol.IsGeneric = true;
						typeSymbol.IsGenericType = true;
					}
					else if (type.IsGenericParameter)
					{
						typeSymbol.IsGeneric = true;
						typeSymbol.IsGenericArgument = true; 
					}
				}
			}

			return typeSymbol;
		}

		private string GetName(Type type)
		{
			string typeName = type.Name;

			// Open generics keep the reflected name, e.g. "List`1". Closed ones become e.g.
			// "Dictionary`2<System.String,System.Int32>". A null argument is skipped along with
			// its comma.
			if (type.IsGenericType && typeName != null && !type.ContainsGenericParameters)
			{
				typeName += "<";

				Type[] genericTypes = type.GetGenericArguments();
				for(int arg = 0; arg < genericTypes.Length; arg++)
				{
					Type genericType = genericTypes[arg];
					
					if (genericType != null)
					{
						typeName += genericType.FullName;

						if ((arg + 1) < genericTypes.Length)
							typeName += ",";
					}
				}
				typeName += ">";
			}

			return typeName;
		}
		
		public Symbol ResolveFullyQualifiedName(string qualifiedName)
		{
			// Each dotted segment must be found under the previous one, starting at the root; e.g.
			// "System.Int32" finds "System" and then "Int32". The first missing segment returns
			// null. Array segments such as "Int32[]" rely on the array fallback in FindChildren.
			string[] names = qualifiedName.Split(".".ToCharArray());
			Symbol resolvedSymbol = GetRoot();

			foreach(string name in names)
			{
				resolvedSymbol = resolvedSymbol.FindChild( new SearchCriteria(name) );
				if ( resolvedSymbol == null ) return null;
			}

			return resolvedSymbol;
		}

		public override void WriteData(IndentedTextWriter textWriter)
		{
			textWriter.WriteLine("<SymbolTable>");
			textWriter.Indent++;

			Symbol[] symbols = GetAllChildren();

			// Only top-level children flagged as used are written.
			foreach(Symbol symbol in symbols)
			{
				if (symbol.IsUsed)
				{
					symbol.WriteData(textWriter);
				}
			}

			textWriter.Indent--;
			textWriter.WriteLine("</SymbolTable>");
		}
	}
}

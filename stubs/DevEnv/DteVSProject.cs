// Stand-in for Visual Studio: the VSLangProj view of an msbuild project (Project.Object): its references
// (Reference, ProjectReference and COMReference items, resolved to assembly files Mono can load), its
// project-level imports (Import items) and its web references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using VSLangProj;

namespace DevEnv
{
	/// <summary>The VSProject of a .vbproj or .csproj.</summary>
	public class DteVSProject : VSLangProj.VSProject
	{
		#region Fields

		private readonly DteProject project;
		private DteReferences references;

		/// <summary>The "Web References" folder (the WebReferences item), or null.</summary>
		internal DteProjectItem WebReferencesFolderItem;

		#endregion

		#region Constructors

		internal DteVSProject(DteProject project)
		{
			this.project = project;
		}

		#endregion

		#region VSProject members used by the add-in

		public VSLangProj.References References
		{
			get
			{
				if (references == null)
				{
					references = new DteReferences(project);
				}
				return references;
			}
		}

		public VSLangProj.Imports Imports
		{
			get
			{
				return new DteImports(project);
			}
		}

		/// <summary>The "Web References" folder item, the same object as in ProjectItems, or null.</summary>
		public EnvDTE.ProjectItem WebReferencesFolder
		{
			get
			{
				return WebReferencesFolderItem;
			}
		}

		/// <summary>Makes the "Web References" folder on disk and in the project (or returns it when it is there).</summary>
		public EnvDTE.ProjectItem CreateWebReferencesFolder()
		{
			if (WebReferencesFolderItem == null)
			{
				const string FolderPath = "Web References/";
				Directory.CreateDirectory(project.FullPathOf(FolderPath));
				XElement element = new XElement(project.MsBuild.Namespace + "WebReferences", new XAttribute("Include", Paths.ToInclude(FolderPath)));
				project.MsBuild.AddItem(element);
				DteProjectItem folder = project.FindItem(FolderPath) ?? project.NewItem(element, FolderPath, true);
				if (folder.Element == null)
				{
					folder.Element = element;
				}
				project.FolderItems(FolderPath);
				WebReferencesFolderItem = folder;
				project.MsBuild.Save();
			}
			return WebReferencesFolderItem;
		}

		/// <summary>
		/// Adds a web reference: a WebReferenceUrl item and its folder under "Web References", named after the
		/// host as VS names it. The proxy classes are not generated: that needs the service, and no network.
		/// </summary>
		public EnvDTE.ProjectItem AddWebReference(string bstrUrl)
		{
			Uri url = new Uri(bstrUrl);
			DteProjectItem webReferences = (DteProjectItem)CreateWebReferencesFolder();
			string host = url.Host.Length > 0 ? url.Host : "WebReference";
			string name = host;
			for (int number = 1; project.FindItem(webReferences.RelativePath + name + "/") != null; number++)
			{
				name = host + number;
			}
			string folderPath = webReferences.RelativePath + name + "/";
			Directory.CreateDirectory(project.FullPathOf(folderPath));
			XNamespace ns = project.MsBuild.Namespace;
			XElement element = new XElement(ns + "WebReferenceUrl", new XAttribute("Include", bstrUrl),
				new XElement(ns + "UrlBehavior", "Dynamic"),
				new XElement(ns + "RelPath", Paths.ToInclude(folderPath)),
				new XElement(ns + "UpdateFromURL", bstrUrl));
			project.MsBuild.AddItem(element);
			DteProjectItem folder = project.NewItem(null, folderPath, true);
			folder.WebReferenceUrl = element;
			project.FolderItems(folderPath);
			project.MsBuild.Save();
			return folder;
		}

		#endregion

		#region Members the add-in does not use

		public void Refresh()
		{
			throw new NotImplementedException();
		}

		public void CopyProject(string bstrDestFolder, string bstrDestUNCPath, VSLangProj.prjCopyProjectOption copyProjectOption, string bstrUsername, string bstrPassword)
		{
			throw new NotImplementedException();
		}

		public void Exec(VSLangProj.prjExecCommand command, int bSuppressUI, object varIn, out object pVarOut)
		{
			throw new NotImplementedException();
		}

		public void GenerateKeyPairFiles(string strPublicPrivateFile, string strPublicOnlyFile)
		{
			throw new NotImplementedException();
		}

		public string GetUniqueFilename(object pDispatch, string bstrRoot, string bstrDesiredExt)
		{
			throw new NotImplementedException();
		}

		public VSLangProj.BuildManager BuildManager
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.DTE DTE
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Project Project
		{
			get { throw new NotImplementedException(); }
		}

		public string TemplatePath
		{
			get { throw new NotImplementedException(); }
		}

		public bool WorkOffline
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public VSLangProj.VSProjectEvents Events
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}

	/// <summary>The references of a project: a C# project has mscorlib without naming it, as in VS.</summary>
	public class DteReferences : VSLangProj.References
	{
		#region Fields

		private readonly DteProject project;
		private readonly List<DteReference> list = new List<DteReference>();

		#endregion

		#region Constructors

		internal DteReferences(DteProject project)
		{
			this.project = project;
			if (project.IsCSharp)
			{
				list.Add(new DteReference(project, null));
			}
			foreach (XElement element in project.MsBuild.Items)
			{
				string type = element.Name.LocalName;
				if (type == "Reference" || type == "ProjectReference" || type == "COMReference")
				{
					list.Add(new DteReference(project, element));
				}
			}
		}

		#endregion

		#region References members used by the add-in

		public IEnumerator GetEnumerator()
		{
			return list.ToArray().GetEnumerator();
		}

		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		/// <summary>The reference at the 1-based index, or with the given name.</summary>
		public VSLangProj.Reference Item(object index)
		{
			if (index is string)
			{
				foreach (DteReference reference in list)
				{
					if (string.Equals(reference.Name, (string)index, StringComparison.OrdinalIgnoreCase))
					{
						return reference;
					}
				}
			}
			else if (Convert.ToInt32(index) >= 1 && Convert.ToInt32(index) <= list.Count)
			{
				return list[Convert.ToInt32(index) - 1];
			}
			throw new ArgumentException("The parameter is incorrect: no reference " + index + ".");
		}

		/// <summary>
		/// Adds a reference to an assembly file, or to a framework assembly by its name ("System.Xml",
		/// "Microsoft.VisualBasic"). Framework assemblies are written by name, other files with a HintPath.
		/// An assembly the project references already is returned.
		/// </summary>
		public VSLangProj.Reference Add(string bstrPath)
		{
			string name = bstrPath;
			string hintPath = null;
			if (bstrPath.IndexOf('/') >= 0 || bstrPath.IndexOf('\\') >= 0 || bstrPath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || bstrPath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
			{
				string fullPath = Path.GetFullPath(bstrPath);
				if (!File.Exists(fullPath))
				{
					throw new FileNotFoundException("A reference to '" + bstrPath + "' could not be added: there is no such file.", fullPath);
				}
				name = AssemblyName.GetAssemblyName(fullPath).Name;
				if (!Assemblies.IsFramework(fullPath))
				{
					hintPath = Paths.Relative(project.Directory, fullPath);
				}
			}
			else if (Assemblies.Resolve(name).Length == 0)
			{
				throw new FileNotFoundException("A reference to '" + name + "' could not be added: there is no such framework assembly.");
			}
			foreach (DteReference existing in list)
			{
				if (existing.Type == prjReferenceType.prjReferenceTypeAssembly && string.Equals(existing.Identity, name, StringComparison.OrdinalIgnoreCase))
				{
					return existing;
				}
			}
			XElement element = new XElement(project.MsBuild.Namespace + "Reference", new XAttribute("Include", name));
			if (hintPath != null)
			{
				element.Add(new XElement(project.MsBuild.Namespace + "HintPath", Paths.ToInclude(hintPath)));
			}
			return AddElement(element);
		}

		/// <summary>Adds a reference to another project file (a ProjectReference item).</summary>
		public VSLangProj.Reference AddProject(EnvDTE.Project pProject)
		{
			DteProject other = pProject as DteProject;
			if (other == null || other.MsBuild == null)
			{
				throw new ArgumentException("Only projects with a project file can be referenced.");
			}
			foreach (DteReference existing in list)
			{
				if (existing.ProjectFile == other.FullName)
				{
					return existing;
				}
			}
			XNamespace ns = project.MsBuild.Namespace;
			XElement element = new XElement(ns + "ProjectReference", new XAttribute("Include", Paths.ToInclude(Paths.Relative(project.Directory, other.FullName))));
			string guid = other.MsBuild.GetProperty(null, "ProjectGuid");
			if (guid != null)
			{
				element.Add(new XElement(ns + "Project", guid));
			}
			element.Add(new XElement(ns + "Name", other.Name));
			return AddElement(element);
		}

		/// <summary>COM type libraries are found through the Windows registry, which does not exist here.</summary>
		public VSLangProj.Reference AddActiveX(string bstrTypeLibGuid, int lMajorVer, int lMinorVer, int lLocaleId, string bstrWrapperTool)
		{
			throw new NotSupportedException("The COM type library " + bstrTypeLibGuid + " cannot be found: there is no type library registry here.");
		}

		private DteReference AddElement(XElement element)
		{
			project.MsBuild.AddItem(element);
			DteReference reference = new DteReference(project, element);
			list.Add(reference);
			project.MsBuild.Save();
			return reference;
		}

		#endregion

		#region Members the add-in does not use

		public VSLangProj.Reference Find(string bstrIdentity)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.DTE DTE
		{
			get { throw new NotImplementedException(); }
		}

		public object Parent
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Project ContainingProject
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}

	/// <summary>One reference: an assembly (by name or file), a project, or a COM type library.</summary>
	public class DteReference : VSLangProj.Reference
	{
		#region Fields

		private readonly DteProject project;
		private readonly string name;
		private readonly string identity;
		private readonly string path = "";
		private readonly prjReferenceType type = prjReferenceType.prjReferenceTypeAssembly;
		private readonly string projectFile;
		private readonly bool copyLocal;
		private string version = "0.0.0.0";
		private string culture = "";
		private string publicKeyToken = "";

		#endregion

		#region Constructors

		/// <summary>The reference of a Reference, ProjectReference or COMReference item; null stands for mscorlib.</summary>
		internal DteReference(DteProject project, XElement element)
		{
			this.project = project;
			string include = element == null ? "mscorlib" : (string)element.Attribute("Include");
			string kind = element == null ? "Reference" : element.Name.LocalName;
			string isPrivate = element == null ? null : MsBuildFile.Metadata(element, "Private");
			if (kind == "COMReference")
			{
				type = prjReferenceType.prjReferenceTypeActiveX;
				name = include;
				string lcid = MsBuildFile.Metadata(element, "Lcid") ?? "0";
				string majorMinor = (MsBuildFile.Metadata(element, "VersionMajor") ?? "0") + "." + (MsBuildFile.Metadata(element, "VersionMinor") ?? "0");
				identity = MsBuildFile.Metadata(element, "Guid") + "\\" + majorMinor + "\\" + lcid + "\\" + (MsBuildFile.Metadata(element, "WrapperTool") ?? "tlbimp");
				version = majorMinor + ".0.0";
				culture = lcid;
				copyLocal = isPrivate == null || bool.Parse(isPrivate);
				return;
			}
			if (kind == "ProjectReference")
			{
				projectFile = project.FullPathOf(Paths.ResolveCase(project.Directory, Paths.FromInclude(include)));
				name = MsBuildFile.Metadata(element, "Name") ?? System.IO.Path.GetFileNameWithoutExtension(projectFile);
				if (File.Exists(projectFile))
				{
					path = DteProject.Open(null, projectFile).OutputFullPath;
				}
				copyLocal = isPrivate == null || bool.Parse(isPrivate);
			}
			else
			{
				AssemblyName given = new AssemblyName(include);
				name = given.Name;
				string hintPath = element == null ? null : MsBuildFile.Metadata(element, "HintPath");
				if (hintPath != null)
				{
					path = project.FullPathOf(Paths.ResolveCase(project.Directory, Paths.FromInclude(hintPath)));
				}
				if (!File.Exists(path))
				{
					path = Assemblies.Resolve(name);
				}
				ReadName(given);
				copyLocal = isPrivate == null ? path.Length > 0 && !Assemblies.IsFramework(path) : bool.Parse(isPrivate);
			}
			if (File.Exists(path))
			{
				ReadName(AssemblyName.GetAssemblyName(path));
			}
		}

		private void ReadName(AssemblyName assemblyName)
		{
			if (assemblyName.Version != null)
			{
				version = assemblyName.Version.ToString();
			}
			culture = assemblyName.CultureName ?? "";
			publicKeyToken = Assemblies.TokenOf(assemblyName);
		}

		#endregion

		#region Host view

		/// <summary>The referenced project file of a project reference, else null.</summary>
		internal string ProjectFile
		{
			get
			{
				return projectFile;
			}
		}

		#endregion

		#region Reference members used by the add-in

		public string Name
		{
			get
			{
				return name;
			}
		}

		/// <summary>The simple name of an assembly; "{typelib}\maj.min\lcid\wrapper" for a COM reference.</summary>
		public string Identity
		{
			get
			{
				return identity ?? name;
			}
		}

		/// <summary>The assembly file ("" when it is not found).</summary>
		public string Path
		{
			get
			{
				return path;
			}
		}

		public prjReferenceType Type
		{
			get
			{
				return type;
			}
		}

		/// <summary>The referenced project when it is open in the solution, else null.</summary>
		public EnvDTE.Project SourceProject
		{
			get
			{
				return projectFile == null || project.Solution == null ? null : project.Solution.FindProject(projectFile);
			}
		}

		/// <summary>"" for a neutral assembly; the LCID for a COM reference.</summary>
		public string Culture
		{
			get
			{
				return culture;
			}
		}

		public int MajorVersion
		{
			get
			{
				return new System.Version(version).Major;
			}
		}

		public int MinorVersion
		{
			get
			{
				return new System.Version(version).Minor;
			}
		}

		/// <summary>True when the assembly has a public key token.</summary>
		public bool StrongName
		{
			get
			{
				return publicKeyToken.Length > 0;
			}
		}

		/// <summary>Private in the project file, else true for assemblies outside the framework.</summary>
		public bool CopyLocal
		{
			get
			{
				return copyLocal;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>The public key token in lower-case hex, or "".</summary>
		public string PublicKeyToken
		{
			get
			{
				return publicKeyToken;
			}
		}

		public string Version
		{
			get
			{
				return version;
			}
		}

		#endregion

		#region Members the add-in does not use

		public void Remove()
		{
			throw new NotImplementedException();
		}

		public object get_Extender(string ExtenderName)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.DTE DTE
		{
			get { throw new NotImplementedException(); }
		}

		public VSLangProj.References Collection
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Project ContainingProject
		{
			get { throw new NotImplementedException(); }
		}

		public string Description
		{
			get { throw new NotImplementedException(); }
		}

		public int RevisionNumber
		{
			get { throw new NotImplementedException(); }
		}

		public int BuildNumber
		{
			get { throw new NotImplementedException(); }
		}

		public object ExtenderNames
		{
			get { throw new NotImplementedException(); }
		}

		public string ExtenderCATID
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}

	/// <summary>The project-level imports of a VB project (its Import items).</summary>
	public class DteImports : VSLangProj.Imports
	{
		#region Fields

		private readonly DteProject project;

		#endregion

		#region Constructors

		internal DteImports(DteProject project)
		{
			this.project = project;
		}

		#endregion

		#region Imports members used by the add-in

		/// <summary>The imported namespaces, as strings.</summary>
		public IEnumerator GetEnumerator()
		{
			List<string> imports = new List<string>();
			foreach (XElement element in project.MsBuild.Items)
			{
				if (element.Name.LocalName == "Import")
				{
					imports.Add((string)element.Attribute("Include"));
				}
			}
			return imports.GetEnumerator();
		}

		#endregion

		#region Members the add-in does not use

		public string Item(int lIndex)
		{
			throw new NotImplementedException();
		}

		public void Add(string bstrImport)
		{
			throw new NotImplementedException();
		}

		public void Remove(object index)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.DTE DTE
		{
			get { throw new NotImplementedException(); }
		}

		public object Parent
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Project ContainingProject
		{
			get { throw new NotImplementedException(); }
		}

		public int Count
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}
}

// Stand-in for Visual Studio: the VsWebSite view of a web site (Project.Object of a web-site folder). Its
// references are what ASP.NET compiles a web site with: the assemblies in Bin, the assemblies listed in
// web.config (compilation/assemblies), and references to projects of the solution.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace DevEnv
{
	/// <summary>A web site: a folder whose files are the site.</summary>
	public class DteWebSite : VsWebSite.VSWebSite
	{
		#region Fields

		private readonly DteProject project;
		private readonly DteAssemblyReferences references;

		#endregion

		#region Constructors

		internal DteWebSite(DteProject project)
		{
			this.project = project;
			this.references = new DteAssemblyReferences(project);
		}

		#endregion

		#region VSWebSite members used by the add-in

		public VsWebSite.AssemblyReferences References
		{
			get
			{
				return references;
			}
		}

		/// <summary>Precompiling needs the ASP.NET compiler (aspnet_compiler), which is not available here.</summary>
		public bool PreCompileWeb(string bstrPath, bool bUpdateable)
		{
			// Always throws here and ignores both arguments, unlike Visual Studio, which compiles
			// the site and writes the output to the folder bstrPath, leaving it updatable when
			// bUpdateable is true.
			throw new NotImplementedException("Precompiling a web site needs aspnet_compiler, which this stand-in does not have.");
		}

		/// <summary>Rereads the site's files and folders from disk.</summary>
		public void Refresh()
		{
			project.ScanWebSite();
		}

		#endregion
	}

	/// <summary>The assembly references of a web site, read from Bin, web.config and the added project references.</summary>
	public class DteAssemblyReferences : VsWebSite.AssemblyReferences
	{
		#region Fields

		private readonly DteProject project;
		private readonly List<DteProject> projects = new List<DteProject>();

		#endregion

		#region Constructors

		internal DteAssemblyReferences(DteProject project)
		{
			this.project = project;
		}

		#endregion

		#region Host view

		/// <summary>The path of a file or folder of the site, spelt as on disk.</summary>
		private string SitePath(string name)
		{
			return project.Directory + Paths.ResolveCase(project.Directory, name);
		}

		/// <summary>The references as the site is now.</summary>
		private List<DteAssemblyReference> List
		{
			get
			{
				List<DteAssemblyReference> list = new List<DteAssemblyReference>();
				if (Directory.Exists(SitePath("Bin")))
				{
					string[] files = Directory.GetFiles(SitePath("Bin"), "*.dll");
					Array.Sort(files, StringComparer.OrdinalIgnoreCase);
					foreach (string file in files)
					{
						AssemblyName name = AssemblyName.GetAssemblyName(file);
						list.Add(new DteAssemblyReference(name.Name, VsWebSite.AssemblyReferenceType.AssemblyReferenceBin, file, name.FullName, null));
					}
				}
				XElement assemblies = ConfigAssemblies(false);
				if (assemblies != null)
				{
					foreach (XElement add in assemblies.Elements(assemblies.Name.Namespace + "add"))
					{
						string strongName = (string)add.Attribute("assembly");
						if (strongName != null && strongName != "*")
						{
							string simpleName = strongName.Split(',')[0].Trim();
							list.Add(new DteAssemblyReference(simpleName, VsWebSite.AssemblyReferenceType.AssemblyReferenceConfig, Assemblies.Resolve(simpleName), strongName, null));
						}
					}
				}
				foreach (DteProject other in projects)
				{
					string output = other.MsBuild == null ? "" : other.OutputFullPath;
					list.Add(new DteAssemblyReference(other.Name, VsWebSite.AssemblyReferenceType.AssemblyReferenceClientProject, output, "", other));
				}
				return list;
			}
		}

		/// <summary>The compilation/assemblies element of web.config; made (with web.config) when create is true.</summary>
		private XElement ConfigAssemblies(bool create)
		{
			string configPath = SitePath("web.config");
			if (!File.Exists(configPath))
			{
				if (!create)
				{
					return null;
				}
				new XDocument(new XElement("configuration")).Save(configPath);
			}
			XDocument config = XDocument.Load(configPath);
			XElement element = config.Root;
			foreach (string name in new string[] { "system.web", "compilation", "assemblies" })
			{
				XElement child = element.Element(element.Name.Namespace + name);
				if (child == null && !create)
				{
					return null;
				}
				if (child == null)
				{
					child = new XElement(element.Name.Namespace + name);
					element.Add(child);
				}
				element = child;
			}
			return element;
		}

		/// <summary>The reference with the given kind and name.</summary>
		private DteAssemblyReference Find(VsWebSite.AssemblyReferenceType kind, string name)
		{
			foreach (DteAssemblyReference reference in List)
			{
				if (reference.ReferenceKind == kind && string.Equals(reference.Name, name, StringComparison.OrdinalIgnoreCase))
				{
					return reference;
				}
			}
			return null;
		}

		#endregion

		#region AssemblyReferences members used by the add-in

		public IEnumerator GetEnumerator()
		{
			return List.GetEnumerator();
		}

		public int Count
		{
			get
			{
				return List.Count;
			}
		}

		/// <summary>The reference at the 1-based index.</summary>
		public VsWebSite.AssemblyReference Item(object index)
		{
			List<DteAssemblyReference> list = List;
			int position = Convert.ToInt32(index);
			if (position < 1 || position > list.Count)
			{
				throw new ArgumentException("The parameter is incorrect: no reference " + index + ".");
			}
			return list[position - 1];
		}

		/// <summary>Copies an assembly file into Bin; as in Visual Studio, a bare assembly name is no file and throws.</summary>
		public VsWebSite.AssemblyReference AddFromFile(string bstrPath)
		{
			string file = Path.GetFullPath(bstrPath);
			if (!File.Exists(file))
			{
				throw new FileNotFoundException("The assembly '" + bstrPath + "' cannot be found.", bstrPath);
			}
			string bin = SitePath("Bin") + "/";
			Directory.CreateDirectory(bin);
			if (Path.GetFullPath(bin + Path.GetFileName(file)) != file)
			{
				File.Copy(file, bin + Path.GetFileName(file), true);
			}
			return Find(VsWebSite.AssemblyReferenceType.AssemblyReferenceBin, AssemblyName.GetAssemblyName(file).Name);
		}

		/// <summary>Lists a global assembly (a strong name, or a framework assembly's simple name) in web.config.</summary>
		public VsWebSite.AssemblyReference AddFromGAC(string bstrName)
		{
			string strongName = bstrName;
			if (bstrName.IndexOf(',') < 0)
			{
				string file = Assemblies.Resolve(bstrName);
				if (file.Length == 0)
				{
					throw new FileNotFoundException("The assembly '" + bstrName + "' cannot be found.", bstrName);
				}
				strongName = AssemblyName.GetAssemblyName(file).FullName;
			}
			string simpleName = strongName.Split(',')[0].Trim();
			DteAssemblyReference existing = Find(VsWebSite.AssemblyReferenceType.AssemblyReferenceConfig, simpleName);
			if (existing != null)
			{
				return existing;
			}
			XElement assemblies = ConfigAssemblies(true);
			assemblies.Add(new XElement(assemblies.Name.Namespace + "add", new XAttribute("assembly", strongName)));
			assemblies.Document.Save(SitePath("web.config"));
			return Find(VsWebSite.AssemblyReferenceType.AssemblyReferenceConfig, simpleName);
		}

		/// <summary>Adds a reference to a project of the solution.</summary>
		public VsWebSite.AssemblyReference AddFromProject(EnvDTE.Project pProj)
		{
			DteProject other = (DteProject)pProj;
			if (!projects.Contains(other))
			{
				projects.Add(other);
			}
			return Find(VsWebSite.AssemblyReferenceType.AssemblyReferenceClientProject, other.Name);
		}

		#endregion
	}

	/// <summary>One assembly reference of a web site.</summary>
	public class DteAssemblyReference : VsWebSite.AssemblyReference
	{
		#region Fields

		private readonly string name;
		private readonly VsWebSite.AssemblyReferenceType referenceKind;
		private readonly string fullPath;
		private readonly string strongName;
		private readonly EnvDTE.Project referencedProject;

		#endregion

		#region Constructors

		internal DteAssemblyReference(string name, VsWebSite.AssemblyReferenceType referenceKind, string fullPath, string strongName, EnvDTE.Project referencedProject)
		{
			this.name = name;
			this.referenceKind = referenceKind;
			this.fullPath = fullPath;
			this.strongName = strongName;
			this.referencedProject = referencedProject;
		}

		#endregion

		#region AssemblyReference members used by the add-in

		public string Name
		{
			get
			{
				return name;
			}
		}

		public VsWebSite.AssemblyReferenceType ReferenceKind
		{
			get
			{
				return referenceKind;
			}
		}

		public string FullPath
		{
			get
			{
				return fullPath;
			}
		}

		public string StrongName
		{
			get
			{
				return strongName;
			}
		}

		public EnvDTE.Project ReferencedProject
		{
			get
			{
				return referencedProject;
			}
		}

		#endregion
	}
}

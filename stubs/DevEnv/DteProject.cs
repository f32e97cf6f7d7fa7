// Stand-in for Visual Studio: a project of the solution. It is either an msbuild project (.vbproj or .csproj
// on disk; its items, properties and configurations come from the file, and every change is written back
// to it) or a web site (a folder without a project file, whose items are the files and folders on disk).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using VSLangProj;

namespace DevEnv
{
	/// <summary>A project: an msbuild project file, or a web-site folder.</summary>
	public class DteProject : EnvDTE.Project
	{
		#region Fields

		/// <summary>The content files of web sites and web applications (BuildAction Content when added).</summary>
		private static readonly string[] ContentExtensions = { ".aspx", ".ascx", ".asax", ".asmx", ".master", ".htm", ".html", ".css", ".js", ".gif", ".jpg", ".jpeg", ".png", ".bmp", ".ico", ".skin", ".sitemap" };

		/// <summary>The web-site files that have a code-behind file "X.ext.vb" nested under them.</summary>
		private static readonly string[] CodeBehindParents = { ".aspx", ".ascx", ".master", ".asmx", ".asax" };

		private readonly DteSolution solution;
		private readonly string fullName;
		private readonly string directory;
		private readonly MsBuildFile msbuild;
		private readonly object projectObject;
		private readonly DteProjectItems projectItems;
		private readonly DteProperties properties;
		private readonly DteConfigurationManager configurationManager;
		private Dictionary<string, DteProjectItem> items = new Dictionary<string, DteProjectItem>(StringComparer.OrdinalIgnoreCase);

		#endregion

		#region Constructors

		private DteProject(DteSolution solution, string fullName, MsBuildFile msbuild)
		{
			this.solution = solution;
			this.fullName = fullName;
			this.msbuild = msbuild;
			this.projectItems = new DteProjectItems(this, null);
			if (msbuild == null)
			{
				this.directory = fullName;
				this.projectObject = new DteWebSite(this);
				ScanWebSite();
			}
			else
			{
				this.directory = Path.GetDirectoryName(fullName) + "/";
				this.projectObject = new DteVSProject(this);
				this.configurationManager = new DteConfigurationManager(this);
				LoadItems();
			}
			this.properties = CreateProperties();
		}

		/// <summary>Opens a project file, or a folder as a web site. Solution is null for a project read only for its settings.</summary>
		internal static DteProject Open(DteSolution solution, string path)
		{
			if (System.IO.Directory.Exists(path))
			{
				return new DteProject(solution, path.TrimEnd('/') + "/", null);
			}
			if (!File.Exists(path))
			{
				throw new FileNotFoundException("There is no project file or web-site folder '" + path + "'.", path);
			}
			return new DteProject(solution, path, new MsBuildFile(path));
		}

		#endregion

		#region Host view

		/// <summary>The solution the project is open in (null for a project read only for its settings).</summary>
		internal DteSolution Solution
		{
			get
			{
				return solution;
			}
		}

		/// <summary>The project file, or null for a web site.</summary>
		internal MsBuildFile MsBuild
		{
			get
			{
				return msbuild;
			}
		}

		/// <summary>The project folder, with a trailing separator.</summary>
		internal string Directory
		{
			get
			{
				return directory;
			}
		}

		/// <summary>True for a .csproj.</summary>
		internal bool IsCSharp
		{
			get
			{
				return msbuild != null && fullName.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>The absolute path of a relative item path (its on-disk case).</summary>
		internal string FullPathOf(string relativePath)
		{
			if (Paths.IsOutside(relativePath))
			{
				string full = Path.GetFullPath(Path.IsPathRooted(relativePath) ? relativePath : directory + relativePath);
				return relativePath.EndsWith("/") ? full.TrimEnd('/') + "/" : full;
			}
			return directory + relativePath;
		}

		/// <summary>The item path of an absolute path: relative when it is inside the project folder.</summary>
		internal string RelativePathOf(string fullPath)
		{
			return fullPath.StartsWith(directory) ? fullPath.Substring(directory.Length) : fullPath;
		}

		/// <summary>The full path of the assembly the project builds in its active configuration.</summary>
		internal string OutputFullPath
		{
			get
			{
				string outputPath = (string)configurationManager.ActiveConfiguration.Properties.Item("OutputPath").Value;
				return Path.GetFullPath(Path.Combine(directory, outputPath, (string)properties.Item("OutputFileName").Value));
			}
		}

		#endregion

		#region Project members used by the add-in

		/// <summary>A VSLangProj.VSProject for a project file, a VsWebSite.VSWebSite for a web site.</summary>
		public object Object
		{
			get
			{
				return projectObject;
			}
		}

		public EnvDTE.ProjectItems ProjectItems
		{
			get
			{
				return projectItems;
			}
		}

		public EnvDTE.Properties Properties
		{
			get
			{
				return properties;
			}
		}

		/// <summary>The path of the project file; for a web site, its folder with a trailing separator.</summary>
		public string FullName
		{
			get
			{
				return fullName;
			}
		}

		/// <summary>The path of the project file; for a web site, its folder with a trailing separator.</summary>
		public string FileName
		{
			get
			{
				return fullName;
			}
		}

		/// <summary>The project file name without extension; for a web site, its folder path.</summary>
		public string Name
		{
			get
			{
				return msbuild == null ? fullName.TrimEnd('/') : Path.GetFileNameWithoutExtension(fullName);
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		public EnvDTE.Projects Collection
		{
			get
			{
				return solution == null ? null : solution.Projects;
			}
		}

		/// <summary>The configurations of a project file. Web sites have none here.</summary>
		public EnvDTE.ConfigurationManager ConfigurationManager
		{
			get
			{
				if (configurationManager == null)
				{
					throw new NotImplementedException("A web site has no configurations in this stand-in.");
				}
				return configurationManager;
			}
		}

		#endregion

		#region Items

		/// <summary>The item with the given relative path (folders end with "/"), or null.</summary>
		internal DteProjectItem FindItem(string relativePath)
		{
			DteProjectItem item;
			return items.TryGetValue(relativePath, out item) ? item : null;
		}

		/// <summary>Makes and registers an item; it is not yet in any collection.</summary>
		internal DteProjectItem NewItem(XElement element, string relativePath, bool isFolder)
		{
			DteProjectItem item = new DteProjectItem(this, element, relativePath, isFolder);
			items[relativePath] = item;
			return item;
		}

		/// <summary>
		/// The children of a folder ("" for the top level). Folders that no item names are made: in Visual
		/// Studio every folder of an item path is a folder item.
		/// </summary>
		internal DteProjectItems FolderItems(string folderPath)
		{
			if (folderPath.Length == 0 || Paths.IsOutside(folderPath))
			{
				return projectItems;
			}
			DteProjectItem folder = FindItem(folderPath) ?? NewItem(null, folderPath, true);
			if (!folder.Attached)
			{
				FolderItems(Paths.DirectoryOf(folderPath)).Append(folder);
			}
			return folder.Children;
		}

		/// <summary>Puts a file item under the file it depends on (DependentUpon), else under its folder.</summary>
		internal void Attach(DteProjectItem item)
		{
			string dependentUpon = item.Element == null ? null : MsBuildFile.Metadata(item.Element, "DependentUpon");
			DteProjectItem parent = null;
			if (!string.IsNullOrEmpty(dependentUpon))
			{
				parent = FindItem(Paths.Normalize(Paths.DirectoryOf(item.RelativePath) + Paths.FromInclude(dependentUpon)));
			}
			if (parent != null)
			{
				parent.Children.Append(item);
			}
			else
			{
				FolderItems(Paths.DirectoryOf(item.RelativePath)).Append(item);
			}
		}

		/// <summary>Reads the items of the project file and builds the tree that Visual Studio shows.</summary>
		private void LoadItems()
		{
			DteVSProject vsProject = (DteVSProject)projectObject;
			List<DteProjectItem> order = new List<DteProjectItem>();
			foreach (XElement element in msbuild.Items)
			{
				string include = (string)element.Attribute("Include");
				switch (element.Name.LocalName)
				{
					case "Compile":
					case "Content":
					case "None":
					case "EmbeddedResource":
						order.Add(NewItem(element, Paths.ResolveCase(directory, Paths.FromInclude(include)), false));
						break;
					case "Folder":
					case "WebReferences":
						string folderPath = Paths.ResolveCase(directory, Paths.FromInclude(include).TrimEnd('/') + "/");
						DteProjectItem folder = FindItem(folderPath) ?? NewItem(element, folderPath, true);
						folder.Element = element;
						if (element.Name.LocalName == "WebReferences")
						{
							vsProject.WebReferencesFolderItem = folder;
						}
						order.Add(folder);
						break;
					case "WebReferenceUrl":
						string relPath = MsBuildFile.Metadata(element, "RelPath") ?? "";
						string referencePath = Paths.ResolveCase(directory, Paths.FromInclude(relPath).TrimEnd('/') + "/");
						DteProjectItem referenceFolder = FindItem(referencePath) ?? NewItem(null, referencePath, true);
						referenceFolder.WebReferenceUrl = element;
						order.Add(referenceFolder);
						break;
				}
			}
			foreach (DteProjectItem item in order)
			{
				if (item.Attached)
				{
					continue;
				}
				if (item.IsFolder)
				{
					FolderItems(item.RelativePath);
				}
				else
				{
					Attach(item);
				}
			}
		}

		/// <summary>Reads a web site's files and folders from disk; "X.aspx.vb" goes under "X.aspx".</summary>
		internal void ScanWebSite()
		{
			items = new Dictionary<string, DteProjectItem>(StringComparer.OrdinalIgnoreCase);
			projectItems.Clear();
			ScanFolder("", projectItems);
		}

		private void ScanFolder(string folderPath, DteProjectItems collection)
		{
			string[] folders = System.IO.Directory.GetDirectories(directory + folderPath);
			Array.Sort(folders, StringComparer.OrdinalIgnoreCase);
			foreach (string folder in folders)
			{
				DteProjectItem item = NewItem(null, folderPath + Path.GetFileName(folder) + "/", true);
				collection.Append(item);
				ScanFolder(item.RelativePath, item.Children);
			}
			string[] files = System.IO.Directory.GetFiles(directory + folderPath);
			Array.Sort(files, StringComparer.OrdinalIgnoreCase);
			foreach (string file in files)
			{
				NewItem(null, folderPath + Path.GetFileName(file), false);
			}
			foreach (string file in files)
			{
				DteProjectItem item = FindItem(folderPath + Path.GetFileName(file));
				string parentName = Path.GetFileNameWithoutExtension(file);
				DteProjectItem parent = FindItem(folderPath + parentName);
				if (parent != null && Array.IndexOf(CodeBehindParents, Path.GetExtension(parentName).ToLowerInvariant()) >= 0)
				{
					parent.Children.Append(item);
				}
				else
				{
					collection.Append(item);
				}
			}
		}

		/// <summary>
		/// Adds a file that is on disk. In a project file it gets the item type Visual Studio gives its extension
		/// and, when added to a file's ProjectItems, DependentUpon that file. Adding a file twice is refused.
		/// A web site only tracks its files: the item of a file it has already is returned.
		/// </summary>
		internal DteProjectItem AddFile(string fileName, DteProjectItem owner)
		{
			string relativePath = RelativePathOf(Path.GetFullPath(fileName));
			DteProjectItem item = FindItem(relativePath);
			if (msbuild == null)
			{
				if (item == null)
				{
					item = NewItem(null, relativePath, false);
					(owner != null && !owner.IsFolder ? owner.Children : FolderItems(Paths.DirectoryOf(relativePath))).Append(item);
				}
				return item;
			}
			if (item != null)
			{
				throw new ArgumentException("The file '" + fileName + "' is in the project already.");
			}
			XElement element = new XElement(msbuild.Namespace + DefaultItemType(Path.GetExtension(relativePath)), new XAttribute("Include", Paths.ToInclude(relativePath)));
			if (owner != null && !owner.IsFolder)
			{
				string dependentUpon = Paths.Relative("/" + Paths.DirectoryOf(relativePath), "/" + owner.RelativePath);
				element.Add(new XElement(msbuild.Namespace + "DependentUpon", Paths.ToInclude(dependentUpon)));
			}
			msbuild.AddItem(element);
			item = NewItem(element, relativePath, false);
			Attach(item);
			msbuild.Save();
			return item;
		}

		/// <summary>The item type Visual Studio gives a file it adds, by its extension.</summary>
		private string DefaultItemType(string extension)
		{
			extension = extension.ToLowerInvariant();
			if (extension == (IsCSharp ? ".cs" : ".vb"))
			{
				return "Compile";
			}
			if (extension == ".resx")
			{
				return "EmbeddedResource";
			}
			return Array.IndexOf(ContentExtensions, extension) >= 0 ? "Content" : "None";
		}

		/// <summary>Adds a folder (the folder on disk may exist already). A folder the project has already is refused.</summary>
		internal DteProjectItem AddFolder(string name, string kind, DteProjectItem owner)
		{
			if (kind != EnvDTE.Constants.vsProjectItemKindPhysicalFolder && kind != EnvDTE.Constants.vsProjectItemKindVirtualFolder)
			{
				throw new ArgumentException("The parameter is incorrect: unknown folder kind " + kind + ".");
			}
			if (owner != null && !owner.IsFolder)
			{
				throw new ArgumentException("A folder cannot be added under the file '" + owner.Name + "'.");
			}
			string folderPath = (owner == null ? "" : owner.RelativePath) + name + "/";
			if (FindItem(folderPath) != null)
			{
				throw new ArgumentException("The folder '" + name + "' is in the project already.");
			}
			System.IO.Directory.CreateDirectory(FullPathOf(folderPath));
			XElement element = null;
			if (msbuild != null)
			{
				element = new XElement(msbuild.Namespace + "Folder", new XAttribute("Include", Paths.ToInclude(folderPath)));
				msbuild.AddItem(element);
			}
			DteProjectItem item = NewItem(element, folderPath, true);
			FolderItems(folderPath);
			if (msbuild != null)
			{
				msbuild.Save();
			}
			return item;
		}

		/// <summary>Renames a file or folder item on disk and in the project, with everything under it.</summary>
		internal void Rename(DteProjectItem item, string newName)
		{
			string oldPath = item.RelativePath;
			string newPath = Paths.DirectoryOf(oldPath) + newName + (item.IsFolder ? "/" : "");
			DteProjectItem existing = FindItem(newPath);
			if (existing != null && existing != item)
			{
				throw new ArgumentException("The project has an item '" + newName + "' already.");
			}
			if (item.IsFolder && System.IO.Directory.Exists(FullPathOf(oldPath)))
			{
				System.IO.Directory.Move(FullPathOf(oldPath).TrimEnd('/'), FullPathOf(newPath).TrimEnd('/'));
			}
			else if (!item.IsFolder && File.Exists(FullPathOf(oldPath)))
			{
				File.Move(FullPathOf(oldPath), FullPathOf(newPath));
			}
			Dictionary<string, DteProjectItem> renamed = new Dictionary<string, DteProjectItem>(StringComparer.OrdinalIgnoreCase);
			foreach (DteProjectItem each in items.Values)
			{
				if (each.Element != null && !item.IsFolder && each.Element.Element(each.Element.Name.Namespace + "DependentUpon") != null
					&& Paths.Normalize(Paths.DirectoryOf(each.RelativePath) + Paths.FromInclude(MsBuildFile.Metadata(each.Element, "DependentUpon"))) == oldPath)
				{
					MsBuildFile.SetMetadata(each.Element, "DependentUpon", newName);
				}
				if (each.RelativePath == oldPath || (item.IsFolder && each.RelativePath.StartsWith(oldPath)))
				{
					each.MoveTo(newPath + each.RelativePath.Substring(oldPath.Length));
				}
				renamed[each.RelativePath] = each;
			}
			items = renamed;
			if (msbuild != null)
			{
				msbuild.Save();
			}
		}

		#endregion

		#region Properties

		/// <summary>The project properties that the add-in reads and writes, over the project file.</summary>
		private DteProperties CreateProperties()
		{
			DteProperties list = new DteProperties();
			list.Add("FullPath", delegate { return directory; }, null);
			if (msbuild == null)
			{
				list.Add("OpenedURL", delegate { return directory; }, null);
				return list;
			}
			list.Add("LocalPath", delegate { return directory; }, null);
			list.Add("ProjectType", delegate { return prjProjectType.prjProjectTypeLocal; }, null);
			list.Add("OutputFileName", delegate
			{
				prjOutputType outputType = (prjOutputType)properties.Item("OutputType").Value;
				return properties.Item("AssemblyName").Value + (outputType == prjOutputType.prjOutputTypeLibrary ? ".dll" : ".exe");
			}, null);
			AddFileProperty(list, null, "AssemblyName", "AssemblyName", typeof(string));
			AddFileProperty(list, null, "RootNamespace", "RootNamespace", typeof(string));
			AddFileProperty(list, null, "DefaultNamespace", "RootNamespace", typeof(string));
			AddFileProperty(list, null, "ApplicationIcon", "ApplicationIcon", typeof(string));
			AddFileProperty(list, null, "StartupObject", "StartupObject", typeof(string));
			AddFileProperty(list, null, "OutputType", "OutputType", typeof(prjOutputType));
			if (!IsCSharp)
			{
				AddFileProperty(list, null, "OptionStrict", "OptionStrict", typeof(prjOptionStrict));
			}
			if (msbuild.IsWebApplication)
			{
				XElement settings = msbuild.WebProjectProperties;
				string[] booleans = { "AspNetDebugging", "NativeDebugging", "NTLMAuthentication", "SQLDebugging", "UseIIS", "OverrideIISAppRootUrl", "AutoAssignPort" };
				string[] others = { "StartExternalUrl", "IISUrl", "StartPageUrl", "DevelopmentServerVPath", "DevelopmentServerPort", "StartCmdLineArguments", "StartWorkingDirectory", "DebugStartAction", "StartExternalProgram", "IISAppRootUrl" };
				foreach (string name in booleans)
				{
					AddFileProperty(list, settings, "WebApplication." + name, name, typeof(bool));
				}
				foreach (string name in others)
				{
					AddFileProperty(list, settings, "WebApplication." + name, name, typeof(string));
				}
			}
			return list;
		}

		/// <summary>
		/// Adds a property kept in the project file: in the group given (a configuration group, or the web
		/// application settings), else project-wide. Set to "" (or null) it is removed from the file.
		/// </summary>
		internal void AddFileProperty(DteProperties list, XElement group, string name, string msbuildName, Type type)
		{
			list.Add(name,
				delegate
				{
					string text = msbuild.GetProperty(group, msbuildName);
					return DteProperties.FromText(name == "OutputPath" && text != null ? Paths.FromInclude(text) : text, type);
				},
				delegate(object value)
				{
					string text = DteProperties.ToText(value, type);
					msbuild.SetProperty(group, msbuildName, name == "OutputPath" ? Paths.ToInclude(text) : text);
					msbuild.Save();
				});
		}

		#endregion

		#region Members the add-in does not use

		public void SaveAs(string NewFileName)
		{
			throw new NotImplementedException();
		}

		public object get_Extender(string ExtenderName)
		{
			throw new NotImplementedException();
		}

		public void Save(string FileName)
		{
			throw new NotImplementedException();
		}

		public void Delete()
		{
			throw new NotImplementedException();
		}

		public bool IsDirty
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public EnvDTE.DTE DTE
		{
			get { throw new NotImplementedException(); }
		}

		public string Kind
		{
			get { throw new NotImplementedException(); }
		}

		public string UniqueName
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

		public bool Saved
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public EnvDTE.Globals Globals
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.ProjectItem ParentProjectItem
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.CodeModel CodeModel
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}
}

// Stand-in for Visual Studio: the items of a project (files and folders) and their collections, as Solution
// Explorer shows them: each folder of an item path is a folder item, and a file listed as DependentUpon
// another (Form1.Designer.vb under Form1.vb) is in that file's ProjectItems. Each item is made once, so the
// same object comes back from every collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using VSLangProj;

namespace DevEnv
{
	/// <summary>The items at the top level of a project, in a folder, or under a file.</summary>
	public class DteProjectItems : EnvDTE.ProjectItems
	{
		#region Fields

		private readonly DteProject project;
		private readonly DteProjectItem owner;
		private readonly List<DteProjectItem> list = new List<DteProjectItem>();

		#endregion

		#region Constructors

		/// <summary>The children of owner, or the top level of the project when owner is null.</summary>
		internal DteProjectItems(DteProject project, DteProjectItem owner)
		{
			this.project = project;
			this.owner = owner;
		}

		#endregion

		#region Host view

		internal void Append(DteProjectItem item)
		{
			list.Add(item);
			item.Attached = true;
		}

		internal void Clear()
		{
			list.Clear();
		}

		#endregion

		#region ProjectItems members used by the add-in

		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		/// <summary>The item at the 1-based index, or with the given name.</summary>
		public EnvDTE.ProjectItem Item(object index)
		{
			if (index is string)
			{
				foreach (DteProjectItem item in list)
				{
					if (string.Equals(item.Name, (string)index, StringComparison.OrdinalIgnoreCase))
					{
						return item;
					}
				}
			}
			else if (Convert.ToInt32(index) >= 1 && Convert.ToInt32(index) <= list.Count)
			{
				return list[Convert.ToInt32(index) - 1];
			}
			throw new ArgumentException("The parameter is incorrect: no item " + index + ".");
		}

		public IEnumerator GetEnumerator()
		{
			return list.ToArray().GetEnumerator();
		}

		public EnvDTE.Project ContainingProject
		{
			get
			{
				return project;
			}
		}

		/// <summary>Adds a file that is on disk (see DteProject.AddFile).</summary>
		public EnvDTE.ProjectItem AddFromFile(string FileName)
		{
			return project.AddFile(FileName, owner);
		}

		/// <summary>Adds a folder, made on disk if it is not there (see DteProject.AddFolder).</summary>
		public EnvDTE.ProjectItem AddFolder(string Name, string Kind)
		{
			return project.AddFolder(Name, Kind, owner);
		}

		#endregion

		#region Members the add-in does not use

		public EnvDTE.ProjectItem AddFromTemplate(string FileName, string Name)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.ProjectItem AddFromDirectory(string Directory)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.ProjectItem AddFromFileCopy(string FilePath)
		{
			throw new NotImplementedException();
		}

		public object Parent
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.DTE DTE
		{
			get { throw new NotImplementedException(); }
		}

		public string Kind
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}

	/// <summary>A file or folder of a project.</summary>
	public class DteProjectItem : EnvDTE.ProjectItem
	{
		#region Fields

		private readonly DteProject project;
		private readonly bool isFolder;
		private readonly DteProjectItems children;
		private string relativePath;
		private DteProperties properties;

		/// <summary>The msbuild item (null for a folder that only item paths name, and in web sites).</summary>
		internal XElement Element;

		/// <summary>The WebReferenceUrl item of a web-reference folder, or null.</summary>
		internal XElement WebReferenceUrl;

		/// <summary>True once the item is in a collection.</summary>
		internal bool Attached;

		#endregion

		#region Constructors

		internal DteProjectItem(DteProject project, XElement element, string relativePath, bool isFolder)
		{
			this.project = project;
			this.Element = element;
			this.relativePath = relativePath;
			this.isFolder = isFolder;
			this.children = new DteProjectItems(project, this);
		}

		#endregion

		#region Host view

		/// <summary>The path relative to the project folder, with "/" separators; folders end with "/".</summary>
		internal string RelativePath
		{
			get
			{
				return relativePath;
			}
		}

		internal bool IsFolder
		{
			get
			{
				return isFolder;
			}
		}

		internal DteProjectItems Children
		{
			get
			{
				return children;
			}
		}

		/// <summary>Gives the item a new path (after a rename) and writes it into its msbuild items.</summary>
		internal void MoveTo(string newPath)
		{
			relativePath = newPath;
			if (Element != null)
			{
				Element.SetAttributeValue("Include", Paths.ToInclude(newPath));
			}
			if (WebReferenceUrl != null)
			{
				MsBuildFile.SetMetadata(WebReferenceUrl, "RelPath", Paths.ToInclude(newPath));
			}
		}

		#endregion

		#region ProjectItem members used by the add-in

		/// <summary>The physical-file or physical-folder kind.</summary>
		public string Kind
		{
			get
			{
				return isFolder ? EnvDTE.Constants.vsProjectItemKindPhysicalFolder : EnvDTE.Constants.vsProjectItemKindPhysicalFile;
			}
		}

		/// <summary>The file or folder name; setting it renames the item on disk and in the project.</summary>
		public string Name
		{
			get
			{
				return Paths.NameOf(relativePath);
			}
			set
			{
				project.Rename(this, value);
			}
		}

		/// <summary>The contents of a folder, or the files that depend on a file.</summary>
		public EnvDTE.ProjectItems ProjectItems
		{
			get
			{
				return children;
			}
		}

		public EnvDTE.Properties Properties
		{
			get
			{
				if (properties == null)
				{
					properties = CreateProperties();
				}
				return properties;
			}
		}

		public EnvDTE.Project ContainingProject
		{
			get
			{
				return project;
			}
		}

		#endregion

		#region Properties

		/// <summary>The item properties that the add-in reads and writes: the file or folder, and its msbuild metadata.</summary>
		private DteProperties CreateProperties()
		{
			DteProperties list = new DteProperties();
			list.Add("FullPath", delegate { return project.FullPathOf(relativePath); }, null);
			if (!isFolder)
			{
				list.Add("Extension", delegate { return Path.GetExtension(relativePath); }, null);
			}
			if (project.MsBuild == null)
			{
				if (isFolder)
				{
					list.Add("FolderType", delegate { return WebFolderType(); }, null);
				}
			}
			else if (isFolder)
			{
				list.Add("WebReference", delegate { return WebReferenceUrl == null ? "" : (string)WebReferenceUrl.Attribute("Include"); }, null);
				if (WebReferenceUrl != null)
				{
					AddMetadata(list, WebReferenceUrl, "UrlBehavior", "UrlBehavior");
				}
			}
			else
			{
				list.Add("BuildAction", delegate { return BuildAction; }, delegate(object value) { BuildAction = (prjBuildAction)Convert.ToInt32(value); });
				AddMetadata(list, Element, "SubType", "SubType");
				AddMetadata(list, Element, "CustomTool", "Generator");
				AddMetadata(list, Element, "CustomToolNamespace", "CustomToolNamespace");
				if (MsBuildFile.Metadata(Element, "LastGenOutput") != null)
				{
					list.Add("CustomToolOutput", delegate { return MsBuildFile.Metadata(Element, "LastGenOutput") ?? ""; }, null);
				}
			}
			return list;
		}

		private void AddMetadata(DteProperties list, XElement item, string name, string metadataName)
		{
			list.Add(name,
				delegate { return MsBuildFile.Metadata(item, metadataName) ?? ""; },
				delegate(object value)
				{
					MsBuildFile.SetMetadata(item, metadataName, value == null ? null : value.ToString());
					project.MsBuild.Save();
				});
		}

		/// <summary>The build action, which is the msbuild item type: setting it changes the item type in the file.</summary>
		private prjBuildAction BuildAction
		{
			get
			{
				switch (Element.Name.LocalName)
				{
					case "Compile":
						return prjBuildAction.prjBuildActionCompile;
					case "Content":
						return prjBuildAction.prjBuildActionContent;
					case "EmbeddedResource":
						return prjBuildAction.prjBuildActionEmbeddedResource;
					default:
						return prjBuildAction.prjBuildActionNone;
				}
			}
			set
			{
				string[] itemTypes = { "None", "Compile", "Content", "EmbeddedResource" };
				if ((int)value < 0 || (int)value >= itemTypes.Length)
				{
					throw new ArgumentException("The parameter is incorrect: build action " + value + ".");
				}
				Element.Name = Element.Name.Namespace + itemTypes[(int)value];
				project.MsBuild.Save();
			}
		}

		/// <summary>The kind of a web-site folder, told by its name as ASP.NET does.</summary>
		private VsWebSite.webFolderType WebFolderType()
		{
			string name = Name;
			bool topLevel = Paths.DirectoryOf(relativePath).Length == 0;
			if (string.Equals(name, "App_LocalResources", StringComparison.OrdinalIgnoreCase))
			{
				return VsWebSite.webFolderType.webFolderTypeLocalResources;
			}
			string[] names = { "Bin", "App_Code", "App_Themes", "App_GlobalResources", "App_Data", "App_Browsers", "App_WebReferences" };
			VsWebSite.webFolderType[] types = { VsWebSite.webFolderType.webFolderTypeBin, VsWebSite.webFolderType.webFolderTypeCode,
				VsWebSite.webFolderType.webFolderTypeThemes, VsWebSite.webFolderType.webFolderTypeGlobalResources, VsWebSite.webFolderType.webFolderTypeData,
				VsWebSite.webFolderType.webFolderTypeBrowsers, VsWebSite.webFolderType.webFolderTypeWebReferences };
			for (int i = 0; topLevel && i < names.Length; i++)
			{
				if (string.Equals(name, names[i], StringComparison.OrdinalIgnoreCase))
				{
					return types[i];
				}
			}
			return VsWebSite.webFolderType.webFolderTypeNormal;
		}

		#endregion

		#region Members the add-in does not use

		public string get_FileNames(short index)
		{
			throw new NotImplementedException();
		}

		public bool SaveAs(string NewFileName)
		{
			throw new NotImplementedException();
		}

		public bool get_IsOpen(string ViewKind)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.Window Open(string ViewKind)
		{
			throw new NotImplementedException();
		}

		public void Remove()
		{
			throw new NotImplementedException();
		}

		public void ExpandView()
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

		public short FileCount
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.ProjectItems Collection
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.DTE DTE
		{
			get { throw new NotImplementedException(); }
		}

		public object Object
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

		public EnvDTE.ConfigurationManager ConfigurationManager
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.FileCodeModel FileCodeModel
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Document Document
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Project SubProject
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}
}

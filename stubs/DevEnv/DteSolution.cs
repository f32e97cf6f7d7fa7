// Stand-in for Visual Studio: the solution (EnvDTE.Solution and EnvDTE80.Solution2 in one object) and its
// project list. Projects are opened from project files or web-site folders on disk, and new C# projects and
// web sites are made from the empty-project templates of Visual Studio 2005.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace DevEnv
{
	/// <summary>The solution: the projects open in the stand-in.</summary>
	public class DteSolution : EnvDTE.Solution, EnvDTE80.Solution2
	{
		#region Fields

		private readonly DteProjects projects;

		#endregion

		#region Constructors

		internal DteSolution(Dte dte)
		{
			this.projects = new DteProjects(dte);
		}

		#endregion

		#region Host view

		/// <summary>
		/// The folder that template paths start with. No template file is read: AddFromTemplate knows the
		/// empty-project templates by their names.
		/// </summary>
		internal static string TemplateRoot
		{
			get
			{
				return Path.Combine(Path.GetDirectoryName(typeof(DteSolution).Assembly.Location), "ProjectTemplates") + "/";
			}
		}

		/// <summary>The open project whose FullName is the given path, or null.</summary>
		internal DteProject FindProject(string fullName)
		{
			return projects.Find(fullName);
		}

		#endregion

		#region Solution members used by the add-in

		public EnvDTE.Projects Projects
		{
			get
			{
				return projects;
			}
		}

		/// <summary>The template folder of a project kind ("...\VC#\" for C#, as in VS 2005).</summary>
		public string get_TemplatePath(string projectType)
		{
			if (string.Equals(projectType, VSLangProj.PrjKind.prjKindCSharpProject, StringComparison.OrdinalIgnoreCase))
			{
				return TemplateRoot + "VC#/";
			}
			if (string.Equals(projectType, VSLangProj.PrjKind.prjKindVBProject, StringComparison.OrdinalIgnoreCase))
			{
				return TemplateRoot + "VB/";
			}
			throw new ArgumentException("The parameter is incorrect: unknown project kind " + projectType + ".");
		}

		/// <summary>The path of a project template of a language ("csharp", "web/csharp").</summary>
		public string GetProjectTemplate(string TemplateName, string Language)
		{
			return TemplateRoot + Language + "/" + TemplateName;
		}

		/// <summary>
		/// Creates a project from a template at Destination and adds it to the solution. The templates are known
		/// by their file names: EmptyProject.zip (an empty C# project ProjectName.csproj), EmptyWeb.vstemplate
		/// (an empty C# web application) and Emptyweb.zip (an empty web site: the folder Destination).
		/// </summary>
		public EnvDTE.Project AddFromTemplate(string FileName, string Destination, string ProjectName, bool Exclusive)
		{
			string destination = Path.GetFullPath(Destination);
			string projectFile = Path.Combine(destination, ProjectName + ".csproj");
			bool webApplication = FileName.EndsWith("EmptyWeb.vstemplate", StringComparison.OrdinalIgnoreCase);
			if (FileName.EndsWith("EmptyProject.zip", StringComparison.OrdinalIgnoreCase) || webApplication)
			{
				if (File.Exists(projectFile))
				{
					throw new IOException("The project file '" + projectFile + "' exists already.");
				}
				Directory.CreateDirectory(destination);
				MsBuildFile.WriteEmptyCSharpProject(projectFile, ProjectName, webApplication);
				return AddFromFile(projectFile, false);
			}
			if (FileName.EndsWith("Emptyweb.zip", StringComparison.OrdinalIgnoreCase))
			{
				Directory.CreateDirectory(destination);
				return AddFromFile(destination, false);
			}
			throw new ArgumentException("Unknown project template '" + FileName + "'.");
		}

		/// <summary>Opens a project file (.vbproj, .csproj) or a web-site folder and adds it to the solution.</summary>
		public EnvDTE.Project AddFromFile(string FileName, bool Exclusive)
		{
			DteProject project = DteProject.Open(this, Path.GetFullPath(FileName));
			if (projects.Find(project.FullName) != null)
			{
				throw new InvalidOperationException("The project '" + project.FullName + "' is in the solution already.");
			}
			projects.Add(project);
			return project;
		}

		/// <summary>Closes a project (its files stay on disk).</summary>
		public void Remove(EnvDTE.Project proj)
		{
			if (!projects.Remove(proj as DteProject))
			{
				throw new ArgumentException("The project is not in the solution.");
			}
		}

		#endregion

		#region Members the add-in does not use

		public System.Collections.IEnumerator GetEnumerator()
		{
			throw new NotImplementedException();
		}

		public EnvDTE.Project Item(object index)
		{
			throw new NotImplementedException();
		}

		public void SaveAs(string FileName)
		{
			throw new NotImplementedException();
		}

		public void Open(string FileName)
		{
			throw new NotImplementedException();
		}

		public void Close(bool SaveFirst)
		{
			throw new NotImplementedException();
		}

		public object get_Extender(string ExtenderName)
		{
			throw new NotImplementedException();
		}

		public void Create(string Destination, string Name)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.ProjectItem FindProjectItem(string FileName)
		{
			throw new NotImplementedException();
		}

		public string ProjectItemsTemplatePath(string ProjectKind)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.DTE DTE
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.DTE Parent
		{
			get { throw new NotImplementedException(); }
		}

		public int Count
		{
			get { throw new NotImplementedException(); }
		}

		public string FileName
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Properties Properties
		{
			get { throw new NotImplementedException(); }
		}

		public bool IsDirty
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public string FullName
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

		public EnvDTE.AddIns AddIns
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

		public bool IsOpen
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.SolutionBuild SolutionBuild
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Project AddSolutionFolder(string Name)
		{
			throw new NotImplementedException();
		}

		public string GetProjectItemTemplate(string TemplateName, string Language)
		{
			throw new NotImplementedException();
		}

		#endregion
	}

	/// <summary>The projects of the solution, in the order they were opened.</summary>
	public class DteProjects : EnvDTE.Projects
	{
		#region Fields

		private readonly Dte dte;
		private readonly List<DteProject> projects = new List<DteProject>();

		#endregion

		#region Constructors

		internal DteProjects(Dte dte)
		{
			this.dte = dte;
		}

		#endregion

		#region Host view

		internal void Add(DteProject project)
		{
			projects.Add(project);
		}

		internal bool Remove(DteProject project)
		{
			return projects.Remove(project);
		}

		internal DteProject Find(string fullName)
		{
			foreach (DteProject project in projects)
			{
				if (project.FullName == fullName)
				{
					return project;
				}
			}
			return null;
		}

		#endregion

		#region Projects members used by the add-in

		public IEnumerator GetEnumerator()
		{
			return projects.ToArray().GetEnumerator();
		}

		public EnvDTE.DTE Parent
		{
			get
			{
				return dte;
			}
		}

		#endregion

		#region Members the add-in does not use

		public EnvDTE.Project Item(object index)
		{
			throw new NotImplementedException();
		}

		public int Count
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.DTE DTE
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Properties Properties
		{
			get { throw new NotImplementedException(); }
		}

		public string Kind
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}
}

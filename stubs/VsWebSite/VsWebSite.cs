// Stand-in for the VsWebSite interop assembly (VsWebSite.Interop, part of the Visual Studio SDK and not
// served by any registry). It declares only the members of VsWebSite that the add-in calls; the Visual
// Studio stand-in (stubs/DevEnv) implements them over a web-site folder. Names and member order follow
// the documentation of VsWebSite.Interop.
using System;
using System.Collections;

namespace VsWebSite
{
	/// <summary>A web site (a project without a project file) as Visual Studio exposes it through Project.Object.</summary>
	public interface VSWebSite
	{
		/// <summary>The assembly references of the web site.</summary>
		AssemblyReferences References { get; }

		/// <summary>Precompiles the web site into the given folder.</summary>
		bool PreCompileWeb(string bstrPath, bool bUpdateable);

		/// <summary>Rereads the web site from its folder.</summary>
		void Refresh();
	}

	/// <summary>The assembly references of a web site: Bin assemblies, web.config assemblies and project references.</summary>
	public interface AssemblyReferences : IEnumerable
	{
		/// <summary>The number of references.</summary>
		int Count { get; }

		/// <summary>The reference at the 1-based index.</summary>
		AssemblyReference Item(object index);

		/// <summary>Adds an assembly file (copied into Bin).</summary>
		AssemblyReference AddFromFile(string bstrPath);

		/// <summary>Adds a global assembly (listed in web.config).</summary>
		AssemblyReference AddFromGAC(string bstrName);

		/// <summary>Adds a reference to another project of the solution.</summary>
		AssemblyReference AddFromProject(EnvDTE.Project pProj);
	}

	/// <summary>One assembly reference of a web site.</summary>
	public interface AssemblyReference
	{
		/// <summary>The simple name of the assembly.</summary>
		string Name { get; }

		/// <summary>Where the reference comes from.</summary>
		AssemblyReferenceType ReferenceKind { get; }

		/// <summary>The path of the assembly file.</summary>
		string FullPath { get; }

		/// <summary>The full (strong) name of the assembly.</summary>
		string StrongName { get; }

		/// <summary>The referenced project, for a project reference.</summary>
		EnvDTE.Project ReferencedProject { get; }
	}

	/// <summary>Where an assembly reference of a web site comes from.</summary>
	public enum AssemblyReferenceType
	{
		AssemblyReferenceBin,
		AssemblyReferenceConfig,
		AssemblyReferenceClientProject
	}

	/// <summary>The kind of a web-site folder, told by its name.</summary>
	public enum webFolderType
	{
		webFolderTypeNormal,
		webFolderTypeBin,
		webFolderTypeCode,
		webFolderTypeThemes,
		webFolderTypeGlobalResources,
		webFolderTypeLocalResources,
		webFolderTypeData,
		webFolderTypeBrowsers,
		webFolderTypeWebReferences
	}
}

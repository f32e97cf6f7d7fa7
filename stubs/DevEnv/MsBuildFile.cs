// Stand-in for Visual Studio: a .vbproj or .csproj in the msbuild format that Visual Studio 2005 reads and
// writes (PropertyGroups, configuration groups, ItemGroups with metadata). Every change is saved at once,
// as the add-in expects the project file on disk to be complete at any time.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace DevEnv
{
	/// <summary>An msbuild project file: its properties, configurations and items.</summary>
	internal class MsBuildFile
	{
		#region Fields

		/// <summary>The project type of web application projects (VS 2005 SP1).</summary>
		private const string WebApplicationGuid = "{349c5851-65df-11da-9384-00065b846f21}";

		private static readonly Regex ConfigurationCondition = new Regex(@"'\$\(Configuration\)\|\$\(Platform\)'\s*==\s*'([^|']*)\|([^']*)'");

		private readonly string path;
		private readonly XDocument document;

		#endregion

		#region Constructors

		/// <summary>Reads the project file at path.</summary>
		internal MsBuildFile(string path)
		{
			this.path = path;
			this.document = XDocument.Load(path);
		}

		#endregion

		#region Properties

		/// <summary>The msbuild namespace of the file's elements.</summary>
		internal XNamespace Namespace
		{
			get
			{
				return document.Root.Name.Namespace;
			}
		}

		/// <summary>Every item of the file (the children of its ItemGroups), in file order.</summary>
		internal IEnumerable<XElement> Items
		{
			get
			{
				foreach (XElement group in document.Root.Elements(Namespace + "ItemGroup"))
				{
					foreach (XElement item in group.Elements())
					{
						yield return item;
					}
				}
			}
		}

		/// <summary>The configuration PropertyGroups ('$(Configuration)|$(Platform)' == 'Debug|AnyCPU'), in file order.</summary>
		internal IEnumerable<XElement> ConfigurationGroups
		{
			get
			{
				foreach (XElement group in document.Root.Elements(Namespace + "PropertyGroup"))
				{
					if (ConfigurationCondition.IsMatch((string)group.Attribute("Condition") ?? ""))
					{
						yield return group;
					}
				}
			}
		}

		#endregion

		#region Creating

		/// <summary>Writes the project file of an empty C# project, as the template "Empty Project" of Visual Studio 2005 does.</summary>
		/// <param name="webApplication">True for the "Empty Web Application" template.</param>
		internal static void WriteEmptyCSharpProject(string path, string name, bool webApplication)
		{
			XNamespace ns = "http://schemas.microsoft.com/developer/msbuild/2003";
			XElement global = new XElement(ns + "PropertyGroup",
				new XElement(ns + "Configuration", new XAttribute("Condition", " '$(Configuration)' == '' "), "Debug"),
				new XElement(ns + "Platform", new XAttribute("Condition", " '$(Platform)' == '' "), "AnyCPU"),
				new XElement(ns + "ProductVersion", "8.0.50727"),
				new XElement(ns + "SchemaVersion", "2.0"),
				new XElement(ns + "ProjectGuid", Guid.NewGuid().ToString("B").ToUpperInvariant()));
			if (webApplication)
			{
				global.Add(new XElement(ns + "ProjectTypeGuids", WebApplicationGuid + ";" + VSLangProj.PrjKind.prjKindCSharpProject.ToLowerInvariant()));
			}
			global.Add(new XElement(ns + "OutputType", webApplication ? "Library" : "Exe"),
				new XElement(ns + "AppDesignerFolder", "Properties"),
				new XElement(ns + "RootNamespace", name),
				new XElement(ns + "AssemblyName", name));

			XElement project = new XElement(ns + "Project", new XAttribute("DefaultTargets", "Build"), global,
				ConfigurationGroup(ns, "Debug", webApplication, "full", "false", "DEBUG;TRACE"),
				ConfigurationGroup(ns, "Release", webApplication, "pdbonly", "true", "TRACE"),
				new XElement(ns + "Import", new XAttribute("Project", @"$(MSBuildBinPath)\Microsoft.CSharp.targets")));
			if (webApplication)
			{
				project.Add(new XElement(ns + "Import", new XAttribute("Project", @"$(MSBuildExtensionsPath)\Microsoft\VisualStudio\v8.0\WebApplications\Microsoft.WebApplication.targets")),
					new XElement(ns + "ProjectExtensions", new XElement(ns + "VisualStudio",
						new XElement(ns + "FlavorProperties", new XAttribute("GUID", WebApplicationGuid), new XElement(ns + "WebProjectProperties")))));
			}
			new XDocument(project).Save(path);
		}

		private static XElement ConfigurationGroup(XNamespace ns, string configuration, bool webApplication, string debugType, string optimize, string constants)
		{
			XElement group = new XElement(ns + "PropertyGroup", new XAttribute("Condition", " '$(Configuration)|$(Platform)' == '" + configuration + "|AnyCPU' "));
			if (configuration == "Debug")
			{
				group.Add(new XElement(ns + "DebugSymbols", "true"));
			}
			group.Add(new XElement(ns + "DebugType", debugType),
				new XElement(ns + "Optimize", optimize),
				new XElement(ns + "OutputPath", webApplication ? @"bin\" : @"bin\" + configuration + @"\"),
				new XElement(ns + "DefineConstants", constants),
				new XElement(ns + "ErrorReport", "prompt"),
				new XElement(ns + "WarningLevel", "4"));
			return group;
		}

		#endregion

		#region Properties and configurations

		/// <summary>The configuration and platform named by a configuration group's condition ("Debug", "AnyCPU").</summary>
		internal static string[] ConfigurationOf(XElement group)
		{
			Match match = ConfigurationCondition.Match((string)group.Attribute("Condition"));
			return new string[] { match.Groups[1].Value, match.Groups[2].Value };
		}

		/// <summary>
		/// The value of a property: from the configuration group when one is given and holds it, else from the
		/// PropertyGroups without a condition (the last one wins, as in msbuild). Null when it is not set.
		/// </summary>
		internal string GetProperty(XElement configurationGroup, string name)
		{
			XElement element = FindProperty(configurationGroup, name);
			return element == null ? null : element.Value;
		}

		/// <summary>Sets a property in the configuration group, or project-wide when none is given; "" removes it.</summary>
		internal void SetProperty(XElement configurationGroup, string name, string value)
		{
			XElement element = configurationGroup == null ? FindProperty(null, name) : configurationGroup.Element(Namespace + name);
			if (element != null && value.Length == 0)
			{
				element.Remove();
			}
			else if (element != null)
			{
				element.Value = value;
			}
			else if (value.Length > 0)
			{
				XElement group = configurationGroup ?? document.Root.Element(Namespace + "PropertyGroup");
				if (group == null)
				{
					group = new XElement(Namespace + "PropertyGroup");
					document.Root.AddFirst(group);
				}
				group.Add(new XElement(Namespace + name, value));
			}
		}

		private XElement FindProperty(XElement configurationGroup, string name)
		{
			XElement found = configurationGroup == null ? null : configurationGroup.Element(Namespace + name);
			if (found == null)
			{
				foreach (XElement group in document.Root.Elements(Namespace + "PropertyGroup"))
				{
					if (group.Attribute("Condition") == null && group.Element(Namespace + name) != null)
					{
						found = group.Element(Namespace + name);
					}
				}
			}
			return found;
		}

		/// <summary>The web-application settings (ProjectExtensions/VisualStudio/FlavorProperties/WebProjectProperties), made when absent.</summary>
		internal XElement WebProjectProperties
		{
			get
			{
				XElement element = document.Root;
				foreach (string name in new string[] { "ProjectExtensions", "VisualStudio", "FlavorProperties", "WebProjectProperties" })
				{
					XElement child = element.Element(Namespace + name);
					if (child == null)
					{
						child = new XElement(Namespace + name);
						if (name == "FlavorProperties")
						{
							child.SetAttributeValue("GUID", WebApplicationGuid);
						}
						element.Add(child);
					}
					element = child;
				}
				return element;
			}
		}

		/// <summary>True for a web application project (ProjectTypeGuids names the web application flavour).</summary>
		internal bool IsWebApplication
		{
			get
			{
				string guids = GetProperty(null, "ProjectTypeGuids") ?? "";
				return guids.IndexOf(WebApplicationGuid, StringComparison.OrdinalIgnoreCase) >= 0;
			}
		}

		#endregion

		#region Items

		/// <summary>The metadata value of an item, or null.</summary>
		internal static string Metadata(XElement item, string name)
		{
			XElement element = item.Element(item.Name.Namespace + name);
			return element == null ? null : element.Value;
		}

		/// <summary>Sets the metadata of an item; null or "" removes it.</summary>
		internal static void SetMetadata(XElement item, string name, string value)
		{
			XElement element = item.Element(item.Name.Namespace + name);
			if (string.IsNullOrEmpty(value))
			{
				if (element != null)
				{
					element.Remove();
				}
			}
			else if (element != null)
			{
				element.Value = value;
			}
			else
			{
				item.Add(new XElement(item.Name.Namespace + name, value));
			}
		}

		/// <summary>Adds an item to the ItemGroup that holds items of its type, or to a new ItemGroup after the last one.</summary>
		internal void AddItem(XElement item)
		{
			XElement last = null;
			foreach (XElement group in document.Root.Elements(Namespace + "ItemGroup"))
			{
				if (group.Element(item.Name) != null)
				{
					group.Add(item);
					return;
				}
				last = group;
			}
			XElement newGroup = new XElement(Namespace + "ItemGroup", item);
			if (last != null)
			{
				last.AddAfterSelf(newGroup);
			}
			else
			{
				XElement lastPropertyGroup = null;
				foreach (XElement group in document.Root.Elements(Namespace + "PropertyGroup"))
				{
					lastPropertyGroup = group;
				}
				if (lastPropertyGroup != null)
				{
					lastPropertyGroup.AddAfterSelf(newGroup);
				}
				else
				{
					document.Root.AddFirst(newGroup);
				}
			}
		}

		/// <summary>Writes the file to disk.</summary>
		internal void Save()
		{
			document.Save(path);
		}

		#endregion
	}
}

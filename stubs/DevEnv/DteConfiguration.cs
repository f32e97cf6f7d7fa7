// Stand-in for Visual Studio: the configurations of an msbuild project, one per configuration PropertyGroup
// ('$(Configuration)|$(Platform)' == 'Debug|AnyCPU'), named as Visual Studio names them ("Any CPU" for the
// msbuild platform AnyCPU), with their properties read from and written to that group.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using VSLangProj;

namespace DevEnv
{
	/// <summary>The configurations of a project and the active one.</summary>
	public class DteConfigurationManager : EnvDTE.ConfigurationManager
	{
		#region Fields

		private readonly DteProject project;

		#endregion

		#region Constructors

		internal DteConfigurationManager(DteProject project)
		{
			this.project = project;
		}

		#endregion

		#region Host view

		/// <summary>The configurations as the project file has them now.</summary>
		private List<DteConfiguration> Configurations
		{
			get
			{
				List<DteConfiguration> configurations = new List<DteConfiguration>();
				foreach (XElement group in project.MsBuild.ConfigurationGroups)
				{
					configurations.Add(new DteConfiguration(project, group));
				}
				return configurations;
			}
		}

		#endregion

		#region ConfigurationManager members used by the add-in

		public IEnumerator GetEnumerator()
		{
			return Configurations.GetEnumerator();
		}

		/// <summary>The configuration with the given name (or 1-based index) and platform ("Any CPU" or "AnyCPU").</summary>
		public EnvDTE.Configuration Item(object index, string Platform)
		{
			List<DteConfiguration> configurations = Configurations;
			foreach (DteConfiguration configuration in configurations)
			{
				if (string.Equals(configuration.ConfigurationName, index as string, StringComparison.OrdinalIgnoreCase)
					&& (string.IsNullOrEmpty(Platform) || string.Equals(configuration.PlatformName.Replace(" ", ""), Platform.Replace(" ", ""), StringComparison.OrdinalIgnoreCase)))
				{
					return configuration;
				}
			}
			if (!(index is string) && Convert.ToInt32(index) >= 1 && Convert.ToInt32(index) <= configurations.Count)
			{
				return configurations[Convert.ToInt32(index) - 1];
			}
			throw new ArgumentException("The parameter is incorrect: no configuration " + index + "|" + Platform + ".");
		}

		/// <summary>The configuration that builds by default: the project's default Configuration and Platform.</summary>
		public EnvDTE.Configuration ActiveConfiguration
		{
			get
			{
				// This stub takes the configuration from the project file's default Configuration
				// and Platform, whereas Visual Studio takes the one active in the solution, which
				// the user can switch.
				string configuration = project.MsBuild.GetProperty(null, "Configuration");
				string platform = project.MsBuild.GetProperty(null, "Platform");
				foreach (DteConfiguration each in Configurations)
				{
					string[] names = MsBuildFile.ConfigurationOf(each.Group);
					if ((configuration == null || string.Equals(names[0], configuration, StringComparison.OrdinalIgnoreCase))
						&& (platform == null || string.Equals(names[1], platform, StringComparison.OrdinalIgnoreCase)))
					{
						return each;
					}
				}
				throw new InvalidOperationException("The project has no configuration " + configuration + "|" + platform + ".");
			}
		}

		#endregion

		#region Members the add-in does not use

		/// <summary>
		/// This member and every one after it in the class throw NotImplementedException here, so
		/// Count, the row and platform names and adding or deleting rows work in Visual Studio
		/// only.
		/// </summary>
		public EnvDTE.Configurations ConfigurationRow(string Name)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.Configurations AddConfigurationRow(string NewName, string ExistingName, bool Propagate)
		{
			throw new NotImplementedException();
		}

		public void DeleteConfigurationRow(string Name)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.Configurations Platform(string Name)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.Configurations AddPlatform(string NewName, string ExistingName, bool Propagate)
		{
			throw new NotImplementedException();
		}

		public void DeletePlatform(string Name)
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

		public int Count
		{
			get { throw new NotImplementedException(); }
		}

		public object ConfigurationRowNames
		{
			get { throw new NotImplementedException(); }
		}

		public object PlatformNames
		{
			get { throw new NotImplementedException(); }
		}

		public object SupportedPlatforms
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}

	/// <summary>One configuration (e.g. Debug|Any CPU) of a project.</summary>
	public class DteConfiguration : EnvDTE.Configuration
	{
		#region Fields

		/// <summary>The configuration properties that the add-in copies, with the types VS gives them.</summary>
		private static readonly string[] StringProperties = { "ConfigurationOverrideFile", "RemoteDebugMachine", "StartArguments", "StartPage", "StartProgram", "StartURL", "StartWorkingDirectory" };
		private static readonly string[] BooleanProperties = { "DebugSymbols", "EnableASPDebugging", "EnableASPXDebugging", "EnableSQLServerDebugging", "IncrementalBuild", "Optimize", "RemoteDebugEnabled", "RegisterForComInterop", "StartWithIE", "TreatWarningsAsErrors" };

		private readonly DteProject project;
		private readonly XElement group;
		private DteProperties properties;

		#endregion

		#region Constructors

		internal DteConfiguration(DteProject project, XElement group)
		{
			this.project = project;
			this.group = group;
		}

		#endregion

		#region Host view

		/// <summary>The configuration PropertyGroup of the project file.</summary>
		internal XElement Group
		{
			get
			{
				return group;
			}
		}

		#endregion

		#region Configuration members used by the add-in

		public string ConfigurationName
		{
			get
			{
				return MsBuildFile.ConfigurationOf(group)[0];
			}
		}

		/// <summary>The platform as VS names it: "Any CPU" for msbuild's AnyCPU.</summary>
		public string PlatformName
		{
			get
			{
				string platform = MsBuildFile.ConfigurationOf(group)[1];
				return platform == "AnyCPU" ? "Any CPU" : platform;
			}
		}

		/// <summary>The configuration properties; a property the group lacks is read from the project-wide ones.</summary>
		public EnvDTE.Properties Properties
		{
			get
			{
				if (properties == null)
				{
					// Only the properties added here exist in this stub, whereas Visual Studio's
					// configuration Properties has more, such as DefineConstants.
					properties = new DteProperties();
					project.AddFileProperty(properties, group, "OutputPath", "OutputPath", typeof(string));
					project.AddFileProperty(properties, group, "WarningLevel", "WarningLevel", typeof(prjWarningLevel));
					project.AddFileProperty(properties, group, "BaseAddress", "BaseAddress", typeof(uint));
					project.AddFileProperty(properties, group, "StartAction", "StartAction", typeof(prjStartAction));
					foreach (string name in StringProperties)
					{
						project.AddFileProperty(properties, group, name, name, typeof(string));
					}
					foreach (string name in BooleanProperties)
					{
						project.AddFileProperty(properties, group, name, name, typeof(bool));
					}
				}
				return properties;
			}
		}

		#endregion

		#region Members the add-in does not use

		/// <summary>
		/// This member and every one after it in the class throw NotImplementedException in this
		/// stub, whereas Visual Studio implements them.
		/// </summary>
		public object get_Extender(string ExtenderName)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.DTE DTE
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.ConfigurationManager Collection
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.vsConfigurationType Type
		{
			get { throw new NotImplementedException(); }
		}

		public object Owner
		{
			get { throw new NotImplementedException(); }
		}

		public bool IsBuildable
		{
			get { throw new NotImplementedException(); }
		}

		public bool IsRunable
		{
			get { throw new NotImplementedException(); }
		}

		public bool IsDeployable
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

		public EnvDTE.OutputGroups OutputGroups
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}
}

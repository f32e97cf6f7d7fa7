/*
 * Stores a project's file lists, assemblies, global imports and root namespace, and saves or loads
 * them as a SOAP-serialized file in the project config folder. The config path and system
 * directory captured at construction are serialized. The current ones are not serialized and are
 * set again by Read. The file-list getters rewrite each stored path, replacing a leading part
 * taken from the original location or system directory with the current one, so a saved config
 * still works after the project or system folder has moved.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;

namespace Common
{
	[Serializable()]
	public class XMLProjectConfig
	{
		private const string fileName = "ProjectConfig.xml";

		[NonSerialized()]
    	private string currentProjectConfigPath = null;

		private string originalProjectConfigPath = null;

		[NonSerialized()]
    	private string currentSystemDirectory = null;

		private string originalSystemDirectory = null;

		private ArrayList vbFiles = null;

		private ArrayList xmlFiles = null;

		private ArrayList symbolFiles = null;

		private ArrayList csFiles = null;

		private ProjectAssembly[] projectAssemblies = null;

		private ArrayList globalImports = null;

		private String rootNamespace = null;

		public XMLProjectConfig(
			ArrayList vbFiles,
			ArrayList xmlFiles,
			ArrayList symbolFiles,
			ArrayList csFiles, 
			ProjectAssembly[] projectAssemblies,
			ArrayList globalImports,
			String rootNamespace,
			String projectConfigPath)
		{
			// The lists are cloned so later changes by the caller do not alter this configuration;
			// the assemblies array is stored as given.
			this.vbFiles = (ArrayList) vbFiles.Clone();
			this.xmlFiles = (ArrayList) xmlFiles.Clone();
			this.symbolFiles = (ArrayList) symbolFiles.Clone();
			this.csFiles = (ArrayList) csFiles.Clone();
			this.projectAssemblies = projectAssemblies;
			this.globalImports = (ArrayList) globalImports.Clone();
			this.rootNamespace = rootNamespace;
			this.originalProjectConfigPath = projectConfigPath;
			this.currentProjectConfigPath = projectConfigPath;
			this.originalSystemDirectory = Environment.SystemDirectory;
			this.currentSystemDirectory = Environment.SystemDirectory;
		}

		public ArrayList VBFiles
		{
			get
			{
				return AdjustFilePaths(vbFiles);
			}
		}

		public ArrayList XMLFiles
		{
			get
			{
				return AdjustFilePaths(xmlFiles);
			}
		}

		public ArrayList SymbolFiles
		{
			get
			{
				return AdjustFilePaths(symbolFiles);
			}
		}

		public ArrayList CSFiles
		{
			get
			{
				return AdjustFilePaths(csFiles);
			}
		}

		public ProjectAssembly[] ProjectAssemblies
		{
			get
			{
				return projectAssemblies;
			}
		}

		public ArrayList GlobalImports
		{
			get
			{
				return globalImports;
			}
		}

		public String RootNamespace
		{
			get
			{
				return rootNamespace;
			}
		}

		public void Write()
		{
			// The path is built by plain concatenation, so the stored folder path needs a trailing
			// directory separator for the file to land inside that folder.
			string filePath = originalProjectConfigPath + fileName;
			FileStream output = File.Create(filePath);
			SoapFormatter formatter = new SoapFormatter();
			formatter.Serialize(output, this);
			output.Close();
		}

		public static XMLProjectConfig Read(string projectConfigPath)
		{
			string filePath = projectConfigPath + fileName;
			XMLProjectConfig result;
			using (FileStream input = File.OpenRead(filePath))
			{
				SoapFormatter formatter = new SoapFormatter();
				result = (XMLProjectConfig) formatter.Deserialize(input);
			}
			result.currentProjectConfigPath = projectConfigPath;
			result.currentSystemDirectory = Environment.SystemDirectory;
			return result;
		}

		private ArrayList AdjustFilePaths(ArrayList files)
		{
			ArrayList result = new ArrayList(files.Count);
			// Both config paths are cut back to their parent folder, so files anywhere under that
			// parent move with it, not only files under the config folder itself.
			string originalPartialPath = ChopOffLastDirectory(originalProjectConfigPath);
			string currentPartialPath = ChopOffLastDirectory(currentProjectConfigPath);
			foreach (string file in files)
			{
				string temp = file;
				temp = AdjustFilePath(
					temp, 
					originalPartialPath,
					currentPartialPath);
				temp = AdjustFilePath(
					temp, 
					originalSystemDirectory,
					currentSystemDirectory);
				result.Add(temp);
			}
			return result;
		}

		private string AdjustFilePath(
			string file,
			string originalPartialPath,
			string currentPartialPath)
		{
			string result = file;
			// The path is left unchanged when the two prefixes are equal or the file does not
			// start with the original prefix; the prefix test is case-sensitive.
			if (originalPartialPath != currentPartialPath &&
				file.StartsWith(originalPartialPath))
			{
				result = currentPartialPath;
				result += file.Substring(originalPartialPath.Length);
			}
			return result;
		}

		private string ChopOffLastDirectory(string path)
		{
			
			string result = path;
			// Example: for C:\A\Proj\ the trailing separator is noted, the search from the
			// second-to-last character finds the separator before Proj, and the result is C:\A
			// plus the kept separator, C:\A\.
			bool separatorAtEnd = result.LastIndexOf(Path.DirectorySeparatorChar) == result.Length - 1;
			int lastSeparatorIndex = result.LastIndexOf(Path.DirectorySeparatorChar, result.Length - 2);
			result = result.Substring(0, lastSeparatorIndex);
			result += separatorAtEnd?Path.DirectorySeparatorChar.ToString():"";
			return result;
		}
	}
}

/*
 * Describes an assembly referenced by a project and loads it on demand, caching the loaded
 * Assembly. LoadAssembly tries a load by strong name first and falls back to loading from the file
 * path. The outcome of the last attempt is kept for LoadError. The loaded assembly and the error
 * are not serialized, so a deserialized copy must load again.
 */
using System;
using System.Reflection;
using System.Diagnostics;

namespace Common
{
	[Serializable()]
	public class ProjectAssembly
	{
		private bool isCurrentAssembly;

		private bool isStrongName;

		private bool isCopyLocal;

		private string strongName;

		private string name;

		private string path;

        [NonSerialized]
		private Exception loadException;

        [NonSerialized]
		private Assembly assembly;

		public ProjectAssembly(bool isCurrentAssembly, 
			bool isStrongName, 
			bool isCopyLocal, 
			string name, 
			string strongName,
			string path)
		{
			this.isCurrentAssembly = isCurrentAssembly;
			this.isStrongName = isStrongName;
			this.isCopyLocal = isCopyLocal;
			this.name = name;
			this.path = path;
			this.strongName = strongName;
			loadException = null;
			assembly = null;
		}
		
		public ProjectAssembly(bool isCurrentAssembly, 
			bool isStrongName, 
			bool isCopyLocal, 
			string culture, 
			string publicKeyToken, 
			string name, 
			string version,
			string path)
		{
			this.isCurrentAssembly = isCurrentAssembly;
			this.isStrongName = isStrongName;
			this.isCopyLocal = isCopyLocal;
			this.name = name;
			this.path = path;
			// GetStrongName reads name and isStrongName, so both must be assigned before this
			// call.
			this.strongName = GetStrongName(culture, publicKeyToken, version);
			loadException = null;
			assembly = null;
		}

		public bool IsCurrentAssembly
		{
			get
			{
				return isCurrentAssembly;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public string FullName
		{
			get
			{
				string result = null;
				if (assembly != null)
				{
					result = assembly.FullName;
				}
				return result;
			}
		}

		public Assembly LoadAssembly() 
		{
			if (assembly == null)
			{
				Trace.WriteLine("Loading Assembly: " + Name);
				assembly = LoadFromStrongName();
				if (assembly == null)
				{
					assembly = LoadFromPath();
				}
			}
			return assembly;
		}

		private Assembly LoadFromStrongName()
		{
			Assembly result = null;
			try 
			{
				// Only strong-named assemblies that are not copied locally are loaded by name;
				// otherwise null comes back and the path is tried.
				if (isStrongName && !isCopyLocal)
				{
					result = Assembly.Load(strongName);
					Trace.WriteLine("Strong Name: " + strongName);
					loadException = null;
				}
			}
			catch (Exception e) 
			{
				Trace.WriteLine("Strong Name Failed: " + strongName);
				Trace.WriteLine(e.ToString());
				loadException = e;
			}
			return result;
		}

		private Assembly LoadFromPath() 
		{
			Assembly result = null;
			try
			{
				result = Assembly.LoadFrom(path);
				Trace.WriteLine("Weak Name:" + path);
				// A successful path load clears any error left by a failed strong-name attempt.
				loadException = null;
			}
			catch (Exception e) 
			{
				loadException = e;
			}
			return result;
		}

		public Exception LoadError
		{
			get
			{
				return loadException;
			}
		}

		private string GetStrongName(string culture, string publicKeyToken, string version)
		{
			string result = null;
			if (isStrongName)
			{
				string tmpCulture = culture.Length==0?"neutral":culture;
				string tmpPublicKeyToken = publicKeyToken.Length==0?"null":publicKeyToken;
				result = string.Format("{0},Version={1},Culture={2},PublicKeyToken={3}", 
					name, version, tmpCulture, tmpPublicKeyToken);
			}
			return result;
		}
	}
}

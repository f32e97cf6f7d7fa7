// Stand-in for Visual Studio: path and assembly look-ups shared by the automation objects. Paths inside a
// project are kept relative to the project folder with "/" separators (folders end with "/"), and are
// matched to the names on disk without regard to case, as on Windows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace DevEnv
{
	/// <summary>Relative paths of project items.</summary>
	internal static class Paths
	{
		/// <summary>A path from an msbuild Include ("My Project\AssemblyInfo.vb") with "/" separators.</summary>
		internal static string FromInclude(string include)
		{
			return include.Replace('\\', '/');
		}

		/// <summary>A relative path written as msbuild writes an Include.</summary>
		internal static string ToInclude(string path)
		{
			return path.Replace('/', '\\');
		}

		/// <summary>The folder part of a relative path, with its trailing "/": "a/b/c.vb" and "a/b/c/" give "a/b/".</summary>
		internal static string DirectoryOf(string relativePath)
		{
			string trimmed = relativePath.TrimEnd('/');
			return trimmed.Substring(0, trimmed.LastIndexOf('/') + 1);
		}

		/// <summary>The last part of a relative path without a trailing "/".</summary>
		internal static string NameOf(string relativePath)
		{
			string trimmed = relativePath.TrimEnd('/');
			return trimmed.Substring(trimmed.LastIndexOf('/') + 1);
		}

		/// <summary>True when the path leaves the project folder ("../x.vb" or an absolute path).</summary>
		internal static bool IsOutside(string relativePath)
		{
			return relativePath.StartsWith("../") || Path.IsPathRooted(relativePath);
		}

		/// <summary>Removes "." and "dir/.." parts of a relative path.</summary>
		internal static string Normalize(string relativePath)
		{
			List<string> parts = new List<string>();
			string[] segments = relativePath.Split('/');
			for (int i = 0; i < segments.Length; i++)
			{
				string segment = segments[i];
				if (segment == "." || (segment.Length == 0 && i > 0 && i < segments.Length - 1))
				{
					continue;
				}
				if (segment == ".." && parts.Count > 0 && parts[parts.Count - 1] != ".." && parts[parts.Count - 1].Length > 0)
				{
					parts.RemoveAt(parts.Count - 1);
					continue;
				}
				parts.Add(segment);
			}
			return string.Join("/", parts.ToArray());
		}

		/// <summary>
		/// The relative path with each part spelt as on disk, found without regard to case (project files
		/// written on Windows often differ in case from the files). Parts that do not exist stay as given.
		/// </summary>
		internal static string ResolveCase(string directory, string relativePath)
		{
			string path = Normalize(relativePath);
			bool rooted = path.StartsWith("/");
			string current = rooted ? "/" : directory;
			string[] parts = (rooted ? path.Substring(1) : path).Split('/');
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i];
				if (part.Length > 0 && part != ".." && !File.Exists(current + part) && !Directory.Exists(current + part) && Directory.Exists(current))
				{
					foreach (string entry in Directory.GetFileSystemEntries(current))
					{
						if (string.Equals(Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase))
						{
							parts[i] = Path.GetFileName(entry);
							break;
						}
					}
				}
				current += parts[i] + "/";
			}
			return (rooted ? "/" : "") + string.Join("/", parts);
		}

		/// <summary>The path of fullPath relative to the folder fromDirectory (which ends with "/").</summary>
		internal static string Relative(string fromDirectory, string fullPath)
		{
			string[] from = fromDirectory.TrimEnd('/').Split('/');
			string[] to = fullPath.Split('/');
			int common = 0;
			while (common < from.Length && common < to.Length - 1 && from[common] == to[common])
			{
				common++;
			}
			StringBuilder result = new StringBuilder();
			for (int i = common; i < from.Length; i++)
			{
				result.Append("../");
			}
			result.Append(string.Join("/", to, common, to.Length - common));
			return result.ToString();
		}
	}

	/// <summary>Where the assemblies named by references are: Mono's own folder, and the VB runtime beside DevEnv.</summary>
	internal static class Assemblies
	{
		/// <summary>The folder of the framework assemblies (Mono's 4.5 folder under Mono).</summary>
		internal static readonly string FrameworkDirectory = Path.GetDirectoryName(typeof(object).Assembly.Location);

		/// <summary>
		/// The VB runtime: the netstandard2.0 build of the NuGet package Microsoft.VisualBasic, copied beside
		/// DevEnv.exe, because it is the only one that Mono loads here.
		/// </summary>
		internal static readonly string VisualBasicPath = Path.Combine(Path.GetDirectoryName(typeof(Assemblies).Assembly.Location), "Microsoft.VisualBasic.dll");

		/// <summary>The file of an assembly given by its simple name, or "" when it is not found.</summary>
		internal static string Resolve(string name)
		{
			if (string.Equals(name, "Microsoft.VisualBasic", StringComparison.OrdinalIgnoreCase))
			{
				return File.Exists(VisualBasicPath) ? VisualBasicPath : "";
			}
			if (string.Equals(name, "mscorlib", StringComparison.OrdinalIgnoreCase))
			{
				return typeof(object).Assembly.Location;
			}
			string path = Path.Combine(FrameworkDirectory, name + ".dll");
			return File.Exists(path) ? path : "";
		}

		/// <summary>True for a framework assembly (one that references name without a path).</summary>
		internal static bool IsFramework(string path)
		{
			return path == VisualBasicPath || string.Equals(Path.GetDirectoryName(path), FrameworkDirectory);
		}

		/// <summary>The public key token of an assembly name in lower-case hex, "" when it has none.</summary>
		internal static string TokenOf(AssemblyName name)
		{
			byte[] token = name.GetPublicKeyToken();
			StringBuilder result = new StringBuilder();
			if (token != null)
			{
				foreach (byte b in token)
				{
					result.Append(b.ToString("x2"));
				}
			}
			return result.ToString();
		}
	}
}

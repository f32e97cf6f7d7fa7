/*
 * Turns the command text into an argument list once at construction; Process then checks the
 * count, finds the VB project among the solution's projects and runs a VBToCSTranslator with
 * default Options. Every failure ends in Connect.HandleSeriousProblem in command-line mode, not in
 * an exception.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using EnvDTE;

namespace VBTranslatorAddin
{
	/// <summary>
	/// The add-in's command-line mode: the command's arguments name the VB project of the solution
	/// (its name or its project file), the folder of the new C# project and, optionally, its name
	/// (by default the folder's name). Arguments are separated by blanks; "double quotes" keep blanks
	/// in one argument. The translation runs without any window; the log is written beside the C#
	/// project, and a wrong argument or a translation with problems goes to ConversionError.txt.
	/// </summary>
	public class CommandLineProcessor
	{
		#region Private member variables

		private const string Usage = "Usage: VBTranslatorAddin2005.Connect.VBTranslatorAddin <VB project name or file> <C# project folder> [<C# project name>]";

		private DTE dte;
		private ArrayList arguments;

		#endregion

		#region Construction

		public CommandLineProcessor(DTE dte, string commandLine)
		{
			this.dte = dte;
			// The text is split once here; Process only reads the resulting list.
			this.arguments = SplitArguments(commandLine);
		}

		/// <summary>
		/// Splits the command line at blanks outside double quotes.
		/// </summary>
		private static ArrayList SplitArguments(string commandLine)
		{
			ArrayList result = new ArrayList();
			StringBuilder argument = null;
			bool inQuotes = false;
			foreach (char c in commandLine)
			{
				// Quotes toggle the mode and are never kept, but they do start an argument, so ""
				// gives an empty argument and a"b c" gives the single argument ab c.
				if (c == '"')
				{
					inQuotes = !inQuotes;
					if (argument == null)
					{
						argument = new StringBuilder();
					}
				}
				else if (Char.IsWhiteSpace(c) && !inQuotes)
				{
					if (argument != null)
					{
						result.Add(argument.ToString());
						argument = null;
					}
				}
				else
				{
					if (argument == null)
					{
						argument = new StringBuilder();
					}
					argument.Append(c);
				}
			}
			// The last argument has no blank after it and is added here.
			if (argument != null)
			{
				result.Add(argument.ToString());
			}
			return result;
		}

		#endregion

		#region Processing

		/// <summary>
		/// Translates the project with the default options.
		/// </summary>
		public void Process()
		{
			// Only two or three arguments are accepted; the third, the C# project name, is
			// optional.
			if (arguments.Count < 2 || arguments.Count > 3)
			{
				Connect.HandleSeriousProblem(true, "Wrong number of arguments.\r\n" + Usage);
				return;
			}

			string projectArgument = (string)arguments[0];
			Project sourceProject = FindVBProject(projectArgument);
			if (sourceProject == null)
			{
				Connect.HandleSeriousProblem(true, "There is no Visual Basic .NET project (" + projectArgument + ") in the solution.\r\n" + Usage);
				return;
			}

			string destinationPath = Path.GetFullPath((string)arguments[1]);
			// Example: "C:\Out\Proj\" is trimmed to "C:\Out\Proj", giving the name "Proj"; the
			// separator is added back below so the translator always gets a path ending in one.
			string destinationName = (arguments.Count == 3) ? (string)arguments[2] : Path.GetFileName(destinationPath.TrimEnd(new char[] { '\\', '/' }));
			if (!destinationPath.EndsWith("\\") && !destinationPath.EndsWith("/"))
			{
				destinationPath += Path.DirectorySeparatorChar;
			}

			VBToCSTranslator translator = new VBToCSTranslator(Connect.AppSecurityManager);
			translator.Options = new Options();
			translator.SourceProject = sourceProject;
			translator.DestinationPath = destinationPath;
			translator.DestinationName = destinationName;

			translator.Process();
			translator.WriteLogFile();

			if (translator.Result != null && translator.Result.HasHighLevelErrors())
			{
				string problems = String.Join("\r\n", translator.Result.HighLevelErrors);
				Connect.HandleSeriousProblem(true, problems + "\r\nThe details are in the log (" + translator.LogFileFullPath + ").");
			}
		}

		/// <summary>
		/// The VB project of the solution with this name or project file, or null.
		/// </summary>
		private Project FindVBProject(string nameOrFile)
		{
			string fullPath = null;
			try
			{
				// If GetFullPath throws, fullPath stays null and only the name comparison can
				// match.
				fullPath = Path.GetFullPath(nameOrFile).TrimEnd(new char[] { '\\', '/' });
			}
			catch (Exception)
			{
				// not a path: a name only
			}

			foreach (Project project in dte.Solution.Projects)
			{
				if (Connect.IsProjectHasItems(project) && Connect.IsVBProject(project))
				{
					// The first VB project whose name or project file path matches ignoring case
					// wins; trailing separators are trimmed on both sides of the path test.
					if (String.Equals(project.Name, nameOrFile, StringComparison.OrdinalIgnoreCase) ||
						String.Equals(project.FullName.TrimEnd(new char[] { '\\', '/' }), fullPath, StringComparison.OrdinalIgnoreCase))
					{
						return project;
					}
				}
			}
			return null;
		}

		#endregion
	}
}

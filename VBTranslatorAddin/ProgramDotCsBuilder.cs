/*
 * Generates the C# entry point for a translated VB Windows application. WriteFile scans the VB
 * application designer file line by line for the main-form assignment and the visual-styles flag.
 * It splits the form's full name into a namespace and a class, then writes a Program.cs whose Main
 * can enable visual styles and runs that form. The ApplicationDesignerFile setter must be called
 * first. With no file set, a missing file or no main form, nothing is written and null is
 * returned; otherwise the path of the new file is returned.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace VBTranslatorAddin
{
	/// <summary>
	/// Writes the C# Program.cs with Main() for a VB project that starts its main form through the
	/// VB application framework (My Project\Application.Designer.vb), which C# does not have.
	/// </summary>
	public class ProgramDotCsBuilder
	{
		#region Private member variables

		private const string ProgramFileName = "Program.cs";

		/// <summary>
		/// Matches lines such as "Me.MainForm = Global.MyApp.Form1" and captures "MyApp.Form1" as
		/// name; the optional Global. prefix is dropped, and case is ignored.
		/// </summary>
		private static Regex mainFormRegex = new Regex(@"^\s*Me\.MainForm\s*=\s*(Global\.)?(?<name>[\w\.]+)", RegexOptions.IgnoreCase);
		/// <summary>
		/// Only True or False, in any case, match; a line with any other value leaves the flag as
		/// it was.
		/// </summary>
		private static Regex visualStylesRegex = new Regex(@"^\s*Me\.EnableVisualStyles\s*=\s*(?<value>True|False)", RegexOptions.IgnoreCase);

		/// <summary>
		/// Null until the setter is called, and WriteFile then returns null without writing
		/// anything.
		/// </summary>
		private string applicationDesignerFile = null;

		#endregion

		#region Properties

		/// <summary>
		/// The source project's My Project\Application.Designer.vb.
		/// </summary>
		public string ApplicationDesignerFile
		{
			set { applicationDesignerFile = value; }
		}

		#endregion

		#region Writing

		/// <summary>
		/// Writes Program.cs into the destination project folder.
		/// </summary>
		/// <param name="destinationProjectPartialPath">the destination project folder</param>
		/// <returns>the path of Program.cs, or null when the VB project sets no main form</returns>
		public string WriteFile(string destinationProjectPartialPath)
		{
			if (applicationDesignerFile == null || !File.Exists(applicationDesignerFile))
			{
				return null;
			}

			string mainForm = null;
			bool enableVisualStyles = false;
			// The true argument makes the reader detect the encoding from a byte order mark.
			using (StreamReader reader = new StreamReader(applicationDesignerFile, true))
			{
				string line;
				// Every line is tested against both patterns; if several lines match, the last one
				// wins.
				while ((line = reader.ReadLine()) != null)
				{
					Match match = mainFormRegex.Match(line);
					if (match.Success)
					{
						mainForm = match.Groups["name"].Value;
					}
					match = visualStylesRegex.Match(line);
					if (match.Success)
					{
						// Lowered because IgnoreCase also lets "TRUE" or "true" match.
						enableVisualStyles = (match.Groups["value"].Value.ToLower() == "true");
					}
				}
			}

			if (mainForm == null)
			{
				return null;
			}

			string formNamespace = null;
			string formName = mainForm;
			// Example: "MyApp.UI.Form1" gives namespace "MyApp.UI" and class "Form1"; a name with
			// no dot, such as "Form1", stays in the global namespace.
			int lastDot = mainForm.LastIndexOf('.');
			if (lastDot > 0)
			{
				formNamespace = mainForm.Substring(0, lastDot);
				formName = mainForm.Substring(lastDot + 1);
			}

			// Body lines get one extra tab only when they are wrapped in a namespace block.
			string indent = (formNamespace == null) ? "" : "\t";
			StringBuilder text = new StringBuilder();
			text.Append("using System;\r\nusing System.Windows.Forms;\r\n\r\n");
			if (formNamespace != null)
			{
				text.Append("namespace " + formNamespace + "\r\n{\r\n");
			}
			text.Append(indent + "static class Program\r\n");
			text.Append(indent + "{\r\n");
			text.Append(indent + "\t/// <summary>\r\n");
			text.Append(indent + "\t/// The main entry point for the application.\r\n");
			text.Append(indent + "\t/// </summary>\r\n");
			text.Append(indent + "\t[STAThread]\r\n");
			text.Append(indent + "\tstatic void Main()\r\n");
			text.Append(indent + "\t{\r\n");
			if (enableVisualStyles)
			{
				text.Append(indent + "\t\tApplication.EnableVisualStyles();\r\n");
			}
			// This line is written in every case, whether visual styles are on or not.
			text.Append(indent + "\t\tApplication.SetCompatibleTextRenderingDefault(false);\r\n");
			// The form is created by its bare class name, which resolves because Program is placed
			// in the form's namespace.
			text.Append(indent + "\t\tApplication.Run(new " + formName + "());\r\n");
			text.Append(indent + "\t}\r\n");
			text.Append(indent + "}\r\n");
			if (formNamespace != null)
			{
				text.Append("}\r\n");
			}

			string programFilePath = Path.Combine(destinationProjectPartialPath, ProgramFileName);
			// The false argument overwrites an existing Program.cs in the destination folder.
			using (StreamWriter writer = new StreamWriter(programFilePath, false))
			{
				writer.Write(text.ToString());
			}
			return programFilePath;
		}

		#endregion
	}
}

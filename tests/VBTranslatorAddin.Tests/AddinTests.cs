/*
 * Tests that drive the add-in through DevEnv, as a user would. Start opens a project into a new
 * Dte and loads Connect into it. The command is then run in one of two ways. CommandLine runs it
 * as the command line does and reads back ConversionError.txt. Wizard runs it as a Tools click and
 * presses the modal wizard's buttons from WinForms timers. CopyExample makes changed copies of the
 * HelloVB example, and AssertCompiles builds the C# output with mcs. The tests share process-wide
 * state: CommandLine changes the current directory and Prerelease writes static fields of Connect,
 * and each helper restores what it changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevEnv;
using Xunit;

namespace VBTranslatorAddin.Tests
{
	/// <summary>The add-in as Visual Studio (the DevEnv stand-in) starts it: jobs J1, J2, J3, J6 and J9.</summary>
	public class AddinTests
	{
		/// <summary>
		/// FindToolsCommand and QueryStatus look the command up by this full name. J1 expects it to
		/// be the only command placed on Tools.
		/// </summary>
		const string CommandName = "VBTranslatorAddin2005.Connect.VBTranslatorAddin";

		/// <summary>
		/// Tests read the example in place and write their output to fresh temporary folders. Tests
		/// that must change the project work on a copy from CopyExample.
		/// </summary>
		static string Example { get { return Path.Combine(LauncherTests.RepoRoot(), "examples", "HelloVB"); } }

		/// <summary>DevEnv's start: the project opened into a solution, Connect created and connected.</summary>
		static Dte Start(string project)
		{
			Dte dte = new Dte();
			dte.Solution.AddFromFile(project, false);
			// The add-in is loaded from its assembly file and type name, as DevEnv does. J1 calls
			// this a second time to check that a repeated load adds nothing.
			DevEnv.Program.LoadAddIn(dte, typeof(Connect).Assembly.Location, typeof(Connect).FullName);
			return dte;
		}

		/// <summary>
		/// DevEnv /command: runs the command with arguments in a new current directory; returns its ConversionError.txt
		/// or null. Nothing leaves Exec; when it leaves the command unhandled, DevEnv says so.
		/// </summary>
		static string CommandLine(Dte dte, string arguments, bool handled = true)
		{
			string cwd = Environment.CurrentDirectory;
			// A fresh empty folder is made the current directory. ConversionError.txt is read by
			// relative path, so this ensures a file left by an earlier run is never mistaken for
			// this run's.
			Environment.CurrentDirectory = CoreTests.TempDir();
			try
			{
				// Record.Exception returns whatever RunCommand throws instead of failing the test
				// at once.
				Exception exception = Record.Exception(() => DevEnv.Program.RunCommand(DevEnv.Program.FindToolsCommand(dte, CommandName), arguments));
				// With handled true nothing may escape; with handled false, DevEnv must report the
				// unhandled command as an InvalidOperationException. The exception text (empty
				// when null) becomes the failure message.
				Assert.True(handled ? exception == null : exception is InvalidOperationException, Convert.ToString(exception));
				// A null result means the run wrote no error file; J3 asserts this for a
				// successful translation.
				return File.Exists("ConversionError.txt") ? File.ReadAllText("ConversionError.txt") : null;
			}
			finally
			{
				// The old directory is restored even when the assertion fails, so later tests
				// resolve relative paths as before.
				Environment.CurrentDirectory = cwd;
			}
		}

		/// <summary>
		/// Runs the command as a click on Tools: the wizard opens modally. On the page it shows, act fills the page
		/// and names the button to press; a dialog over it is recorded and closed. Returns the pages shown.
		/// </summary>
		static List<string> Wizard(Dte dte, Func<Control, string> act)
		{
			List<string> shown = new List<string>();
			// These are Windows Forms timers, so they tick on the UI thread. The ticks still
			// arrive while RunCommand is blocked, because the wizard's modal loop pumps messages.
			using (Timer pageTimer = new Timer { Interval = 100 })
			using (Timer dialogTimer = new Timer { Interval = 100 })
			{
				// a timer does not tick again while its handler runs: a second one closes dialogs shown meanwhile
				dialogTimer.Tick += delegate
				{
					// ToArray takes a snapshot before any dialog is closed, because Close changes
					// Application.OpenForms. The wizard itself and hidden forms are skipped.
					foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => !(f is TranslateWizard) && f.Visible).ToArray())
					{
						shown.Add("dialog " + dialog.Name);
						dialog.Close();
					}
				};
				pageTimer.Tick += delegate
				{
					Form wizard = Application.OpenForms.OfType<TranslateWizard>().FirstOrDefault();
					// Once 20 pages or dialogs have been recorded, no more buttons are pressed.
					if (wizard != null && wizard.Visible && shown.Count < 20)
					{
						// The pages are the children of pnlPages, and exactly one may be visible;
						// Single throws otherwise.
						Control[] pages = wizard.Controls["pnlPages"].Controls.Cast<Control>().ToArray();
						if (shown.Count == 0)
						{
							// The first tick records the opening page. It then hooks
							// VisibleChanged on every page, so each later page is recorded the
							// moment it is shown, even if no tick falls while it is visible.
							shown.Add(pages.Single(p => p.Visible).Name);
							foreach (Control page in pages)
							{
								page.VisibleChanged += delegate { if (page.Visible) shown.Add(page.Name); };
							}
						}
						((Button)wizard.Controls[act(pages.Single(p => p.Visible))]).PerformClick();
					}
				};
				pageTimer.Start();
				dialogTimer.Start();
				// RunCommand returns only when the wizard has closed; the timers are disposed
				// after that, and only then is the list returned.
				DevEnv.Program.RunCommand(DevEnv.Program.FindToolsCommand(dte, null), null);
			}
			return shown;
		}

		/// <summary>ProjectPage: the C# project's name and folder.</summary>
		static void Destination(Control projectPage, string folder)
		{
			// With the name HelloCS, the outputs are HelloCS.csproj, HelloCS.log.xml and so on,
			// the names the tests look for.
			projectPage.Controls["txtName"].Text = "HelloCS";
			projectPage.Controls["txtLocation"].Text = folder;
		}

		/// <summary>A copy of the example with VB files (name, text, name, text...) added to its project.</summary>
		static string CopyExample(params string[] nameAndText)
		{
			// The copy sits in a folder named HelloVB inside a fresh temporary folder, so the
			// project keeps its name.
			string dir = Path.Combine(CoreTests.TempDir(), "HelloVB");
			foreach (string file in Directory.GetFiles(Example, "*", SearchOption.AllDirectories))
			{
				// The remaining part starts with a separator, so appending it to dir rebuilds the
				// same relative layout.
				string copy = dir + file.Substring(Example.Length);
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			string project = Path.Combine(dir, "HelloVB.vbproj");
			string items = "";
			// The arguments come in pairs. An odd count makes nameAndText[i + 1] throw.
			for (int i = 0; i < nameAndText.Length; i += 2)
			{
				File.WriteAllText(Path.Combine(dir, nameAndText[i]), nameAndText[i + 1]);
				items += "<Compile Include=\"" + nameAndText[i] + "\" />";
			}
			// The new Compile items go straight after the TextTools.vb item. For example,
			// ("Broken.vb", text) adds <Compile Include="Broken.vb" /> there.
			File.WriteAllText(project, File.ReadAllText(project).Replace("<Compile Include=\"TextTools.vb\" />", "<Compile Include=\"TextTools.vb\" />" + items));
			return project;
		}

		/// <summary>A module of 600 lines.</summary>
		static string BigModule(string name)
		{
			// The module has 3 header lines, 600 additions and 3 closing lines, 606 lines in all.
			// Two such modules come to 1212 lines, above the 1000-line limit J6 meets, while one
			// alone stays below it.
			return "Module " + name + "\n    Public Function Count() As Integer\n        Dim total As Integer = 0\n"
				+ string.Concat(Enumerable.Range(0, 600).Select(i => "        total += " + i + "\n")) + "        Return total\n    End Function\nEnd Module\n";
		}

		/// <summary>Makes the add-in a prerelease build (its dates are long past) or the normal trial again.</summary>
		static void Prerelease(bool on)
		{
			// Both private static fields are set by reflection. A renamed field makes GetField
			// return null, and the call then throws NullReferenceException. appSecurityManager is
			// reset to null whenever the flag changes.
			typeof(Connect).GetField("Prerelease", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, on);
			typeof(Connect).GetField("appSecurityManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		/// <summary>Compiles the C# project's files with mcs against what HelloVB references (the VB runtime is the netstandard build).</summary>
		static void AssertCompiles(string dir)
		{
			// The VB runtime is a netstandard build, so mcs also needs the netstandard facade from
			// the Facades folder beside mscorlib.
			string facade = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "Facades", "netstandard.dll");
			string[] references = { "System.dll", "System.Data.dll", "System.Drawing.dll", "System.Windows.Forms.dll", "System.Xml.dll",
				Path.Combine(Example, "bin", "Debug", "Microsoft.VisualBasic.dll"), facade };
			// Every .cs file under dir is compiled into one winexe, including those in subfolders
			// such as My Project/AssemblyInfo.cs.
			string arguments = "-nologo -target:winexe -out:\"" + Path.Combine(dir, "HelloCS.exe") + "\" "
				+ string.Join(" ", references.Select(r => "-r:\"" + r + "\""))
				+ " " + string.Join(" ", Directory.GetFiles(dir, "*.cs", SearchOption.AllDirectories).Select(f => "\"" + f + "\""));
			// UseShellExecute must be false to redirect standard output.
			ProcessStartInfo start = new ProcessStartInfo("mcs", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
			using (System.Diagnostics.Process mcs = System.Diagnostics.Process.Start(start))
			{
				// The output is read to its end before WaitForExit, so a full output pipe cannot
				// stall mcs. On a nonzero exit code, the compiler messages become the failure
				// text.
				string messages = mcs.StandardOutput.ReadToEnd();
				mcs.WaitForExit();
				Assert.True(0 == mcs.ExitCode, messages);
			}
		}

		[Fact]
		public void J1_CommandIsPlacedOnToolsOnceAndEnabled()
		{
			Dte dte = Start(Path.Combine(Example, "HelloVB.vbproj"));
			// The add-in is loaded a second time into the same Dte. The command must still be
			// registered once and placed on Tools once, and the second instance must answer
			// QueryStatus.
			DteAddIn second = DevEnv.Program.LoadAddIn(dte, typeof(Connect).Assembly.Location, typeof(Connect).FullName);

			DteCommandBar tools = (DteCommandBar)((Microsoft.VisualStudio.CommandBars._CommandBars)dte.CommandBars)["Tools"];
			Assert.Equal(new[] { CommandName }, tools.PlacedCommands.Select(c => c.Name));
			Assert.Single(dte.Commands.Cast<EnvDTE.Command>());

			EnvDTE.vsCommandStatus status = EnvDTE.vsCommandStatus.vsCommandStatusUnsupported;
			object text = null;
			((EnvDTE.IDTCommandTarget)second.Object).QueryStatus(CommandName, EnvDTE.vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
			Assert.Equal(EnvDTE.vsCommandStatus.vsCommandStatusSupported | EnvDTE.vsCommandStatus.vsCommandStatusEnabled, status);
		}

		[Fact]
		public void J3_CommandLineWritesTheCSharpProjectThatCompilesAndReportsABadProject()
		{
			Dte dte = Start(Path.Combine(Example, "HelloVB.vbproj"));
			string dir = CoreTests.TempDir();

			// The arguments are the VB project name, the quoted destination folder and the C#
			// project name.
			Assert.Null(CommandLine(dte, "HelloVB \"" + dir + "\" HelloCS"));

			foreach (string file in new[] { "HelloCS.csproj", "Greeter.cs", "MainForm.cs", "MainForm.Designer.cs", "TextTools.cs",
				"My Project/AssemblyInfo.cs", "Program.cs", "HelloCS.conversion_issues.htm" })
			{
				Assert.True(File.Exists(Path.Combine(dir, file)), file);
			}
			string log = File.ReadAllText(Path.Combine(dir, "HelloCS.log.xml"));
			Assert.Contains("Total TRANSERRORS = ", log);
			Assert.DoesNotContain("Resolve Node Error", log);
			// the VB application framework starts MainForm: Program.cs does in C#, the form gets no Main
			Assert.Contains("Application.EnableVisualStyles();", File.ReadAllText(Path.Combine(dir, "Program.cs")));
			Assert.Contains("Application.Run(new MainForm());", File.ReadAllText(Path.Combine(dir, "Program.cs")));
			Assert.DoesNotContain("Main()", File.ReadAllText(Path.Combine(dir, "MainForm.cs")));
			AssertCompiles(dir);

			// Without a matching project, the error text goes into ConversionError.txt rather than
			// an exception.
			string error = CommandLine(dte, "NoSuchProject \"" + CoreTests.TempDir() + "\"");
			Assert.Contains("There is no Visual Basic .NET project (NoSuchProject) in the solution.", error);

			// a file that does not parse is reported; the others are translated
			dir = CoreTests.TempDir();
			// Broken.vb leaves a parameter list unclosed. Start opens the copy in a new Dte, so
			// the shared example stays untouched.
			error = CommandLine(Start(CopyExample("Broken.vb", "Public Class Broken\n    Public Sub X(\nEnd Class\n")), "HelloVB \"" + dir + "\"");
			// The message names the file at the destination path: dir joined with Broken.vb.
			Assert.Contains("Unable to convert " + Path.Combine(dir, "Broken.vb") + " (Converting VB to XML).", error);
			Assert.True(File.Exists(Path.Combine(dir, "Greeter.cs")));
		}

		[Fact]
		public void J6_OverTheTrialLimitTheWizardStopsAndTheTranslatorDropsFilesAndAnExpiredPrereleaseIsRefused()
		{
			Dte dte = Start(CopyExample("Big1.vb", BigModule("Big1"), "Big2.vb", BigModule("Big2")));
			string dir = CoreTests.TempDir();
			string limitText = null;
			int projectPages = 0;

			List<string> shown = Wizard(dte, page =>
			{
				switch (page.Name)
				{
					case "ProjectPage":
						Destination(page, dir);
						// The first ProjectPage gets Next. The second, reached by Back from
						// TooManyLocPage, gets Cancel, which ends the wizard.
						return ++projectPages == 1 ? "btnNext" : "btnCancel";
					case "TooManyLocPage":
						limitText = page.Controls["Description"].Text;
						return "btnBack";
				}
				return "btnNext";
			});
			Assert.Equal(new[] { "WelcomePage", "ProjectPage", "TooManyLocPage", "ProjectPage" }, shown);
			Assert.Contains("exceeds 1000 lines of code", limitText);

			// The command line shows no limit page. The translator writes Big1.cs, then drops
			// Big2.cs once the limit is passed.
			string error = CommandLine(dte, "HelloVB \"" + dir + "\"");
			Assert.Contains("did not translate because this version of the software is limited to 1000 LOC.", error);
			Assert.True(File.Exists(Path.Combine(dir, "Big1.cs")) && !File.Exists(Path.Combine(dir, "Big2.cs")));

			Prerelease(true);
			try
			{
				// As a prerelease build, the wizard goes from WelcomePage straight to
				// TrialExpiredPage.
				Assert.Equal(new[] { "WelcomePage", "TrialExpiredPage" }, Wizard(dte, page => "btnNext"));
				dir = CoreTests.TempDir();
				// A new Dte over the unchanged example must still be refused, with no .cs file
				// written.
				Assert.Contains("this trial version of the software is limited", CommandLine(Start(Path.Combine(Example, "HelloVB.vbproj")), "HelloVB \"" + dir + "\""));
				Assert.Empty(Directory.GetFiles(dir, "*.cs"));
			}
			finally
			{
				// The normal trial is restored even when an assertion fails, since the fields are
				// static and shared by later tests.
				Prerelease(false);
			}
		}

		[Fact]
		public void J9_ThrowExceptionEndsOnTheProblemPageAndAnExceptionInTheProblemReportOrConversionErrorTxt()
		{
			Dte dte = Start(Path.Combine(Example, "HelloVB.vbproj"));
			object[] problems = null;

			List<string> shown = Wizard(dte, page =>
			{
				if (page.Name == "ProjectPage")
				{
					Destination(page, CoreTests.TempDir());
					((VBToCSTranslator)page.GetType().GetProperty("Translator").GetValue(page)).Options.SetValue("ThrowException", true);
				}
				if (page.Name == "ProblemPage")
				{
					problems = ((ListBox)page.Controls["lstErrors"]).Items.Cast<object>().ToArray();
				}
				return "btnNext";
			});
			Assert.Equal(new[] { "WelcomePage", "ProjectPage", "TranslateStatusPage", "ProblemPage" }, shown);
			Assert.Equal(new object[] { "Here is a fake error for testing!" }, problems);

			// an exception that leaves the translator (a destination below a file): the problem report, in either mode
			string file = Path.Combine(CoreTests.TempDir(), "file");
			File.WriteAllText(file, "");
			string below = Path.Combine(file, "HelloCS");
			// The last entry is the dialog that dialogTimer recorded and closed.
			Assert.Equal(new[] { "WelcomePage", "ProjectPage", "TranslateStatusPage", "dialog ProblemReportUnrecoverable" },
				Wizard(dte, page => { if (page.Name == "ProjectPage") Destination(page, below); return "btnNext"; }));
			// With handled false, DevEnv must report the command as unhandled. ConversionError.txt
			// must start with the IOException's type.
			Assert.StartsWith("System.IO.IOException", CommandLine(dte, "HelloVB \"" + below + "\"", false));
		}

		[Fact]
		public void J2_WizardFromToolsTranslatesPageByPageToAllDonePage()
		{
			Dte dte = Start(Path.Combine(Example, "HelloVB.vbproj"));
			string dir = CoreTests.TempDir();
			string log = null, title = null;

			List<string> shown = Wizard(dte, page =>
			{
				// ?? keeps the title read on the first page.
				title = title ?? page.FindForm().Text;
				if (page.Name == "ProjectPage")
				{
					// The only project in the list is HelloVB, the one opened into the solution.
					Assert.Equal(new object[] { "HelloVB" }, ((ComboBox)page.Controls["cboProject"]).Items.Cast<object>());
					Destination(page, dir);
				}
				if (page.Name == "AllDonePage")
				{
					log = page.Controls["txtLog"].Text;
				}
				return "btnNext";
			});
			Assert.Equal(new[] { "WelcomePage", "ProjectPage", "TranslateStatusPage", "AllDonePage" }, shown);
			Assert.Equal("C-Sharpener For VB - Standard (Trial Version, 1000 LOC maximum)", title);
			// On AllDonePage, txtLog holds the path of the log file, not its text.
			Assert.Equal(Path.Combine(dir, "HelloCS.log.xml"), log);
			foreach (string file in new[] { "HelloCS.csproj", "MainForm.cs", "Program.cs", "HelloCS.log.xml", "HelloCS.conversion_issues.htm" })
			{
				Assert.True(File.Exists(Path.Combine(dir, file)), file);
			}
		}
	}
}

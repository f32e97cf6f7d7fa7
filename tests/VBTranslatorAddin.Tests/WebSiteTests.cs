/*
 * Two end-to-end tests run the translator on the HelloWeb example site and write into a fresh
 * temporary folder. The first drives it the way the command line does, through
 * DevEnv.Program.Main, then checks the written C# files, page, config and log, and that the
 * clean-up left nothing behind. The second loads the site through a Dte and builds a
 * VBToCSTranslator directly with KeepIntermediateFiles on. It then inspects the CSharpener_Related
 * folder and the project config read back from the destination.
 */
using System;
using System.IO;
using System.Reflection;
using Common;
using DevEnv;
using VBTranslatorAddin.Security;
using Xunit;

namespace VBTranslatorAddin.Tests
{
	// J7/J8: the example web site examples/HelloWeb (its Bin/HelloWeb.dll built by examples/HelloWeb.Build).
	public class WebSiteTests
	{
		static string HelloWeb()
		{
			return Path.Combine(LauncherTests.RepoRoot(), "examples", "HelloWeb");
		}

		[Fact]
		public void CommandLineTranslatesTheWebSiteAndRemovesTheIntermediateFiles()
		{
			// The trailing slash matters because every expected path below is built as dest plus a
			// file name. Without it, "Default.aspx.cs" would be glued onto the folder name.
			string dest = CoreTests.TempDir() + "/";
			// A return of 0 is the success signal. The site path comes first, then /command, then
			// one string holding the command name, the source and the destination separated by
			// spaces.
			Assert.Equal(0, DevEnv.Program.Main(new string[] { HelloWeb(), "/command",
				"VBTranslatorAddin2005.Connect.VBTranslatorAddin " + HelloWeb() + " " + dest }));

			// the code-behind beside its page, with the page's and Bin's names resolved; the page and config fixed
			string codeBehind = File.ReadAllText(dest + "Default.aspx.cs");
			Assert.Contains("partial class _Default : System.Web.UI.Page", codeBehind);
			Assert.Contains("GreetButton.Click += new EventHandler(GreetButton_Click);", codeBehind);
			Assert.Contains("Greeting visitor = new Greeting(NameBox.Text);", codeBehind);
			Assert.DoesNotContain("TRANSERROR", codeBehind);
			// StartsWith rather than Contains requires the page directive to be the very first
			// thing in the file, with its language switched and CodeFile pointing at the C#
			// code-behind.
			Assert.StartsWith("<%@ Page Language=\"C#\" AutoEventWireup=\"true\" CodeFile=\"Default.aspx.cs\" Inherits=\"_Default\" %>",
				File.ReadAllText(dest + "Default.aspx"));
			Assert.Contains("defaultLanguage=\"c#\"", File.ReadAllText(dest + "web.config"));
			Assert.Contains("public class Greeting", File.ReadAllText(dest + "App_Code/Greeting.cs"));
			// the VB runtime, named without a file, is added to the C# site from the GAC
			string log = File.ReadAllText(dest + "Project.log.xml");
			Assert.Contains("Successfully added reference (Microsoft.VisualBasic).", log);
			Assert.DoesNotContain("Unable to add reference", log);

			// KeepIntermediateFiles off (the default): the VB copies and the intermediate files are gone
			Assert.Empty(Directory.GetFiles(dest, "*.vb", SearchOption.AllDirectories));
			// Comparing the whole array requires the log to be the only XML file left anywhere
			// under dest, so no .xml or .symbols.xml intermediates survive.
			Assert.Equal(new string[] { dest + "Project.log.xml" }, Directory.GetFiles(dest, "*.xml", SearchOption.AllDirectories));
			Assert.False(Directory.Exists(dest + "CSharpener_Related"));
		}

		[Fact]
		public void KeepIntermediateFilesMovesThemIntoCSharpenerRelatedAndWritesProjectConfig()
		{
			Dte dte = new Dte();
			EnvDTE.Project site = dte.Solution.AddFromFile(HelloWeb(), false);
			// the translator as the wizard makes it, with the add-in's security manager reset for the run as Connect.Exec does
			SecurityManager securityManager = (SecurityManager)typeof(Connect).GetProperty("AppSecurityManager",
				BindingFlags.Static | BindingFlags.NonPublic).GetValue(null, null);
			securityManager.LOC = 0;
			VBToCSTranslator translator = new VBToCSTranslator(securityManager);
			translator.Options = new Options();
			translator.Options.SetValue("KeepIntermediateFiles", true);
			string dest = CoreTests.TempDir() + "/";
			translator.SourceProject = site;
			translator.DestinationPath = dest;
			translator.DestinationName = "HelloWebCS";
			translator.Process();
			// The joined HighLevelErrors become the failure message, so a broken run shows why.
			Assert.False(translator.Result.HasHighLevelErrors(), string.Join("\n", translator.Result.HighLevelErrors));

			// a web site keeps its VB files and the intermediate files in CSharpener_Related
			foreach (string name in new string[] { "Default.aspx.vb", "Default.aspx.xml", "Default.aspx.symbols.xml",
				"Greeting.vb", "Greeting.xml", "Greeting.symbols.xml", "Symboltree.xml" })
			{
				Assert.True(File.Exists(dest + "CSharpener_Related/" + name), name);
			}
			// The VB code-behind is moved rather than copied: it is absent at the top level while
			// its C# output is there.
			Assert.False(File.Exists(dest + "Default.aspx.vb"));
			Assert.True(File.Exists(dest + "Default.aspx.cs"));

			XMLProjectConfig config = XMLProjectConfig.Read(dest);
			// The config records each file at its place in the site layout (App_Code first), not
			// in CSharpener_Related. ToArray on these lists yields object[], hence the object
			// arrays.
			Assert.Equal(new object[] { dest + "App_Code/Greeting.vb", dest + "Default.aspx.vb" }, config.VBFiles.ToArray());
			Assert.Equal(new object[] { dest + "App_Code/Greeting.xml", dest + "Default.aspx.xml" }, config.XMLFiles.ToArray());
			Assert.Equal(new object[] { dest + "App_Code/Greeting.symbols.xml", dest + "Default.aspx.symbols.xml" }, config.SymbolFiles.ToArray());
			Assert.Equal(new object[] { dest + "App_Code/Greeting.cs", dest + "Default.aspx.cs" }, config.CSFiles.ToArray());
			Assert.Contains("System.Web.UI", config.GlobalImports.ToArray());
			// The site's own Bin assembly must appear among the project assemblies.
			Assert.Contains(config.ProjectAssemblies, assembly => assembly.Name == "HelloWeb");
		}
	}
}

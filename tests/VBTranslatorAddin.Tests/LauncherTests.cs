/*
 * Checks Launcher.exe by running it under Mono with the repository's stubs folder placed first on
 * PATH, so the hh stub answers instead of any real program. RunLauncher returns what hh printed,
 * and the test compares that text for the HELP argument, an empty argument, an unknown argument, a
 * missing help file and an install path that contains spaces.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace VBTranslatorAddin.Tests
{
	public class LauncherTests
	{
		internal static string RepoRoot()
		{
			// Walks up from the test output directory until it finds a folder that contains stubs;
			// a stubs folder must exist in some ancestor.
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
			return dir;
		}

		// Runs Launcher.exe under Mono with stubs/ (hh) first on the PATH; returns what hh printed.
		static string RunLauncher(string launcherDir, string args)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(launcherDir, "Launcher.exe") + "\" " + args);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			// Puts stubs ahead of the inherited PATH, joined with the Unix ':' separator.
			psi.EnvironmentVariables["PATH"] = Path.Combine(RepoRoot(), "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
			using (Process p = Process.Start(psi))
			{
				string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
				p.WaitForExit();
				// Exit code 0 is required in every case, including a missing help file and an
				// unknown argument.
				Assert.Equal(0, p.ExitCode);
				return output;
			}
		}

		[Fact]
		public void HelpOpensTheHelpFileBesideLauncherAndNoArgumentDoesNothing()
		{
			// The trailing '/' is trimmed so that Path.Combine builds exactly the single-slash
			// path hh echoes back.
			string dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
			Assert.True(File.Exists(Path.Combine(dir, "VBTranslatorAddin.chm")));
			Assert.Equal("hh: map id 1000 in " + Path.Combine(dir, "VBTranslatorAddin.chm"), RunLauncher(dir, "HELP").Trim());
			Assert.Equal("", RunLauncher(dir, "").Trim());
			Assert.Equal("", RunLauncher(dir, "UNKNOWN").Trim());

			// the help file missing: hh is still asked, and says it cannot open it
			string copy = CoreTests.TempDir();
			File.Copy(Path.Combine(dir, "Launcher.exe"), Path.Combine(copy, "Launcher.exe"));
			Assert.Contains("cannot open help file", RunLauncher(copy, "HELP"));

			// installed in a folder whose path has spaces, as under Program Files: hh gets the whole path
			string spaced = Path.Combine(CoreTests.TempDir(), "Program Files");
			Directory.CreateDirectory(spaced);
			File.Copy(Path.Combine(dir, "Launcher.exe"), Path.Combine(spaced, "Launcher.exe"));
			File.Copy(Path.Combine(dir, "VBTranslatorAddin.chm"), Path.Combine(spaced, "VBTranslatorAddin.chm"));
			Assert.Equal("hh: map id 1000 in " + Path.Combine(spaced, "VBTranslatorAddin.chm"), RunLauncher(spaced, "HELP").Trim());
		}
	}
}

/*
 * Reads the first command-line argument, ignoring case and surrounding spaces. WEB opens a web
 * page through the shell, and HELP opens the compiled help file next to this executable with the
 * hh program. Any other argument, or none, does nothing.
 */
namespace LaunchApp
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;

    public class Launcher
    {
        public static void Main()
        {
            try
            {
                // Arg 0   Seems to just be the application path/Launcher.exe
                // Arg 1   Document type to open (Web or Help)
                string[] args = Environment.GetCommandLineArgs();
                if (args.Length > 1)
                {
                    switch (args[1].Trim().ToUpper())
                    {
                        case "WEB":
                            Process.Start("http://www.vendor.example/CSVB_FAQ.aspx?id=0");
                            break;
                        case "HELP":
                            string ls_exePath = Assembly.GetExecutingAssembly().CodeBase;
                            string ls_chmPath = Path.GetDirectoryName(ls_exePath) + @"\VBTranslatorAddin.chm";
                            // CodeBase is a file URI, so after GetDirectoryName the path begins
                            // with file:\, and that prefix is stripped to leave a plain path for
                            // hh.
                            if (ls_chmPath.StartsWith(@"file:\"))
                                ls_chmPath = ls_chmPath.Substring(@"file:\".Length);

                            Process.Start("hh", "-mapid 1000 \"" + ls_chmPath + "\"");
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

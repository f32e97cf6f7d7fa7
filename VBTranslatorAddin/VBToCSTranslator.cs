/*
 * Converts a Visual Studio VB project or VB web site into a new C# project or web site in the same
 * solution. Process runs the steps in a fixed order: create the destination from a template, copy
 * references and settings, copy and pre-fix every file, run the VB-to-XML, symbol-table and
 * XML-to-C# stages, add the results to the new project, then clean up. The steps share instance
 * state: result, intermediateFiles, programDotCsBuilder, currentStatusDetail, and the destination
 * name and paths that CreateDestinationProject rewrites. So they must run in this order, one run
 * at a time. Progress goes out through OnProcessStatusChange, and failures inside the steps are
 * recorded in Result instead of reaching the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using EnvDTE;
using EnvDTE80;
using System.Xml;
using System.Text.RegularExpressions;
using System.Reflection;
using VSLangProj;

using VBTranslatorAddin.Security;

using Common;

namespace VBTranslatorAddin
{
    /// <summary>
    /// Derives from MarshalByRefObject so a caller in another application domain can drive it
    /// through a proxy; InitializeLifetimeService below keeps that proxy's lease from expiring.
    /// </summary>
    public class VBToCSTranslator : MarshalByRefObject
    {
        /// <summary>
        /// Raised with a percentage and a StatusDetail each time a stage starts, and again as items
        /// are added or as the XML visitor reports progress.
        /// </summary>
        public event ProcessStatusChangeHandler OnProcessStatusChange;

        /// <summary>
        /// The {0} placeholder is filled with securityManager.MaxLOC by GetExpiredErrorMessage;
        /// when no security manager is set, the text is used with the placeholder left in place.
        /// </summary>
        private const string expiredErrorMessage = "****IMPORTANT NOTE: We're sorry, but this trial version of the software is limited to projects that are {0} lines of code or less. Some of the fileshave not been properly translated or contain empty or default Visual Studiocode. Also, any errors following this message may be related to the size ofthe project being over {0} lines of code.****";

        /// <summary>
        /// Folder name under the system temp path; PrecompileWebFiles writes the precompiled web
        /// site there, and CreateProjectAssemblyArray later reads the App_*.dll files from its bin
        /// folder.
        /// </summary>
        private const string precompiledDirectoryName = "PrecompiledVBWeb";

        /// <summary>
        /// VB keeps its application designer files in this folder and C# in the next one;
        /// AdjustForAppDesignerFolder and the VSProject AddItemToProject use the pair to map "My
        /// Project" to "Properties".
        /// </summary>
        private const string VBAppDesignerFolder = "My Project";
        private const string CSAppDesignerFolder = "Properties";
        /// <summary>
        /// Files ending with this name are never copied, and a missing .myapp counterpart is not
        /// reported as an error when items are added.
        /// </summary>
        private const string MyAppFile = "Application.myapp";

        /// <summary>
        /// Start percentage for each StatusDetail, indexed by the enum's integer value.
        /// CalculatePercentComplete treats the gap to the next entry as that stage's range, so the
        /// array needs one entry per enum value, in ascending order.
        /// </summary>
        private static int[] statusDetailStartPercents = new int[] { 0, 10, 20, 80, 90, 100 };

        /// <summary>
        /// The stage most recently announced by HandleNewProcessStatus; item-level progress is
        /// scaled inside this stage's range.
        /// </summary>
        private ProcessStatusEventArgs.StatusDetail currentStatusDetail = ProcessStatusEventArgs.StatusDetail.Done;

        /// <summary>
        /// These are all files that get created during the conversion process, including
        /// intermediate XML.
        /// </summary>
        private ArrayList intermediateFiles = new ArrayList();

        /// <summary>
        /// Asked before translation starts and again for every translated file; its LOC total grows
        /// as files are accepted, and its MaxLOC fills the expired-message text.
        /// </summary>
        private SecurityManager securityManager;

        /// <summary>
        /// Set only when a web site is precompiled; stays null for other project kinds.
        /// </summary>
        private string intermediatePrecompiledPath;

        /// <summary>
        /// Created anew for each Process run; PrepareAllFiles hands it the Application.Designer.vb
        /// path, and AddProgramDotCsFile asks it to write Program.cs at the end.
        /// </summary>
        private ProgramDotCsBuilder programDotCsBuilder;

        /// <summary>
        /// The VB project being converted; it must be set before Process or EstimateLoc is called.
        /// </summary>
        private EnvDTE.Project sourceProject;

        /// <summary>
        /// Both values are replaced by the name and path the IDE actually gave the created project,
        /// so after Process they may differ from what the caller set.
        /// </summary>
        private string destinationPath;
        private string destinationName;

        /// <summary>
        /// Option flags read with GetValue; its hashtable is also passed to the translation stages
        /// and receives StartupForm and OptionStrictDefault entries for non-web projects.
        /// </summary>
        private Options options;

        /// <summary>
        /// Replaced by a fresh TranslatorResult at the start of every Process call; null until the
        /// first call.
        /// </summary>
        private TranslatorResult result;

        /// <summary>
        /// Both paths are set in CreateDestinationProject to files beside the new project; Process
        /// sets the log path earlier as a fallback in case creation fails.
        /// </summary>
        private string logFileFullPath;
        private string errorFileFullPath;

        /// <summary>
        /// Read throughout Process; CreateDestinationProject uses its solution to host the new
        /// project.
        /// </summary>
        public Project SourceProject
        {

            set { sourceProject = value; }
            get { return sourceProject; }
        }

        /// <summary>
        /// A file system path, or a URL beginning with http:, ftp: or file: for web sites; the URL
        /// forms make the log file go to a folder derived from the source project.
        /// </summary>
        public string DestinationPath
        {
            set { destinationPath = value; }
            get { return destinationPath; }
        }

        /// <summary>
        /// A value containing a backslash or forward slash is not used in the log or issues file
        /// names; "Project" is used instead.
        /// </summary>
        public string DestinationName
        {
            set { destinationName = value; }
            get { return destinationName; }
        }

        public Options Options
        {
            set { options = value; }
            get { return options; }
        }

        /// <summary>
        /// Null before the first Process call, which WriteLogFile checks for.
        /// </summary>
        public TranslatorResult Result
        {
            get { return result; }
            // No setter because it's internally-managed
        }

        public string LogFileFullPath
        {
            get { return logFileFullPath; }
            // No setter because it's internally-managed
        }

        public string ErrorFileFullPath
        {
            get { return errorFileFullPath; }
            // No setter because it's internally-managed
        }

        /// <summary>
        /// Process calls IsAuthorized on this without a null check, so it must be set (here or
        /// through the constructor) before Process runs.
        /// </summary>
        public SecurityManager SecurityManager
        {
            get { return securityManager; }
            set { securityManager = value; }
        }

        /// <summary>
        /// Returns a copy as an array, so callers cannot change the internal list. After Process
        /// the list holds the XML and temporary files made by the stages, or is empty when they
        /// were deleted.
        /// </summary>
        public string[] IntermediateFiles
        {
            get
            {
                string[] array = new string[intermediateFiles.Count];
                intermediateFiles.CopyTo(array);
                return array;
            }
        }

        /// <summary>
        /// Reads the KeepIntermediateFiles option; when false the XML files and the copied .vb
        /// files are deleted, and when true they are kept (moved into a CSharpener_Related folder
        /// for web sites).
        /// </summary>
        private bool KeepIntermediateFiles
        {
            get { return Options.GetValue("KeepIntermediateFiles"); }
        }

        /// <summary>
        /// RemotingEnvironment.Configure runs in both constructors, so every instance calls it once
        /// when it is built.
        /// </summary>
        public VBToCSTranslator(SecurityManager securityManager)
        {
            this.securityManager = securityManager;
            RemotingEnvironment.Configure();
        }

        public VBToCSTranslator()
        {
            RemotingEnvironment.Configure();
        }

        /// <summary>
        /// Returning null gives the remoting lease an infinite lifetime, so a proxy held by the
        /// caller stays valid for the whole conversion, however long it takes.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Writes nothing before Process has run, because Result is still null then.
        /// </summary>
        public void WriteLogFile()
        {
            if (Result != null)
            {
                Result.DumpXML(LogFileFullPath);
            }
        }

        /// <summary>
        /// Counts lines for the whole project tree without changing anything, using CalculateLoc on
        /// the top-level items.
        /// </summary>
        public uint EstimateLoc(EnvDTE.Project project)
        {
            uint loc = CalculateLoc(project.ProjectItems);
            return loc;
        }

        /// <summary>
        /// A project counts as a web site only when its automation Object is a VSWebSite; every
        /// web/non-web branch in this class goes through this test.
        /// </summary>
        public static bool IsProjectVSWebSite(Project projectToTest)
        {
            bool isWebSite = false;

            isWebSite = (projectToTest.Object is VsWebSite.VSWebSite);

            return isWebSite;
        }

        /// <summary>
        /// The order matters: the destination project must exist before references, settings and
        /// items can be copied into it, and the items must be translated before Cleanup can remove
        /// or move the intermediate files.
        /// </summary>
        public void Process()
        {
            DateTime start = DateTime.Now;

            // Fallback log location in case CreateDestinationProject fails; on success it replaces
            // this path with one inside the new project folder.
            logFileFullPath = GetDirectoryForLogFile() + GetDestinationName() + ".log.xml";

            // A new result and Program.cs builder for each run, so counts and the application
            // designer file from a previous run are not carried over.
            this.result = new TranslatorResult();
            this.programDotCsBuilder = new ProgramDotCsBuilder();

            // Stale entries from an earlier run must go, or Cleanup would delete or move files
            // that belong to that run.
            intermediateFiles.Clear();

            try
            {
                Result.AddLogEntry(LevelEnum.Info, "Started processing.");

                // When not authorized, nothing is created or copied; only the expired message is
                // recorded as a high-level error.
                if (securityManager.IsAuthorized())
                {
                    Result.AddLogEntry(LevelEnum.Info, "Source project - FullName(" + this.SourceProject.FullName + ")");
                    Result.AddLogEntry(LevelEnum.Info, "Destination project - Name(" + this.DestinationName + "), Path(" + this.DestinationPath + ")");

                    // Logs every option as key and value; an option whose value is null would make
                    // ToString throw here, and that is reported as an unrecoverable error.
                    IDictionaryEnumerator optionDictionaryEnumerator = Options.GetHashtable().GetEnumerator();
                    while (optionDictionaryEnumerator.MoveNext())
                    {
                        Result.AddLogEntry(LevelEnum.Info, string.Format("Option {0} is set to {1}.", optionDictionaryEnumerator.Key.ToString(), optionDictionaryEnumerator.Value.ToString()));
                    }

                    Result.AddLogEntry(LevelEnum.Info, "Started creating new project.");

                    // Each HandleNewProcessStatus call moves progress to the start percentage of
                    // the named stage.
                    HandleNewProcessStatus(ProcessStatusEventArgs.StatusDetail.CreatingNewProject);

                    // Also rewrites destinationName, destinationPath, logFileFullPath and
                    // errorFileFullPath to match the project the IDE created.
                    Project destinationProject = CreateDestinationProject(this.sourceProject, this.DestinationPath, this.DestinationName);
                    Result.AddLogEntry(LevelEnum.Info, "Finished creating new project.");

                    Result.AddLogEntry(LevelEnum.Info, "Started copying references.");

                    // References are copied before settings and items so that the symbol-table
                    // stage later sees them in CreateProjectAssemblyArray.
                    CopyReferences(this.sourceProject, destinationProject);
                    // Translated code still depends on Microsoft.VisualBasic, so it is added
                    // either way; projects also get mscorlib, while web sites leave it out
                    // (CreateGlobalImportArray skips mscorlib for web sites too).
                    if (!IsProjectVSWebSite(destinationProject))
                    {
                        AddReference("Microsoft.VisualBasic", destinationProject);
                        AddReference("mscorlib", destinationProject);
                    }
                    else
                    {
                        AddReference("Microsoft.VisualBasic", destinationProject);
                    }

                    Result.AddLogEntry(LevelEnum.Info, "Finished copying references.");

                    Result.AddLogEntry(LevelEnum.Info, "Started copying project settings.");

                    CopyProjectSettings(this.sourceProject, destinationProject);

                    Result.AddLogEntry(LevelEnum.Info, "Finished copying project settings.");

                    HandleNewProcessStatus(ProcessStatusEventArgs.StatusDetail.ConvertingToXML);

                    Result.AddLogEntry(LevelEnum.Info, "Started copying project items.");

                    // Does most of the work: precompiling, file preparation, the three translation
                    // stages, adding items and writing Program.cs.
                    CopyProjectItems(this.sourceProject.ProjectItems, destinationProject.ProjectItems, options.GetHashtable());

                    Result.AddLogEntry(LevelEnum.Info, "Finished copying project items.");

                    Result.AddLogEntry(LevelEnum.Info, "Started cleanup.");

                    // Runs after all items are added, because it deletes or moves the intermediate
                    // files and then reloads or refreshes the destination.
                    Cleanup(destinationProject);

                    Result.AddLogEntry(LevelEnum.Info, "Finished cleanup.");

                    Result.AddLogEntry(LevelEnum.Info, "Total files of all types converted = " + Result.TotalFilesProcessed.ToString());
                    Result.AddLogEntry(LevelEnum.Info, "Total files with source code converted = " + Result.TotalFilesWithSourceCodeProcessed.ToString());
                    Result.AddLogEntry(LevelEnum.Info, "Total lines of code converted = " + Result.SummaryStatistics.LocTotal.ToString());
                    Result.AddLogEntry(LevelEnum.Info, "Total TRANSWARNINGS = " + Result.TransWarningCount.ToString());
                    Result.AddLogEntry(LevelEnum.Info, "Total TRANSERRORS = " + Result.TransErrorCount.ToString());

                    // Done is announced only on the authorized path; the unauthorized path leaves
                    // progress where it was.
                    HandleNewProcessStatus(ProcessStatusEventArgs.StatusDetail.Done);
                }
                else
                {
                    // Without authorization the run still logs "Finished processing." and reaches
                    // the finally block, so a log can still be written.
                    Result.AddHighLevelError(this.GetExpiredErrorMessage());
                }
                Result.AddLogEntry(LevelEnum.Info, "Finished processing.");

                // When the ThrowException option is set, a TranslateException is thrown after a
                // successful run so the error-reporting path below can be exercised.
                bool throwException = Options.GetValue("ThrowException");
                if (throwException)
                {
                    throw new TranslateException("Here is a fake error for testing!");
                }

                DateTime finish = DateTime.Now;
                TimeSpan duration = finish.Subtract(start);
                System.Diagnostics.Trace.WriteLine("Total VBToCSTranslator processing time = " + duration.ToString());
            }
            catch (TranslateException translateException)
            {
                result.AddHighLevelError(translateException.Message, translateException);
            }
            catch (System.Exception exception)
            {
                result.AddHighLevelError("Unrecoverable error while processing.", exception);
            }
            finally
            {
                // Runs on every path, including after a caught exception, so the log always ends
                // with a finish entry.
                Result.AddLogEntry(LevelEnum.Info, "Finished processing.");

                // Makes sure the folder for the log exists before a later WriteLogFile call. URL
                // destinations map to a local folder through GetDirectoryForLogFile, because
                // Directory.CreateDirectory cannot take a URL.
                string logFileDirectory = destinationPath;
                if (destinationPath.StartsWith("http:") ||
                        destinationPath.StartsWith("ftp:") ||
                        destinationPath.StartsWith("file:"))
                {
                    logFileDirectory = GetDirectoryForLogFile();
                }

                if (!Directory.Exists(logFileDirectory))
                {
                    Directory.CreateDirectory(logFileDirectory);
                }
            }
        }

        private string GetDestinationName()
        {
            string fullyTrimmedDestinationName = this.destinationName.TrimEnd(new char[] { '/' });
            string partiallyTrimmedDestinationName = fullyTrimmedDestinationName;

            // Trim out http prefix if it exists
            if (partiallyTrimmedDestinationName.StartsWith("http:") ||
                partiallyTrimmedDestinationName.StartsWith("ftp:"))
            {
                partiallyTrimmedDestinationName = partiallyTrimmedDestinationName.Substring(partiallyTrimmedDestinationName.LastIndexOf("/"),
                    partiallyTrimmedDestinationName.Length - partiallyTrimmedDestinationName.LastIndexOf("/"));
            }

            return partiallyTrimmedDestinationName;
        }

        private string GetDirectoryForLogFile()
        {
            string directoryForLogFile = destinationPath;

            if (directoryForLogFile.StartsWith("http:") ||
                    directoryForLogFile.StartsWith("ftp:") ||
                    directoryForLogFile.StartsWith("file:"))
            {
                // Cutting at the last backslash drops the trailing separator of the project
                // FullPath; the destination's last URL segment is then appended as a subfolder.
                directoryForLogFile = GetProjectPartialPath(sourceProject);
                directoryForLogFile = directoryForLogFile.Substring(0, directoryForLogFile.LastIndexOf("\\"));
                string fullyTrimmedDestinationName = this.destinationPath.TrimEnd(new char[] { '/' });
                directoryForLogFile = directoryForLogFile + "\\" + fullyTrimmedDestinationName.Substring(fullyTrimmedDestinationName.LastIndexOf("/") + 1, fullyTrimmedDestinationName.Length - fullyTrimmedDestinationName.LastIndexOf("/") - 1);
            }
            return directoryForLogFile;
        }

        /// <summary>
        /// Uses the raw constant when there is no security manager, so the text keeps its {0}
        /// placeholder in that case.
        /// </summary>
        private string GetExpiredErrorMessage()
        {
            string expiredErrorMessageResult = expiredErrorMessage;
            if (securityManager != null)
            {
                expiredErrorMessageResult = string.Format(expiredErrorMessage, securityManager.MaxLOC.ToString());
            }
            return expiredErrorMessageResult;
        }

        /// <summary>
        /// Calculates the lines of code in this project.
        /// </summary>
        /// <param name="sourceProjectItems"></param>
        /// <returns>count of lines in all files</returns>
        private uint CalculateLoc(ProjectItems sourceProjectItems)
        {
            // The count is returned as uint; each file's lines are counted by reading it line by
            // line, with no filtering of blank or comment lines.
            uint LocCount = 0;

            // Automation collections are 1-based, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= sourceProjectItems.Count; i++)
            {
                ProjectItem projectItem = sourceProjectItems.Item(i);
                EnvDTE.Project project = sourceProjectItems.ContainingProject;

                Object objProjectOrWebSite = project.Object;
                if (objProjectOrWebSite is VsWebSite.VSWebSite)
                {
                    VsWebSite.VSWebSite webSite = (VsWebSite.VSWebSite)project.Object;
                }
                else
                {
                    // The cast to VSProject throws InvalidCastException for a project whose Object
                    // is neither a web site nor a VSProject.
                    VSLangProj.VSProject vsProject = (VSLangProj.VSProject)project.Object;
                }


                // Folders add nothing themselves; their children are counted by recursion, and
                // empty folders are skipped.
                if (IsFolder(projectItem.Kind))
                {
                    if ((projectItem.ProjectItems != null) && (projectItem.ProjectItems.Count > 0))
                    {

                        LocCount += CalculateLoc(projectItem.ProjectItems);
                    }
                }
                else
                {
                    Property fullpathProperty = projectItem.Properties.Item("FullPath");
                    string sourceItemFullPath = fullpathProperty.Value.ToString();
                    string fileExtension = projectItem.Properties.Item("Extension").Value.ToString();

                    // deal with source vb files
                    if ((fileExtension == ".vb") && File.Exists(sourceItemFullPath))
                    {
                        // Counts every line of the .vb file, then adds the lines of the files
                        // nested under it (for example a designer file under a form) through
                        // GetLOC.
                        StreamReader fileReader = File.OpenText(sourceItemFullPath);
                        while ((fileReader.ReadLine()) != null)
                        {
                            LocCount++;
                        }
                        fileReader.Close();
                        // GetLOC is called with a null inner path, so it takes its child branch.
                        // Example: Form1.vb with 100 lines and a nested Form1.Designer.vb with 50
                        // lines adds 100 + 50 = 150.
                        LocCount += GetLOC(projectItem, fileExtension, null, LocCount);
                    }
                    // deal with other files
                    else if (File.Exists(sourceItemFullPath))
                    {
                        // Non-VB files such as .aspx contribute only the lines of their nested .vb
                        // files; their own markup lines are not counted.
                        LocCount += GetLOC(projectItem, fileExtension, null, LocCount);
                    }
                }
            }
            return LocCount;
        }

        /// <summary>
        /// The incoming loc is overwritten with 0, so each call returns only its own count. A .vb
        /// file with a path counts its lines; anything else sums the counts of its nested items
        /// recursively.
        /// </summary>
        private uint GetLOC(ProjectItem sourceProjectItem, string fileExtension, string innerFilePath, uint loc)
        {
            loc = 0;

            // Only .vb files reached as nested items carry a path; top-level calls pass null and
            // fall through to the child loop.
            if (fileExtension == ".vb" && innerFilePath != null)
            {
                StreamReader fileReader = File.OpenText(innerFilePath);
                while ((fileReader.ReadLine()) != null)
                {
                    loc++;
                }
                fileReader.Close();
            }
            else
            {
                // there are some inner files for this page (like .aspx has its paired .vb file and others)
                ProjectItems innerProjectItems = sourceProjectItem.ProjectItems;
                // Items without children return 0. Example: Page.aspx with a nested Page.aspx.vb
                // of 40 lines returns 40.
                if ((innerProjectItems != null) && (innerProjectItems.Count > 0))
                {
                    for (int index = 1; index <= innerProjectItems.Count; index++)
                    {
                        ProjectItem innerProjectItem = innerProjectItems.Item(index);

                        innerFilePath = innerProjectItem.Properties.Item("FullPath").Value.ToString();
                        string innerFileExtension = innerProjectItem.Properties.Item("Extension").Value.ToString();

                        // Each recursive call starts again from zero, so adding its return value
                        // to loc does not count anything twice within this loop.
                        loc += GetLOC(innerProjectItem, innerFileExtension, innerFilePath, loc);
                    }
                }
            }
            return loc;
        }

        /// <summary>
        /// Checks for subscribers first, because raising an event with no handlers would throw
        /// NullReferenceException.
        /// </summary>
        private void FireProcessStatusChange(ProcessStatusEventArgs processStatusEventArgs)
        {
            if (OnProcessStatusChange != null)
            {
                OnProcessStatusChange(this, processStatusEventArgs);
            }
        }

        /// <summary>
        /// Records the stage for later item-level progress, then fires the stage's start percentage
        /// taken from statusDetailStartPercents.
        /// </summary>
        private void HandleNewProcessStatus(ProcessStatusEventArgs.StatusDetail newStatusDetail)
        {
            this.currentStatusDetail = newStatusDetail;
            int newStatusPercentage = statusDetailStartPercents[(int)newStatusDetail];
            FireProcessStatusChange(new ProcessStatusEventArgs(newStatusPercentage, newStatusDetail));
        }

        /// <summary>
        /// Deals with the intermediate files first, then either deletes the precompiled folder and
        /// refreshes the web site, or reloads a regular project so the IDE picks up its final
        /// contents.
        /// </summary>
        private void Cleanup(Project destinationProject)
        {
            // When keeping files, only web sites move them into the CSharpener_Related folder; for
            // other projects the files stay where they are, and the list is left as it is.
            if (this.KeepIntermediateFiles)
            {
                if (IsProjectVSWebSite(destinationProject))
                {
                    intermediateFiles = MoveFilesToIntermediateDirectory(destinationProject, intermediateFiles);
                }
            }
            else if (intermediateFiles.Count > 0)
            {
                // Clearing the list afterwards keeps IntermediateFiles from reporting paths that
                // no longer exist.
                DeleteFiles(intermediateFiles);
                intermediateFiles.Clear();
            }

            // The folder search uses the pattern "v?.?.*" under the project path, and the folder
            // is deleted only when exactly one match exists, so two or more matches leave
            // everything in place.
            if (IsProjectVSWebSite(destinationProject))
            {
                // Delete the server code precompiled MSIL files
                string pathString = GetProjectPartialPath(destinationProject);
                string[] dirs = System.IO.Directory.GetDirectories(pathString, "v?.?.*");
                if (dirs.Length == 1)
                {
                    System.IO.Directory.Delete(dirs[0], true);
                }
                // Refresh makes the web site view show the files added, moved and deleted on disk
                // during the run.
                VsWebSite.VSWebSite webSite = destinationProject.Object as VsWebSite.VSWebSite;
                webSite.Refresh();
            }
            else
            {
                // Removing the project from the solution and adding it again from its project file
                // makes the IDE reload it, and the project file stays on disk.
                if (destinationProject != null)
                {
                    string fullPath = destinationProject.FullName;
                    Solution solution = destinationProject.Collection.Parent.Solution;
                    solution.Remove(destinationProject);
                    solution.AddFromFile(fullPath, false);
                }
            }
        }

        /// <summary>
        /// Returns the new locations; files missing at their old path are dropped from the list.
        /// </summary>
        private ArrayList MoveFilesToIntermediateDirectory(Project destinationProject, ArrayList fileArray)
        {
            string destinationProjectFullPath = destinationProject.Properties.Item("FullPath").Value.ToString();
            // The folder sits inside the destination project and is created on first use.
            string intermediateFileDirectory = destinationProjectFullPath + "\\CSharpener_Related\\";

            if (!Directory.Exists(intermediateFileDirectory))
            {
                Directory.CreateDirectory(intermediateFileDirectory);
            }

            ArrayList newFileArray = new ArrayList();

            foreach (string filePath in fileArray)
            {
                if (File.Exists(filePath))
                {
                    string fileName = Path.GetFileName(filePath);
                    string newFilePath = intermediateFileDirectory + fileName;
                    // An existing file with the same name is not overwritten; the source stays
                    // where it was, but the new path is still recorded.
                    if (!File.Exists(newFilePath))
                    {
                        System.IO.File.Move(filePath, newFilePath);
                    }
                    newFileArray.Add(newFilePath);
                }
            }

            return newFileArray;
        }

        /// <summary>
        /// Returns false for a null or empty string before searching, so callers need no null
        /// check. Example: StringContains("a/b", "/") is true.
        /// </summary>
        private bool StringContains(string stringToTest, string searchValue)
        {
            bool found = false;
            if (stringToTest != null && stringToTest.Length > 0)
            {
                found = ((stringToTest.IndexOf(searchValue)) >= 0);
            }
            return found;
        }

        // not thread safe
        private Project CreateDestinationProject(Project sourceProject, string destinationPath, string destinationName)
        {
            // Every failure below, including a template path without "VC#" or no new project being
            // found, ends in the catch and comes back as a TranslateException naming the requested
            // path and name.
            Project createdProject;

            try
            {
                // The new project is added to the same solution that holds the source project.
                Solution solution = sourceProject.Collection.Parent.Solution;

                // On the 2003 environment the C# template folder itself is used; on later versions
                // the path is cut just before "VC#" to get the root of the template folders.
                string templatePath = solution.get_TemplatePath(PrjKind.prjKindCSharpProject);

                if (!Connect.IsVS2003)
                {
                    templatePath = templatePath.Substring(0, templatePath.IndexOf("VC#"));
                }
                string newProjectPath = null;

                string pathPropertyName = null;

                // Web sites always count as web here; other projects report their type through the
                // ProjectType property.
                prjProjectType projectType = GetProjectType(sourceProject);

                // Each kind of template exposes its location under a different property, so
                // pathPropertyName records which one to read back from the new project.
                if (projectType == prjProjectType.prjProjectTypeWeb)
                {
                    if (Connect.IsVS2003)
                    {
                        templatePath += "CSharpEmptyWebProj.vsz";
                        pathPropertyName = "URL";
                    }
                    else
                    {
                        Solution2 sol2 = (Solution2)solution;
                        templatePath = sol2.GetProjectTemplate(@"Emptyweb.zip", @"web/csharp");
                        pathPropertyName = "OpenedURL";
                    }

                }
                else
                {
                    if (Connect.IsVS2003)
                    {
                        templatePath += "CSharpEmpty.vsz";
                    }
                    else if (IsVS2005WebProject())
                    {
                        // VS2005 web application projects use an EmptyWeb template from a
                        // "template" folder found beside the add-in assembly; GetTemplatePath
                        // returns null when none exists, which makes the template path start with
                        // "\EmptyWeb\".
                        string templateLocation = GetTemplatePath();
                        templatePath = templateLocation + "\\EmptyWeb\\EmptyWeb.vstemplate";
                    }
                    else
                    {
                        Solution2 sol2 = (Solution2)solution;
                        templatePath = sol2.GetProjectTemplate(@"EmptyProject.zip", @"csharp");
                    }
                    // Every non-web-site template reports its folder through LocalPath.
                    pathPropertyName = "LocalPath";
                }

                // Collects the FullName of every project already in the solution, so the new one
                // can be found afterwards as the only name not in this list.
                Projects projectsList = solution.Projects;
                ArrayList projectFullNamesList = new ArrayList();
                Project existingProject;
                foreach (Project foundProject in projectsList)
                {
                    existingProject = foundProject;
                    if ((existingProject != null) && Connect.IsProjectHasItems(existingProject) &&
                        (existingProject.Properties != null) && (existingProject.FullName != null))
                    {
                        projectFullNamesList.Add(existingProject.FullName);
                    }
                }

                // Web site templates get an empty name because the site is identified by
                // destinationPath; other projects are created under destinationName in
                // destinationPath.
                solution.AddFromTemplate(templatePath, destinationPath, IsProjectVSWebSite(sourceProject) ? "" : destinationName, false);

                // BinarySearch only works on a sorted list, so sorting here is required for the
                // lookup below.
                projectFullNamesList.Sort();
                Projects newProjects = solution.Projects;
                Project newProject = null;
                // The first project with items, properties and a full name that is missing from
                // the earlier list is taken as the new one; if none is found, newProject stays
                // null and the next line fails into the catch.
                foreach (Project foundProject in newProjects)
                {
                    if ((foundProject != null) && Connect.IsProjectHasItems(foundProject) &&
                        (foundProject.Properties != null) && (foundProject.FullName != null))
                    {
                        string candidateProjectFullName = foundProject.FullName;
                        // A negative BinarySearch result means the name was not present before
                        // AddFromTemplate.
                        if (projectFullNamesList.BinarySearch(candidateProjectFullName) < 0)
                        {
                            newProject = foundProject;
                            break;
                        }
                    }
                }
                // The IDE may give the project a different name or location than requested (for
                // example when the folder already exists), so the fields follow the real values
                // and the change is logged.
                if (this.destinationName != newProject.Name)
                {
                    this.destinationName = newProject.Name;
                    result.AddLogEntry(LevelEnum.Info, "The destination project name changed to '" + this.destinationName + "'");
                }
                newProjectPath = newProject.Properties.Item(pathPropertyName).Value.ToString();
                if (this.destinationPath != newProjectPath)
                {
                    this.destinationPath = newProjectPath;
                    result.AddLogEntry(LevelEnum.Info, "The destination project path changed to '" + this.destinationPath + "'");
                }
                // Names with path separators would give a bad file name, so the log and issues
                // files are called "Project" in that case.
                string finalName = DestinationName;
                if (StringContains(finalName, "\\") || StringContains(finalName, "/"))
                {
                    finalName = "Project";
                }
                // Both paths are built by plain concatenation with the project FullPath, so they
                // rely on that path ending with a backslash.
                logFileFullPath = GetProjectPartialPath(newProject) + finalName + ".log.xml";
                errorFileFullPath = GetProjectPartialPath(newProject) + finalName + ".conversion_issues.htm";
                createdProject = newProject;
            }
            catch (System.Exception exception)
            {
                // Wraps any exception so Process reports it through its TranslateException catch
                // with this message and the inner exception.
                throw new TranslateException("Unable to create C# project (" + destinationPath + destinationName + ").", exception);
            }
            return createdProject;
        }

        /// <summary>
        /// Looks for a "template" folder beside the executing assembly, then beside the folder that
        /// holds "\bin\"; returns null when neither exists. Example: "c:\addin\bin\debug\x.dll"
        /// tries "c:\addin\bin\debug\template", then "c:\addin\template".
        /// </summary>
        private string GetTemplatePath()
        {
            string template_path = null;
            string executingAssemblyFilePath = Assembly.GetExecutingAssembly().Location;
            string executingAssemblyDir = Path.GetDirectoryName(executingAssemblyFilePath).ToLower();

            // The directory has been lowercased, so the "\bin\" search below matches regardless of
            // the path's original case.
            string vb2csTemplatePath = executingAssemblyDir + "\\template";
            if (Directory.Exists(vb2csTemplatePath))
            {
                template_path = vb2csTemplatePath;
            }
            else
            {
                int pos = executingAssemblyDir.LastIndexOf("\\bin\\");
                if (pos != -1)
                {
                    string basePath = executingAssemblyDir.Substring(0, pos);
                    basePath += "\\template";
                    if (Directory.Exists(basePath))
                    {
                        template_path = basePath;
                    }
                }
            }

            return template_path;
        }

        /// <summary>
        /// Detects a VS2005 web application project by the presence of the
        /// WebApplication.AspNetDebugging property, which only such projects expose; web sites and
        /// a null source project give false.
        /// </summary>
        private bool IsVS2005WebProject()
        {
            if ((sourceProject != null) && (sourceProject.Object is VSProject))
            {
                foreach (Property property in sourceProject.Properties)
                {
                    // Scans the properties by name instead of calling Item, so a missing property
                    // gives false instead of an exception.
                    if (property.Name.Equals("WebApplication.AspNetDebugging"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Web sites have no ProjectType property, so they are mapped to the web type before that
        /// property is read.
        /// </summary>
        private prjProjectType GetProjectType(Project project)
        {
            prjProjectType result;
            if (IsProjectVSWebSite(project))
            {
                result = prjProjectType.prjProjectTypeWeb;
            }
            else
            {
                result = (prjProjectType)project.Properties.Item("ProjectType").Value;
            }
            return result;
        }

        /// <summary>
        /// Copies a fixed list of project-level properties, then the per-configuration properties
        /// for every configuration that exists in both projects. Each CopyProperty call logs and
        /// swallows its own failure, so one missing property never stops the rest.
        /// </summary>
        private void CopyProjectSettings(Project sourceProject, Project destinationProject)
        {
            string propertyCategory;
            Properties sourceProperties = sourceProject.Properties;
            Properties destinationProperties = destinationProject.Properties;

            if (IsProjectVSWebSite(sourceProject))
            {
                propertyCategory = "project setting";
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "EnableNTLMAuthentication");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "StartWorkingDirectory");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "StartPage");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "StartProgram");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "EnableSQLServerDebugging");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "StartURL");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "EnableUnmanagedDebugging");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "StartArguments");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "StartAction");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "EnableASPXDebugging");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "FxCopRuleAssemblies");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "FxCopRules");
                // Web sites stop here, so their configurations are never copied.
                return;
            }
            else
            {
                propertyCategory = "project setting";
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "ApplicationIcon");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "AssemblyName");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "DefaultClientScript");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "DefaultHTMLPageLayout");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "DefaultNamespace");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "DefaultTargetSchema");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "StartupObject");
                CopyProperty(sourceProperties, destinationProperties, propertyCategory, "OutputType");
                // The WebApplication.* properties only exist on VS2005 web application projects,
                // so they are copied only for those.
                if (this.IsVS2005WebProject())
                {
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.AspNetDebugging");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.NativeDebugging");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.NTLMAuthentication");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.SQLDebugging");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.UseIIS");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.StartExternalUrl");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.IISUrl");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.StartPageUrl");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.DevelopmentServerVPath");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.DevelopmentServerPort");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.StartCmdLineArguments");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.StartWorkingDirectory");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.DebugStartAction");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.NTLMAuthentication");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.OverrideIISAppRootUrl");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.AutoAssignPort");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.StartExternalProgram");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "WebApplication.IISAppRootUrl");
                }
            }


            ConfigurationManager sourceConfigurationManager = sourceProject.ConfigurationManager;
            ConfigurationManager destinationConfigurationManager = destinationProject.ConfigurationManager;

            // Configurations are matched by configuration name and platform name; a source
            // configuration with no match in the destination is skipped.
            foreach (Configuration sourceConfiguration in sourceConfigurationManager)
            {
                string configurationName = sourceConfiguration.ConfigurationName;
                string platformName = sourceConfiguration.PlatformName;

                Configuration destinationConfiguration = null;
                try
                {
                    // Item throws when no matching configuration exists; the empty catch turns
                    // that into null, and the null is tested below.
                    destinationConfiguration = destinationConfigurationManager.Item(configurationName, platformName);
                }
                catch
                { }

                if (destinationConfiguration != null)
                {
                    propertyCategory = "Configuration(" + configurationName + ", " + platformName + ")";
                    sourceProperties = sourceConfiguration.Properties;
                    destinationProperties = destinationConfiguration.Properties;

                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "BaseAddress");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "ConfigurationOverrideFile");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "DebugSymbols");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "EnableASPDebugging");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "EnableASPXDebugging");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "EnableSQLServerDebugging");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "IncrementalBuild");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "Optimize");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "RemoteDebugEnabled");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "RemoteDebugMachine");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "RegisterForComInterop");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "StartAction");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "StartArguments");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "StartPage");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "StartProgram");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "StartURL");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "StartWithIE");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "StartWorkingDirectory");
                    CopyProperty(sourceProperties, destinationProperties, propertyCategory, "TreatWarningsAsErrors");
                    // After copying, every matched configuration gets warning level 2, whatever
                    // the source had.
                    destinationProperties.Item("WarningLevel").Value = prjWarningLevel.prjWarningLevel2;
                }
            }
        }

        /// <summary>
        /// Clears VB startup values that have no C# meaning. Example: "WindowsApp.My.MyApplication"
        /// or "WindowsApp.(None)" becomes an empty string; null and other values pass through
        /// unchanged.
        /// </summary>
        private object FixStartupObjectValue(object originalValue)
        {
            object resultValue = originalValue;
            if (resultValue != null)
            {
                if (resultValue.ToString().EndsWith(".(None)") ||
                    resultValue.ToString().EndsWith(".My.MyApplication"))
                {
                    resultValue = "";
                }
            }
            return resultValue;
        }

        /// <summary>
        /// Copies one named property and logs the value; on failure it logs an error entry and
        /// returns, without raising a high-level error.
        /// </summary>
        private void CopyProperty(Properties sourceProperties, Properties destinationProperties, string propertyCategory, string propertyName)
        {
            try
            {
                object propertyValue = sourceProperties.Item(propertyName).Value;

                // StartupObject is the only property that is filtered before copying.
                if (propertyName == "StartupObject")
                {
                    propertyValue = FixStartupObjectValue(propertyValue);
                }

                destinationProperties.Item(propertyName).Value = propertyValue;

                // Null values are logged as the text "null".
                string propertyValueDisplayString = propertyValue == null ? "null" : propertyValue.ToString();
                string logMessage = "Copied " + propertyCategory + " " + propertyName + " (" + propertyValueDisplayString + ")";
                this.Result.AddLogEntry(LevelEnum.Info, logMessage);
            }
            catch (System.Exception exception)
            {
                this.Result.AddLogEntry(LevelEnum.Error, "Unable to copy " + propertyName + " Property\r\n" + exception.ToString());
            }
        }

        /// <summary>
        /// Prepares files first, then adds the Option Strict and startup-form options, translates
        /// the .vb copies, deletes or keeps them, and finally adds everything to the project. The
        /// translated .cs files must exist before AddAllFilesToProject looks for them.
        /// </summary>
        private void CopyProjectItems(ProjectItems sourceProjectItems, ProjectItems destinationProjectItems, Hashtable options)
        {
            // Filled by PrepareAllFiles with the destination paths of the copied .vb files, which
            // are the inputs to translation.
            ArrayList vbTargetCodeFiles = new ArrayList();

            Project sourceProject = sourceProjectItems.ContainingProject;
            Project destinationProject = destinationProjectItems.ContainingProject;

            // Both roots are used to map each source item path to its destination by swapping the
            // prefix.
            string sourceProjectPartialPath = GetProjectPartialPath(sourceProject);
            string destinationProjectPartialPath = GetProjectPartialPath(destinationProject);

            this.result.AddLogEntry(LevelEnum.Info, "Started to prepare all files.");

            //If web, precompile
            //before doing anything else, for .vbs that are copied over
            //we need to perform some preparation
            PrecompileWebFiles(sourceProject);
            // Precompiling must come first, because CreateProjectAssemblyArray later reads the
            // precompiled App_*.dll files as references for the main project.
            PrepareAllFiles(sourceProjectItems, sourceProjectPartialPath, destinationProjectPartialPath, vbTargetCodeFiles);

            this.result.AddLogEntry(LevelEnum.Info, "Finished preparing all files.");

            if (!IsProjectVSWebSite(sourceProject))
            {
                // Uses the same filtering as CopyProperty, so a My.MyApplication startup object
                // yields an empty string and no StartupForm option.
                string startupObject = FixStartupObjectValue(sourceProject.Properties.Item("StartupObject").Value).ToString();
                prjProjectType projectType = (prjProjectType)sourceProject.Properties.Item("ProjectType").Value;

                // A StartupForm option is added only for local (non-web) project types that have a
                // startup object.
                if (startupObject != null && startupObject.Length > 0 && projectType == prjProjectType.prjProjectTypeLocal)
                {
                    // Hashtable.Add throws ArgumentException if the key already exists in the
                    // table.
                    options.Add("StartupForm", startupObject);
                }

                prjOptionStrict optionStrict = (prjOptionStrict)sourceProject.Properties.Item("OptionStrict").Value;

                // Stored as the text "On" or "Off"; every value other than prjOptionStrictOn
                // counts as "Off".
                options.Add("OptionStrictDefault", (optionStrict == prjOptionStrict.prjOptionStrictOn) ? "On" : "Off");
            }

            this.result.AddLogEntry(LevelEnum.Info, "Started to translate all code files.");
            // The options table now holds the added entries, and the translation stages receive it
            // directly.
            TranslateAllCodeFiles(vbTargetCodeFiles, sourceProject, destinationProject, options, destinationProjectPartialPath);
            this.result.AddLogEntry(LevelEnum.Info, "Finished translating all code files.");

            // The .vb copies in the destination have been translated by now. Web sites keep them
            // in the intermediate folder when requested; other projects keep them in place.
            // Without the option they are deleted so they are not added to the C# project.
            if (KeepIntermediateFiles)
            {
                if (IsProjectVSWebSite(destinationProject))
                {
                    this.result.AddLogEntry(LevelEnum.Info, "Started moving all original vb code files.");

                    vbTargetCodeFiles = MoveFilesToIntermediateDirectory(destinationProject, vbTargetCodeFiles);

                    this.result.AddLogEntry(LevelEnum.Info, "Finished moving all original vb code files.");
                }
            }
            else
            {
                this.result.AddLogEntry(LevelEnum.Info, "Started deleting all original vb code files.");

                DeleteFiles(vbTargetCodeFiles);
                vbTargetCodeFiles.Clear();

                this.result.AddLogEntry(LevelEnum.Info, "Finished deleting all original vb code files.");
            }

            // Progress for the adding stage is then advanced per top-level item inside
            // AddAllFilesToProject.
            HandleNewProcessStatus(ProcessStatusEventArgs.StatusDetail.AddingCodeToProject);

            this.result.AddLogEntry(LevelEnum.Info, "Started to add all files to project.");

            // Walks the source item tree, not the destination folder, so only items the source
            // project contains are added, each mapped to its C# path.
            AddAllFilesToProject(sourceProjectItems, sourceProjectPartialPath, destinationProjectItems, destinationProjectPartialPath, true);
            // Program.cs comes last, after the builder has been given the application designer
            // file during preparation.
            AddProgramDotCsFile(destinationProjectItems, destinationProjectPartialPath);

            this.result.AddLogEntry(LevelEnum.Info, "Finished adding all files to project.");
        }

        /// <summary>
        /// Adds Program.cs only when the builder actually wrote a file (a null path means no file
        /// was made); failures become a high-level error and do not stop the run.
        /// </summary>
        private void AddProgramDotCsFile(ProjectItems destinationProjectItems, string destinationProjectPartialPath)
        {
            try
            {
                string programDotCsFilePath = programDotCsBuilder.WriteFile(destinationProjectPartialPath);
                if (programDotCsFilePath != null)
                {
                    destinationProjectItems.AddFromFile(programDotCsFilePath);
                    this.result.AddLogEntry(LevelEnum.Info, "Successfully added item to project (" + @"Program.cs" + ").");
                }
            }
            catch (System.Exception exception)
            {
                this.result.AddHighLevelError("Unable to add item to project (Program.cs).", exception);
            }
        }

        /// <summary>
        /// Only web sites are precompiled; failures are logged as errors and the run continues
        /// without the App_*.dll references.
        /// </summary>
        private void PrecompileWebFiles(Project sourceProject)
        {
            if (IsProjectVSWebSite(sourceProject))
            {
                try
                {
                    intermediatePrecompiledPath = System.IO.Path.GetTempPath() + precompiledDirectoryName;
                    VsWebSite.VSWebSite webSite = sourceProject.Object as VsWebSite.VSWebSite;
                    // Output goes to the fixed temp folder, so each run writes over the same
                    // location.
                    webSite.PreCompileWeb(intermediatePrecompiledPath, true);
                    this.result.AddLogEntry(LevelEnum.Info, "Successfully precompiled web files.");
                }
                catch (System.Exception exception)
                {
                    this.result.AddLogEntry(LevelEnum.Error, "Unable to Precompile the website " + sourceProject.Name +
                        " at " + intermediatePrecompiledPath + "\r\n" + exception.ToString());
                }
            }
        }

        /// <summary>
        /// True only for a non-web-site folder whose name matches the project's Web References
        /// folder. Such folders are neither created during preparation nor descended into, because
        /// AddItemToProject rebuilds web references itself.
        /// </summary>
        private bool IsProjectItemANonAddableFolder(ProjectItem projectItem)
        {
            bool result = false;
            if (projectItem != null && IsFolder(projectItem.Kind))
            {
                Project projectItemProject = projectItem.ContainingProject;
                if (!IsProjectVSWebSite(projectItemProject))
                {
                    // The as cast yields null for a project whose Object is not a VSProject, and
                    // reading WebReferencesFolder would then throw.
                    VSProject vsProject = projectItemProject.Object as VSProject;
                    ProjectItem webReferenceFolderProjectItem = vsProject.WebReferencesFolder;
                    if (webReferenceFolderProjectItem != null && webReferenceFolderProjectItem.Name == projectItem.Name)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Copies each source item into the destination folder tree and fixes it for C#, recursing
        /// into child items. Every .vb copy is collected in codeFileArray for translation; failures
        /// are recorded per item, and the loop goes on with the next one.
        /// </summary>
        private void PrepareAllFiles(ProjectItems sourceProjectItems, string sourceProjectPartialPath, string destinationProjectPartialPath, ArrayList codeFileArray)
        {
            for (int i = 1; i <= sourceProjectItems.Count; i++)
            {
                ProjectItem sourceProjectItem = sourceProjectItems.Item(i);

                // Stays "Unknown path" in the error message if the failure happens before the
                // destination path is known.
                string destinationFullPath = "Unknown path";
                try
                {
                    Property sourceFullPathProperty = sourceProjectItem.Properties.Item("FullPath");
                    string sourceItemFullPath = sourceFullPathProperty.Value.ToString();

                    // Get just the tail portion of the path (without the drive letter)
                    // Add it to the destination path
                    string sourceItemTailPath = sourceItemFullPath.Substring(sourceProjectPartialPath.Length);
                    // The destination path is the destination root plus the part of the source
                    // path after the source root. Example: root "C:\VB\" and item
                    // "C:\VB\Forms\A.vb" with destination root "D:\CS\" give "D:\CS\Forms\A.vb".
                    destinationFullPath = destinationProjectPartialPath + sourceItemTailPath;
                    // Moves files under "My Project" into "Properties" in the destination tree.
                    destinationFullPath = AdjustForAppDesignerFolder(destinationFullPath);

                    if (IsFolder(sourceProjectItem.Kind))
                    {
                        // Directories are created before their files are copied into them, since
                        // the parent folder item comes before its children in this walk.
                        if (!IsProjectItemANonAddableFolder(sourceProjectItem))
                        {
                            Directory.CreateDirectory(destinationFullPath);
                        }
                    }
                    else
                    {
                        // The application designer file is not copied; only its path goes to the
                        // Program.cs builder, which reads it later.
                        bool isAppDesignerFile = sourceItemFullPath.EndsWith("Application.Designer.vb");
                        if (isAppDesignerFile)
                        {
                            this.programDotCsBuilder.ApplicationDesignerFile = sourceItemFullPath;
                        }
                        // The .myapp file and the Application, Resources and Settings designer
                        // files are not copied, so nothing of them reaches translation or the new
                        // project.
                        bool shouldCopyFile = !isAppDesignerFile && !sourceItemFullPath.EndsWith(MyAppFile) &&
                                !sourceItemFullPath.EndsWith("Resources.Designer.vb") && !sourceItemFullPath.EndsWith("Settings.Designer.vb");
                        if (shouldCopyFile)
                        {
                            // Overwrites an existing file, then clears ReadOnly, so the later
                            // rewrites (ANSI conversion, directive and config fixes, translation
                            // output) can write to it.
                            File.Copy(sourceItemFullPath, destinationFullPath, true);
                            FileAttributes destinationFileAttributes = System.IO.File.GetAttributes(destinationFullPath);
                            destinationFileAttributes &= ~FileAttributes.ReadOnly;
                            System.IO.File.SetAttributes(destinationFullPath, destinationFileAttributes);
                            // Counts every copied file of any type; the count is reported in the
                            // summary at the end of Process.
                            Result.TotalFilesProcessed++;

                            string fileExtension = sourceProjectItem.Properties.Item("Extension").Value.ToString();
                            // The extension is matched in lower case, so ".VB" and ".Aspx" are
                            // handled the same as their lower-case forms.
                            switch (fileExtension.ToLower())
                            {
                                case ".vb":
                                    // Converted to code page 1252 before it is queued for the
                                    // VB-to-XML stage.
                                    ConvertFileToAnsi(destinationFullPath);
                                    codeFileArray.Add(destinationFullPath);
                                    break;
                                case ".aspx":
                                case ".asax":
                                case ".ascx":
                                case ".asmx":
                                case ".master":
                                    result.AddLogEntry(LevelEnum.Info, "Started fixing code behind setting (" + destinationFullPath + ").");
                                    // Page, control, service, application and master files get
                                    // their Codebehind or Codefile reference and Language
                                    // attribute pointed at C#.
                                    FixCodeSetting(destinationFullPath, IsProjectVSWebSite(sourceProject));
                                    result.AddLogEntry(LevelEnum.Info, "Finished fixing code behind setting (" + destinationFullPath + ").");
                                    break;
                                case ".config":
                                    result.AddLogEntry(LevelEnum.Info, "Started fixing config file (" + destinationFullPath + ").");
                                    FixConfigFile(destinationFullPath);
                                    result.AddLogEntry(LevelEnum.Info, "Finished fixing config file (" + destinationFullPath + ").");
                                    String VBAssemblyName = "Microsoft.VisualBasic";
                                    // Only web site config files get the Microsoft.VisualBasic
                                    // assembly entry; AddAssembly also ignores every file not
                                    // named web.config.
                                    if (IsProjectVSWebSite(sourceProject))
                                    {
                                        AddAssembly(VBAssemblyName, destinationFullPath);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        result.AddLogEntry(LevelEnum.Info, "Successfully prepared file (" + destinationFullPath + ").");
                    }
                    // Children are processed after the item itself, so a folder exists before its
                    // files are copied; the Web References folder's children are skipped.
                    if ((sourceProjectItem.ProjectItems != null) && (sourceProjectItem.ProjectItems.Count > 0))
                    {
                        if (IsProjectItemANonAddableFolder(sourceProjectItem))
                        {
                            continue;
                        }

                        PrepareAllFiles(sourceProjectItem.ProjectItems, sourceProjectPartialPath, destinationProjectPartialPath, codeFileArray);
                    }
                }
                catch (System.Exception exception)
                {
                    // The failing item's children are not prepared, because recursion happens
                    // inside the same try.
                    result.AddHighLevelError("Unable to prepare file (" + destinationFullPath + ").", exception);
                }
            }
        }

        /// <summary>
        /// Adds a Microsoft.VisualBasic entry under compilation/assemblies in a web.config when
        /// none is present. Errors are logged as error entries, not high-level errors.
        /// </summary>
        private void AddAssembly(string assemblyName, string destinationItemFullPath)
        {
            try
            {
                //Add "Microsoft.VisualBasic" assembly tag too
                if (File.Exists(destinationItemFullPath) && Path.GetFileName(destinationItemFullPath).Equals("web.config", StringComparison.OrdinalIgnoreCase))
                {
                    XmlDocument document = null;
                    using (StreamReader fileReader = new StreamReader(destinationItemFullPath))
                    {
                        document = new XmlDocument();
                        // A null XmlResolver keeps the loader from fetching any external resources
                        // the file refers to.
                        document.XmlResolver = null;
                        document.Load(fileReader);
                    }

                    if (document != null)
                    {
                        // "descendant::compilation/assemblies" finds the first assemblies element
                        // under any compilation element, wherever it sits in the file.
                        XmlNode assembliesNode = document.SelectSingleNode("descendant::compilation/assemblies");
                        if (assembliesNode != null)
                        {
                            // Only "add" children are inspected; existing entries are found by
                            // ReferenceExists.
                            XmlNodeList assemblyList = assembliesNode.SelectNodes("add");
                            //Add an assembly reference for Microsoft.VisualBasic
                            if (!ReferenceExists(assemblyList))
                            {
                                XmlElement assemblyElement = document.CreateElement("add");
                                assemblyElement.SetAttribute("assembly", "Microsoft.VisualBasic, Version=8.0.0.0, Culture=neutral, PublicKeyToken=B03F5F7F11D50A3A");
                                // Prepending puts the new entry first among the existing entries.
                                assembliesNode.PrependChild(assemblyElement);
                            }
                        }
                        else
                        {
                            //Create the assemblies node under compilation node
                            XmlNode newAssembliesNode = document.CreateElement("assemblies");
                            // When there is no assemblies element, one is created holding a single
                            // add element and placed first under compilation.
                            newAssembliesNode.InnerXml = "<add assembly=\"Microsoft.VisualBasic, Version=8.0.0.0, Culture=neutral, PublicKeyToken=B03F5F7F11D50A3A\"/>";
                            // Without a compilation element the new node is never attached, and
                            // the file is saved again with its content unchanged.
                            if (document.SelectSingleNode("descendant::compilation") != null)
                            {
                                document.SelectSingleNode("descendant::compilation").PrependChild(newAssembliesNode);
                            }
                        }

                        document.Save(destinationItemFullPath);
                    }
                }
            }
            catch (System.Exception exception)
            {
                this.Result.AddLogEntry(LevelEnum.Error, 
                "Unable to add reference " + assemblyName + " to website\r\n" + exception.ToString());
            }
        }

        private bool ReferenceExists(XmlNodeList assemblyList)
        {
            foreach (XmlNode assemblyNode in assemblyList)
            {
                XmlAttribute assemblyAttribute = assemblyNode.Attributes == null ? null : assemblyNode.Attributes["assembly"];
                if (assemblyAttribute != null && assemblyAttribute.Value.Split(',')[0].Trim().Equals("Microsoft.VisualBasic"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Rewrites the file in place as code page 1252 text with no byte order mark. The reader
        /// detects the original encoding from the byte order mark, so UTF-8 and UTF-16 sources are
        /// read correctly before being re-encoded.
        /// </summary>
        private static void ConvertFileToAnsi(string fileToConvert)
        {
            // Get the current file into a string
            StreamReader myOrigFileStream = new StreamReader(fileToConvert, true);
            // The whole file is read and the reader closed before FileMode.Create truncates the
            // same path below.
            string fileInString = myOrigFileStream.ReadToEnd();
            myOrigFileStream.Close();

            // Have to do it this way, so that we don't remove the right quotation mark by 
            // taking it in as unicode.
            byte[] ansiBytes = System.Text.Encoding.GetEncoding(1252).GetBytes(fileInString);

            // FileMode.Create truncates the existing file, so the new bytes fully replace the old
            // content.
            FileStream newFileStream = new FileStream(fileToConvert, FileMode.Create);
            BinaryWriter newFileWriter = new BinaryWriter(newFileStream);
            newFileWriter.Write(ansiBytes);
            newFileWriter.Close();
            newFileStream.Close();
        }

        /// <summary>
        /// Physical and virtual folders are treated alike; every other kind counts as a file.
        /// </summary>
        private bool IsFolder(string vsProjectItemKind)
        {
            return ((vsProjectItemKind == EnvDTE.Constants.vsProjectItemKindPhysicalFolder) ||
                (vsProjectItemKind == EnvDTE.Constants.vsProjectItemKindVirtualFolder));
        }

        /// <summary>
        /// Goes through every translated output file, successful or not. While authorization holds,
        /// it adds the file's line count to securityManager.LOC; once it fails, it deletes that
        /// output and reports it. Authorization is checked again for each file after LOC has grown,
        /// so files past the limit are removed in list order.
        /// </summary>
        private void FilterBasedOnAuthorization(IntermediateResult xmlToCSResult)
        {
            // Makes sure the general expired message is added only once, however many files are
            // rejected.
            bool alreadyReportedDateError = false;
            // Files that translated successfully come first, then the failed ones, and that sets
            // the order in which LOC accumulates.
            ArrayList fileArray = xmlToCSResult.GetOutputFileResultsByStatusOK(true);
            fileArray.AddRange(xmlToCSResult.GetOutputFileResultsByStatusOK(false));
            string errorText;
            foreach (FileResult fileResult in fileArray)
            {
                // Outputs that were never written are skipped and do not count toward LOC.
                if (File.Exists(fileResult.OutputFile))
                {
                    if (securityManager.IsAuthorized())
                    {
                        securityManager.LOC += (uint)fileResult.Statistics.LocTotal;
                    }
                    else
                    {
                        File.Delete(fileResult.OutputFile);
                        if (!alreadyReportedDateError)
                        {
                            this.Result.AddHighLevelError(GetExpiredErrorMessage());
                            alreadyReportedDateError = true;
                        }
                        // Removes the three-character ".cs" and appends ".vb" to name the source
                        // in the report. Example: "C:\p\Form1.cs" becomes "C:\p\Form1.vb".
                        string filename = fileResult.OutputFile;
                        // remove .cs for report
                        filename = filename.Substring(0, filename.Length - 3);
                        filename = filename + ".vb";
                        errorText = string.Format("The file ({0}) did not translate because this version of the software is limited to {1} LOC.", filename, securityManager.MaxLOC.ToString());
                        this.Result.AddHighLevelError(errorText);
                    }
                }
            }
        }

        /// <summary>
        /// Merges a stage's log entries and high-level errors into Result, then adds an error
        /// naming the source .vb file for each output that did not succeed.
        /// </summary>
        private void ProcessIntermediateResultErrors(IntermediateResult intermediateResult, string outputFileExtension, string stepDescription)
        {
            this.Result.AppendLogEntries(intermediateResult);
            this.Result.AppendHighLevelErrors(intermediateResult);

            ArrayList unsuccessfullyOutputFiles = intermediateResult.GetOutputFilesByStatusOK(false);
            foreach (string filePath in unsuccessfullyOutputFiles)
            {
                // Removes the stage's output extension and appends ".vb". Example:
                // "C:\p\Form1.symbols.xml" with ".symbols.xml" (12 characters) becomes
                // "C:\p\Form1" and then "C:\p\Form1.vb".
                int lengthWithoutExtension = filePath.Length - outputFileExtension.Length;
                string originalSourceCodeFilePath = filePath.Substring(0, lengthWithoutExtension);
                originalSourceCodeFilePath = originalSourceCodeFilePath + ".vb";
                string errorMessageWithUsefulInformation = "Unable to convert " + originalSourceCodeFilePath + " (" + stepDescription + ").";
                this.result.AddHighLevelError(errorMessageWithUsefulInformation);
            }
        }

        /// <summary>
        /// Keeps only the paths that exist on disk, so intermediateFiles lists only files that
        /// Cleanup can delete or move.
        /// </summary>
        private ArrayList FindRealFiles(ArrayList filePaths)
        {
            ArrayList realFiles = new ArrayList();
            foreach (object filePath in filePaths)
            {
                if (File.Exists((string)filePath))
                {
                    realFiles.Add(filePath);
                }
            }
            return realFiles;
        }

        /// <summary>
        /// Runs the three translation stages in order: each stage's successful outputs are the next
        /// stage's inputs, and each stage's errors are merged into Result. The handler attached to
        /// the static XMLVisitor event is removed in finally, so later runs do not call this
        /// instance.
        /// </summary>
        private void TranslateAllCodeFiles(ArrayList codeFileArray, Project sourceProject, Project destinationProject, Hashtable options, string destinationProjectPath)
        {
            VBTranslator.XMLVisitor.XMLVisitorEventHandler xmlVisitorEventHandler = null;
            try
            {
                // The visitor event is static, so the handler is attached for the length of this
                // method and removed in the finally block.
                xmlVisitorEventHandler = new VBTranslator.XMLVisitor.XMLVisitorEventHandler(XMLVisitor_OnXMLVisitorEvent);
                VBTranslator.XMLVisitor.XMLVisitorEvent += xmlVisitorEventHandler;

                this.result.AddLogEntry(LevelEnum.Info, "Started to convert all VB files to XML.");

                // The first stage turns each prepared .vb copy into an XML file.
                IntermediateResult xmlResult = VBToXML.Process(codeFileArray);

                ProcessIntermediateResultErrors(xmlResult, ".xml", "Converting VB to XML");
                // Both the XML outputs and the stage's temporary files are intermediate files and
                // may be removed by Cleanup.
                intermediateFiles.AddRange(FindRealFiles(xmlResult.GetAllOutputFiles()));
                intermediateFiles.AddRange(FindRealFiles(xmlResult.GetAllTemporaryFiles()));

                // XML files that cannot be parsed, even after stripping control characters, are
                // dropped here before the symbol stage.
                ArrayList xmlFileArray = getGoodXMLFiles(xmlResult.GetOutputFilesByStatusOK(true));

                this.result.AddLogEntry(LevelEnum.Info, "Finished converting all VB files to XML.");

                this.result.AddLogEntry(LevelEnum.Info, "Started to analyze all XML files.");

                HandleNewProcessStatus(ProcessStatusEventArgs.StatusDetail.AnalyzingXML);

                // Web sites have no RootNamespace property, so they keep an empty namespace.
                string sourceSideProjectNamespace = "";

                if (!IsProjectVSWebSite(sourceProject))
                {
                    sourceSideProjectNamespace = sourceProject.Properties.Item("RootNamespace").Value.ToString();
                }

                this.result.AddLogEntry(LevelEnum.Info, "Started to create assembly array.");
                // Built from the destination's references, which already hold the copied and added
                // references, plus the source project's own output.
                Common.ProjectAssembly[] assemblyArray = CreateProjectAssemblyArray(sourceProject, destinationProject);
                this.result.AddLogEntry(LevelEnum.Info, "Finished creating assembly array.");

                this.result.AddLogEntry(LevelEnum.Info, "Started to create global import array.");
                ArrayList importArray = CreateGlobalImportArray(sourceProject);
                this.result.AddLogEntry(LevelEnum.Info, "Finished creating global import array.");

                // Snapshot of the VB files that survived the XML stage, kept for XMLProjectConfig.
                ArrayList goodVBFilesAfterFilteringXML = (ArrayList)xmlFileArray.Clone();
                
                VBTranslator.SymbolTree symbolTree = null;
                
                // Builds the symbol tree over all good XML files at once, so later steps can
                // resolve names across files; it is returned through the out parameter and handed
                // to XMLToCS.
                IntermediateResult symbolTableResult = VBTranslator.XMLSymbolTable.Process(xmlFileArray, assemblyArray, importArray, sourceSideProjectNamespace, out symbolTree);

                ProcessIntermediateResultErrors(symbolTableResult, ".symbols.xml", "Analyzing XML");
                intermediateFiles.AddRange(FindRealFiles(symbolTableResult.GetAllOutputFiles()));
                intermediateFiles.AddRange(FindRealFiles(symbolTableResult.GetAllTemporaryFiles()));

                // Only files whose symbol analysis succeeded go on to C# generation.
                xmlFileArray = symbolTableResult.GetOutputFilesByStatusOK(true);

                this.result.AddLogEntry(LevelEnum.Info, "Finished analyzing all XML files.");

                this.result.AddLogEntry(LevelEnum.Info, "Started to convert XML files to C#.");

                HandleNewProcessStatus(ProcessStatusEventArgs.StatusDetail.WritingCode);

                // Snapshot kept for XMLProjectConfig, in the same way as the VB file snapshot
                // above.
                ArrayList goodXmlFilesAfterFilteringSymbols = (ArrayList)xmlFileArray.Clone();

                // The issues file path set in CreateDestinationProject is passed here, so that
                // file is written beside the new project.
                IntermediateResult cSharpResult = VBTranslator.XMLToCS.Process(xmlFileArray, importArray, options, symbolTree, sourceSideProjectNamespace, errorFileFullPath, sourceProject.Name);

                ProcessIntermediateResultErrors(cSharpResult, ".cs", "Writing C# code");
                // Only the C# stage's temporary files are intermediate; its .cs outputs are the
                // product and are kept.
                intermediateFiles.AddRange(FindRealFiles(cSharpResult.GetAllTemporaryFiles()));

                // Must run before the totals below so that rejected files are already deleted,
                // although they are still counted among the output files.
                FilterBasedOnAuthorization(cSharpResult);

                // Counts every output file of the stage, successful or not.
                Result.TotalFilesWithSourceCodeProcessed += cSharpResult.GetAllOutputFiles().Count;

                Result.SummaryStatistics = cSharpResult.GetSummaryStatistics();
                Result.TransErrorCount = cSharpResult.TransErrorCount;
                Result.TransWarningCount = cSharpResult.TransWarningCount;
                ArrayList goodCSFilesAfterFilteringCS = cSharpResult.GetOutputFilesByStatusOK(true);

                this.result.AddLogEntry(LevelEnum.Info, "Finished converting XML files to C#.");

                // XMLProjectConfig receives the file list from every stage, the assemblies,
                // imports and namespace, and it is written only when intermediate files are kept.
                if (KeepIntermediateFiles)
                {
                    this.result.AddLogEntry(LevelEnum.Info, "Started to write XMLProjectConfig file");

                    XMLProjectConfig xmlProjectConfig = new XMLProjectConfig(codeFileArray, goodVBFilesAfterFilteringXML, goodXmlFilesAfterFilteringSymbols, goodCSFilesAfterFilteringCS, assemblyArray, importArray, sourceSideProjectNamespace, destinationProjectPath);
                    xmlProjectConfig.Write();

                    this.result.AddLogEntry(LevelEnum.Info, "Finished to write XMLProjectConfig file");
                }
            }
            finally
            {
                if (xmlVisitorEventHandler != null)
                {
                    VBTranslator.XMLVisitor.XMLVisitorEvent -= xmlVisitorEventHandler;
                }
            }
        }


        /// <summary>
        /// Keeps the XML files that parse, in their original order; the files on disk are not
        /// changed by the parse check.
        /// </summary>
        private ArrayList getGoodXMLFiles(ArrayList xmlFileArray)
        {
            ArrayList theGoodOnes = new ArrayList();

            foreach (string fileName in xmlFileArray)
            {
                if (IsFileLoaded(fileName))
                {
                    theGoodOnes.Add(fileName);
                }
            }
            return theGoodOnes;
        }
       
        /// <summary>
        /// Reads the whole file and tries to parse it; the cleaned text is used only for this test
        /// and is not written back.
        /// </summary>
        private bool IsFileLoaded(string fileName)
        {
            using (StreamReader fileReader = new StreamReader(fileName))
            {
                // remove unsupported characters in the XML string before loading it
                XmlDocument document = RemoveUnsupportedCharsFromXml(fileReader.ReadToEnd());
                if (document != null)
                {
                    return true;
                }
            }
            return false;
        }

        //using regular expressions to remove unsupported characters, 
        //and then re-loading document to XmlDocument to see if it is loaded or not
        protected XmlDocument RemoveUnsupportedCharsFromXml(string strXml)
        {
            // A null XmlResolver stops the parser from fetching external resources.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(strXml);
                return xmlDoc;
            }
            catch (Exception exception)
            {
                //retrieving the error character 
                Match match = Regex.Match(exception.Message, "hexadecimal value 0x([0-1]{1}[0-9A-F]{1}), is an invalid character");
                // Only codes 0x00 to 0x1F fit the pattern's two hex digits with a first digit of 0
                // or 1; any other parse error ends with null.
                if (match.Success)
                {
                    // Parses the captured hex digits, replaces every occurrence of that character
                    // with a space, and parses again by recursion. Example: "0x0B" gives 11, so
                    // every vertical tab becomes a space before the next attempt.
                    int invalidCharCode = int.Parse(match.Result("$1"), System.Globalization.NumberStyles.HexNumber);
                    //removing all occurencies of character found
                    strXml = strXml.Replace(Convert.ToString((char)invalidCharCode), " ");
                    //re-executing function, to remove - continue removing charcters    

                    xmlDoc = RemoveUnsupportedCharsFromXml(strXml);
                }
                else
                {
                    // Null tells IsFileLoaded that the text is not well-formed XML.
                    xmlDoc = null;
                }
            }
            return xmlDoc;
        }

        /// <summary>
        /// Builds the full path of the project's built output from the active configuration's
        /// OutputPath and the OutputFileName property; relative "..\" steps climb folders of the
        /// project path.
        /// </summary>
        private string GetOutputFullPath(Project project)
        {
            // The path manipulation below expects this path to end with a backslash.
            string outputFullPath = GetProjectPartialPath(project);
            EnvDTE.Configuration configuration = project.ConfigurationManager.ActiveConfiguration;

            string outputPath = configuration.Properties.Item("OutputPath").Value.ToString();
  
            // Each "..\" drops the trailing backslash and the last folder. Example: "C:\a\b\" with
            // "..\bin\" becomes "C:\a\b", then "C:\a\", leaving "bin\" to append, so the result is
            // "C:\a\bin\" plus the file name.
            while (outputPath.StartsWith("..\\"))
            {
                outputFullPath = outputFullPath.Substring(0, outputFullPath.Length - 1);
                int index = outputFullPath.LastIndexOf("\\");
                outputFullPath = outputFullPath.Substring(0, index + 1);
                outputPath = outputPath.Substring(("..\\").Length);
            }

            // A colon anywhere in OutputPath marks it as absolute (for example "D:\out\"), so it
            // replaces the project-based path instead of being appended.
            if (outputPath.Split(':').Length > 1)
            {
                outputFullPath = outputPath;
            }
            else
            {
                outputFullPath += outputPath;
            }

            outputFullPath += project.Properties.Item("OutputFileName").Value.ToString();

            return outputFullPath;
        }

        /// <summary>
        /// Adds each source item's counterpart to the destination project, recursing into children
        /// only when the parent item was added. Progress is reported only from the top-level call
        /// (fireStatusChangeEvent true), once per top-level item.
        /// </summary>
        private void AddAllFilesToProject(ProjectItems sourceProjectItems, string sourceProjectPartialPath, ProjectItems destinationProjectItems, string destinationProjectPartialPath, bool fireStatusChangeEvent)
        {

            // The total counts top-level items only, so nested items do not move the progress
            // figure.
            int totalItems = sourceProjectItems.Count;
            int itemsSoFar = 0;

            Project sourceProject = sourceProjectItems.ContainingProject;
            Project destinationProject = destinationProjectItems.ContainingProject;
            for (int i = 1; i <= sourceProjectItems.Count; i++)
            {
                ProjectItem sourceProjectItem = sourceProjectItems.Item(i);

                string destinationProjectItemName = "Unknown Item";
                try
                {
                    ProjectItem destinationProjectItem = null;
                    // The overload of AddItemToProject is chosen by the static type of the last
                    // two arguments, VSWebSite or VSProject.
                    if (IsProjectVSWebSite(sourceProject))
                    {
                        VsWebSite.VSWebSite sourceWebProject = sourceProject.Object as VsWebSite.VSWebSite;
                        VsWebSite.VSWebSite destinationWebProject = sourceProject.Object as VsWebSite.VSWebSite;
                        destinationProjectItem = AddItemToProject(sourceProjectPartialPath, destinationProjectItems, destinationProjectPartialPath, sourceProjectItem,
                            out destinationProjectItemName, sourceWebProject, destinationWebProject);
                    }
                    else
                    {
                        VSProject sourceVSProject = sourceProject.Object as VSProject;
                        VSProject destinationVSProject = destinationProject.Object as VSProject;
                        destinationProjectItem = AddItemToProject(sourceProjectPartialPath, destinationProjectItems, destinationProjectPartialPath, sourceProjectItem,
                            out destinationProjectItemName, sourceVSProject, destinationVSProject);
                    }

                    result.AddLogEntry(LevelEnum.Info, "Successfully added item to project (" + destinationProjectItemName + ").");

                    // A folder that was not added (null) takes its children with it, so skipped
                    // folders such as Code folders add nothing below them.
                    if (destinationProjectItem != null && sourceProjectItem.ProjectItems != null && sourceProjectItem.ProjectItems.Count > 0)
                    {
                        AddAllFilesToProject(sourceProjectItem.ProjectItems, sourceProjectPartialPath, destinationProjectItem.ProjectItems, destinationProjectPartialPath, false);
                    }

                    itemsSoFar++;

                    // Scales itemsSoFar over totalItems into the current stage's percentage range.
                    // Example: 3 of 6 items in a stage that runs from 80 to 90 reports 85.
                    if (fireStatusChangeEvent)
                    {
                        int percentComplete = this.CalculatePercentComplete(itemsSoFar, totalItems);
                        this.FireProcessStatusChange(new ProcessStatusEventArgs(percentComplete, this.currentStatusDetail));
                    }
                }

                catch (System.Exception exception)
                {
                    // A failure is recorded and the loop moves on; itemsSoFar is not incremented
                    // for the failed item.
                    result.AddHighLevelError("Unable to add item to project (" + destinationProjectItemName + ").", exception);
                }
            }
        }

        /// <summary>
        /// Web site version: folders are recreated except Code folders and "Generated___Files",
        /// which return null so nothing under them is added; files go through AddFileToProject with
        /// website handling.
        /// </summary>
        private ProjectItem AddItemToProject(string sourceProjectPartialPath, ProjectItems destinationProjectItems, string destinationProjectPartialPath, ProjectItem sourceProjectItem, out string projectItemName, VsWebSite.VSWebSite sourceWebProject, VsWebSite.VSWebSite destinationWebProject)
        {
            projectItemName = sourceProjectItem.Name;
            ProjectItem destinationProjectItem = null;

            if (IsFolder(sourceProjectItem.Kind))
            {
                VsWebSite.webFolderType webFolderType =
                    (VsWebSite.webFolderType)sourceProjectItem.Properties.Item("FolderType").Value;
                // FolderType is read from the source item's properties, so every web site folder
                // item must expose that property.
                if ((webFolderType != VsWebSite.webFolderType.webFolderTypeCode) && (projectItemName != "Generated___Files"))
                {
                    destinationProjectItem = destinationProjectItems.AddFolder(projectItemName, sourceProjectItem.Kind);
                }
            }
            else
            {
                AddFileToProject(sourceProjectPartialPath, destinationProjectItems, destinationProjectPartialPath, sourceProjectItem, out projectItemName, out destinationProjectItem, true);
            }

            return destinationProjectItem;
        }

        /// <summary>
        /// VSProject version: a folder that has a web reference URL becomes a new web reference,
        /// the Web References folder itself is recreated, and other folders are added with "My
        /// Project" renamed to "Properties"; files go through AddFileToProject.
        /// </summary>
        private ProjectItem AddItemToProject(string sourceProjectPartialPath, ProjectItems destinationProjectItems, string destinationProjectPartialPath, ProjectItem sourceProjectItem, out string projectItemName, VSProject sourceVSProject, VSProject destinationVSProject)
        {
            projectItemName = sourceProjectItem.Name;

            ProjectItem destinationProjectItem = null;
            if (IsFolder(sourceProjectItem.Kind))
            {
                // An empty WebReference value marks an ordinary folder.
                string webReferenceURL = sourceProjectItem.Properties.Item("WebReference").Value.ToString();

                if ((webReferenceURL != null) && (webReferenceURL.Length > 0))
                {
                    // The destination generates its own proxy from the URL, and the new item is
                    // renamed to match the source folder name.
                    destinationProjectItem = destinationVSProject.AddWebReference(webReferenceURL);
                    destinationProjectItem.Name = sourceProjectItem.Name;
                    // hook in if necessary for web reference proxies
                    CopyProperty(sourceProjectItem.Properties, destinationProjectItem.Properties, "Project Item", "UrlBehavior");
                }
                else if (sourceProjectItem == sourceVSProject.WebReferencesFolder)
                {
                    // The destination's Web References folder is renamed to the source's name when
                    // they differ, so later web reference items land under the same name.
                    destinationProjectItem = destinationVSProject.CreateWebReferencesFolder();
                    if (destinationVSProject.WebReferencesFolder.Name != sourceVSProject.WebReferencesFolder.Name)
                    {
                        destinationVSProject.WebReferencesFolder.Name = sourceVSProject.WebReferencesFolder.Name;
                    }
                }
                else
                {
                    // The C# project keeps its designer files under "Properties", to match the
                    // paths produced by AdjustForAppDesignerFolder.
                    if (projectItemName == VBAppDesignerFolder)
                    {
                        projectItemName = CSAppDesignerFolder;
                    }

                    // The source folder kind is tried first; if AddFolder rejects it, the folder
                    // is added again as a virtual folder.
                    try
                    {
                        destinationProjectItem = destinationProjectItems.AddFolder(projectItemName, sourceProjectItem.Kind);
                    }
                    catch
                    {
                        // For some reason, VB.NET is returning the WebReferenceFolder kind, which causes this to fail
                        // for C#
                        destinationProjectItem = destinationProjectItems.AddFolder(projectItemName, Constants.vsProjectItemKindVirtualFolder);
                    }
                }
            }
            else
            {
                AddFileToProject(sourceProjectPartialPath, destinationProjectItems, destinationProjectPartialPath, sourceProjectItem, out projectItemName, out destinationProjectItem, false);
            }

            return destinationProjectItem;
        }

        private string AdjustForAppDesignerFolder(string originalPath)
        {
            return originalPath.Replace("\\" + VBAppDesignerFolder + "\\", "\\" + CSAppDesignerFolder + "\\");
        }

        /// <summary>
        /// Maps the source file to its destination path (.vb to .cs, "My Project" to "Properties")
        /// and adds it when it exists. For regular projects it copies SubType, BuildAction and a
        /// translated custom tool; it always fixes page directives and restores a saved code-behind
        /// copy. projectItemName returns the full destination path.
        /// </summary>
        private void AddFileToProject(string sourceProjectPartialPath, ProjectItems destinationProjectItems,
            string destinationProjectPartialPath, ProjectItem sourceProjectItem, out string projectItemName, out ProjectItem destinationProjectItem, bool isVSWebsiteProject)
        {
            Property sourceFullPathProperty = sourceProjectItem.Properties.Item("FullPath");

            string sourceItemFullPath = sourceFullPathProperty.Value.ToString();
            // Get just the tail portion of the path (without the drive letter)
            // Add it to the destination path
            string sourceItemTailPath = sourceItemFullPath.Substring(sourceProjectPartialPath.Length);
            string destinationItemFullPath = destinationProjectPartialPath + sourceItemTailPath;
            // ChangeVBToCSExtension is applied before AdjustForAppDesignerFolder; each changes a
            // different part of the path, so the order does not change the result.
            destinationItemFullPath = ChangeVBToCSExtension(destinationItemFullPath);
            destinationItemFullPath = AdjustForAppDesignerFolder(destinationItemFullPath);
            projectItemName = destinationItemFullPath;

            // Need to handle projects that create codebehind files AND assign
            // different codefiles for output.  (i.e. WebForm1.aspx.cs and WebForm1.cs)
            string codeBehindFile = "";
            string tmpCodeBehindCopy = "";
            // Saves a copy of the translated code-behind file named by CustomToolOutput, if there
            // is one, so that it can be restored after the item and its custom tool are set up.
            TemporarilyCopyCodeBehindFile(out codeBehindFile, out tmpCodeBehindCopy, sourceProjectItem, sourceProjectPartialPath, destinationProjectPartialPath);

            // A missing file is not added; the else branch decides whether that is worth
            // reporting.
            if (File.Exists(destinationItemFullPath))
            {
                destinationProjectItem = destinationProjectItems.AddFromFile(destinationItemFullPath);

                // Web site items do not have these properties, so the copy is only done for
                // regular projects.
                if (!isVSWebsiteProject)
                {
                    object customTool = sourceProjectItem.Properties.Item("CustomTool").Value;
                    object customToolNamespace = sourceProjectItem.Properties.Item("CustomToolNamespace").Value;
                    // Don't set the custom tool blocks
                    if (customTool != null)
                    {
                        // VB's My resource generator becomes the plain ResX generator, and a
                        // "My.Resources" namespace is cleared, since C# has no My namespace.
                        if (customTool.ToString() == "VbMyResourcesResXFileCodeGenerator")
                        {
                            customTool = "ResXFileCodeGenerator";
                            if (customToolNamespace != null && customToolNamespace.ToString() == "My.Resources")
                            {
                                customToolNamespace = "";
                            }
                        }
                        // My.Settings namespaces do not exist in C#
                        else if (customTool.ToString() == "SettingsSingleFileGenerator" && customToolNamespace != null && customToolNamespace.ToString() == "My")
                        {
                            customToolNamespace = "";
                        }
                    }

                    destinationProjectItem.Properties.Item("SubType").Value = sourceProjectItem.Properties.Item("SubType").Value;
                    // BuildAction is copied only when the destination item's own action is not
                    // None; items the IDE added with no build action keep it.
                    if (destinationProjectItem.Properties.Item("BuildAction") != null
                        && Convert.ToInt32(destinationProjectItem.Properties.Item("BuildAction").Value) != (int)prjBuildAction.prjBuildActionNone)
                    {
                        destinationProjectItem.Properties.Item("BuildAction").Value = sourceProjectItem.Properties.Item("BuildAction").Value;
                    }
                    // The custom tool and namespace are set after SubType and BuildAction, using
                    // the translated values from above.
                    destinationProjectItem.Properties.Item("CustomTool").Value = customTool;
                    destinationProjectItem.Properties.Item("CustomToolNamespace").Value = customToolNamespace;
                }

                // Need to fix the directives in the html if this file is HTML
                FixDirectivesInHTML(sourceProjectItem, destinationProjectItem);

                // Deletes whatever is now at the code-behind path and moves the saved copy back,
                // so the file ends up with the content it had before the item was added.
                if (codeBehindFile != "" && File.Exists(tmpCodeBehindCopy))
                {
                    File.Delete(codeBehindFile);
                    File.Move(tmpCodeBehindCopy, codeBehindFile);
                }
            }
            else
            {
                // The last two characters are compared, so C# files that failed translation
                // (already reported) and the .myapp file (never copied) are not reported again.
                // Example: "D:\CS\A.cs" ends in "cs" and is skipped.
                string extension = destinationItemFullPath.Substring(destinationItemFullPath.Length - 2, 2);
                if ((extension != "cs") && !destinationItemFullPath.EndsWith(MyAppFile))
                {
                    result.AddHighLevelError("Unable to add item to project (" + projectItemName + ").");
                }

                destinationProjectItem = null;
            }
        }

        /// <summary>
        /// Both out values are empty when the item has no CustomToolOutput or no child item of that
        /// name. When a child is found but its destination file does not exist yet, the paths are
        /// set but no copy is made; the caller checks that the copy exists.
        /// </summary>
        private void TemporarilyCopyCodeBehindFile(out string codeBehindFilePath, out string tmpCopyFilePath, 
            ProjectItem sourceProjectItem, string sourceProjectPartialPath, string destinationProjectPartialPath)
        {
            string propertyValue = "";
            codeBehindFilePath = "";
            tmpCopyFilePath = "";

            // Checks for the property before reading it, so items without CustomToolOutput do not
            // throw.
            if (IsPropertyExists(sourceProjectItem, "CustomToolOutput"))
            {
                propertyValue = sourceProjectItem.Properties.Item("CustomToolOutput").Value.ToString();
            }

            //check for custom tool output (page.cs/frm.vb is example)
            if (propertyValue.Length > 0)
            {
                foreach (ProjectItem innerProjectItem in sourceProjectItem.ProjectItems)
                {
                    if (innerProjectItem.Name.Equals(propertyValue))
                    {
                        // The matching child's source path is moved under the destination root and
                        // given a .cs extension, the same mapping AddFileToProject uses.
                        codeBehindFilePath = innerProjectItem.Properties.Item("FullPath").Value.ToString();
                        string destinationItemTailPath = codeBehindFilePath.Substring(sourceProjectPartialPath.Length);
                        codeBehindFilePath = destinationProjectPartialPath + destinationItemTailPath;
                        codeBehindFilePath = ChangeVBToCSExtension(codeBehindFilePath);
                        // The copy sits beside the original with "_CStmp" appended. Example:
                        // "D:\CS\Page.cs" is copied to "D:\CS\Page.cs_CStmp".
                        tmpCopyFilePath = codeBehindFilePath + "_CStmp";

                        if (!File.Exists(codeBehindFilePath))
                        {
                            break;
                        }
                        File.Copy(codeBehindFilePath, tmpCopyFilePath, true);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Scans by exact, case-sensitive name, so callers can avoid reading a property that an
        /// item does not have.
        /// </summary>
        private bool IsPropertyExists(ProjectItem projectItem, string propertyName)
        {
            foreach (Property property in projectItem.Properties)
            {
                if (property.Name.Equals(propertyName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For .aspx, .asax, .ascx and .asmx items, rewrites the first Page directive and the first
        /// Control directive of the destination file using the matching directive from the source
        /// file. Any failure becomes a high-level error, and the file is left as it was.
        /// </summary>
        private void FixDirectivesInHTML(ProjectItem sourceProjectItem, ProjectItem destinationProjectItem)
        {
            string fileExtension = destinationProjectItem.Properties.Item("Extension").Value.ToString();
            string destinationItemFullPath = destinationProjectItem.Properties.Item("FullPath").Value.ToString();

            // The extension is matched case-sensitively here, unlike the lower-cased switch in
            // PrepareAllFiles.
            switch (fileExtension)
            {
                case ".aspx":
                case ".asax":
                case ".ascx":
                case ".asmx":
                    {
                        result.AddLogEntry(LevelEnum.Info, "Started fixing directives in HTML (" + destinationItemFullPath + ").");

                        string errorMessage = "Unable to change directives in HTML ({0}).";
                        try
                        {
                            string sourceItemFullPath = sourceProjectItem.Properties.Item("FullPath").Value.ToString();

                            string sourceFileContents = ReadFileText(sourceItemFullPath);
                            string destinationFileContents = ReadFileText(destinationItemFullPath);

                            // Each pattern matches from "<%" through "@" and the directive name up
                            // to the last "%>" on the same line; "." does not cross a line break.
                            string[] directives = new string[] { @"\<\%(\s*)\@(\s*)Page(.+)\%\>", @"\<\%(\s*)\@(\s*)Control(.+)\%\>" };
                            foreach (string directive in directives)
                            {
                                string destinationDirective = Regex.Match(destinationFileContents, directive, RegexOptions.IgnoreCase).Value;
                                string sourceDirective = Regex.Match(sourceFileContents, directive, RegexOptions.IgnoreCase).Value;

                                // A directive is rewritten only when both files contain it.
                                if (destinationDirective.Length > 0 && sourceDirective.Length > 0)
                                {
                                    string newDestinationDirective = destinationDirective;
                                    // Web sites always get Language="C#"; other projects take the
                                    // Language setting found in the source directive, or have it
                                    // removed when the source has none.
                                    if (IsProjectVSWebSite(sourceProject))
                                    {
                                        newDestinationDirective = Regex.Replace(newDestinationDirective, "Language=\"[A-Za-z#]+\"", "Language=\"C#\"", RegexOptions.IgnoreCase);
                                    }
                                    else
                                    {
                                        newDestinationDirective = FixDirectiveSetting("Language=\"[A-Za-z#]+\"", sourceDirective, newDestinationDirective, false);
                                    }

                                    // Web sites and VS2005 web application projects get
                                    // AutoEventWireup forced to true before the removal pass
                                    // below.
                                    if (IsProjectVSWebSite(sourceProject) || IsVS2005WebProject())
                                    {
                                        newDestinationDirective = Regex.Replace(newDestinationDirective, "AutoEventWireup=\"[A-Za-z#]+\"", "AutoEventWireup=\"true\"", RegexOptions.IgnoreCase);
                                    }
                                    // Inherits always takes the source's value, and is removed
                                    // when the source has none.
                                    newDestinationDirective = FixDirectiveSetting("Inherits=\"[A-Za-z0-9_\\.]+\"", sourceDirective, newDestinationDirective, false);
                                    // With removeOnly set, AutoEventWireup and CodeBehind are
                                    // removed when the source directive lacks them and otherwise
                                    // left as they are.
                                    newDestinationDirective = FixDirectiveSetting("AutoEventWireup=\"[A-Za-z]+\"", sourceDirective, newDestinationDirective, true);
                                    newDestinationDirective = FixDirectiveSetting("CodeBehind=\"[A-Za-z0-9_\\.]+\"", sourceDirective, newDestinationDirective, true);

                                    // Replaces every occurrence of the old directive text in the
                                    // file, not only the first one.
                                    destinationFileContents = destinationFileContents.Replace(destinationDirective, newDestinationDirective);
                                }
                            }

                            // The file is written back even when no directive matched, which
                            // leaves its text unchanged.
                            WriteFileText(destinationItemFullPath, destinationFileContents);
                        }
                        catch (System.Exception exception)
                        {
                            result.AddHighLevelError(String.Format(errorMessage, destinationItemFullPath), exception);
                        }

                        result.AddLogEntry(LevelEnum.Info, "Finished fixing directives in HTML (" + destinationItemFullPath + ").");
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Does nothing if the destination lacks the setting. Otherwise the setting is replaced by
        /// the source's value, or by nothing when the source lacks it; with removeOnly, a setting
        /// the source also has is left alone. Example: removeOnly with source lacking CodeBehind
        /// turns ' CodeBehind="A.aspx.cs" ' into '  '.
        /// </summary>
        private string FixDirectiveSetting(string settingRegExPattern, string sourceDirective, string destinationDirective, bool removeOnly)
        {
            string newDestinationDirective = destinationDirective;
            string destinationSetting = Regex.Match(newDestinationDirective, settingRegExPattern, RegexOptions.IgnoreCase).Value;
            if (destinationSetting.Length > 0)
            {
                string sourceSetting = Regex.Match(sourceDirective, settingRegExPattern, RegexOptions.IgnoreCase).Value;
                if (sourceSetting.Length == 0 || (sourceSetting.Length > 0 && !removeOnly))
                {
                    newDestinationDirective = newDestinationDirective.Replace(destinationSetting, sourceSetting);
                }
            }
            return newDestinationDirective;
        }

        /// <summary>
        /// Only a case-insensitive ".vb" ending is changed, and the extension comes out in lower
        /// case. Example: "Form1.VB" becomes "Form1.cs", while "Form1.vbs" and any path shorter
        /// than 3 characters stay as they are.
        /// </summary>
        private string ChangeVBToCSExtension(string filePath)
        {
            string result = filePath;
            if (filePath.Length >= 3 && filePath.Substring(filePath.Length - 3, 3).ToLower() == ".vb")
            {
                result = filePath.Substring(0, filePath.Length - 2) + "cs";
            }
            return result;
        }

        /// <summary>
        /// Points a markup file's code file reference at the .cs file and switches its Language
        /// attribute. Web sites use Codefile and other projects Codebehind; failures become a
        /// high-level error.
        /// </summary>
        private void FixCodeSetting(string filePath, bool isVsWebSite)
        {
            string errorMessage = "Unable to change codebehind/codefile setting in file ({0}).";
            try
            {
                string fileText = ReadFileText(filePath);
                // Takes the part after the last backslash as the file name. Example:
                // "D:\CS\Web\Page.aspx" gives "Page.aspx".
                int startPos = filePath.LastIndexOf('\\') + 1;
                string fileName = filePath.Substring(startPos, filePath.Length - startPos);
                string vbPath = fileName + ".vb";
                string csPath = fileName + ".cs";

                // The match is case-insensitive and greedy, so it runs to the last ".vb" followed
                // by a quote on the line.
                string cbPattern = isVsWebSite ? "Codefile=\"(.+\\.vb)\"" : "Codebehind=\"(.+\\.vb)\"";

                Match cbMatch = Regex.Match(fileText, cbPattern, RegexOptions.IgnoreCase);
                if (cbMatch.Success)
                {
                    // Only the "vb" at the end is replaced with "cs", and every occurrence of the
                    // old path in the file is changed. Example: "Page.aspx.vb" becomes
                    // "Page.aspx.cs".
                    vbPath = cbMatch.Groups[1].Value;
                    csPath = vbPath.Substring(0, vbPath.Length - 2) + "cs";
                    fileText = fileText.Replace(vbPath, csPath);
                    WriteFileText(filePath, fileText);

                }
                // Global.asax keeps its Language attribute; for it, only a trace line is written.
                if (fileName != null && !fileName.Equals("Global.asax"))
                {
                    // Web sites look for Language="VB"; other projects look for a Language="c#" in
                    // any letter case and normalise it to lower case.
                    string langAttr = isVsWebSite ? "Language=\"VB\"" : "Language=\"c#\"";
                    Match langMatch = Regex.Match(fileText, langAttr, RegexOptions.IgnoreCase);
                    if (langMatch.Success)
                    {
                        string csString = "Language=\"c#\"";
                        fileText = fileText.Replace(langMatch.Value, csString);
                        WriteFileText(filePath, fileText);

                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("No Codebehind/Codefile for " + filePath);
                }
            }
            catch (System.Exception exception)
            {
                result.AddHighLevelError(String.Format(errorMessage, filePath), exception);
            }
        }

        /// <summary>
        /// Reads the whole file with the default encoding detection of StreamReader.
        /// </summary>
        private string ReadFileText(string filePath)
        {
            StreamReader fileReader = new StreamReader(filePath);
            string fileText = fileReader.ReadToEnd();
            fileReader.Close();
            return fileText;
        }

        /// <summary>
        /// Overwrites the file with the text; StreamWriter's default encoding is UTF-8 without a
        /// byte order mark.
        /// </summary>
        private void WriteFileText(string filePath, string text)
        {
            StreamWriter fileWriter = new StreamWriter(filePath, false);
            fileWriter.Write(text);
            fileWriter.Close();
        }

        /// <summary>
        /// Switches defaultLanguage from "vb" to "c#" with an exact, case-sensitive text replace,
        /// so other spellings are left unchanged.
        /// </summary>
        private void FixConfigFile(string configFilePath)
        {
            string errorMessage = "Unable to change language in config file ({0}).";
            try
            {
                string fileText = ReadFileText(configFilePath);
                fileText = fileText.Replace("defaultLanguage=\"vb\"", "defaultLanguage=\"c#\"");
                WriteFileText(configFilePath, fileText);
            }
            catch (System.Exception exception)
            {
                result.AddHighLevelError(String.Format(errorMessage, configFilePath), exception);
            }
        }

        /// <summary>
        /// Lists the assemblies the symbol table can resolve against: every reference of the
        /// destination project plus the source project's own compiled output, marked as the main
        /// project. For web sites, the precompiled App_*.dll files play the main-project role.
        /// </summary>
        private ProjectAssembly[] CreateProjectAssemblyArray(EnvDTE.Project sourceProject, EnvDTE.Project destinationProject)
        {
            ProjectAssembly[] assemblyArray = null;

            if (IsProjectVSWebSite(destinationProject))
            {
                VsWebSite.VSWebSite webSite = destinationProject.Object as VsWebSite.VSWebSite;
                VsWebSite.AssemblyReferences references = webSite.References;
                try
                {
                    //Add the precompiled bin/App_*.dll files as references for the main project
                    string binDir = intermediatePrecompiledPath + "\\bin\\";
                    // Stays empty when the bin folder is missing or listing it fails, so no
                    // main-project entries are added in those cases.
                    string[] mainBinDLLs = new string[0];
                    if (System.IO.Directory.Exists(binDir))
                    {
                        try
                        {
                            mainBinDLLs = System.IO.Directory.GetFiles(binDir, "App_*.dll", System.IO.SearchOption.AllDirectories);

                            // The array holds one slot per reference plus one per precompiled DLL,
                            // filled in that order.
                            assemblyArray = new ProjectAssembly[references.Count + mainBinDLLs.Length];
                        }
                        catch (System.Exception exception)
                        {
                            this.Result.AddLogEntry(LevelEnum.Error, "Unable to get project assemblies for website " + destinationProject.Name +
                                " \r\n" + exception.ToString());
                            assemblyArray = new ProjectAssembly[references.Count];
                        }
                    }
                    else
                    {
                        assemblyArray = new ProjectAssembly[references.Count];
                    }
                    int index = 0;
                    for (; index < references.Count; index++)
                    {
                        // Website references are 1-based while the array is 0-based, so slot i
                        // holds reference i + 1.
                        VsWebSite.AssemblyReference currentReference = references.Item(index + 1);
                        // Config-kind references are treated as GAC assemblies, and every other
                        // kind as copy-local.
                        bool isReferenceKindGlobalAssemblyCache = currentReference.ReferenceKind == VsWebSite.AssemblyReferenceType.AssemblyReferenceConfig;
                        bool isCopyLocal = !isReferenceKindGlobalAssemblyCache;
                        assemblyArray[index] = new ProjectAssembly(false, isReferenceKindGlobalAssemblyCache,
                            isCopyLocal, currentReference.Name, currentReference.StrongName, currentReference.FullPath);
                    }

                    //Add the main project
                    if (mainBinDLLs.Length > 0)
                    {
                        foreach (string binDLL in mainBinDLLs)
                        {
                            // Continues from where the reference loop stopped, so the DLLs fill
                            // the slots after the references.
                            assemblyArray[index++] = new ProjectAssembly(true, false, true, "MainProjectAssembly",
                               null, binDLL);
                        }
                    }
                }
                catch (System.Exception exception)
                {
                    this.Result.AddLogEntry(LevelEnum.Error, "Unable to create project assemblies for website " + destinationProject.Name + 
                        " \r\n" + exception.ToString());
                }
            }
            else
            {
                VSProject destinationVSProject = destinationProject.Object as VSProject;
                VSLangProj.References references = destinationVSProject.References;
                // One extra slot at the end holds the main project assembly.
                assemblyArray = new ProjectAssembly[references.Count + 1];
                for (int index = 0; index < references.Count; index++)
                {
                    VSLangProj.Reference currentReference = references.Item(index + 1);
                    assemblyArray[index] = new ProjectAssembly(false, 
                        currentReference.StrongName, currentReference.CopyLocal,
                        currentReference.Culture, currentReference.PublicKeyToken, 
                        currentReference.Name, currentReference.Version, currentReference.Path);
                }
                // The main assembly is the source project's built output, found from its active
                // configuration.
                string mainProject = GetOutputFullPath(sourceProject);
                assemblyArray[assemblyArray.Length - 1] = new ProjectAssembly(
                    true, false, true, "MainProjectAssembly",
                    null, mainProject);
            }

            return assemblyArray;
        }

        /// <summary>
        /// For regular projects, returns the project-level imports. For web sites, returns the
        /// names of the references (mscorlib excluded) followed by a fixed set of VB and web
        /// namespaces, each added only once.
        /// </summary>
        private ArrayList CreateGlobalImportArray(Project project)
        {
            ArrayList importArray = new ArrayList();
            if (!IsProjectVSWebSite(project))
            {
                VSProject vsProject = project.Object as VSLangProj.VSProject;
                VSLangProj.Imports imports = vsProject.Imports;
                foreach (String import in imports)
                {
                    importArray.Add(import);
                }
            }
            else
            {
                VsWebSite.VSWebSite webSite = project.Object as VsWebSite.VSWebSite;
                VsWebSite.AssemblyReferences references = webSite.References;
                foreach (VsWebSite.AssemblyReference reference in references)
                {
                    //The mscorlib addition causes the cs compilation to fail, but is still needed for VB.
                    if (reference != null && reference.Name != "mscorlib")
                    {
                        importArray.Add(reference.Name);
                    }
                }

                // AddImports skips names already present, so a reference with the same name is not
                // listed twice.
                AddImports(importArray, "Microsoft.VisualBasic");
                AddImports(importArray, "System");
                AddImports(importArray, "System.Web.UI");
                AddImports(importArray, "System.Web.UI.WebControls");
                AddImports(importArray, "System.Web.UI.WebControls.WebParts");
                AddImports(importArray, "System.Web.UI.HtmlControls");
            }
            return importArray;
        }

        /// <summary>
        /// Contains is case-sensitive, so names differing only in case are both added.
        /// </summary>
        private void AddImports(ArrayList importArray, string assemblyName)
        {
            if (!importArray.Contains(assemblyName))
            {
                importArray.Add(assemblyName);
            }
        }

        /// <summary>
        /// Paths that do not exist are skipped, so running this twice over the same list does no
        /// harm.
        /// </summary>
        private void DeleteFiles(ArrayList fileArray)
        {
            foreach (string filePath in fileArray)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// Used as the root prefix for all path mapping; callers assume it ends with a backslash.
        /// </summary>
        private string GetProjectPartialPath(EnvDTE.Project project)
        {
            return project.Properties.Item("FullPath").Value.ToString();
        }

        /// <summary>
        /// Sends the name to the web site or VSProject reference collection; each overload skips a
        /// reference that already exists.
        /// </summary>
        private void AddReference(string referenceName, EnvDTE.Project project)
        {
            if (VBToCSTranslator.IsProjectVSWebSite(project))
            {
                VsWebSite.VSWebSite webSite = project.Object as VsWebSite.VSWebSite;
                AddReference(referenceName, webSite.References);
            }
            else
            {
                VSProject vsProject = project.Object as VSProject;
                AddReference(referenceName, vsProject.References);
            }
        }

        /// <summary>
        /// Looks for an exact Identity match before adding by name; failures become a high-level
        /// error naming referenceName plus ".dll".
        /// </summary>
        private void AddReference(string referenceName, References references)
        {
            try
            {
                bool referenceAlreadyFound = false;
                foreach (VSLangProj.Reference reference in references)
                {
                    if (reference.Identity == referenceName)
                    {
                        referenceAlreadyFound = true;
                    }
                }
                if (!referenceAlreadyFound)
                {
                    references.Add(referenceName);
                    this.Result.AddLogEntry(LevelEnum.Info, "Successfully added reference (" + referenceName + ").");
                }
            }
            catch (System.Exception exception)
            {
                result.AddHighLevelError(String.Format("Unable to add reference({0}.dll).", referenceName), exception);
            }
        }

        /// <summary>
        /// Counts any reference whose name contains referenceName as present. Otherwise it tries to
        /// add the reference as a file path and, if that throws, from the GAC.
        /// </summary>
        private void AddReference(string referenceName, VsWebSite.AssemblyReferences references)
        {
            try
            {
                bool referenceAlreadyFound = false;
                foreach (VsWebSite.AssemblyReference reference in references)
                {
                    if (reference.Name.Contains(referenceName))
                    {
                        referenceAlreadyFound = true;
                    }
                }
                if (!referenceAlreadyFound)
                {
                    try
                    {
                        references.AddFromFile(referenceName);
                    }
                    catch (System.Exception)
                    {
                        references.AddFromGAC(referenceName);
                    }
                    this.Result.AddLogEntry(LevelEnum.Info, "Successfully added reference (" + referenceName + ").");
                }
            }
            catch (System.Exception exception)
            {
                result.AddHighLevelError(String.Format("Unable to add reference({0}.dll).", referenceName), exception);
            }
        }

        /// <summary>
        /// Picks the web site or VSProject copy routine from the source project's kind; the
        /// destination must be of the same kind, or its cast gives null.
        /// </summary>
        private void CopyReferences(EnvDTE.Project sourceProject, EnvDTE.Project destinationProject)
        {
            if (VBToCSTranslator.IsProjectVSWebSite(sourceProject))
            {
                VsWebSite.VSWebSite sourceWebSite = sourceProject.Object as VsWebSite.VSWebSite;
                VsWebSite.VSWebSite destinationWebSite = destinationProject.Object as VsWebSite.VSWebSite;
                CopyReferences(sourceWebSite.References, destinationWebSite.References);
            }
            else
            {
                VSProject sourceVSProject = sourceProject.Object as VSProject;
                VSProject destinationVSProject = destinationProject.Object as VSProject;
                CopyReferences(sourceVSProject.References, destinationVSProject.References);
            }
        }

        /// <summary>
        /// Copies each reference by its kind: bin references from their file, project references by
        /// project, config references from the GAC by strong name. Each reference has its own try,
        /// so one failure does not stop the others.
        /// </summary>
        private void CopyReferences(VsWebSite.AssemblyReferences sourceReferences, VsWebSite.AssemblyReferences destinationReferences)
        {
            foreach (VsWebSite.AssemblyReference sourceReference in sourceReferences)
            {
                string referenceName = "Unknown reference name";
                try
                {
                    if (sourceReference.Name != null)
                    {
                        referenceName = sourceReference.Name;
                    }

                    // Kinds other than these three add nothing, though the success entry below is
                    // still written.
                    switch (sourceReference.ReferenceKind)
                    {
                        case VsWebSite.AssemblyReferenceType.AssemblyReferenceBin:
                            string fullPath = sourceReference.FullPath;
                            destinationReferences.AddFromFile(fullPath);
                            break;
                        case VsWebSite.AssemblyReferenceType.AssemblyReferenceClientProject:
                            Project referencedProject = sourceReference.ReferencedProject;
                            destinationReferences.AddFromProject(referencedProject);
                            break;
                        case VsWebSite.AssemblyReferenceType.AssemblyReferenceConfig:
                            string strongName = sourceReference.StrongName;
                            destinationReferences.AddFromGAC(strongName);
                            break;
                    }
                    this.Result.AddLogEntry(LevelEnum.Info, "Successfully added reference (" + referenceName + ").");
                }
                catch (System.Exception exception)
                {
                    result.AddHighLevelError(String.Format("Unable to add reference({0}).", referenceName), exception);
                }
            }
        }

        /// <summary>
        /// Copies ActiveX references by their identity parts (only when no debugger is attached),
        /// project references by project, and all others by file path. Each failure is recorded and
        /// the loop continues.
        /// </summary>
        private void CopyReferences(VSLangProj.References sourceReferences, VSLangProj.References destinationReferences)
        {
            foreach (VSLangProj.Reference sourceReference in sourceReferences)
            {
                string referenceName = "Unknown reference name";
                try
                {
                    if (sourceReference.Name != null)
                    {
                        referenceName = sourceReference.Name;
                    }

                    // With a debugger attached, ActiveX references skip this branch and are added
                    // by project or by path.
                    if (sourceReference.Type == VSLangProj.prjReferenceType.prjReferenceTypeActiveX && !System.Diagnostics.Debugger.IsAttached)
                    {

                        // Identity is split on backslashes, and parts 0 and 3 are passed to
                        // AddActiveX; an identity with fewer than four parts throws and is
                        // reported as an error.
                        string[] identityParts = sourceReference.Identity.Split(new char[]{'\\'});
                        // Culture must be an integer string; anything else throws FormatException,
                        // which is reported for this reference.
                        int culture = Int32.Parse(sourceReference.Culture);
                        destinationReferences.AddActiveX(identityParts[0], sourceReference.MajorVersion, sourceReference.MinorVersion, culture, identityParts[3]);
                    }

                    else if (sourceReference.SourceProject != null)
                    {
                        destinationReferences.AddProject(sourceReference.SourceProject);
                    }

                    else
                    {
                        destinationReferences.Add(sourceReference.Path);
                    }
                    this.Result.AddLogEntry(LevelEnum.Info, "Successfully added reference (" + referenceName + ").");
                }
                catch (System.Exception exception)
                {
                    result.AddHighLevelError(String.Format("Unable to add reference({0}).", referenceName), exception);
                }
            }
        }

        /// <summary>
        /// Scales progress within the current stage. Example: stage start 20, next start 80, 30 of
        /// 60 files gives 20 + (int)(0.5 × 60) = 50. The last stage has no next entry, so it
        /// reports its start percentage.
        /// </summary>
        private int CalculatePercentComplete(int filesProcessed, int totalFiles)
        {
            int result;

            int statusStartPercentage = statusDetailStartPercents[(int)this.currentStatusDetail];
            // Guards the look-ahead at the next index, so the last stage never reads past the end
            // of the array.
            if ((int)this.currentStatusDetail < statusDetailStartPercents.Length - 1)
            {
                int statusPercentRange = statusDetailStartPercents[(int)this.currentStatusDetail + 1] - statusStartPercentage;

                // Float division keeps fractional progress; the cast to int below truncates.
                // Example: 1 of 3 over a range of 10 gives 3.
                float percentCompleteAmongRange = ((float)filesProcessed) / totalFiles;

                result = statusStartPercentage + (int)(percentCompleteAmongRange * statusPercentRange);
            }
            else
            {
                result = statusStartPercentage;
            }

            return result;
        }

        /// <summary>
        /// Public so it can be attached to the static XMLVisitor event in TranslateAllCodeFiles; it
        /// turns the visitor's current and total counts into a percentage within the current stage.
        /// </summary>
        public void XMLVisitor_OnXMLVisitorEvent(VBTranslator.XMLVisitor.XMLVisitorEventArgs args)
        {
            int percentComplete = this.CalculatePercentComplete(args.current, args.total);
            this.FireProcessStatusChange(new ProcessStatusEventArgs(percentComplete, this.currentStatusDetail));
        }

    }
}

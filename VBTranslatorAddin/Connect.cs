/*
 * Hooks the translator into the Visual Studio host: on load it registers one named command under
 * the Tools menu, and when that command runs it starts either the command-line processor or the
 * wizard dialog. Licensing comes from one lazily created SecurityManager whose limits also feed
 * the wizard title. Serious failures go, by mode, to the event log plus an error file or to the
 * event log plus a dialog, and the static project checks let callers test projects without
 * catching host exceptions. RemotingEnvironment only lengthens the remoting lease poll interval.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Extensibility;
using EnvDTE;
using VBTranslatorAddin.Dialogs.ProblemReports;
using VBTranslatorAddin.Security;

namespace VBTranslatorAddin
{
	/// <summary>The object for implementing an Add-in.</summary>
	/// <seealso class='IDTExtensibility2' />
	[GuidAttribute("EC4C19D0-5389-49d9-956F-78BAA4918E13"), ProgId("VBTranslatorAddin2005.Connect")]
	public class Connect : IDTExtensibility2, IDTCommandTarget
	{
		#region Public Consts
		
		internal const string SimpleProductName = "C-Sharpener For VB";
		/// <summary>
		/// TrialInfo replaces the [LOC] placeholder with the manager's line limit.
		/// </summary>
		const string TrialInfoFormat = " (Trial Version, [LOC] LOC maximum)";

		internal const string SupportEmailAddress = "csharpener_support@vendor.example";
		internal const string WebHome = "www.vendor.example";
		internal const string FAQLocation = "http://www.vendor.example/CSVB_FAQ.aspx";
		internal const string BuyNowLocation = "http://www.vendor.example/CSVB.aspx";
		internal const string SendStatistics = "http://www.vendor.example/CSVB_Statistics.aspx";
		internal const string HelpFile = "VBTranslatorAddin.chm";
		internal const string CopyrightNotice = "© 2003-2007 Vendor Software, Inc. All rights reserved.";
		internal const string ExtraVersionInfo = "";

		#endregion

		#region Product and Utility Public Static 

		/// <summary>
		/// Filled with the host version in OnConnection; stays "(unknown)" if that has not run or
		/// failed first.
		/// </summary>
		internal static string VSVersionInfo = "(unknown)";

		// global variables
		internal static bool Prerelease = false;
		internal static bool IsVS2003 = false;



		internal static string ProductName 
		{
			get 
			{
				return SimpleProductName + " - " + Edition + ExtraVersionInfo;
			}
		}

		internal static string TrialInfo
		{
			get
			{
				string ret = "";
				SecurityManager SecurityMgr = AppSecurityManager;
				// Example: a limited LOC-based manager with MaxLOC 1000 gives the format with
				// [LOC] replaced by 1000; an unlimited manager or another type gives "".
				if (!SecurityMgr.IsUnlimited())
				{
					if (SecurityManager.SecurityType.LOCBased == SecurityMgr.Type)
					{
						string tmpInfo = TrialInfoFormat;
						ret = tmpInfo.Replace("[LOC]", SecurityMgr.MaxLOC.ToString());
					}
				}

				return ret;
			}
		}		// TrialInfo

		internal static bool IsProfessional
		{
			get
			{
				return AppSecurityManager.IsProfessional();
			}
		}

		internal static string Edition
		{
			get
			{
				string edition = "Standard";
				if (IsProfessional)
				{
						edition = "Professional";
				}
				return edition;
			}
		}

		internal static string WizardTitle
		{
			get
			{
				return ProductName + TrialInfo;
			}
		}

		internal static string VersionInfo
		{
			get
			{
				Assembly MyAsembly = Assembly.GetExecutingAssembly();
				return MyAsembly.GetName().Version.ToString();
			}
		}
		internal static SecurityManager AppSecurityManager
		{
			get
			{
				const UInt32 securityMaxLOC = 1000;

				// Built once per process, so its counts and expiry state persist across commands;
				// with Prerelease false the manager limits by lines of code.
				if( appSecurityManager == null )	// only want to create it once - maintains state of expiration
				{
					if (Prerelease )
					{
						// on a prerelease, we expire after a certain time period
						appSecurityManager = new SecurityManager(securityStartDate, securityEndDate);					 
					}
					else
					{
						appSecurityManager = new SecurityManager(securityMaxLOC);
					}
				}

				return(appSecurityManager);
			}	// get
		}

		#endregion

		#region Constructors and Destructors

		public Connect()
		{
		}
		#endregion

		#region Private Static and Member Variables

		private static DateTime	securityStartDate	= new DateTime(2004, 6, 1);
		private static DateTime	securityEndDate		= new DateTime(2004, 7, 1);
		static private SecurityManager appSecurityManager = null;										

		private _DTE applicationObject;
		private EnvDTE.AddIn addInInstance;
		/// <summary>
		/// Set on each Exec and passed to HandleSeriousProblem to choose how failures are reported.
		/// </summary>
		private bool isCommandLineMode = false;

		#endregion

		#region IDTExtensibility2 Members
		/// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
		/// <param term='application'>Root object of the host application.</param>
		/// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
		/// <param term='addInInst'>Object representing this Add-in.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
		{
			try
			{
				applicationObject = (EnvDTE._DTE)application;
				addInInstance = (EnvDTE.AddIn)addInInst;

				VSVersionInfo = applicationObject.Version;
				
				// The menu is set up only on UI setup or startup; other connect modes only record
				// the host objects.
				if(connectMode == ext_ConnectMode.ext_cm_UISetup 
					|| connectMode == ext_ConnectMode.ext_cm_Startup)
				{
					this.ConfigureVisualStudioMenu();
				}
			}
			catch (Exception ex)
			{
				// Failures are written to the event log and swallowed, so the host keeps loading.
				string error = ex.ToString();
				WriteErrorToEventLog( error );
			}
		}

		void ConfigureVisualStudioMenu()
		{
			object[] contextGuids = new object[0];
			Commands commands = applicationObject.Commands;
			Microsoft.VisualStudio.CommandBars._CommandBars commandBars = (Microsoft.VisualStudio.CommandBars._CommandBars)applicationObject.CommandBars;

			// The command is created only when it is not already registered, so repeated setup
			// does not add it twice.
			if (!this.DoesCommandExist(commands, FullCommandName))
			{
				// add a command to menu
				EnvDTE.Command command = commands.AddNamedCommand(
					this.addInInstance, 
					"VBTranslatorAddin",
					SimpleProductName, 
					"Translates a VB.Net project to a C# project",
					false,	// MSDN don't know what this is used for
					1,		// some unique number for the command
					ref contextGuids, 
					(int)(vsCommandStatus.vsCommandStatusSupported 
						| vsCommandStatus.vsCommandStatusEnabled));

				// The Tools command bar is looked up by name and the control is inserted at
				// position 1.
				Microsoft.VisualStudio.CommandBars.CommandBar menuBarCommandBar = commandBars["Tools"];

				Microsoft.VisualStudio.CommandBars.CommandBarControl menuBarCommandBarControl = 
					(Microsoft.VisualStudio.CommandBars.CommandBarControl)
					command.AddControl(menuBarCommandBar, 1);	// move the command up a level in the tools menu
			}
		}

		/// <summary>This method checks if the given commandName exists in the given commands set.</summary>
		/// <remarks>This is just a utility method.</remarks>
		/// <param name="commands">Set of EnvDTE.Command objects.</param>
		/// <param name="commandName">Name of the command to be tested in the given commands set.</param>
		/// <returns>True if the given commandName exist in the given commands set, False otherwise.</returns>
		private bool DoesCommandExist(EnvDTE.Commands commands, string commandName)
		{
			foreach (EnvDTE.Command command in commands)
			{
				if (command.Name != null)
				{
					Trace.WriteLine("Command Name: " + command.Name);
				}

				// Compared with the full name, ProgId prefix included, as in FullCommandName.
				if (command.Name == commandName)
				{
					return true;
				}

			}
			return false;
		}
		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
		/// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
		{
		}
		
		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref System.Array custom)
		{
		}
		
		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref System.Array custom)
		{
		}
		
		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref System.Array custom)
		{
		}
		
		#endregion

		#region IDTCommandTarget Members

		public void QueryStatus(string commandName, EnvDTE.vsCommandStatusTextWanted neededText, ref EnvDTE.vsCommandStatus status, ref object commandText)
		{
			try
			{
				// Status is set only when no text is requested and only for this command; others
				// are left untouched.
				if(neededText == EnvDTE.vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
				{
					if(commandName == FullCommandName)
					{
						status = EnvDTE.vsCommandStatus.vsCommandStatusSupported | EnvDTE.vsCommandStatus.vsCommandStatusEnabled;
					}
				}
			}
			catch (Exception ex)
			{
				string error = ex.ToString();
				WriteErrorToEventLog( error );
			}
		}

		/// <summary>
		/// The ProgId followed by the command name given to AddNamedCommand; QueryStatus, Exec and
		/// DoesCommandExist all compare against it.
		/// </summary>
		const string FullCommandName = "VBTranslatorAddin2005.Connect.VBTranslatorAddin";

		public void Exec(string commandName, EnvDTE.vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			try
			{
				// Starts false so any other command or option is left to the host.
				handled = false;

				if(executeOption == EnvDTE.vsCommandExecOption.vsCommandExecOptionDoDefault)
				{
					if(commandName == FullCommandName)
					{
						//start the wizard
						AppSecurityManager.LOC = 0;

						// for Command Line Mode Parameter
						this.isCommandLineMode = (null != varIn);
						
						if (this.isCommandLineMode == true)
						{
							CommandLineProcessor cmdLineProcessor = new CommandLineProcessor( applicationObject.DTE, (string)varIn);
							cmdLineProcessor.Process();
						}
						else
						{
							TranslateWizard wiz = new TranslateWizard(this.applicationObject.Solution.Projects);
							wiz.Text = Connect.WizardTitle;
							wiz.ShowDialog();
							// The wizard is modal, so it is disposed only after the user closes
							// it.
							wiz.Dispose();
						}

						// Reported as handled only after this command has finished in either mode.
						handled = true;
						return;
					}
				}
			}
			catch( Exception exc )
			{
				// Anything escaping either mode is reported through the mode recorded for this
				// run.
				HandleSeriousProblem( this.isCommandLineMode, exc.ToString() );
			}
		}

		internal static void HandleSeriousProblem( bool isCommandLineMode, string technicalDetails )
		{
			if (isCommandLineMode == true)
			{
				WriteErrorToErrorFile( technicalDetails );
			}
			else
			{
				DisplayProblemReport( technicalDetails );
			}
		}

		public static void WriteErrorToEventLog( string error )
		{
			try
			{
				using (EventLog eventLog = new EventLog())
				{
					eventLog.Source = Connect.ProductName;
					// Writing the entry can fail, for example if the event source cannot be
					// registered; such failures are ignored.
					eventLog.WriteEntry( error, EventLogEntryType.Error );
				}
			}
			catch
			{
			}
		}

		private static void WriteErrorToErrorFile( string error )
		{
			try
			{
				WriteErrorToEventLog( error );

				// default place to write error file
				string errorFilePathName = Environment.CurrentDirectory + @"\ConversionError.txt";
				
				StreamWriter streamWriter = new StreamWriter( errorFilePathName, false );

				streamWriter.Write( error );
				streamWriter.Close();
			}
			catch
			{
			}
		}
		#endregion

		// used to raise a dialog to report a serious error during the translation
		internal static void DisplayProblemReport( string technicalDetails )
		{
			try
			{
				// report the error in the event log
				WriteErrorToEventLog( technicalDetails );

				// If logging or the dialog throws, the catch falls back to a plain message box.
				ProblemReportUnrecoverable prf = new ProblemReportUnrecoverable( technicalDetails );
				prf.ShowDialog();
			}

			catch
			{
				MessageBox.Show("We're sorry! There was an unrecoverable error in '" + ProductName
					+ "'. Please email " + SupportEmailAddress + " for help.", Connect.ProductName,
					MessageBoxButtons.OK, MessageBoxIcon.Hand );
			}
		}

		// Determines if a given project object has ProjectItems, without throwing an exception
		internal static bool IsProjectHasItems( EnvDTE.Project project )
		{
			if( project != null )
			{
				try
				{
					// this will throw an exception with only external/unloaded/MC++ projects, which won't have items
					EnvDTE.ProjectItems projectItems = project.ProjectItems;
					// Only reading the property matters; its value is not used.
					return true;
				}
				catch( Exception )
				{
					return false;
				}
			}
			return false;
		}


		// This method will determine if a given project object is of type VB.Net, without throwing an exception for unsupported
		// member methods like Kind;
		internal static bool IsVBProject( EnvDTE.Project project )
		{
			string[] VBprojectExtension = { ".vbproj" };
			if( project != null )
			{
				try
				{
					string filename = project.FileName;		// this method throws a not implemented exception occasionally

					foreach( string PossibleVBExtension in VBprojectExtension)
					{
						// Example: "C:\P\App.vbproj" has ".vbproj" at 8, which equals 15 - 7, so
						// it passes; "App.vbproj.user" has it before the end and does not.
						int extIndex = filename.IndexOf( PossibleVBExtension );
						if( extIndex > 0 )
						{
							// this check ensures we're not mistaking an internal path like
							// C:\Microsoft Visual Studio\VB9Check\z.vbproj.auto with a file name like C:/Project/xx.vbproj.
							if( extIndex == filename.Length - PossibleVBExtension.Length ) 
							{
								return true;
							}
						}
					}

					// if this is a Web Site project type, we consider it a VB Project
					if( project.Object != null && project.Object is VsWebSite.VSWebSite )
					{
						return true;
					}
				}
				catch ( NotImplementedException )
				{
					// do nothing here
				}
				catch ( ArgumentException )
				{
					// do nothing here
				}
			}

			return false;
		}
	}	// class Connect

	public class RemotingEnvironment
	{
		private RemotingEnvironment()
		{
		}

		public static void Configure()
		{
			// Get a new hold from the lease manager every 2 Hours instead of 2 mins.
			// The lease manager will be triggered only if there's was some translation
			// procedure running and by this time has finished the lease manager
			// might not get triggered by the time the VS.Net is ready to shutdown
			System.Runtime.Remoting.Lifetime.LifetimeServices.LeaseManagerPollTime = 
				new System.TimeSpan( 0, 2, 0, 0, 0 );
		}
	}
}

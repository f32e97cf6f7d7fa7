// Stand-in for Visual Studio (devenv.exe): it does the host's part and no more. It opens the project given on
// its command line into a solution, loads the add-in from its registration as Visual Studio does, connects it
// (ext_cm_UISetup, then ext_cm_Startup), and runs the command that the add-in placed on the Tools menu:
// with /command "<command name> <arguments>" the text after the name is the command's argument (the add-in's
// command-line mode); without it, the command runs as from a click on the menu (no argument: the wizard).
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Extensibility;

namespace DevEnv
{
	/// <summary>The entry point of DevEnv.exe.</summary>
	public static class Program
	{
		#region Registration of the add-in

		/// <summary>The add-in assembly, beside DevEnv.exe.</summary>
		private const string AddInAssembly = "VBTranslatorAddin";

		/// <summary>The add-in class, which implements IDTExtensibility2 and IDTCommandTarget.</summary>
		private const string AddInClass = "VBTranslatorAddin.Connect";

		#endregion

		#region Main

		/// <summary>DevEnv &lt;project file or web-site folder&gt; [/command "&lt;command name&gt; &lt;arguments&gt;"]</summary>
		/// <returns>0 when the command ran; 1 when it could not; 2 for a wrong command line.</returns>
		[STAThread]
		public static int Main(string[] args)
		{
			string commandLine = null;
			if (args.Length == 3 && string.Equals(args[1], "/command", StringComparison.OrdinalIgnoreCase))
			{
				commandLine = args[2].Trim();
			}
			else if (args.Length != 1)
			{
				Console.Error.WriteLine("Usage: DevEnv <project file or web-site folder> [/command \"<command name> <arguments>\"]");
				return 2;
			}

			try
			{
				Dte dte = new Dte();
				dte.Solution.AddFromFile(args[0], false);

				DteAddIn addIn = LoadAddIn(dte, Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), AddInAssembly + ".dll"), AddInClass);

				string commandName = commandLine == null ? null : commandLine.Split(' ')[0];
				DteCommand command = FindToolsCommand(dte, commandName);
				object varIn = commandLine == null ? null : commandLine.Substring(commandName.Length).TrimStart();
				RunCommand(command, varIn);
				return 0;
			}
			catch (Exception exception)
			{
				Console.Error.WriteLine("DevEnv: " + exception.Message);
				if (exception.InnerException != null)
				{
					Console.Error.WriteLine("DevEnv: " + exception.InnerException.GetType().Name + ": " + exception.InnerException.Message);
				}
				return 1;
			}
		}

		#endregion

		#region The host's part

		/// <summary>
		/// Creates the add-in from its assembly and class, as Visual Studio does from an add-in registration,
		/// and connects it to the host: ext_cm_UISetup (the first start, when an add-in builds its menus), then
		/// ext_cm_Startup.
		/// </summary>
		public static DteAddIn LoadAddIn(Dte dte, string assemblyPath, string className)
		{
			Type type = Assembly.LoadFrom(assemblyPath).GetType(className, true);
			object instance = Activator.CreateInstance(type);
			string progId = type.FullName;
			foreach (ProgIdAttribute attribute in type.GetCustomAttributes(typeof(ProgIdAttribute), false))
			{
				progId = attribute.Value;
			}
			DteAddIn addIn = new DteAddIn(progId, instance);
			IDTExtensibility2 extensibility = (IDTExtensibility2)instance;
			Array custom = new object[0];
			extensibility.OnConnection(dte, ext_ConnectMode.ext_cm_UISetup, addIn, ref custom);
			extensibility.OnConnection(dte, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
			return addIn;
		}

		/// <summary>The command with the given name on the Tools menu, or the first one there when no name is given.</summary>
		public static DteCommand FindToolsCommand(Dte dte, string commandName)
		{
			DteCommandBar tools = (DteCommandBar)((Microsoft.VisualStudio.CommandBars._CommandBars)dte.CommandBars)["Tools"];
			foreach (DteCommand command in tools.PlacedCommands)
			{
				if (commandName == null || command.Name == commandName)
				{
					return command;
				}
			}
			throw new ArgumentException(commandName == null ? "No add-in placed a command on the Tools menu." : "There is no command '" + commandName + "' on the Tools menu.");
		}

		/// <summary>Runs a command as Visual Studio does: asks its add-in for its status, then executes it if it is enabled.</summary>
		public static void RunCommand(DteCommand command, object varIn)
		{
			EnvDTE.IDTCommandTarget target = (EnvDTE.IDTCommandTarget)command.AddIn.Object;
			EnvDTE.vsCommandStatus status = EnvDTE.vsCommandStatus.vsCommandStatusUnsupported;
			object commandText = null;
			target.QueryStatus(command.Name, EnvDTE.vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref commandText);
			if ((status & EnvDTE.vsCommandStatus.vsCommandStatusEnabled) == 0)
			{
				throw new InvalidOperationException("The command '" + command.Name + "' is not enabled.");
			}

			object varOut = null;
			bool handled = false;
			target.Exec(command.Name, EnvDTE.vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
			if (!handled)
			{
				throw new InvalidOperationException("The add-in did not handle the command '" + command.Name + "'.");
			}
		}

		#endregion
	}
}

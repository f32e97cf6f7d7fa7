// Stand-in for Visual Studio: the DTE object that the add-in receives in OnConnection, with its command list,
// its command bars and the AddIn object that stands for the loaded add-in.
using System;
using System.Collections;
using System.Collections.Generic;

namespace DevEnv
{
	/// <summary>The root automation object of the stand-in (EnvDTE._DTE, and so EnvDTE.DTE).</summary>
	public class Dte : EnvDTE._DTE
	{
		#region Fields

		private readonly DteSolution solution;
		private readonly DteCommands commands;
		private readonly DteCommandBars commandBars;

		#endregion

		#region Constructors

		/// <summary>Starts the stand-in with an empty solution, no commands and the Tools bar.</summary>
		public Dte()
		{
			this.solution = new DteSolution(this);
			this.commands = new DteCommands();
			this.commandBars = new DteCommandBars();
		}

		#endregion

		#region DTE members used by the add-in

		/// <summary>The version of Visual Studio 2005, which this add-in was written for.</summary>
		public string Version
		{
			get
			{
				// The version is fixed at "8.0" in this stub, whereas Visual Studio returns the
				// version of the instance that is running.
				return "8.0";
			}
		}

		public EnvDTE.Commands Commands
		{
			get
			{
				return commands;
			}
		}

		/// <summary>The command bars (a Microsoft.VisualStudio.CommandBars._CommandBars).</summary>
		public object CommandBars
		{
			get
			{
				return commandBars;
			}
		}

		public EnvDTE.DTE DTE
		{
			get
			{
				return this;
			}
		}

		public EnvDTE.Solution Solution
		{
			get
			{
				return solution;
			}
		}

		#endregion

		#region Members the add-in does not use

		/// <summary>
		/// From here to the end of the class, every member throws NotImplementedException in this
		/// stub, whereas Visual Studio implements each of them.
		/// </summary>
		public void Quit()
		{
			throw new NotImplementedException();
		}

		public object GetObject(string Name)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.Properties get_Properties(string Category, string Page)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.Window OpenFile(string ViewKind, string FileName)
		{
			throw new NotImplementedException();
		}

		public bool get_IsOpenFile(string ViewKind, string FileName)
		{
			throw new NotImplementedException();
		}

		public void ExecuteCommand(string CommandName, string CommandArgs)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.wizardResult LaunchWizard(string VSZFile, ref object[] ContextParams)
		{
			throw new NotImplementedException();
		}

		public string SatelliteDllPath(string Path, string Name)
		{
			throw new NotImplementedException();
		}

		public string Name
		{
			get { throw new NotImplementedException(); }
		}

		public string FileName
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Windows Windows
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Events Events
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.AddIns AddIns
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Window MainWindow
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Window ActiveWindow
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.vsDisplay DisplayMode
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public EnvDTE.SelectedItems SelectedItems
		{
			get { throw new NotImplementedException(); }
		}

		public string CommandLineArguments
		{
			get { throw new NotImplementedException(); }
		}

		public int LocaleID
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.WindowConfigurations WindowConfigurations
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Documents Documents
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Document ActiveDocument
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Globals Globals
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.StatusBar StatusBar
		{
			get { throw new NotImplementedException(); }
		}

		public string FullName
		{
			get { throw new NotImplementedException(); }
		}

		public bool UserControl
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public EnvDTE.ObjectExtenders ObjectExtenders
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Find Find
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.vsIDEMode Mode
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.ItemOperations ItemOperations
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.UndoContext UndoContext
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Macros Macros
		{
			get { throw new NotImplementedException(); }
		}

		public object ActiveSolutionProjects
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.DTE MacrosIDE
		{
			get { throw new NotImplementedException(); }
		}

		public string RegistryRoot
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.DTE Application
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.ContextAttributes ContextAttributes
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.SourceControl SourceControl
		{
			get { throw new NotImplementedException(); }
		}

		public bool SuppressUI
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public EnvDTE.Debugger Debugger
		{
			get { throw new NotImplementedException(); }
		}

		public string Edition
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}

	/// <summary>The AddIn object that Visual Studio passes to an add-in: its ProgID and the add-in object itself.</summary>
	public class DteAddIn : EnvDTE.AddIn
	{
		#region Fields

		private readonly string progId;
		private readonly object addInObject;

		#endregion

		#region Constructors

		public DteAddIn(string progId, object addInObject)
		{
			this.progId = progId;
			this.addInObject = addInObject;
		}

		#endregion

		#region AddIn members used by the host

		/// <summary>The ProgID of the add-in class; command names start with it.</summary>
		public string ProgID
		{
			get
			{
				return progId;
			}
		}

		/// <summary>The add-in object (its IDTExtensibility2 and IDTCommandTarget).</summary>
		public object Object
		{
			get
			{
				return addInObject;
			}
			set
			{
				// Setting the add-in object throws in this stub, whereas Visual Studio lets an
				// add-in set AddIn.Object to expose an object of its own.
				throw new NotImplementedException();
			}
		}

		#endregion

		#region Members the add-in does not use

		/// <summary>
		/// This member and every one after it in the class throw NotImplementedException here,
		/// whereas Visual Studio implements them.
		/// </summary>
		public void Remove()
		{
			throw new NotImplementedException();
		}

		public string Description
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public EnvDTE.AddIns Collection
		{
			get { throw new NotImplementedException(); }
		}

		public string Guid
		{
			get { throw new NotImplementedException(); }
		}

		public bool Connected
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public EnvDTE.DTE DTE
		{
			get { throw new NotImplementedException(); }
		}

		public string Name
		{
			get { throw new NotImplementedException(); }
		}

		public string SatelliteDllPath
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}

	/// <summary>The named commands that add-ins have added.</summary>
	public class DteCommands : EnvDTE.Commands
	{
		#region Fields

		private readonly List<DteCommand> commands = new List<DteCommand>();

		#endregion

		#region Commands members used by the add-in

		public IEnumerator GetEnumerator()
		{
			return commands.ToArray().GetEnumerator();
		}

		/// <summary>Adds the command "ProgID.Name" of an add-in; a name that exists already is refused, as in VS.</summary>
		public EnvDTE.Command AddNamedCommand(EnvDTE.AddIn AddInInstance, string Name, string ButtonText, string Tooltip, bool MSOButton, int Bitmap, ref object[] ContextUIGUIDs, int vsCommandDisabledFlagsValue)
		{
			DteAddIn addIn = (DteAddIn)AddInInstance;
			string fullName = addIn.ProgID + "." + Name;
			foreach (DteCommand existing in commands)
			{
				if (existing.Name == fullName)
				{
					throw new ArgumentException("The command '" + fullName + "' exists already.");
				}
			}
			// MSOButton, Bitmap, ContextUIGUIDs and the disabled flags are ignored in this stub,
			// whereas Visual Studio uses them for the command's icon and its initial status.
			DteCommand command = new DteCommand(fullName, addIn, ButtonText, Tooltip);
			commands.Add(command);
			return command;
		}

		#endregion

		#region Members the add-in does not use

		/// <summary>
		/// This member and every one after it in the class throw NotImplementedException here,
		/// though Visual Studio implements them, so Item and Count cannot look commands up in this
		/// stub.
		/// </summary>
		public void Add(string Guid, int ID, ref object Control)
		{
			throw new NotImplementedException();
		}

		public void Raise(string Guid, int ID, ref object CustomIn, ref object CustomOut)
		{
			throw new NotImplementedException();
		}

		public void CommandInfo(object CommandBarControl, out string Guid, out int ID)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.Command Item(object index, int ID)
		{
			throw new NotImplementedException();
		}

		public object AddCommandBar(string Name, EnvDTE.vsCommandBarType Type, object CommandBarParent, int Position)
		{
			throw new NotImplementedException();
		}

		public void RemoveCommandBar(object CommandBar)
		{
			throw new NotImplementedException();
		}

		public EnvDTE.DTE DTE
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.DTE Parent
		{
			get { throw new NotImplementedException(); }
		}

		public int Count
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}

	/// <summary>A named command of an add-in.</summary>
	public class DteCommand : EnvDTE.Command
	{
		#region Fields

		private readonly string name;
		private readonly DteAddIn addIn;
		private readonly string buttonText;
		private readonly string tooltip;

		#endregion

		#region Constructors

		internal DteCommand(string name, DteAddIn addIn, string buttonText, string tooltip)
		{
			this.name = name;
			this.addIn = addIn;
			this.buttonText = buttonText;
			this.tooltip = tooltip;
		}

		#endregion

		#region Host view

		/// <summary>The add-in that executes the command.</summary>
		public DteAddIn AddIn
		{
			get
			{
				return addIn;
			}
		}

		/// <summary>The text of the command on a menu.</summary>
		public string ButtonText
		{
			get
			{
				return buttonText;
			}
		}

		/// <summary>The tooltip of the command.</summary>
		public string Tooltip
		{
			get
			{
				return tooltip;
			}
		}

		#endregion

		#region Command members used by the add-in

		/// <summary>The full name, "ProgID.Name".</summary>
		public string Name
		{
			get
			{
				return name;
			}
		}

		/// <summary>Places the command on a command bar at the given position. Returns no control object.</summary>
		public object AddControl(object Owner, int Position)
		{
			DteCommandBar bar = Owner as DteCommandBar;
			if (bar == null)
			{
				throw new ArgumentException("The owner is not a command bar.");
			}
			bar.Place(this, Position);
			// This stub returns null, unlike Visual Studio, which returns the CommandBarControl
			// that it creates on the bar.
			return null;
		}

		#endregion

		#region Members the add-in does not use

		/// <summary>
		/// This member and every one after it in the class throw NotImplementedException in this
		/// stub, whereas Visual Studio implements them.
		/// </summary>
		public void Delete()
		{
			throw new NotImplementedException();
		}

		public EnvDTE.Commands Collection
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.DTE DTE
		{
			get { throw new NotImplementedException(); }
		}

		public string Guid
		{
			get { throw new NotImplementedException(); }
		}

		public int ID
		{
			get { throw new NotImplementedException(); }
		}

		public bool IsAvailable
		{
			get { throw new NotImplementedException(); }
		}

		public object Bindings
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public string LocalizedName
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}

	/// <summary>The command bars of the stand-in: the Tools menu, on which add-ins place their commands.</summary>
	public class DteCommandBars : Microsoft.VisualStudio.CommandBars._CommandBars
	{
		#region Fields

		private readonly List<DteCommandBar> bars = new List<DteCommandBar>();

		#endregion

		#region Constructors

		internal DteCommandBars()
		{
			// This stub has only a Tools bar, so the indexer finds no other name, whereas Visual
			// Studio has many command bars.
			bars.Add(new DteCommandBar("Tools"));
		}

		#endregion

		#region _CommandBars members used by the add-in

		/// <summary>The bar with the given name, or at the given 1-based index.</summary>
		public Microsoft.VisualStudio.CommandBars.CommandBar this[object Index]
		{
			get
			{
				foreach (DteCommandBar bar in bars)
				{
					if (Index is string && string.Equals(bar.Name, (string)Index, StringComparison.OrdinalIgnoreCase))
					{
						return bar;
					}
				}
				if (!(Index is string) && Convert.ToInt32(Index) >= 1 && Convert.ToInt32(Index) <= bars.Count)
				{
					return bars[Convert.ToInt32(Index) - 1];
				}
				throw new ArgumentException("Value does not fall within the expected range: no command bar '" + Index + "'.");
			}
		}

		#endregion

		#region Members the add-in does not use

		/// <summary>
		/// This member and every one after it in the class throw NotImplementedException here, so
		/// Count and GetEnumerator give nothing, unlike Visual Studio.
		/// </summary>
		public Microsoft.VisualStudio.CommandBars.CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
		{
			throw new NotImplementedException();
		}

		public Microsoft.VisualStudio.CommandBars.CommandBarControl FindControl(object Type, object Id, object Tag, object Visible)
		{
			throw new NotImplementedException();
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			throw new NotImplementedException();
		}

		public void ReleaseFocus()
		{
			throw new NotImplementedException();
		}

		public int get_IdsString(int ids, out string pbstrName)
		{
			throw new NotImplementedException();
		}

		public int get_TmcGetName(int tmc, out string pbstrName)
		{
			throw new NotImplementedException();
		}

		public Microsoft.VisualStudio.CommandBars.CommandBarControls FindControls(object Type, object Id, object Tag, object Visible)
		{
			throw new NotImplementedException();
		}

		public Microsoft.VisualStudio.CommandBars.CommandBar AddEx(object TbidOrName, object Position, object MenuBar, object Temporary, object TbtrProtection)
		{
			throw new NotImplementedException();
		}

		public object Application
		{
			get { throw new NotImplementedException(); }
		}

		public int Creator
		{
			get { throw new NotImplementedException(); }
		}

		public Microsoft.VisualStudio.CommandBars.CommandBarControl ActionControl
		{
			get { throw new NotImplementedException(); }
		}

		public Microsoft.VisualStudio.CommandBars.CommandBar ActiveMenuBar
		{
			get { throw new NotImplementedException(); }
		}

		public int Count
		{
			get { throw new NotImplementedException(); }
		}

		public bool DisplayTooltips
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public bool DisplayKeysInTooltips
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public bool LargeButtons
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public Microsoft.VisualStudio.CommandBars.MsoMenuAnimation MenuAnimationStyle
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public object Parent
		{
			get { throw new NotImplementedException(); }
		}

		public bool AdaptiveMenus
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public bool DisplayFonts
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public bool DisableCustomize
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public bool DisableAskAQuestionDropdown
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		#endregion
	}

	/// <summary>A command bar (menu) and the commands placed on it.</summary>
	public class DteCommandBar : Microsoft.VisualStudio.CommandBars.CommandBar
	{
		#region Fields

		private readonly string name;
		private readonly List<DteCommand> placedCommands = new List<DteCommand>();

		#endregion

		#region Constructors

		internal DteCommandBar(string name)
		{
			this.name = name;
		}

		#endregion

		#region Host view

		/// <summary>The commands placed on the bar, in menu order.</summary>
		public IList<DteCommand> PlacedCommands
		{
			get
			{
				return placedCommands.AsReadOnly();
			}
		}

		/// <summary>Places a command at a 1-based position (at the end when the position is past it).</summary>
		internal void Place(DteCommand command, int position)
		{
			placedCommands.Insert(Math.Max(0, Math.Min(position - 1, placedCommands.Count)), command);
		}

		#endregion

		#region CommandBar members

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		#endregion

		#region Members the add-in does not use

		/// <summary>
		/// This member and every one after it in the class throw NotImplementedException in this
		/// stub, whereas Visual Studio implements them for a real command bar.
		/// </summary>
		public object get_accChild(object varChild)
		{
			throw new NotImplementedException();
		}

		public string get_accName(object varChild)
		{
			throw new NotImplementedException();
		}

		public string get_accValue(object varChild)
		{
			throw new NotImplementedException();
		}

		public string get_accDescription(object varChild)
		{
			throw new NotImplementedException();
		}

		public object get_accRole(object varChild)
		{
			throw new NotImplementedException();
		}

		public object get_accState(object varChild)
		{
			throw new NotImplementedException();
		}

		public string get_accHelp(object varChild)
		{
			throw new NotImplementedException();
		}

		public int get_accHelpTopic(out string pszHelpFile, object varChild)
		{
			throw new NotImplementedException();
		}

		public string get_accKeyboardShortcut(object varChild)
		{
			throw new NotImplementedException();
		}

		public string get_accDefaultAction(object varChild)
		{
			throw new NotImplementedException();
		}

		public void accSelect(int flagsSelect, object varChild)
		{
			throw new NotImplementedException();
		}

		public void accLocation(out int pxLeft, out int pyTop, out int pcxWidth, out int pcyHeight, object varChild)
		{
			throw new NotImplementedException();
		}

		public object accNavigate(int navDir, object varStart)
		{
			throw new NotImplementedException();
		}

		public object accHitTest(int xLeft, int yTop)
		{
			throw new NotImplementedException();
		}

		public void accDoDefaultAction(object varChild)
		{
			throw new NotImplementedException();
		}

		public void set_accName(object varChild, string pszName)
		{
			throw new NotImplementedException();
		}

		public void set_accValue(object varChild, string pszValue)
		{
			throw new NotImplementedException();
		}

		public void Delete()
		{
			throw new NotImplementedException();
		}

		public Microsoft.VisualStudio.CommandBars.CommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive)
		{
			throw new NotImplementedException();
		}

		public void Reset()
		{
			throw new NotImplementedException();
		}

		public void ShowPopup(object x, object y)
		{
			throw new NotImplementedException();
		}

		public object accParent
		{
			get { throw new NotImplementedException(); }
		}

		public int accChildCount
		{
			get { throw new NotImplementedException(); }
		}

		public object accFocus
		{
			get { throw new NotImplementedException(); }
		}

		public object accSelection
		{
			get { throw new NotImplementedException(); }
		}

		public object Application
		{
			get { throw new NotImplementedException(); }
		}

		public int Creator
		{
			get { throw new NotImplementedException(); }
		}

		public bool BuiltIn
		{
			get { throw new NotImplementedException(); }
		}

		public string Context
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public Microsoft.VisualStudio.CommandBars.CommandBarControls Controls
		{
			get { throw new NotImplementedException(); }
		}

		public bool Enabled
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public int Height
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public int Index
		{
			get { throw new NotImplementedException(); }
		}

		public int InstanceId
		{
			get { throw new NotImplementedException(); }
		}

		public int Left
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public string NameLocal
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public object Parent
		{
			get { throw new NotImplementedException(); }
		}

		public Microsoft.VisualStudio.CommandBars.MsoBarPosition Position
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public int RowIndex
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public Microsoft.VisualStudio.CommandBars.MsoBarProtection Protection
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public int Top
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public Microsoft.VisualStudio.CommandBars.MsoBarType Type
		{
			get { throw new NotImplementedException(); }
		}

		public bool Visible
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public int Width
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public bool AdaptiveMenu
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public int Id
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}
}

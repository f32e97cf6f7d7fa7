/*
 * Picks the VB project to translate and names the C# output. The constructor puts each VB project
 * that has items into both vbProjects and the combo box, in the same order, so a combo index is
 * also a vbProjects index. Selecting the first entry raises SelectedIndexChanged, which proposes a
 * name and a folder. When the user leaves the page, CloseStep checks the inputs and stores the
 * project, name and folder on the shared translator. It then sets NextStep by comparing the
 * estimated line count with SecurityManager.MaxLOC.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace VBTranslatorAddin.Pages
{
	/// <summary>
	/// Chooses the VB project of the solution to translate, and the folder and name of the C# project.
	/// Next leads to TranslateStatusPage, or to TooManyLocPage when the project is over the trial limit.
	/// </summary>
	internal class ProjectPage : TranslateBasePage
	{
		#region Private member variables

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label lblProject;
		private System.Windows.Forms.ComboBox cboProject;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label lblLocation;
		private System.Windows.Forms.TextBox txtLocation;
		private System.Windows.Forms.Button btnBrowse;

		/// <summary>
		/// The VB projects, in the order of cboProject's items.
		/// </summary>
		private ArrayList vbProjects = new ArrayList();

		#endregion

		#region Construction and Initialization

		public ProjectPage(VBToCSTranslator translator, EnvDTE.Projects projects)
			: base( translator )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			foreach (EnvDTE.Project project in projects)
			{
				// Both lists get the same entries in the same order, which keeps their indexes in
				// step.
				if (Connect.IsProjectHasItems(project) && Connect.IsVBProject(project))
				{
					vbProjects.Add(project);
					cboProject.Items.Add(project.Name);
				}
			}
			if (cboProject.Items.Count > 0)
			{
				// Setting SelectedIndex raises SelectedIndexChanged, which fills in the name and
				// location; with no matching projects, both stay empty and CloseStep stops the
				// user from going on.
				cboProject.SelectedIndex = 0;
			}
		}

		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblProject = new System.Windows.Forms.Label();
			this.cboProject = new System.Windows.Forms.ComboBox();
			this.lblName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.lblLocation = new System.Windows.Forms.Label();
			this.txtLocation = new System.Windows.Forms.TextBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// Description
			// 
			this.Description.Font = new System.Drawing.Font( "Comic Sans MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)) );
			this.Description.Name = "Description";
			this.Description.Size = new System.Drawing.Size( 456, 16 );
			this.Description.Text = "Choose the project to translate and where to create the C# project:";
			// 
			// lblProject
			// 
			this.lblProject.Location = new System.Drawing.Point( 8, 40 );
			this.lblProject.Name = "lblProject";
			this.lblProject.Size = new System.Drawing.Size( 456, 16 );
			this.lblProject.TabIndex = 2;
			this.lblProject.Text = "Visual Basic .NET project:";
			// 
			// cboProject
			// 
			this.cboProject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboProject.Location = new System.Drawing.Point( 8, 56 );
			this.cboProject.Name = "cboProject";
			this.cboProject.Size = new System.Drawing.Size( 456, 23 );
			this.cboProject.TabIndex = 3;
			this.cboProject.SelectedIndexChanged += new System.EventHandler( this.cboProject_SelectedIndexChanged );
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point( 8, 96 );
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size( 456, 16 );
			this.lblName.TabIndex = 4;
			this.lblName.Text = "C# project name:";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point( 8, 112 );
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size( 456, 21 );
			this.txtName.TabIndex = 5;
			// 
			// lblLocation
			// 
			this.lblLocation.Location = new System.Drawing.Point( 8, 152 );
			this.lblLocation.Name = "lblLocation";
			this.lblLocation.Size = new System.Drawing.Size( 456, 16 );
			this.lblLocation.TabIndex = 6;
			this.lblLocation.Text = "C# project folder:";
			// 
			// txtLocation
			// 
			this.txtLocation.Location = new System.Drawing.Point( 8, 168 );
			this.txtLocation.Name = "txtLocation";
			this.txtLocation.Size = new System.Drawing.Size( 368, 21 );
			this.txtLocation.TabIndex = 7;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point( 384, 167 );
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size( 80, 23 );
			this.btnBrowse.TabIndex = 8;
			this.btnBrowse.Text = "Browse...";
			this.btnBrowse.Click += new System.EventHandler( this.btnBrowse_Click );
			// 
			// ProjectPage
			// 
			this.Controls.Add( this.btnBrowse );
			this.Controls.Add( this.txtLocation );
			this.Controls.Add( this.lblLocation );
			this.Controls.Add( this.txtName );
			this.Controls.Add( this.lblName );
			this.Controls.Add( this.cboProject );
			this.Controls.Add( this.lblProject );
			this.Font = new System.Drawing.Font( "Comic Sans MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)) );
			this.Name = "ProjectPage";
			this.NextStep = "TranslateStatusPage";
			this.PreviousStep = "WelcomePage";
			this.StepTitle = "Choose the Project";
			this.CloseStep += new System.ComponentModel.CancelEventHandler( this.ProjectPage_CloseStep );
			this.Controls.SetChildIndex( this.Description, 0 );
			this.ResumeLayout( false );
			this.PerformLayout();
		}
		#endregion

		#region Clean up
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Events

		/// <summary>
		/// Proposes "[VB name]CS" beside the VB project's folder.
		/// </summary>
		private void cboProject_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			EnvDTE.Project project = (EnvDTE.Project)vbProjects[cboProject.SelectedIndex];
			// Non-web example: "C:\Src\App\App.vbproj" becomes the folder "C:\Src\App", the name
			// "AppCS" and the location "C:\Src\AppCS". For a web site, FullName is used as the
			// folder itself once trailing separators are trimmed.
			string projectFolder = project.FullName.TrimEnd( new char[] { '\\', '/' } );
			if (!VBToCSTranslator.IsProjectVSWebSite(project))
			{
				projectFolder = Path.GetDirectoryName(projectFolder);
			}
			string name = Path.GetFileName(projectFolder) + "CS";
			txtName.Text = name;
			txtLocation.Text = Path.Combine(Path.GetDirectoryName(projectFolder), name);
		}

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
			// The browser opens at the current location, so a confirmed choice replaces it and a
			// cancel leaves it alone.
			folderBrowserDialog.SelectedPath = txtLocation.Text;
			if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
			{
				txtLocation.Text = folderBrowserDialog.SelectedPath;
			}
		}

		private void ProjectPage_CloseStep(object sender, System.ComponentModel.CancelEventArgs e)
		{
			string name = txtName.Text.Trim();
			string location = txtLocation.Text.Trim();
			// A missing selection, or a name or folder that is blank or only whitespace, cancels
			// the step, so the page stays open.
			if (cboProject.SelectedIndex < 0 || name.Length == 0 || location.Length == 0)
			{
				MessageBox.Show( this, "Please choose a Visual Basic .NET project, and a name and folder for the C# project.",
					Connect.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information );
				e.Cancel = true;
				return;
			}
			// Makes sure the folder ends in a separator; for example, "C:\Src\AppCS" is stored as
			// "C:\Src\AppCS\".
			if (!location.EndsWith("\\") && !location.EndsWith("/"))
			{
				location += Path.DirectorySeparatorChar;
			}

			try
			{
				EnvDTE.Project project = (EnvDTE.Project)vbProjects[cboProject.SelectedIndex];
				Translator.SourceProject = project;
				Translator.DestinationName = name;
				Translator.DestinationPath = location;

				// the trial translates projects up to its LOC limit
				if (Translator.EstimateLoc(project) > Translator.SecurityManager.MaxLOC)
				{
					// Only an estimate strictly above MaxLOC leads here; an estimate equal to the
					// limit still goes on to translation.
					this.NextStep = "TooManyLocPage";
				}
				else
				{
					this.NextStep = "TranslateStatusPage";
				}
			}
			catch( Exception exc )
			{
				// The report is shown first, and then the same exception is rethrown with its
				// stack trace intact, back to whatever raised CloseStep.
				Connect.DisplayProblemReport( exc.ToString() );
				throw;
			}
		}
		#endregion

	}
}

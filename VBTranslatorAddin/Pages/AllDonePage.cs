/*
 * Ends the wizard after a successful translation; the page is marked finished, and its next step
 * is "FINISHED". Its three read-only boxes are filled from the shared translator each time the
 * page is shown, not at construction, because earlier steps set those paths.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VBTranslatorAddin.Pages
{
	/// <summary>
	/// The last page of a translation without problems: where the C# project, the log and the
	/// conversion issues report are.
	/// </summary>
	internal class AllDonePage : TranslateBasePage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label lblProject;
		private System.Windows.Forms.TextBox txtProject;
		private System.Windows.Forms.Label lblLog;
		private System.Windows.Forms.TextBox txtLog;
		private System.Windows.Forms.Label lblIssues;
		private System.Windows.Forms.TextBox txtIssues;

		public AllDonePage(VBToCSTranslator translator)
			: base( translator )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblProject = new System.Windows.Forms.Label();
			this.txtProject = new System.Windows.Forms.TextBox();
			this.lblLog = new System.Windows.Forms.Label();
			this.txtLog = new System.Windows.Forms.TextBox();
			this.lblIssues = new System.Windows.Forms.Label();
			this.txtIssues = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// Description
			// 
			this.Description.Font = new System.Drawing.Font( "Comic Sans MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)) );
			this.Description.Name = "Description";
			this.Description.Size = new System.Drawing.Size( 456, 16 );
			this.Description.Text = "Your project has been translated to C#.";
			// 
			// lblProject
			// 
			this.lblProject.Location = new System.Drawing.Point( 8, 40 );
			this.lblProject.Name = "lblProject";
			this.lblProject.Size = new System.Drawing.Size( 456, 16 );
			this.lblProject.TabIndex = 2;
			this.lblProject.Text = "The C# project is in:";
			// 
			// txtProject
			// 
			this.txtProject.Location = new System.Drawing.Point( 8, 56 );
			this.txtProject.Name = "txtProject";
			this.txtProject.ReadOnly = true;
			this.txtProject.Size = new System.Drawing.Size( 456, 21 );
			this.txtProject.TabIndex = 3;
			// 
			// lblLog
			// 
			this.lblLog.Location = new System.Drawing.Point( 8, 96 );
			this.lblLog.Name = "lblLog";
			this.lblLog.Size = new System.Drawing.Size( 456, 16 );
			this.lblLog.TabIndex = 4;
			this.lblLog.Text = "The log of the translation:";
			// 
			// txtLog
			// 
			this.txtLog.Location = new System.Drawing.Point( 8, 112 );
			this.txtLog.Name = "txtLog";
			this.txtLog.ReadOnly = true;
			this.txtLog.Size = new System.Drawing.Size( 456, 21 );
			this.txtLog.TabIndex = 5;
			// 
			// lblIssues
			// 
			this.lblIssues.Location = new System.Drawing.Point( 8, 152 );
			this.lblIssues.Name = "lblIssues";
			this.lblIssues.Size = new System.Drawing.Size( 456, 32 );
			this.lblIssues.TabIndex = 6;
			this.lblIssues.Text = "The places to look at (TRANSERROR and TRANSWARNING comments in the C# code) are" +
				" listed in:";
			// 
			// txtIssues
			// 
			this.txtIssues.Location = new System.Drawing.Point( 8, 184 );
			this.txtIssues.Name = "txtIssues";
			this.txtIssues.ReadOnly = true;
			this.txtIssues.Size = new System.Drawing.Size( 456, 21 );
			this.txtIssues.TabIndex = 7;
			// 
			// AllDonePage
			// 
			this.Controls.Add( this.txtIssues );
			this.Controls.Add( this.lblIssues );
			this.Controls.Add( this.txtLog );
			this.Controls.Add( this.lblLog );
			this.Controls.Add( this.txtProject );
			this.Controls.Add( this.lblProject );
			this.Font = new System.Drawing.Font( "Comic Sans MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)) );
			this.IsFinished = true;
			this.Name = "AllDonePage";
			this.NextStep = "FINISHED";
			this.StepTitle = "Translation Complete";
			this.ShowStep += new System.EventHandler( this.AllDonePage_ShowStep );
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

		private void AllDonePage_ShowStep(object sender, System.EventArgs e)
		{
			// DestinationPath ends in a directory separator, because ProjectPage appends one
			// before storing it.
			this.txtProject.Text = Translator.DestinationPath;
			// The log and issues paths are read when the page is shown, so they reflect the run
			// that has just finished.
			this.txtLog.Text = Translator.LogFileFullPath;
			this.txtIssues.Text = Translator.ErrorFileFullPath;
		}
		#endregion

	}
}

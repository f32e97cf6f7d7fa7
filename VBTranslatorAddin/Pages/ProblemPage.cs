/*
 * Ends the wizard after a failed translation. Each time the page is shown, it refills the list
 * with the translator's high-level errors and shows the log's path.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VBTranslatorAddin.Pages
{
	/// <summary>
	/// The last page of a translation with problems: the high-level errors and where the log is.
	/// </summary>
	internal class ProblemPage : TranslateBasePage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ListBox lstErrors;
		private System.Windows.Forms.Label lblLog;
		private System.Windows.Forms.TextBox txtLog;

		public ProblemPage(VBToCSTranslator translator)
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
			this.lstErrors = new System.Windows.Forms.ListBox();
			this.lblLog = new System.Windows.Forms.Label();
			this.txtLog = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// Description
			// 
			this.Description.Font = new System.Drawing.Font( "Comic Sans MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)) );
			this.Description.Name = "Description";
			this.Description.Size = new System.Drawing.Size( 456, 16 );
			this.Description.Text = "We're sorry, but there were problems translating your project:";
			// 
			// lstErrors
			// 
			this.lstErrors.HorizontalScrollbar = true;
			this.lstErrors.IntegralHeight = false;
			this.lstErrors.Location = new System.Drawing.Point( 8, 32 );
			this.lstErrors.Name = "lstErrors";
			this.lstErrors.Size = new System.Drawing.Size( 456, 144 );
			this.lstErrors.TabIndex = 2;
			// 
			// lblLog
			// 
			this.lblLog.Location = new System.Drawing.Point( 8, 184 );
			this.lblLog.Name = "lblLog";
			this.lblLog.Size = new System.Drawing.Size( 456, 16 );
			this.lblLog.TabIndex = 3;
			this.lblLog.Text = "The details are in the log:";
			// 
			// txtLog
			// 
			this.txtLog.Location = new System.Drawing.Point( 8, 200 );
			this.txtLog.Name = "txtLog";
			this.txtLog.ReadOnly = true;
			this.txtLog.Size = new System.Drawing.Size( 456, 21 );
			this.txtLog.TabIndex = 4;
			// 
			// ProblemPage
			// 
			this.Controls.Add( this.txtLog );
			this.Controls.Add( this.lblLog );
			this.Controls.Add( this.lstErrors );
			this.Font = new System.Drawing.Font( "Comic Sans MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)) );
			this.IsFinished = true;
			this.Name = "ProblemPage";
			this.NextStep = "FINISHED";
			this.StepTitle = "Translation Problems";
			this.ShowStep += new System.EventHandler( this.ProblemPage_ShowStep );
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

		private void ProblemPage_ShowStep(object sender, System.EventArgs e)
		{
			// Clearing first stops entries from doubling if the page is shown again.
			this.lstErrors.Items.Clear();
			// With no result, the list stays empty, but the log path is still shown.
			if (Translator.Result != null)
			{
				this.lstErrors.Items.AddRange( Translator.Result.HighLevelErrors );
			}
			this.txtLog.Text = Translator.LogFileFullPath;
		}
		#endregion

	}
}

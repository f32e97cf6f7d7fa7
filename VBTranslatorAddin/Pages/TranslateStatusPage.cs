/*
 * Runs the translation and shows its progress. When the wizard shows this page, the ShowStep
 * handler disables Cancel, subscribes to the translator's progress event and calls Process on the
 * UI thread. Each progress report moves the bar, updates the percent text and turns the current
 * step's label from grey to the normal text colour. Pumping messages during a report lets the page
 * repaint while Process is still running. After Process returns, the log is written and the wizard
 * moves to AllDonePage or ProblemPage, depending on the result. Exceptions are reported through
 * Connect.DisplayProblemReport and rethrown, and the wizard answers them by closing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using UtilityLibrary.WinControls;

namespace VBTranslatorAddin.Pages
{
	/// <summary>
	/// Summary description for TranslateStatusPage.
	/// </summary>
	internal class TranslateStatusPage : TranslateBasePage
	{
		#region Private member variables
	
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblCreateNewProject;
		private System.Windows.Forms.Label lblTranslateToXML;
		private System.Windows.Forms.Label lblAnalyzeXML;
		private System.Windows.Forms.Label lblCreateCode;
		private System.Windows.Forms.Label lblAddFilesToProject;
		private System.Windows.Forms.Label lblPercentComplete;
		/// <summary>
		/// This hidden label only marks where the progress bar goes; the constructor copies its
		/// bounds.
		/// </summary>
		private System.Windows.Forms.Label lblProgressBarPlaceholder;
		// custom progress bar
		private ProgressBarEx progressBarEx;
		#endregion

		#region Construction and Initialization
		public TranslateStatusPage(VBToCSTranslator translator)
			: base( translator )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// match the color fo the progress bar to the colot of the labels
			Color clr = Color.DarkBlue;
			
			// create the progress bar
			this.progressBarEx = new ProgressBarEx( clr );
			// The bar takes the placeholder's location and size, so moving the placeholder in the
			// designer moves the bar.
			this.progressBarEx.Location = lblProgressBarPlaceholder.Location;
			this.progressBarEx.Name = "progressBarEx";
			this.progressBarEx.Size = lblProgressBarPlaceholder.Size;
			this.progressBarEx.TabIndex = 0;
			this.progressBarEx.TabStop = false;
			this.progressBarEx.Value = 0;
			this.progressBarEx.Smooth = true;
			this.progressBarEx.Enable3DBorder = true;
			this.progressBarEx.Border3D = System.Windows.Forms.Border3DStyle.Sunken;
			this.Controls.AddRange( new System.Windows.Forms.Control[] { this.progressBarEx });
			this.lblPercentComplete.ForeColor = clr;	// needs to match for progress bar color
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblCreateNewProject = new System.Windows.Forms.Label();
			this.lblTranslateToXML = new System.Windows.Forms.Label();
			this.lblAnalyzeXML = new System.Windows.Forms.Label();
			this.lblCreateCode = new System.Windows.Forms.Label();
			this.lblAddFilesToProject = new System.Windows.Forms.Label();
			this.lblPercentComplete = new System.Windows.Forms.Label();
			this.lblProgressBarPlaceholder = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// Description
			// 
			this.Description.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			this.Description.Font = new System.Drawing.Font( "Comic Sans MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)) );
			this.Description.Name = "Description";
			this.Description.Size = new System.Drawing.Size( 456, 16 );
			this.Description.Text = "This Wizard is translating your Visual Basic .Net project now:";
			// 
			// lblCreateNewProject
			// 
			this.lblCreateNewProject.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lblCreateNewProject.Location = new System.Drawing.Point( 8, 96 );
			this.lblCreateNewProject.Name = "lblCreateNewProject";
			this.lblCreateNewProject.Size = new System.Drawing.Size( 448, 16 );
			this.lblCreateNewProject.TabIndex = 2;
			this.lblCreateNewProject.Text = "Step 1: Create new C# project";
			// 
			// lblTranslateToXML
			// 
			this.lblTranslateToXML.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lblTranslateToXML.Location = new System.Drawing.Point( 8, 120 );
			this.lblTranslateToXML.Name = "lblTranslateToXML";
			this.lblTranslateToXML.Size = new System.Drawing.Size( 448, 16 );
			this.lblTranslateToXML.TabIndex = 3;
			this.lblTranslateToXML.Text = "Step 2: Translate Visual Basic .NET code to XML";
			// 
			// lblAnalyzeXML
			// 
			this.lblAnalyzeXML.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lblAnalyzeXML.Location = new System.Drawing.Point( 8, 144 );
			this.lblAnalyzeXML.Name = "lblAnalyzeXML";
			this.lblAnalyzeXML.Size = new System.Drawing.Size( 448, 16 );
			this.lblAnalyzeXML.TabIndex = 4;
			this.lblAnalyzeXML.Text = "Step 3: Analyze XML";
			// 
			// lblCreateCode
			// 
			this.lblCreateCode.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lblCreateCode.Location = new System.Drawing.Point( 8, 168 );
			this.lblCreateCode.Name = "lblCreateCode";
			this.lblCreateCode.Size = new System.Drawing.Size( 448, 16 );
			this.lblCreateCode.TabIndex = 5;
			this.lblCreateCode.Text = "Step 4: Create C# code";
			// 
			// lblAddFilesToProject
			// 
			this.lblAddFilesToProject.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lblAddFilesToProject.Location = new System.Drawing.Point( 8, 192 );
			this.lblAddFilesToProject.Name = "lblAddFilesToProject";
			this.lblAddFilesToProject.Size = new System.Drawing.Size( 448, 16 );
			this.lblAddFilesToProject.TabIndex = 6;
			this.lblAddFilesToProject.Text = "Step 5: Add files to C# project";
			// 
			// lblPercentComplete
			// 
			this.lblPercentComplete.Location = new System.Drawing.Point( 8, 56 );
			this.lblPercentComplete.Name = "lblPercentComplete";
			this.lblPercentComplete.Size = new System.Drawing.Size( 456, 16 );
			this.lblPercentComplete.TabIndex = 7;
			this.lblPercentComplete.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblProgressBarPlaceholder
			// 
			this.lblProgressBarPlaceholder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblProgressBarPlaceholder.Location = new System.Drawing.Point( 8, 40 );
			this.lblProgressBarPlaceholder.Name = "lblProgressBarPlaceholder";
			this.lblProgressBarPlaceholder.Size = new System.Drawing.Size( 456, 16 );
			this.lblProgressBarPlaceholder.TabIndex = 8;
			this.lblProgressBarPlaceholder.Text = "[lblProgressBarPlaceholder]";
			this.lblProgressBarPlaceholder.Visible = false;
			// 
			// TranslateStatusPage
			// 
			this.Controls.Add( this.lblProgressBarPlaceholder );
			this.Controls.Add( this.lblPercentComplete );
			this.Controls.Add( this.lblAddFilesToProject );
			this.Controls.Add( this.lblCreateCode );
			this.Controls.Add( this.lblAnalyzeXML );
			this.Controls.Add( this.lblTranslateToXML );
			this.Controls.Add( this.lblCreateNewProject );
			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			this.Font = new System.Drawing.Font( "Comic Sans MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)) );
			this.Name = "TranslateStatusPage";
			this.StepTitle = "Translation Status";
			this.ShowStep += new System.EventHandler( this.TranslateStatusPage_ShowStep );
			this.Controls.SetChildIndex( this.lblCreateNewProject, 0 );
			this.Controls.SetChildIndex( this.Description, 0 );
			this.Controls.SetChildIndex( this.lblTranslateToXML, 0 );
			this.Controls.SetChildIndex( this.lblAnalyzeXML, 0 );
			this.Controls.SetChildIndex( this.lblCreateCode, 0 );
			this.Controls.SetChildIndex( this.lblAddFilesToProject, 0 );
			this.Controls.SetChildIndex( this.lblPercentComplete, 0 );
			this.Controls.SetChildIndex( this.lblProgressBarPlaceholder, 0 );
			this.ResumeLayout( false );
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

		public void Translator_OnProcessStatusChange( object translator, ProcessStatusEventArgs processStatusEventArgs )
		{
			try
			{
				// The percent is used unchanged for the bar and the text; for example, 40 shows
				// "40% Complete".
				this.progressBarEx.Value = processStatusEventArgs.percentComplete;
				this.lblPercentComplete.Text = string.Format( "{0}% Complete", processStatusEventArgs.percentComplete );

				// Stays null for Done, so that report changes no label.
				Label label = null;

				// make sure everything on the screen is kosher
				switch( processStatusEventArgs.statusDetail )
				{
					case ProcessStatusEventArgs.StatusDetail.CreatingNewProject:
						label = this.lblCreateNewProject;
						break;
					case ProcessStatusEventArgs.StatusDetail.ConvertingToXML:
					{
						label = this.lblTranslateToXML;
					}
						break;
					case ProcessStatusEventArgs.StatusDetail.AnalyzingXML:
						label = this.lblAnalyzeXML;
						break;	
					case ProcessStatusEventArgs.StatusDetail.WritingCode:
						label = this.lblCreateCode;
						break;
					case ProcessStatusEventArgs.StatusDetail.AddingCodeToProject:
						label = this.lblAddFilesToProject;
						break;
					case ProcessStatusEventArgs.StatusDetail.Done:
						break;
				}

				// Labels only ever turn to ControlText and never go back to grey, so earlier steps
				// stay highlighted along with the current one.
				if ( label != null )
				{
					// highlight label to indicate current step
					label.ForeColor = Color.FromKnownColor( KnownColor.ControlText );
				}

				// Process runs on the UI thread, so the page is painted now and pending messages
				// are handled here; without this the page would not update until the translation
				// ends.
				Refresh();
				Application.DoEvents();
				// Set again after DoEvents so the wait cursor stays for the rest of the run.
				Cursor.Current = Cursors.WaitCursor;
			}
			catch ( Exception exc )
			{
				Connect.DisplayProblemReport( exc.ToString() );
				throw exc;
			}
		}
		#endregion

		public override System.Object InitializeLifetimeService()
		{
			// By returning null, the object will have infinite lifetime
			return null;
		}

		private void TranslateStatusPage_ShowStep(object sender, System.EventArgs e)
		{
			
			try
			{
				Refresh();

				Cursor.Current = Cursors.WaitCursor;
				this.Wizard.CancelEnabled = false;
				
				// kick off the translation process, sending in the update and detail pct's				
				ProcessStatusChangeHandler processHandler = new ProcessStatusChangeHandler( Translator_OnProcessStatusChange);
				// Subscribed only around Process and removed right after, so no later translation
				// reports to this page.
				Translator.OnProcessStatusChange += processHandler;
				// Process runs synchronously; progress reports arrive through the handler during
				// this call.
				Translator.Process();
				Translator.OnProcessStatusChange -= processHandler;
				
				// write the errors (if any) to the log files on disk
				Translator.WriteLogFile();
				this.Wizard.Text = Connect.WizardTitle;
				Cursor.Current = Cursors.Default;

				// make sure nothing bad happened
				if ( (Translator.Result != null) && !this.Translator.Result.HasHighLevelErrors() )
				{
					// Reached only when Result exists and has no high-level errors; a null Result
					// or high-level errors lead to ProblemPage.
					this.Wizard.SetCurrentStep( "AllDonePage" );
				}
				else
				{
					this.Wizard.SetCurrentStep( "ProblemPage" );
				}

			}
			catch( Exception exc )
			{
				// A new delegate for the same method and target removes the earlier subscription,
				// so the handler is unhooked even when Process throws.
				Translator.OnProcessStatusChange -= new ProcessStatusChangeHandler( Translator_OnProcessStatusChange );
				Cursor.Current = Cursors.Default;
				Connect.DisplayProblemReport( exc.ToString() );
				throw exc;
			}
			finally
			{
				// Runs on both paths, so the default cursor always comes back when the handler is
				// left.
				Cursor.Current = Cursors.Default;
			}	// finally( )

		}	// TranslateStatusPage_ShowStep( )
	}

}

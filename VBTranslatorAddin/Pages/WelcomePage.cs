/*
 * The first wizard page, showing fixed text about the translation; NextStep is set at design time,
 * so Next is enabled. When the user presses Next, the CloseStep handler asks the translator's
 * security manager whether translating is allowed and points NextStep at ProjectPage or
 * TrialExpiredPage. The wizard reads NextStep only after the handlers have run, so the choice
 * takes effect on that same click.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VBTranslatorAddin.Pages
{
	/// <summary>
	/// The first page: what the wizard does. Next leads to ProjectPage, or to TrialExpiredPage
	/// when the trial does not allow translating.
	/// </summary>
	internal class WelcomePage : TranslateBasePage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;

		public WelcomePage(VBToCSTranslator translator)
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
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// Description
			// 
			this.Description.Font = new System.Drawing.Font( "Comic Sans MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)) );
			this.Description.Name = "Description";
			this.Description.Size = new System.Drawing.Size( 456, 16 );
			this.Description.Text = "Welcome to the C-Sharpener For VB Wizard!";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point( 8, 40 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 456, 48 );
			this.label1.TabIndex = 2;
			this.label1.Text = "This wizard translates a Visual Basic .NET project of your solution into a new C#" +
				" project. Your Visual Basic .NET project is not changed.";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point( 8, 96 );
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size( 456, 64 );
			this.label2.TabIndex = 3;
			this.label2.Text = "When it is done, the new project holds a C# file for every Visual Basic file, and" +
				" beside it a log and a report of the places that need your attention (marked TRA" +
				"NSERROR and TRANSWARNING in the code).";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point( 8, 168 );
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size( 456, 16 );
			this.label3.TabIndex = 4;
			this.label3.Text = "Click Next to continue.";
			// 
			// WelcomePage
			// 
			this.Controls.Add( this.label3 );
			this.Controls.Add( this.label2 );
			this.Controls.Add( this.label1 );
			this.Font = new System.Drawing.Font( "Comic Sans MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)) );
			this.Name = "WelcomePage";
			this.NextStep = "ProjectPage";
			this.StepTitle = "Welcome to C-Sharpener For VB";
			this.CloseStep += new System.ComponentModel.CancelEventHandler( this.WelcomePage_CloseStep );
			this.Controls.SetChildIndex( this.Description, 0 );
			this.Controls.SetChildIndex( this.label1, 0 );
			this.Controls.SetChildIndex( this.label2, 0 );
			this.Controls.SetChildIndex( this.label3, 0 );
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

		/// <summary>
		/// This never sets Cancel, so Next always moves on; it runs on every Next press, so the
		/// check is made again each time the page is left.
		/// </summary>
		private void WelcomePage_CloseStep(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// an expired trial or prerelease goes no further
			if (Translator.SecurityManager.IsAuthorized())
			{
				this.NextStep = "ProjectPage";
			}
			else
			{
				this.NextStep = "TrialExpiredPage";
			}
		}
		#endregion

	}
}

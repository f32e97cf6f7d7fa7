/*
 * Shows the wizard step reached when a project is larger than the trial allows. The constructor
 * first builds the designer layout. It then puts the live support address into the email link and
 * swaps the "[LOC]" placeholder in Description for Connect.AppSecurityManager.MaxLOC. The page is
 * marked finished and steps back to "ProjectPage", and both links hand off to TechSupport.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VBTranslatorAddin.Pages
{
	/// <summary>
	/// Summary description for TooManyLocPage.
	/// </summary>
	internal class TooManyLocPage : TranslateBasePage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.LinkLabel linkEmailSupport;
		private System.Windows.Forms.LinkLabel linkBuyNow;
		private System.Windows.Forms.Label label2;

		public TooManyLocPage(VBToCSTranslator translator)
			: base( translator )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.linkEmailSupport.Text = Connect.SupportEmailAddress;
			// This must run after InitializeComponent, because that is where the placeholder text
			// is set; with a MaxLOC of 500 the text reads "exceeds 500 lines of code".
			Description.Text = Description.Text.Replace( "[LOC]", Connect.AppSecurityManager.MaxLOC.ToString() );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.linkEmailSupport = new System.Windows.Forms.LinkLabel();
			this.linkBuyNow = new System.Windows.Forms.LinkLabel();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// Description
			// 
			this.Description.Font = new System.Drawing.Font( "Comic Sans MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)) );
			this.Description.Name = "Description";
			this.Description.Size = new System.Drawing.Size(456, 56);
			this.Description.Text = "We're sorry but the project you are trying to convert exceeds [LOC] lines of code" +
				", the maximum allowed in the trial version. You can either try a smaller project" +
				" or purchase the full version.";
			// 
			// linkEmailSupport
			// 
			this.linkEmailSupport.Location = new System.Drawing.Point(8, 168);
			this.linkEmailSupport.Name = "linkEmailSupport";
			this.linkEmailSupport.Size = new System.Drawing.Size(448, 23);
			this.linkEmailSupport.TabIndex = 5;
			this.linkEmailSupport.TabStop = true;
			this.linkEmailSupport.Text = "[EmailSupportAddress]";
			this.linkEmailSupport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.linkEmailSupport_LinkClicked );
			// 
			// linkBuyNow
			// 
			this.linkBuyNow.Font = new System.Drawing.Font( "Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)) );
			this.linkBuyNow.Location = new System.Drawing.Point( 8, 72 );
			this.linkBuyNow.Name = "linkBuyNow";
			this.linkBuyNow.Size = new System.Drawing.Size( 448, 23 );
			this.linkBuyNow.TabIndex = 7;
			this.linkBuyNow.TabStop = true;
			this.linkBuyNow.Text = "Click here to buy now!";
			this.linkBuyNow.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.linkBuyNow_LinkClicked );
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point( 8, 104 );
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size( 456, 50 );
			this.label2.TabIndex = 8;
			this.label2.Text = "Also, we have tried very hard to produce a quality product. We appreciate any feed" +
				"back that you have whether you buy the product or not. You can reach us via email" +
				":";
			// 
			// TooManyLocPage
			// 
			this.Controls.Add( this.label2 );
			this.Controls.Add( this.linkBuyNow );
			this.Controls.Add( this.linkEmailSupport );
			this.Font = new System.Drawing.Font( "Comic Sans MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)) );
			this.IsFinished = true;
			this.Name = "TooManyLocPage";
			this.NextStep = "FINISHED";
			this.PreviousStep = "ProjectPage";
			this.StepTitle = "LOC exceeded";
			this.Controls.SetChildIndex( this.Description, 0 );
			this.Controls.SetChildIndex( this.linkEmailSupport, 0 );
			this.Controls.SetChildIndex( this.linkBuyNow, 0 );
			this.Controls.SetChildIndex( this.label2, 0 );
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


		private void linkBuyNow_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			TechSupport.DisplayBuyNow();
		}

		private void linkEmailSupport_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			TechSupport.DisplaySupportEmail();		
		}
		#endregion

	}
}

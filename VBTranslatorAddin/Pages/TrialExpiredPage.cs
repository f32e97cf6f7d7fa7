/*
 * Shows the final wizard step when the trial has expired. After InitializeComponent lays out the
 * controls, the constructor puts the live support address into the email link. For prerelease
 * builds it also replaces the expiry message in Description. The page is marked finished and steps
 * back to "WelcomePage", and both links hand off to TechSupport.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VBTranslatorAddin.Pages
{
	/// <summary>
	/// Summary description for TrialExpiredPage.
	/// </summary>
	internal class TrialExpiredPage : TranslateBasePage
	{
		private System.Windows.Forms.Label label1;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.LinkLabel linkEmailSupport;
		private System.Windows.Forms.LinkLabel linkBuyNow;
		/// <summary>
		/// Stays hidden; its text only serves as the prerelease message that the constructor copies
		/// into Description.
		/// </summary>
		private System.Windows.Forms.Label lblPrerelease;
		private System.Windows.Forms.Label label2;

		public TrialExpiredPage( VBToCSTranslator translator)
			: base( translator )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.linkEmailSupport.Text= Connect.SupportEmailAddress;

            // When Connect.Prerelease is false, the designer's trial-expired text is kept.
            if (Connect.Prerelease)
            {
                this.Description.Text = lblPrerelease.Text;
            }

		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.linkEmailSupport = new System.Windows.Forms.LinkLabel();
			this.linkBuyNow = new System.Windows.Forms.LinkLabel();
			this.label2 = new System.Windows.Forms.Label();
			this.lblPrerelease = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// Description
			// 
			this.Description.Font = new System.Drawing.Font( "Comic Sans MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)) );
			this.Description.Size = new System.Drawing.Size(456, 16);
			this.Description.Text = "We're sorry, but your trial period has expired.";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(456, 32);
			this.label1.TabIndex = 2;
			this.label1.Text = "We hope that you enjoyed trying C-Sharpner For VB. Of course, we also hope that y" +
				"ou decide to buy it :)";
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
			// lblPrerelease
			// 
			this.lblPrerelease.Location = new System.Drawing.Point( 8, 200 );
			this.lblPrerelease.Name = "lblPrerelease";
			this.lblPrerelease.Size = new System.Drawing.Size( 448, 23 );
			this.lblPrerelease.TabIndex = 9;
			this.lblPrerelease.Text = "We\'re sorry, but this prelease version is obsolete.";
			this.lblPrerelease.Visible = false;
			// 
			// TrialExpiredPage
			// 
			this.Controls.AddRange( new System.Windows.Forms.Control[] {
																		   this.lblPrerelease,
																		   this.label2,
																		   this.linkBuyNow,
																		   this.linkEmailSupport,
																		   this.Description,
																		   this.label1} );
			this.Font = new System.Drawing.Font( "Comic Sans MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)) );
			this.IsFinished = true;
			this.Name = "TrialExpiredPage";
			this.NextStep = "FINISHED";
			this.PreviousStep = "WelcomePage";
			this.StepTitle = "Welcome to C-Sharpener For VB";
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

/*
 * Shows the details of an unrecoverable error in a fixed-size dialog. The constructor builds the
 * controls and then fills in the product name, the support address and the given details text.
 * Clicking the address link calls TechSupport.DisplaySupportEmail. OK is both the accept and the
 * cancel button, so OK, Enter and Escape all close the dialog with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VBTranslatorAddin.Dialogs.ProblemReports
{
	/// <summary>
	/// Reports an unrecoverable error: the technical details and how to reach support.
	/// </summary>
	public class ProblemReportUnrecoverable : System.Windows.Forms.Form
	{
		#region Private member variables

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label lblSorry;
		private System.Windows.Forms.Label lblEmail;
		private System.Windows.Forms.LinkLabel linkEmailSupport;
		private System.Windows.Forms.Label lblDetails;
		private System.Windows.Forms.TextBox txtDetails;
		private System.Windows.Forms.Button btnOK;

		#endregion

		#region Construction and Initialization

		public ProblemReportUnrecoverable(string technicalDetails)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.Text = Connect.ProductName;
			// The designer text carries a "[Product]" placeholder that is replaced here, after
			// InitializeComponent has set it; if the placeholder is missing, Replace leaves the
			// text as it was.
			this.lblSorry.Text = this.lblSorry.Text.Replace("[Product]", Connect.ProductName);
			this.linkEmailSupport.Text = Connect.SupportEmailAddress;
			// The box is read-only, multiline and unwrapped, so long lines scroll sideways instead
			// of breaking.
			this.txtDetails.Text = technicalDetails;
		}

		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblSorry = new System.Windows.Forms.Label();
			this.lblEmail = new System.Windows.Forms.Label();
			this.linkEmailSupport = new System.Windows.Forms.LinkLabel();
			this.lblDetails = new System.Windows.Forms.Label();
			this.txtDetails = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblSorry
			// 
			this.lblSorry.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblSorry.Location = new System.Drawing.Point(8, 8);
			this.lblSorry.Name = "lblSorry";
			this.lblSorry.Size = new System.Drawing.Size(456, 40);
			this.lblSorry.TabIndex = 0;
			this.lblSorry.Text = "We're sorry! There was an unrecoverable error in '[Product]'.";
			// 
			// lblEmail
			// 
			this.lblEmail.Location = new System.Drawing.Point(8, 56);
			this.lblEmail.Name = "lblEmail";
			this.lblEmail.Size = new System.Drawing.Size(456, 32);
			this.lblEmail.TabIndex = 1;
			this.lblEmail.Text = "Please email the technical details below to technical support so that we can fix" +
				" the problem:";
			// 
			// linkEmailSupport
			// 
			this.linkEmailSupport.Location = new System.Drawing.Point(8, 88);
			this.linkEmailSupport.Name = "linkEmailSupport";
			this.linkEmailSupport.Size = new System.Drawing.Size(456, 23);
			this.linkEmailSupport.TabIndex = 2;
			this.linkEmailSupport.TabStop = true;
			this.linkEmailSupport.Text = "[EmailSupportAddress]";
			this.linkEmailSupport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkEmailSupport_LinkClicked);
			// 
			// lblDetails
			// 
			this.lblDetails.Location = new System.Drawing.Point(8, 120);
			this.lblDetails.Name = "lblDetails";
			this.lblDetails.Size = new System.Drawing.Size(456, 16);
			this.lblDetails.TabIndex = 3;
			this.lblDetails.Text = "Technical details:";
			// 
			// txtDetails
			// 
			this.txtDetails.Location = new System.Drawing.Point(8, 136);
			this.txtDetails.Multiline = true;
			this.txtDetails.Name = "txtDetails";
			this.txtDetails.ReadOnly = true;
			this.txtDetails.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtDetails.Size = new System.Drawing.Size(456, 160);
			this.txtDetails.TabIndex = 4;
			this.txtDetails.WordWrap = false;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(389, 304);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			// 
			// ProblemReportUnrecoverable
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(472, 335);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtDetails);
			this.Controls.Add(this.lblDetails);
			this.Controls.Add(this.linkEmailSupport);
			this.Controls.Add(this.lblEmail);
			this.Controls.Add(this.lblSorry);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProblemReportUnrecoverable";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Clean up
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Events

		private void linkEmailSupport_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			TechSupport.DisplaySupportEmail();
		}

		#endregion
	}
}

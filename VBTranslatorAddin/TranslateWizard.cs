/*
 * Modal dialog that holds all wizard pages in one panel and shows one at a time. The constructor
 * builds a single translator with the application's security manager and new options, creates
 * every page with it, and adds the pages hidden. Pages are found later by their Name. On load the
 * dialog shows WelcomePage. Next first lets the current page's CloseStep handlers veto or
 * redirect, then either closes with OK on "FINISHED" or moves to the page named in NextStep; Back
 * moves to PreviousStep. SetCurrentStep swaps visibility and copies the title and button states
 * before raising ShowStep, so a page can move the wizard on by itself. Any exception during a move
 * closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VBTranslatorAddin.Pages;

namespace VBTranslatorAddin
{
	/// <summary>
	/// The wizard that translates a VB project of the solution: it holds the pages (steps) and moves
	/// between them by their NextStep/PreviousStep names. The flow is WelcomePage, TrialExpiredPage
	/// when the trial does not allow translating, ProjectPage, TooManyLocPage when the project is over
	/// the trial limit, TranslateStatusPage, then AllDonePage or ProblemPage.
	/// </summary>
	public class TranslateWizard : System.Windows.Forms.Form
	{
		#region Private member variables

		/// <summary>
		/// The NextStep that closes the wizard.
		/// </summary>
		private const string FinishedStep = "FINISHED";
		/// <summary>
		/// The Name of the page shown when the form loads.
		/// </summary>
		private const string FirstStep = "WelcomePage";

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Panel pnlHeader;
		private System.Windows.Forms.Label lblStepTitle;
		private System.Windows.Forms.Label lblTopLine;
		private System.Windows.Forms.Panel pnlPages;
		private System.Windows.Forms.Label lblBottomLine;
		private System.Windows.Forms.Button btnBack;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.Button btnCancel;

		private VBToCSTranslator translator;
		/// <summary>
		/// Null until the first SetCurrentStep; UpdateButtons and the button handlers rely on
		/// OnLoad having set it.
		/// </summary>
		private TranslateBasePage currentPage = null;

		#endregion

		#region Construction and Initialization

		public TranslateWizard(EnvDTE.Projects projects)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The same security manager that WelcomePage queries through the translator.
			this.translator = new VBToCSTranslator(Connect.AppSecurityManager);
			this.translator.Options = new Options();

			// Pages are looked up by their Name, so the order here only sets their order in the
			// panel; each Name must match the step strings the pages use.
			AddPage(new WelcomePage(translator));
			AddPage(new TrialExpiredPage(translator));
			AddPage(new ProjectPage(translator, projects));
			AddPage(new TooManyLocPage(translator));
			AddPage(new TranslateStatusPage(translator));
			AddPage(new AllDonePage(translator));
			AddPage(new ProblemPage(translator));
		}

		private void AddPage(TranslateBasePage page)
		{
			page.Location = new System.Drawing.Point(0, 0);
			// Every page starts hidden; SetCurrentStep makes one visible at a time.
			page.Visible = false;
			this.pnlPages.Controls.Add(page);
		}

		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.pnlHeader = new System.Windows.Forms.Panel();
			this.lblStepTitle = new System.Windows.Forms.Label();
			this.lblTopLine = new System.Windows.Forms.Label();
			this.pnlPages = new System.Windows.Forms.Panel();
			this.lblBottomLine = new System.Windows.Forms.Label();
			this.btnBack = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.pnlHeader.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlHeader
			// 
			this.pnlHeader.BackColor = System.Drawing.SystemColors.Window;
			this.pnlHeader.Controls.Add(this.lblStepTitle);
			this.pnlHeader.Location = new System.Drawing.Point(0, 0);
			this.pnlHeader.Name = "pnlHeader";
			this.pnlHeader.Size = new System.Drawing.Size(472, 48);
			this.pnlHeader.TabIndex = 0;
			// 
			// lblStepTitle
			// 
			this.lblStepTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblStepTitle.Location = new System.Drawing.Point(8, 12);
			this.lblStepTitle.Name = "lblStepTitle";
			this.lblStepTitle.Size = new System.Drawing.Size(456, 24);
			this.lblStepTitle.TabIndex = 0;
			// 
			// lblTopLine
			// 
			this.lblTopLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblTopLine.Location = new System.Drawing.Point(0, 48);
			this.lblTopLine.Name = "lblTopLine";
			this.lblTopLine.Size = new System.Drawing.Size(472, 2);
			this.lblTopLine.TabIndex = 1;
			// 
			// pnlPages
			// 
			this.pnlPages.Location = new System.Drawing.Point(0, 56);
			this.pnlPages.Name = "pnlPages";
			this.pnlPages.Size = new System.Drawing.Size(472, 240);
			this.pnlPages.TabIndex = 2;
			// 
			// lblBottomLine
			// 
			this.lblBottomLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblBottomLine.Location = new System.Drawing.Point(0, 300);
			this.lblBottomLine.Name = "lblBottomLine";
			this.lblBottomLine.Size = new System.Drawing.Size(472, 2);
			this.lblBottomLine.TabIndex = 3;
			// 
			// btnBack
			// 
			this.btnBack.Location = new System.Drawing.Point(224, 310);
			this.btnBack.Name = "btnBack";
			this.btnBack.Size = new System.Drawing.Size(75, 23);
			this.btnBack.TabIndex = 4;
			this.btnBack.Text = "< &Back";
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// btnNext
			// 
			this.btnNext.Location = new System.Drawing.Point(299, 310);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(75, 23);
			this.btnNext.TabIndex = 5;
			this.btnNext.Text = "&Next >";
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(389, 310);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Cancel";
			// 
			// TranslateWizard
			// 
			this.AcceptButton = this.btnNext;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(472, 343);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnNext);
			this.Controls.Add(this.btnBack);
			this.Controls.Add(this.lblBottomLine);
			this.Controls.Add(this.pnlPages);
			this.Controls.Add(this.lblTopLine);
			this.Controls.Add(this.pnlHeader);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TranslateWizard";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.pnlHeader.ResumeLayout(false);
			this.ResumeLayout(false);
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

		#region Steps

		/// <summary>
		/// Enables or disables the Cancel button (disabled while translating).
		/// </summary>
		public bool CancelEnabled
		{
			set { this.btnCancel.Enabled = value; }
		}

		/// <summary>
		/// Shows the page whose Name is stepName and raises its ShowStep.
		/// </summary>
		public void SetCurrentStep(string stepName)
		{
			TranslateBasePage page = null;
			// There is no break, so if two pages had the same Name, the last one in the panel
			// would be chosen.
			foreach (Control control in this.pnlPages.Controls)
			{
				if (control.Name == stepName && control is TranslateBasePage)
				{
					page = (TranslateBasePage)control;
				}
			}
			if (page == null)
			{
				// Unknown names throw, including an empty name; MoveTo catches this and closes the
				// wizard.
				throw new ArgumentException("Unknown wizard step (" + stepName + ").", "stepName");
			}

			if (this.currentPage != null)
			{
				this.currentPage.Visible = false;
			}
			this.currentPage = page;
			this.lblStepTitle.Text = page.StepTitle;
			page.Visible = true;
			// Title and buttons are set before ShowStep is raised; a handler that calls
			// SetCurrentStep again, as the status page does, replaces them with those of the new
			// page.
			UpdateButtons();

			// a page may move on to another step from here (TranslateStatusPage does)
			page.OnShowStep();
		}

		private void UpdateButtons()
		{
			// Back is enabled only for a non-empty PreviousStep and Next only for a non-empty
			// NextStep; the text of Next follows IsFinished.
			this.btnBack.Enabled = (this.currentPage.PreviousStep != null && this.currentPage.PreviousStep.Length > 0);
			this.btnNext.Text = this.currentPage.IsFinished ? "&Finish" : "&Next >";
			this.btnNext.Enabled = (this.currentPage.NextStep != null && this.currentPage.NextStep.Length > 0);
		}

		#endregion

		#region Events

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Called after base.OnLoad, so Load handlers run before the first page is shown.
			MoveTo(FirstStep);
		}

		private void btnNext_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The handlers run first, so a CloseStep handler that changes NextStep (as
				// WelcomePage does) decides where this click leads.
				if (this.currentPage.OnCloseStep())
				{
					if (this.currentPage.NextStep == FinishedStep)
					{
						// OK tells the caller of ShowDialog that the wizard ran to its end, unlike
						// the Cancel result of btnCancel.
						this.DialogResult = DialogResult.OK;
						this.Close();
					}
					else
					{
						// For TranslateStatusPage this call returns only after the whole
						// translation and the move to the result page.
						MoveTo(this.currentPage.NextStep);
					}
				}
			}
			catch (Exception)
			{
				// the page has reported the problem already
				this.Close();
			}
		}

		private void btnBack_Click(object sender, System.EventArgs e)
		{
			// Only reachable with a non-empty PreviousStep, because UpdateButtons disables Back
			// otherwise.
			MoveTo(this.currentPage.PreviousStep);
		}

		/// <summary>
		/// SetCurrentStep; a page that fails has reported the problem, and the wizard ends.
		/// </summary>
		private void MoveTo(string stepName)
		{
			try
			{
				// Exceptions from the page's ShowStep handlers also arrive here, because
				// SetCurrentStep raises that event.
				SetCurrentStep(stepName);
			}
			catch (Exception)
			{
				this.Close();
			}
		}

		#endregion
	}
}

/*
 * Base control for every wizard step. Each page carries its title, the names of the pages that
 * Back and Next lead to, and whether Next reads Finish. The wizard reads these properties to move
 * between pages. It calls OnShowStep after it makes a page visible, and OnCloseStep before it
 * leaves the page with Next. Subclasses subscribe to ShowStep and CloseStep to do their work or to
 * change NextStep. The translator passed to the constructor is the one object that all pages of a
 * wizard share.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VBTranslatorAddin.Pages
{
	/// <summary>
	/// A step of the TranslateWizard: its heading (Description), its title, and the names
	/// of the steps before and after it. "FINISHED" as NextStep closes the wizard.
	/// </summary>
	internal class TranslateBasePage : System.Windows.Forms.UserControl
	{
		#region Private member variables

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// The heading of the page.
		/// </summary>
		protected System.Windows.Forms.Label Description;

		/// <summary>
		/// The translator handed in by the wizard; it is null when the page is built with the
		/// parameterless constructor.
		/// </summary>
		private VBToCSTranslator translator;
		/// <summary>
		/// Empty by default, and the wizard disables Next for an empty NextStep, so a subclass must
		/// set a step name to allow going on.
		/// </summary>
		private string nextStep = "";
		/// <summary>
		/// Empty by default, which leaves the wizard's Back button disabled on this page.
		/// </summary>
		private string previousStep = "";
		private string stepTitle = "";
		private bool isFinished = false;

		#endregion

		#region Events

		/// <summary>
		/// Raised when the wizard shows this page.
		/// </summary>
		public event EventHandler ShowStep;

		/// <summary>
		/// Raised when the user moves on from this page with Next or Finish; setting Cancel keeps the page.
		/// </summary>
		public event CancelEventHandler CloseStep;

		#endregion

		#region Construction and Initialization

		public TranslateBasePage()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public TranslateBasePage(VBToCSTranslator translator)
			: this()
		{
			this.translator = translator;
		}

		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.Description = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// Description
			// 
			this.Description.Location = new System.Drawing.Point(8, 8);
			this.Description.Name = "Description";
			this.Description.Size = new System.Drawing.Size(456, 16);
			this.Description.TabIndex = 1;
			this.Description.Text = "[Description]";
			// 
			// TranslateBasePage
			// 
			this.Controls.Add(this.Description);
			this.Name = "TranslateBasePage";
			this.Size = new System.Drawing.Size(472, 240);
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

		#region Properties

		/// <summary>
		/// The page is the last one: the wizard offers Finish instead of Next.
		/// </summary>
		public bool IsFinished
		{
			get { return isFinished; }
			set { isFinished = value; }
		}

		/// <summary>
		/// Name of the page that Next leads to, or "FINISHED".
		/// </summary>
		public string NextStep
		{
			get { return nextStep; }
			set { nextStep = value; }
		}

		/// <summary>
		/// Name of the page that Back leads to, or empty when there is no way back.
		/// </summary>
		public string PreviousStep
		{
			get { return previousStep; }
			set { previousStep = value; }
		}

		/// <summary>
		/// The title the wizard shows above the page.
		/// </summary>
		public string StepTitle
		{
			get { return stepTitle; }
			set { stepTitle = value; }
		}

		/// <summary>
		/// The wizard showing this page.
		/// </summary>
		public TranslateWizard Wizard
		{
			// FindForm walks up the parent chain to the containing form; this gives null before
			// the page is placed on a form, or when that form is not a TranslateWizard.
			get { return this.FindForm() as TranslateWizard; }
		}

		/// <summary>
		/// The translator the wizard drives.
		/// </summary>
		public VBToCSTranslator Translator
		{
			get { return translator; }
		}

		#endregion

		#region Raising events

		internal void OnShowStep()
		{
			if (ShowStep != null)
			{
				ShowStep(this, EventArgs.Empty);
			}
		}

		/// <returns>false when a handler keeps the page</returns>
		internal bool OnCloseStep()
		{
			// A fresh args object has Cancel false, so with no handlers subscribed the step always
			// closes.
			CancelEventArgs e = new CancelEventArgs();
			if (CloseStep != null)
			{
				// All handlers share the same args, so the Cancel value left by the last handler
				// decides.
				CloseStep(this, e);
			}
			// Inverted so that true means "go on": Cancel set to true by a handler gives false and
			// keeps the page.
			return !e.Cancel;
		}

		#endregion
	}
}

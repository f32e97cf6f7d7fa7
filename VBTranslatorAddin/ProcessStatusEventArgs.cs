/*
 * Progress report sent from the translator to its listeners: a percentage and the current step,
 * both fixed at construction. TranslateStatusPage maps each step to one of its labels and shows
 * the percentage on its bar.
 */
using System;

namespace VBTranslatorAddin
{
	/// <summary>
	/// Raised by the translator when its progress or its current step changes.
	/// </summary>
	public delegate void ProcessStatusChangeHandler(object translator, ProcessStatusEventArgs e);

	/// <summary>
	/// The progress of a translation: percent complete and the step it is in.
	/// </summary>
	[Serializable]
	public class ProcessStatusEventArgs : EventArgs
	{
		/// <summary>
		/// The steps of a translation, in the order they run (the translator's percent table follows it).
		/// </summary>
		public enum StatusDetail
		{
			CreatingNewProject,
			ConvertingToXML,
			AnalyzingXML,
			WritingCode,
			AddingCodeToProject,
			/// <summary>
			/// Done has no label on the status page; a report with it only updates the percentage.
			/// </summary>
			Done
		}

		/// <summary>
		/// The status page shows this value unchanged as a percent.
		/// </summary>
		public readonly int percentComplete;
		public readonly StatusDetail statusDetail;

		public ProcessStatusEventArgs(int percentComplete, StatusDetail statusDetail)
		{
			this.percentComplete = percentComplete;
			this.statusDetail = statusDetail;
		}
	}
}

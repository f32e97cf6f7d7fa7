/*
 * Holds run-wide results: settable summary statistics and processed-file counts. It also writes
 * the inherited high-level error strings and log entries as text or XML.
 */
using System;
using System.IO;
using System.CodeDom.Compiler;

namespace Common
{
	[Serializable()]
	public class TranslatorResult:Result
	{
		public Statistics SummaryStatistics
		{
			set
			{
				summaryStatistics = value;
			}

			get
			{
				return summaryStatistics;
			}
		}

		public int TotalFilesProcessed
		{
			set
			{
				totalFilesProcessed = value;
			}

			get
			{
				return totalFilesProcessed;
			}
		}

		public int TotalFilesWithSourceCodeProcessed
		{
			set
			{
				totalFilesWithSourceCodeProcessed = value;
			}

			get
			{
				return totalFilesWithSourceCodeProcessed;
			}
		}

		/// <summary>
		/// Starts at 0/0/0, so the property is never null unless a caller sets it to null.
		/// </summary>
		private Statistics summaryStatistics = new Statistics(0, 0, 0);

		private int totalFilesProcessed = 0;

		private int totalFilesWithSourceCodeProcessed = 0;

		public TranslatorResult()
		{}

		public override void Dump(TextWriter tw)
		{
			try {
				// High-level errors are written before the log entries, one per line.
				foreach (string highLevelError in highLevelErrors)
				{
					tw.WriteLine(highLevelError);
				}
				DumpLogEntries(tw);
			} catch (Exception){}
		}

		public override void DumpXML(IndentedTextWriter tw)
		{
			try {
				foreach (string highLevelError in highLevelErrors)
				{
					tw.WriteLine("<HighLevelError><![CDATA[" + highLevelError + "]]></HighLevelError>");
				}
				foreach (LogEntry info in LogEntries)
				{
					info.DumpXML(tw);
				}
			} catch (Exception){}
		}

		public bool HasHighLevelErrors()
		{
			return highLevelErrors.Count > 0;
		}

		public string[] HighLevelErrors
		{
			get
			{
				// Returns a fresh array, so changes to it do not reach the stored errors.
				string[] values = new string[highLevelErrors.Count];
				highLevelErrors.CopyTo(values);
				return values;
			}
		}
	}
}

/*
 * Collects per-file outcomes and temporary file paths for a processing run, and reports them as
 * text or XML. Callers record files through AddFileResult. The Dump methods then print each file,
 * followed by an "all files" line whose counts sum the per-file statistics. The Get methods return
 * filtered lists or totals. Most methods swallow exceptions silently; the query methods instead
 * log them through AddLogEntry and may then return null or a partial list.
 */
using System;
using System.Collections;
using System.IO;
using System.CodeDom.Compiler;

namespace Common
{
	public class IntermediateResult:Result
	{
		/// <summary>
		/// Holds FileResult objects in insertion order; every dump and query method walks them in
		/// that order.
		/// </summary>
		protected ArrayList FileResults;


		/// <summary>
		/// Holds plain path strings; GetAllTemporaryFiles hands out a copy rather than this list
		/// itself.
		/// </summary>
		protected ArrayList TemporaryFiles;


		public IntermediateResult()
		{
			try {
				FileResults = new ArrayList();
				TemporaryFiles = new ArrayList();
			} catch (Exception){}
		}

		public void AddFileResult(
			string inputFile, 
			string outputFile, 
			bool statusOK, 
			int locTotal, 
			int errorTotal, 
			int warningTotal)
		{
			try {
				FileResults.Add(
					new FileResult(
					inputFile, 
					outputFile, 
					statusOK,
					locTotal, 
					errorTotal, 
					warningTotal
					)
					);
			} catch (Exception){}
		}

		public void AddFileResult(
			string inputFile, 
			string outputFile, 
			bool statusOK)
		{
			try {
				FileResults.Add(
					new FileResult(
					inputFile, 
					outputFile, 
					statusOK
					)
					);
			} catch (Exception){}
		}


		public override void Dump(TextWriter tw)
		{
			try {
				DumpFileResults(tw);
				DumpLogEntries(tw);
			} catch (Exception){}
		}
		
    	public void AddTemporaryFile(string file)
		{
			try {
				TemporaryFiles.Add(file);
			} catch (Exception){}
		}
		
		public void DumpFileResults(TextWriter tw)
		{
			try {
				int locTotal = 0;
				int errorTotal = 0;
				int warningTotal = 0;
				foreach (FileResult fileResult in FileResults)
				{
					Statistics statistics = fileResult.Statistics;
					// A file whose Statistics is null is still dumped but adds nothing to the
					// totals.
					if (statistics != null)
					{
						locTotal += statistics.LocTotal;
						errorTotal += statistics.ErrorTotal;
						warningTotal += statistics.WarningTotal;
					}
					fileResult.Dump(tw);
				}
				// The summary is always marked as succeeded, whatever the files' status. For
				// example, files with 100/2/1 and 50/0/3 give an all-files line of 150/2/4.
				FileResult summary = 
					new FileResult(
					"all files", 
					"all files", 
					true, 
					locTotal, 
					errorTotal, 
					warningTotal);
				summary.Dump(tw);
			} catch (Exception){}
		}
		
		public void DumpFileResults(TextWriter tw, bool statusOK)
		{
			try {
				int locTotal = 0;
				int errorTotal = 0;
				int warningTotal = 0;
				foreach (FileResult fileResult in FileResults)
				{
					// Only files whose status equals the requested flag are dumped and summed, so
					// the summary covers that subset alone.
					if (statusOK == fileResult.StatusOK)
					{
						Statistics statistics = fileResult.Statistics;
						if (statistics != null)
						{
							locTotal += statistics.LocTotal;
							errorTotal += statistics.ErrorTotal;
							warningTotal += statistics.WarningTotal;
						}
						fileResult.Dump(tw);
					}
				}
				FileResult summary = 
					new FileResult(
					"all files", 
					"all files", 
					true, 
					locTotal, 
					errorTotal, 
					warningTotal);
				summary.Dump(tw);
			} catch (Exception){}
		}

		public override void DumpXML(IndentedTextWriter tw)
		{
			try {
				foreach (FileResult fileResult in FileResults)
				{
					fileResult.DumpXML(tw);
				}
				foreach (LogEntry info in LogEntries)
				{
					info.DumpXML(tw);
				}
			} catch (Exception){}
		}
    	
		public ArrayList GetOutputFileResultsByStatusOK(
			bool statusOK)
		{
			ArrayList results = null;
			try {
				results = new ArrayList();
				foreach (FileResult fileResult in FileResults)
				{
					if (statusOK == fileResult.StatusOK)
					{
						results.Add(fileResult);
					}
				}
			} catch (Exception e)
			{
				this.AddLogEntry(LevelEnum.Error, e.ToString());
			}
			return results;
		}
    	
		public ArrayList GetOutputFilesByStatusOK(
			bool statusOK)
		{
			ArrayList results = null;
			try {
				results = new ArrayList();
				foreach (FileResult fileResult in FileResults)
				{
					if (statusOK == fileResult.StatusOK)
					{
						results.Add(fileResult.OutputFile);
					}
				}
			} catch (Exception e)
			{
				this.AddLogEntry(LevelEnum.Error, e.ToString());
			}
			return results;
		}
    	
		public ArrayList GetAllTemporaryFiles()
		{
			ArrayList results = null;
			try {
				// Clone makes a shallow copy, so later AddTemporaryFile calls do not show up in
				// the returned list.
				results = (ArrayList)(TemporaryFiles.Clone());
			} catch (Exception e)
			{
				this.AddLogEntry(LevelEnum.Error, e.ToString());
			}
			return results;
		}
    	
		public ArrayList GetAllOutputFiles()
		{
			ArrayList results = null;
			try {
				results = new ArrayList();
				foreach (FileResult fileResult in FileResults)
				{
					results.Add(fileResult.OutputFile);
				}
			} catch (Exception e)
			{
				this.AddLogEntry(LevelEnum.Error, e.ToString());
			}
			return results;
		}
    	
		public Statistics GetSummaryStatistics()
		{
			Statistics results = null;
			try {
				results = new Statistics(0, 0, 0);
				foreach (FileResult fileResult in FileResults)
				{
					if (fileResult.Statistics != null)
					{
						// Each + builds a new Statistics from the running total, and files with
						// null statistics are skipped. With no files the result stays 0/0/0.
						results += fileResult.Statistics;
					}
				}
			} catch (Exception e)
			{
				this.AddLogEntry(LevelEnum.Error, e.ToString());
			}
			return results;
		}

	}
}

/*
 * Records the outcome of processing one input file: its input and output paths, a good or bad
 * status, and optional Statistics. Dump writes a single text line with the output name
 * right-aligned in a fixed-width field, then the status and any statistics. DumpXML writes the
 * same data as a FileResult element into an indented XML stream and leaves out any path or
 * statistics that are null.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;

namespace Common
{
	public class FileResult
	{
		private string inputFile;

		private string outputFile;

		private bool statusOK;

		private Statistics statistics;

		public string InputFile
		{
			get
			{
				return inputFile;
			}
		}

		public string OutputFile
		{
			get
			{
				return outputFile;
			}
		}

		public bool StatusOK
		{
			get
			{
				return statusOK;
			}
		}

		public Statistics Statistics
		{
			get
			{
				return statistics;
			}
		}

		public FileResult(string inputFile, string outputFile, bool statusOK, Statistics statistics)
		{
			try {
				this.inputFile = inputFile;
				this.outputFile = outputFile;
				this.statusOK = statusOK;
				this.statistics = statistics;
			} catch (Exception){}
		}

		/// <summary>
		/// Leaves statistics null, so both dump methods skip the statistics part.
		/// </summary>
		public FileResult(string inputFile, string outputFile, bool statusOK)
			: this(inputFile, outputFile, statusOK, null)
		{}

		public FileResult(
			string inputFile, 
			string outputFile, 
			bool statusOK, 
			int locTotal, 
			int errorTotal, 
			int warningTotal) : 
			this(inputFile, outputFile, statusOK, new Statistics(locTotal, errorTotal, warningTotal))
		{}

		public void Dump(TextWriter tw)
		{
			try {
				// keep only the end of a long output file name so that it
				// does not run into the statistics on the right
				int length = 50;
				string updatedOutputFile = outputFile;
				// A name longer than 50 characters keeps only its last 50, e.g. a 62-character
				// path loses its first 12 characters, so the column to its right stays aligned.
				if (updatedOutputFile != null && length < updatedOutputFile.Length)
				{
					updatedOutputFile = updatedOutputFile.Substring(
						updatedOutputFile.Length - length, length);
				}
				tw.Write("{0," + length + "}: {1,5}", updatedOutputFile, statusOK?"good":"bad");
				if (statistics != null)
				{
					statistics.Dump(tw);
				}
				tw.WriteLine();
			} catch (Exception){}
		}

		public void DumpXML(IndentedTextWriter tw)
		{
			try {
				tw.WriteLine("<FileResult>");
				tw.Indent++;
				if (inputFile != null)
				{
					// Paths go inside CDATA sections so that characters such as & or < in them
					// need no escaping.
					tw.WriteLine("<InputFile><![CDATA[" + inputFile + "]]></InputFile>");
				}
				if (outputFile != null)
				{
					tw.WriteLine("<OutputFile><![CDATA[" + outputFile + "]]></OutputFile>");
				}
				tw.WriteLine("<StatusOK>" + statusOK + "</StatusOK>");
				if (statistics != null)
				{
					statistics.DumpXML(tw);
				}
				tw.Indent--;
				tw.WriteLine("</FileResult>");
			} catch (Exception){}
		}
	}
}

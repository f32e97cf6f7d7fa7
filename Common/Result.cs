/*
 * Abstract base that gathers log entries and high-level error messages from one or more processing
 * steps, along with settable translation error and warning counts. Each Add method records the
 * calling method by looking one frame up the stack, so the entry names whoever called Add. Results
 * can be merged with the Append methods, written as text filtered by level and file, or saved to
 * an XML file whose body comes from the subclass's DumpXML.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.CodeDom.Compiler;

namespace Common
{
	/// <summary>
	/// A Result is the unified result of a number of processes.
	/// </summary>
	[Serializable()]
	public abstract class Result
	{
		protected ArrayList LogEntries;
		protected ArrayList highLevelErrors;
	
		protected Result()
		{
			try {
				LogEntries = new ArrayList();
				highLevelErrors = new ArrayList();
			} catch (Exception){}
		}
	
		public void AddHighLevelError(string userMessage, Exception exception)
		{
			try {
				highLevelErrors.Add(userMessage);
				StackTrace stackTrace = new StackTrace();
				// Frame 0 is this method itself, so frame 1 is the method that called
				// AddHighLevelError.
				MethodBase method = stackTrace.GetFrame(1).GetMethod();
				// When an exception is given, its text is appended directly after the message with
				// no separator.
				LogEntries.Add(new LogEntry(LevelEnum.Error, userMessage + (exception==null?"":exception.ToString()), method));
			} catch (Exception){}
		}

		public void AddHighLevelError(string userMessage)
		{
			try {
				highLevelErrors.Add(userMessage);
				StackTrace stackTrace = new StackTrace();
				MethodBase method = stackTrace.GetFrame(1).GetMethod();
				LogEntries.Add(new LogEntry(LevelEnum.Error, userMessage, method));
			} catch (Exception){}
		}

		private int transWarningCount = 0;

		private int transErrorCount = 0;

		public int TransWarningCount
		{
			get
			{
				return transWarningCount;
			}

			set
			{
				transWarningCount = value;
			}
		}
		public int TransErrorCount
		{
			get
			{
				return transErrorCount;
			}

			set
			{
				transErrorCount = value;
			}
		}

		public void AddLogEntry(
			LevelEnum level, 
			string message,
			string file,
			int lineNumber)
		{
			try {
				StackTrace stackTrace = new StackTrace();
				MethodBase method = stackTrace.GetFrame(1).GetMethod();
				LogEntries.Add(new LogEntry(level, message, file, lineNumber, method));
			} catch (Exception){}
		}

		public void AddLogEntry(
			LevelEnum level, 
			string message)
		{
			try {
				StackTrace stackTrace = new StackTrace();
				MethodBase method = stackTrace.GetFrame(1).GetMethod();
				LogEntries.Add(new LogEntry(level, message, method));
			} catch (Exception){}
		}

		public void AppendLogEntries(Result result)
		{
			try {
				// Adds references to the other result's LogEntry objects, so both results then
				// list the same entry objects.
				LogEntries.AddRange(result.LogEntries);
			} catch (Exception){}
		}

		public void AppendHighLevelErrors(Result result)
		{
			try {
				highLevelErrors.AddRange(result.highLevelErrors);
			} catch (Exception){}
		}

		public void DumpLogEntries(TextWriter tw, LevelEnum level, string file)
		{
			try {
				foreach (LogEntry info in LogEntries)
				{
					// Error is the lowest enum value, so a level of Warning passes Error and
					// Warning entries and Information passes every entry.
					if (level >= info.Level)
					{
						// A null file disables the file filter; otherwise only entries whose File
						// equals the given name exactly are written.
						if (file == null || file == info.File)
						{
							info.Dump(tw);
						}
					}
				}
			} catch (Exception){}
		}

		public void DumpLogEntries(TextWriter tw, LevelEnum level)
		{
			DumpLogEntries(tw, level, null);
		}

		public void DumpLogEntries(TextWriter tw, string file)
		{
			DumpLogEntries(tw, LevelEnum.Information, file);
		}

		public void DumpLogEntries(TextWriter tw)
		{
			DumpLogEntries(tw, LevelEnum.Information, null);
		}

		public void DumpXML(string xmlFile)
		{
			try {
				// A failure while opening or writing the file is recorded as a high-level error on
				// this result instead of being thrown to the caller.
				TextWriter tw = new StreamWriter(xmlFile);
				IndentedTextWriter itw = new IndentedTextWriter(tw);
				itw.WriteLine("<File>");
				itw.Indent++;
				DumpXML(itw);
				itw.Indent--;
				itw.WriteLine("</File>");
				tw.Close();
			} catch (Exception exception){
				AddHighLevelError("Unable to write the log file (" + xmlFile + ").", exception);
			}
		}
	
		// this dumps the information to the screen format
		public abstract void Dump(TextWriter tw);
	
		// this dumps the information to the xml format
		public abstract void DumpXML(IndentedTextWriter tw);
	}
}

/*
 * Records one logged message with its level, time, optional source file and line, and the type and
 * method that produced it. It writes the record as plain text or as an XML element. The shorter
 * constructors all chain to the five-argument one, passing null or zero for what is missing. When
 * no calling method is given, the stack is walked to find it. Errors during construction or
 * dumping are swallowed, so a partly filled entry survives instead of throwing.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Common
{
	/// <summary>
	/// Information to be reported or logged
	/// </summary>
	[Serializable()]
	internal class LogEntry
	{
		private System.DateTime dateTime;

		private string file;

		private LevelEnum level = LevelEnum.Information;

		private int lineNumber = 0;

		private string message;

		private string type;

		private string typeMember;

		public System.DateTime DateTime
		{
			get
			{
				return dateTime;
			}
		}
		public string File
		{
			get
			{
				return file;
			}
		}

		public LevelEnum Level
		{
			get
			{
				return level;
			}
		}

		public int LineNumber
		{
			get
			{
				return lineNumber;
			}
		}

		public string Message
		{
			get
			{
				return message;
			}
		}

		public string Type
		{
			get
			{
				return type;
			}
		}

		public string TypeMember
		{
			get
			{
				return typeMember;
			}
		}

		public LogEntry(
			LevelEnum level, 
			string message, 
			string file, 
			int lineNumber,
			MethodBase callingMethod)
		{
			try {
				this.level = level;
				this.message = message;
				this.file = file;
				this.lineNumber = lineNumber;
				this.dateTime = System.DateTime.Now;
				if (callingMethod == null)
				{
					// Walks from the innermost frame outward and stops at the first method not
					// declared in a type named LogEntry, which skips the constructor chain. If
					// every frame belongs to LogEntry, the last frame examined is kept.
					StackTrace stackTrace = new StackTrace();
					for (int i=0; i<stackTrace.FrameCount; i++)
					{
						callingMethod = stackTrace.GetFrame(i).GetMethod();
						if ("LogEntry" !=
							callingMethod.DeclaringType.Name)
						{
							break;
						}
					}
				}
				if (callingMethod != null)
				{
					this.type = callingMethod.DeclaringType.Name;
					this.typeMember = callingMethod.Name;
				}
			} catch (Exception){}
		}


		public LogEntry(LevelEnum level, string message, string file, int lineNumber)
			: this(level, message, file, lineNumber, null)
		{}

		public LogEntry(LevelEnum level, string message, MethodBase callingMethod)
			: this(level, message, null, 0, callingMethod)
		{}

		public LogEntry(LevelEnum level, string message)
			: this(level, message, null, 0, null)
		{}

		public void Dump(TextWriter tw)
		{
			try {
				// Missing parts print as empty strings, and the file shows as file(line) only when
				// a file is set.
				tw.WriteLine("{0} {1}: {2}.{3}: \n  {4} \n  {5}", 
					level, 
					dateTime,
					type==null?"":type,
					typeMember==null?"":typeMember, 
					file==null?"":(file + "(" + lineNumber + ")"),
					message==null?"":message);
			} catch (Exception){}
		}
		
		public void DumpXML(IndentedTextWriter tw)
		{
			try {
				tw.WriteLine("<LogEntry Level=\"{0}\" >", level);
				tw.Indent++;
				tw.WriteLine("<DateTime><![CDATA[" + dateTime + "]]></DateTime>");
				if (message != null)
				{
					// Text values go inside CDATA sections so markup characters in them need no
					// escaping.
					tw.WriteLine("<Message><![CDATA[" + message + "]]></Message>");
				}
				if (file != null)
				{
					tw.WriteLine("<File><![CDATA[" + file + "]]></File>");
				}
				// A line number of zero, the default when no file is given, is treated as absent
				// and left out.
				if (lineNumber != 0)
				{
					tw.WriteLine("<LineNumber>" + lineNumber + "</LineNumber>");
				}
				if (type != null)
				{
					tw.WriteLine("<Type><![CDATA[" + type + "]]></Type>");
				}
				if (typeMember != null)
				{
					tw.WriteLine("<TypeMember><![CDATA[" + typeMember + "]]></TypeMember>");
				}
				tw.Indent--;
				tw.WriteLine("</LogEntry>");
			} catch (Exception){}
		}
	}
}

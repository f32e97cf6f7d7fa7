/*
 * Holds line, error and warning counts for one file or a group of files. The values are fixed at
 * construction, and + adds two instances into a new one, which is how totals are accumulated.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;

namespace Common
{
	[Serializable()]
	public class Statistics
	{
		private int locTotal;

		private int errorTotal;

		private int warningTotal;

		public int LocTotal
		{
			get
			{
				return locTotal;
			}
		}

		public int ErrorTotal
		{
			get
			{
				return errorTotal;
			}
		}

		public int WarningTotal
		{
			get
			{
				return warningTotal;
			}
		}

		public Statistics(int locTotal, int errorTotal, int warningTotal)
		{
			try {
				this.locTotal = locTotal;
				this.errorTotal = errorTotal;
				this.warningTotal = warningTotal;
			} catch (Exception){}
		}
	
		public void Dump(TextWriter tw)
		{
			try {
				// Prints the three counts as right-aligned five-wide columns separated by slashes,
				// with no line break, e.g. 120, 2 and 0 give "   120/    2/    0".
				tw.Write(" {0,5}/{1,5}/{2,5}", 
					locTotal, errorTotal, warningTotal);
			} catch (Exception){}
		}
		
		public void DumpXML(IndentedTextWriter tw)
		{
			try {
				tw.WriteLine("<Statistics>");
				tw.Indent++;
				tw.WriteLine("<LocTotal>" + locTotal + "</LocTotal>");
				tw.WriteLine("<ErrorTotal>" + errorTotal + "</ErrorTotal>");
				tw.WriteLine("<WarningTotal>" + warningTotal + "</WarningTotal>");
				tw.Indent--;
				tw.WriteLine("</Statistics>");
			} catch (Exception){}
		}
	
		public static Statistics operator + (Statistics lhs, Statistics rhs)
		{
			return
				new Statistics(
					lhs.LocTotal + rhs.LocTotal, 
					lhs.ErrorTotal + rhs.ErrorTotal,
					lhs.WarningTotal + rhs.WarningTotal);
		}
	}
}

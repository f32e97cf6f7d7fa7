/*
 * Bundles a translation error count, warning count and list of issues behind read-only properties;
 * the default constructor starts both counts at zero with an empty list.
 */
using System.Collections;

namespace Common
{
	public class ErrorResult
	{
		private int transErrorCount;
		private int transWarningCount;
		private ArrayList transIssues;

		public int TransErrorCount
		{
			get
			{
				return transErrorCount;
			}
		}

		public int TransWarningCount
		{
			get
			{
				return transWarningCount;
			}
		}

		public ArrayList TransIssues
		{
			get
			{
				return transIssues;
			}
		}

		public ErrorResult()
		{
			transWarningCount = 0;
			transErrorCount = 0;
			transIssues = new ArrayList();
		}


		/// <summary>
		/// Keeps the caller's list itself rather than a copy, so later changes to it show through
		/// TransIssues.
		/// </summary>
		public ErrorResult(int errorCount, int warningCount, ArrayList transComments)
		{
			transErrorCount = errorCount;
			transWarningCount = warningCount;
			transIssues = transComments;
		}
	}
}

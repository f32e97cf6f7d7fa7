/*
 * Holds a fixed record of one problem: a line number, a type string and a description. Only the
 * three-argument constructor sets them; the empty one leaves zero and nulls.
 */
namespace Common
{
	public class ErrorInfo
	{
		private int lineNumber;
		private string transType;
		private string transDescription;

		public int LineNumber
		{
			get
			{
				return lineNumber;
			}
		}

		public string TransType
		{
			get
			{
				return transType;
			}
		}

		public string TransDescription
		{
			get
			{
				return transDescription;
			}
		}


		public ErrorInfo()
		{
		}

		public ErrorInfo(int lineNo, string type, string description)
		{
			lineNumber = lineNo;
			transType = type;
			transDescription = description;
		}

	}
}

/*
 * Gathers several exceptions under one message so they can be thrown together. Its text form
 * appends every collected exception, numbered from one, beneath the base exception's own text.
 */
using System;
using System.Collections;

namespace Common
{
	public class ExceptionCollection : ApplicationException
	{
		private ArrayList exceptions = new ArrayList();

		public ExceptionCollection(string message)
			: base(message, null)
		{
		}
		
		public void Add(Exception exception)
		{
			exceptions.Add(exception);
		}
		
		public int Count
		{
			get
			{
				return exceptions.Count;
			}
		}

		public Exception Get(int index)
		{
			return (Exception)exceptions[index];
		}
		
		public override string ToString()
		{
			string result = base.ToString();
			if (Count > 0)
			{
				string tmp = string.Format("\nEMBEDDED EXCEPTION COLLECTION");
				int i = 1;
				foreach (Exception exception in exceptions)
				{
					tmp += string.Format("\nEXCEPTION #{0}\n", i++);
					tmp += exception.ToString();
				}
				// Puts a tab after every line break in the appended block, including those inside
				// each nested exception's text, so the block reads as nested under the outer
				// exception.
				tmp = tmp.Replace(string.Format("\n"), string.Format("\n\t"));
				result += tmp;
			}
			return result;
		}
	}
}

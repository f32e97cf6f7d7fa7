/*
 * An application exception carrying a message and an optional inner exception.
 */
using System;

namespace Common
{
	public class TranslateException : ApplicationException
	{
		public TranslateException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
		public TranslateException(string message)
			: base(message, null)
		{
		}
	}
}

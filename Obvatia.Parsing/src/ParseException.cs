using System;

namespace Obvatia.Parsing
{
	/// <summary>
	/// This exception class is thrown to indicate HTML parsing issues.
	/// </summary>
	public class ParseException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the ParseException class.
		/// </summary>
		/// <param name="message">Message</param>
		/// <param name="innerEx">Inner exception</param>
		public ParseException(string message, Exception innerEx) :
			base(message, innerEx)
		{
		}
	}
}

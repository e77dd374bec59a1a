/*
 * Shortens a log message for a NullReferenceException to a title that uses the first line of the
 * stack trace; other messages pass through unchanged.
 */
using System;
using System.Linq;

public class BugReporterHelper
{
	public static string GetExceptionName(string logString, string stackTrace)
	{
		if (logString.Contains("NullReferenceException"))
		{
			int firstNewLine = stackTrace.IndexOf('\n');

			// A trace without a newline returns the original message.
			if (firstNewLine == -1)
				return logString;

			string result = stackTrace.Substring(0, firstNewLine);
			result = string.Format("NullReferenceException: {0}", result);
			return result;		
		}		

		return logString;
	}
}

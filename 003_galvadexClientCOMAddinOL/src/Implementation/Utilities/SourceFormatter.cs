using System;
using System.Threading;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
	/// <summary>
	/// Builds a numbered location string, so that several invocations at the same time 
	/// remain distinguishable in the log files. 
	/// </summary>
	public static class SourceFormatter
	{
		static long instanceNo = 0;

		/// <summary>
		/// Each call takes the next number from a counter shared across threads. Two simultaneous
		/// calls never get the same number, e.g. 41 and 42.
		/// </summary>
		public static string GetLocationString(Type t, string memberName, string sourceFilePath, int sourceLineNumber)
		{
			return string.Format("{0} ({1}) - {2} [{3}:{4}]", Interlocked.Increment(ref instanceNo), t.Name, memberName, sourceFilePath, sourceLineNumber);
		}

		/// <summary>
		/// The type name is in angle brackets rather than parentheses, so log lines show which
		/// overload produced them.
		/// </summary>
		public static string GetLocationString<T>(string memberName, string sourceFilePath, int sourceLineNumber)
		{
			return string.Format("{0} <{1}> - {2} [{3}:{4}]", Interlocked.Increment(ref instanceNo), typeof(T).Name, memberName, sourceFilePath, sourceLineNumber);
		}
	}
}

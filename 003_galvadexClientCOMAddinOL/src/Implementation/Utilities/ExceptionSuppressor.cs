/*
 * Runs a delegate and swallows any exception it throws, logging the exception at Info level. The
 * value-returning overload then returns default(T), which is null for reference types and 0 for
 * numbers, so callers cannot tell a failure from a genuine default result.
 */
using NLog;
using System;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
	public static class ExceptionSuppressor
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		public static T Suppress<T>(Func<T> func, string reason)
		{
			try
			{
				return func();
			}
			catch (Exception e)
			{
				logger.Info(e, "ExceptionSuppressor.Suppress", reason);
				return default(T);
			}
		}

		public static void Suppress(Action action, string reason)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				logger.Info(e, "ExceptionSuppressor.Suppress", reason);
			}
		}
	}
}

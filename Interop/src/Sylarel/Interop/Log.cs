/*
 * Writes entries to the Windows event log under one fixed source, each prefixed with
 * Main.ModuleName. Failures while opening or writing the log are swallowed, while NotifyError
 * throws an ApplicationException that the callers' catch blocks pass to Write.
 */
using System;
using System.Diagnostics;

namespace Sylarel.Interop
{
	internal static class Log
	{
		public const string EventSource = "Sylarel";

		private static EventLog _Log;

		static Log()
		{
			try
			{
				if (EventLog.SourceExists(EventSource) == false)
					EventLog.CreateEventSource(EventSource, EventSource);
			}
			catch
			{
			}

            try
            {
                _Log = new EventLog(EventSource);
                _Log.Source = EventSource;
                _Log.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0);
            }
            catch
            {
            }
		}

		public static void NotifyError(string message)
		{
			throw new ApplicationException(message);
		}

		public static void Write(Exception e)
		{
			var debug = System.Environment.CommandLine.IndexOf("-debug", StringComparison.OrdinalIgnoreCase) > -1;
			// A TargetInvocationException from a reflected call, for example, is logged as its
			// innermost cause.
			e = e.GetBaseException() ?? e;
            WriteEntry(debug ? e.ToString() : e.Message, EventLogEntryType.Error);
		}

		public static void WriteEntry(string message, EventLogEntryType type)
		{
			try
			{
                _Log.WriteEntry(Main.ModuleName + Environment.NewLine + message, type);
			}
			catch
			{
			}
		}
	}
}

// Stand-in for the outside library CoDIA.Infrastructure: design-by-contract checks, which throw on a broken contract,
// and logging, which writes a line per call through System.Diagnostics.Trace.
using System;

namespace CoDIA.Infrastructure.DesignByContract
{
	public static class DbC
	{
		public static void RequireParameterNotNull(object caller, params object[] parameters)
		{
			if (Array.IndexOf(parameters, null) >= 0)
			{
				throw new ArgumentNullException(caller.GetType().Name + ": a required parameter is null.");
			}
		}

		public static void RequireMemberNotNull(object caller, object member)
		{
			if (member == null)
			{
				throw new InvalidOperationException(caller.GetType().Name + ": a required member is null.");
			}
		}

		public static void Require(object caller, bool condition, string message)
		{
			if (!condition)
			{
				throw new ArgumentException(caller.GetType().Name + ": " + message);
			}
		}

		public static void Assert(object caller, bool condition, string message)
		{
			if (!condition)
			{
				throw new InvalidOperationException(caller.GetType().Name + ": " + message);
			}
		}
	}
}

namespace CoDIA.Infrastructure.Logging
{
	public static class Log
	{
		public static void Trace(object caller, string message) { Write("TRACE", caller, message); }
		public static void Verbose(object caller, string message) { Write("VERBOSE", caller, message); }
		public static void Debug(object caller, string message) { Write("DEBUG", caller, message); }
		public static void Info(object caller, string message) { Write("INFO", caller, message); }
		public static void Warn(object caller, string message) { Write("WARN", caller, message); }
		public static void Error(object caller, string message) { Write("ERROR", caller, message); }

		internal static void Write(string level, object caller, string message)
		{
			System.Diagnostics.Trace.WriteLine(string.Format("{0} {1}: {2}", level, caller.GetType().Name, message));
		}
	}

	public static class LogDevelop
	{
		public static void NotImplementedPass(object caller, string message)
		{
			Log.Write("NOT-IMPLEMENTED", caller, message);
		}
	}
}

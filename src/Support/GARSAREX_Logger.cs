/*
 * Loads NLog at runtime through reflection, so the program runs with or without it, and forwards
 * messages to one NLog logger. The static constructor finds the assembly, gets a logger from
 * LogManager.GetCurrentClassLogger, and caches in static fields the string overloads of Debug,
 * Error, Info and Trace and the matching IsXEnabled properties. Any exception in that chain sets
 * LoggingSupported to false. The instance methods share that static state, and a message is
 * written only when both LoggingSupported and LoggingEnabled are true.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace GARSAREX.Support
{
	public class GARSAREX_Logger
	{
		private static bool loggingSupported;
		/// <summary>
		/// Holds the NLog logger object obtained through reflection; it stays null when NLog cannot
		/// be loaded, which makes the IsXSupported getters return false.
		/// </summary>
		private static object logger;
		private static MethodInfo logDebug;
		private static MethodInfo logError;
		private static MethodInfo logInfo;
		private static MethodInfo logTrace;
		private static PropertyInfo debugEnabled;
		private static PropertyInfo infoEnabled;
		private static PropertyInfo errorEnabled;
		private static PropertyInfo traceEnabled;

		/// <summary>
		/// Defaults to false, so nothing is written until a caller sets it, even when
		/// LoggingSupported is true.
		/// </summary>
		public static bool LoggingEnabled { get; set; }
		public static bool LoggingSupported { get; private set; }
		public bool IsDebugSupported
		{
			get { return logger == null ? false : (bool)debugEnabled.GetValue(logger, null); }
		}

		public bool IsInfoSupported
		{
			get { return logger == null ? false : (bool)infoEnabled.GetValue(logger, null); }
		}

		public bool IsErrorSupported
		{
			get { return logger == null ? false : (bool)errorEnabled.GetValue(logger, null); }
		}

		public bool IsTraceSupported
		{
			get { return logger == null ? false : (bool)traceEnabled.GetValue(logger, null); }
		}

		static GARSAREX_Logger()
		{
			// dynamically load the NLog.dll and get a logger if it is available
			try
			{
				// Look for "NLog.dll" (copied to the output during build) in the executable directory, fall back on just trying the dll name. No NLog.dll?, no logging.
				string curPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
				string nlogDllAbsPath = curPath + "\\NLog.dll";
				Assembly asm;
				// A NLog.dll beside the executable is preferred; otherwise the assembly is
				// resolved by name, and a failure there lands in the catch below.
				if(!File.Exists(nlogDllAbsPath))
				{
					asm = Assembly.Load("NLog");
				} else
				{
					asm = Assembly.LoadFile(nlogDllAbsPath);
				}
				Type logManagerType = asm.GetType("NLog.LogManager");
				MethodInfo getCurrentClassLogger = logManagerType.GetMethod("GetCurrentClassLogger", Type.EmptyTypes);
				logger = getCurrentClassLogger.Invoke(null, new object[] { });

				// Each logging method is looked up by its single-string overload, so the Log
				// methods below pass exactly one string argument.
				Type[] types = { typeof(String) };
				logDebug = logger.GetType().GetMethod("Debug", types);
				logError = logger.GetType().GetMethod("Error", types);
				logInfo = logger.GetType().GetMethod("Info", types);
				logTrace = logger.GetType().GetMethod("Trace", types);

				debugEnabled = logger.GetType().GetProperty("IsDebugEnabled");
				errorEnabled = logger.GetType().GetProperty("IsErrorEnabled");
				infoEnabled = logger.GetType().GetProperty("IsInfoEnabled");
				traceEnabled = logger.GetType().GetProperty("IsTraceEnabled");

				LoggingSupported = true;
			}
			catch (Exception)
			{
				LoggingSupported = false;
			}
		}

		public void LogDebug(string msg)
		{
			// Returns silently unless NLog was loaded and a caller has enabled logging; the other
			// Log methods apply the same guard.
			if (!LoggingSupported || !LoggingEnabled)
			{
				return;
			}

			logDebug.Invoke(logger, new object[]
			{
				msg
			});
		}

		public void LogError(string msg)
		{
			if (!LoggingSupported || !LoggingEnabled)
			{
				return;
			}

			logError.Invoke(logger, new object[]
			{
				msg
			});
		}

		public void LogInfo(string msg)
		{
			if (!LoggingSupported || !LoggingEnabled)
			{
				return;
			}

			logInfo.Invoke(logger, new object[]
			{
				msg
			});
		}

		public void LogTrace(string msg)
		{
			if (!LoggingSupported || !LoggingEnabled)
			{
				return;
			}

			logTrace.Invoke(logger, new object[]
			{
				msg
			});
		}
	}
}

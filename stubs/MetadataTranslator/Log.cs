// Stand-in for the host's translator engine log: a plain replacement so the project's code runs; not the real product.
using System;
using System.IO;

namespace ESRI.ArcGIS.MetadataTranslator
{
	public interface ILog
	{
		bool IsDebugEnabled { get; }
		void Error(string message);
		void Info(string message);
		void Debug(string message);
	}

	/// <summary>
	/// Levels: 1 error, 2 info, 3 debug; a message is written when its level is at or under Level.
	/// </summary>
	public static class LogFactory
	{
		private static TextWriter appender;

		public static int Level = 2;

		public static void ConfigureAppender(TextWriter writer)
		{
			appender = writer;
		}

		public static ILog CreateLog(string name)
		{
			return new Log(name);
		}

		/// <summary>
		/// Takes "error", "info", "debug" or a number.
		/// </summary>
		public static void SetLogLevel(string level)
		{
			int n = Array.IndexOf(new string[] { "error", "info", "debug" }, level.Trim().ToLowerInvariant()) + 1;
			if (n == 0 && !int.TryParse(level, out n))
			{
				throw new ArgumentException("Unknown log level: " + level);
			}
			Level = n;
		}

		private class Log : ILog
		{
			private string name;

			public Log(string name)
			{
				this.name = name;
			}

			public bool IsDebugEnabled
			{
				get { return 3 <= Level; }
			}

			public void Error(string message) { Write(1, "ERROR", message); }
			public void Info(string message) { Write(2, "INFO", message); }
			public void Debug(string message) { Write(3, "DEBUG", message); }

			private void Write(int level, string label, string message)
			{
				if (appender != null && level <= Level)
				{
					appender.WriteLine(label + " " + name + ": " + message);
					appender.Flush();
				}
			}
		}
	}

	/// <summary>
	/// The model's tracer: each fact and rule it applies goes to the log at debug level.
	/// </summary>
	public class TracerLog
	{
		private ILog log;

		public TracerLog(ILog log)
		{
			this.log = log;
		}

		public void Trace(string message)
		{
			log.Debug(message);
		}
	}
}

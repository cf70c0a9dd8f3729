// The game's log: tagged and formatted lines to the engine's Debug log, with a short in-memory tail for crash reports.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ALNOMEX
{
	public static class Log
	{
		const int MaxKeptLines = 200;
		static readonly Queue<string> mLines = new Queue<string>();

		public static void Write(string tag, string format, params object[] args)
		{
			Emit(LogType.Log, "[" + tag + "] " + Format(format, args));
		}

		public static void Trace(string format, params object[] args)
		{
			Emit(LogType.Log, Format(format, args));
		}

		public static void Warning(string format, params object[] args)
		{
			Emit(LogType.Warning, Format(format, args));
		}

		public static void Error(string format, params object[] args)
		{
			Emit(LogType.Error, Format(format, args));
		}

		public static void Inline(string tag, string text)
		{
			Write(tag, text);
		}

		public static void InlineFormat(string tag, string format, params object[] args)
		{
			Write(tag, format, args);
		}

		public static void ReportException(Exception e, bool sendSaveFile = true)
		{
			ExceptionLogger.Log(e, sendSaveFile);
		}

		public static LogContext Enter(string name)
		{
			return new LogContext(name);
		}

		public static void Leave(LogContext context)
		{
			if (context != null)
				context.Dispose();
		}

		// The kept tail of the log, oldest line first; clear empties it for the next report.
		public static string GetLog(bool clear)
		{
			lock (mLines)
			{
				string text = string.Join("\n", mLines.ToArray());
				if (clear)
					mLines.Clear();
				return text;
			}
		}

		// Arguments are applied only when given, so texts with braces (JSON) pass through as they are.
		static string Format(string format, object[] args)
		{
			if (format == null)
				return string.Empty;
			if (args == null || args.Length == 0)
				return format;
			try
			{
				return string.Format(format, args);
			}
			catch (FormatException)
			{
				return format + " " + string.Join(", ", Array.ConvertAll(args, a => a == null ? "null" : a.ToString()));
			}
		}

		static void Emit(LogType type, string text)
		{
			lock (mLines)
			{
				mLines.Enqueue(DateTime.Now.ToString("HH:mm:ss.fff") + " " + (type == LogType.Log ? "" : type + ": ") + text);
				while (mLines.Count > MaxKeptLines)
					mLines.Dequeue();
			}
			switch (type)
			{
				case LogType.Error: Debug.LogError(text); break;
				case LogType.Warning: Debug.LogWarning(text); break;
				default: Debug.Log(text); break;
			}
		}

		// A block of lines written to the log as one entry when the context is left (or disposed).
		public class LogContext : IDisposable
		{
			readonly string mName;
			readonly StringBuilder mText = new StringBuilder();
			bool mLeft;

			internal LogContext(string name)
			{
				mName = name;
			}

			public void Append(string text)
			{
				mText.Append(text);
			}

			public void AppendFormat(string format, params object[] args)
			{
				mText.Append(Format(format, args));
			}

			public void AppendLine(string text)
			{
				mText.Append(text).Append('\n');
			}

			public void AppendFormatLine(string format, params object[] args)
			{
				mText.Append(Format(format, args)).Append('\n');
			}

			public void Dispose()
			{
				if (mLeft)
					return;
				mLeft = true;
				Write(string.IsNullOrEmpty(mName) ? "Log" : mName, mText.ToString().TrimEnd('\n'));
			}
		}
	}
}

using System;
using System.ComponentModel;

namespace Brirotra.Logger
{
	/// <summary>
	/// Every call forwards to Instance. While Instance is null, messages and exceptions are dropped
	/// without any error.
	/// </summary>
	public static class AppLog
	{
		/// <summary>
		/// Each write reads Instance once, so replacing it does not affect a write already
		/// forwarded.
		/// </summary>
		public static ILogger Instance { get; set; }

		/// <summary>
		/// Write a debug message
		/// </summary>
		/// <param name="source">The object or source that reported the message</param>
		/// <param name="message">The message</param>
		public static void WriteDebug(string source, [Localizable(false)] string message) => Write(source, message, Severity.Debug);

		/// <summary>
		/// Write an information message
		/// </summary>
		/// <param name="source">The object or source that reported the message</param>
		/// <param name="message">The message</param>
		public static void WriteInfo(string source, [Localizable(false)] string message) => Write(source, message, Severity.Info);

		/// <summary>
		/// Write a warning
		/// </summary>
		/// <param name="source">The object or source that reported the message</param>
		/// <param name="message">The message</param>
		public static void WriteWarn(string source, [Localizable(false)] string message) => Write(source, message, Severity.Warn);

		/// <summary>
		/// Write an error
		/// </summary>
		/// <param name="source">The object or source that reported the message</param>
		/// <param name="message">The message</param>
		public static void WriteError(string source, [Localizable(false)] string message) => Write(source, message, Severity.Error);

		/// <summary>
		/// Write log message
		/// </summary>
		/// <param name="source">The object or source that reported the message</param>
		/// <param name="message">The message</param>
		/// <param name="severity">Message severity</param>
		public static void Write(string source, [Localizable(false)] string message, Severity severity = Severity.Info)
		{
			// Plain messages default to Info severity, while the exception overload defaults to
			// Error.
			Instance?.Write(source, message, severity);
		}

		/// <summary>
		/// Write a message with exception
		/// </summary>
		/// <param name="source">The object or source that reported the message</param>
		/// <param name="exception">Exception</param>
		/// <param name="severity">Message severity</param>
		public static void Write(string source, Exception exception, Severity severity = Severity.Error)
		{
			Instance?.Write(source, exception, severity);
		}

	}

}

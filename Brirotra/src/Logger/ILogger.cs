using System;
using System.ComponentModel;

namespace Brirotra.Logger
{
    /// <summary>
    /// The severity level of instrumentation
    /// </summary>
    [Flags]
    public enum Severity
    {
        /// <summary>
        /// Values are distinct bits under [Flags], so severities can be combined into a mask, e.g.
        /// Warn | Error = 12.
        /// </summary>
        Debug = 1,
        Info = 2,
        Warn = 4,
        Error = 8,
    }

    /// <summary>
    /// Interface used for logging+diagnostics
    /// </summary>
    /// <remarks>
    /// Can be extended to provide file- or trace logging. Can be shared between projects.
    /// </remarks>
    public interface ILogger
    {
        /// <summary>
        /// Log a message
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="severity"></param>
        void Write(string source, [Localizable(false)] string message, Severity severity = Severity.Info);

        /// <summary>
        /// Log an error
        /// </summary>
        /// <param name="source"></param>
        /// <param name="exception"></param>
        /// <param name="severity"></param>
        void Write(string source, Exception exception, Severity severity = Severity.Error);

        /// <summary>
        /// Attach a child logger
        /// </summary>
        /// <param name="child"></param>
        void Attach(ILogger child);

        /// <summary>
        /// Detach a child logger
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        bool Detach(ILogger child);
    }
}

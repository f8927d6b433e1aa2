// Stand-in for the parse errors and the dispatcher of QuaneniaSoftware.Text.Parsing (the suite's text framework).
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing
{
    /// <summary>
    /// How serious a parse error is.
    /// </summary>
    public enum ParseErrorLevel
    {
        Info,
        Warning,
        Error,
    }

    /// <summary>
    /// An error found by a parser.
    /// </summary>
    public interface IParseError
    {
        IClassificationType ClassificationType { get; }

        string Description { get; }

        ParseErrorLevel Level { get; }

        TextPositionRange PositionRange { get; }
    }

    /// <summary>
    /// Parse data that holds parse errors.
    /// </summary>
    public interface IParseErrorProvider
    {
        IEnumerable<IParseError> Errors { get; }
    }

    public partial interface IParseRequestDispatcher : IDisposable
    {
    }
}

namespace QuaneniaSoftware.Text.Parsing.Implementation
{
    public partial class ThreadedParseRequestDispatcher
    {
        public void Dispose()
        {
        }
    }
}

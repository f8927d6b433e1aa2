/*
 * Exception for parse errors that records the file, line, column and line text, either from a
 * lexer Token or passed in directly. It formats them into a one-line description, which ToString
 * also returns.
 */
using System;

using Drarelix.Viper.Lexer;

namespace Drarelix.Viper;

[Serializable()]
public class FileParseException : Exception
{
    public string? File { get; }
    public int Line { get; }
    public string? LineContent { get; }
    public int Column { get; }

    public FileParseException(string message, Token? token)
        : base(message)
    {
        this.File = token?.File;
        // With a null token, line and column fall back to 0, and file and line text fall back to
        // null.
        this.Line = token?.Line ?? 0;
        this.Column = token?.Column ?? 0;
        this.LineContent = token?.LineContent;
    }

    public FileParseException(string message, string? file, int line, int column, string? lineContent)
        : base(message)
    {
        this.File = file;
        this.Line = line;
        this.Column = column;
        this.LineContent = lineContent;
    }

    public string GetDescription()
    {
        // A line of -1 can only come from the explicit constructor, and it is reported as end of
        // file, without a column.
        if (this.Line == -1)
        {
            return $"Parse error in {this.File}, end of file. {this.Message}";
        }
        else
        {
            return $"Parse error in {this.File}, line {this.Line}, column {this.Column}. {this.Message}";
        }
    }

    public override string ToString()
    {
        return this.GetDescription();
    }
}

/*
 * Carries a script parse failure's file, line, column and source line, taken from a lexer Token or
 * given directly; ToString returns the GetDescription text.
 */
using Drarelix.Natrix.Lexer;
using System;

namespace Drarelix.Natrix {

  /// <summary>
  /// Exception thrown when a script can't be parsed.
  /// </summary>
  [Serializable]
  public class FileParseException : Exception {

    public string File { get; }
    public int Line { get; }
    public string LineContent { get; }
    public int Column { get; }

    public FileParseException(string message, Token token) : base(message) {
      // A null token gives null File and LineContent and zero Line and Column.
      File = token?.File;
      Line = token?.Line ?? 0;
      Column = token?.Column ?? 0;
      LineContent = token?.LineContent;
    }

    public FileParseException(string message, string file, int line, int column, string lineContent) : base(message) {
      File = file;
      Line = line;
      Column = column;
      LineContent = lineContent;
    }

    public string GetDescription() {
      // Line -1 stands for end of file, and the column is then omitted.
      if (Line == -1) {
        return $"Parse error in {File}, end of file. {Message}";
      }
      return $"Parse error in {File}, line {Line}, column {Column}. {Message}";
    }

    public override string ToString() {
      return GetDescription();
    }
  }
}

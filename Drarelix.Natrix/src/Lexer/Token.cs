using System;

namespace Drarelix.Natrix.Lexer
{

    /// <summary>
    ///     A TranquilScript token - which is read from a file and tokenized for processing by the TranquilScript reader.
    /// </summary>
    public class Token : IComparable<Token>
    {

        /// <summary>
        ///     The token type
        /// </summary>
        public readonly TokenType Type;

        /// <summary>
        ///     The text content of the token
        /// </summary>
        public readonly string Text;

        /// <summary>
        ///     The line number in the input file or text where the token was retrieved
        /// </summary>
        public readonly int Line;

        /// <summary>
        ///     The column number (character number on the current line) in the input file or text
        /// </summary>
        public readonly int Column;

        /// <summary>
        ///     The full path of the file in which the line was retrieved
        /// </summary>
        public readonly string File;

        /// <summary>
        ///     Full text content of the line containing the token
        /// </summary>
        public readonly string LineContent;

        /// <summary>
        ///     Initializes a new instance of the <see cref="Token" /> class.
        /// </summary>
        /// <param name="type">The <see cref="TokenType">token type</see></param>
        /// <param name="text">The text content of the token</param>
        /// <param name="line">The line number where the token was retrieved</param>
        /// <param name="column">The column number where the token was retrieved</param>
        /// <param name="file">The path to the file from which the token was read</param>
        /// <param name="lineContent">The full content of the line that contained the token</param>
        public Token(TokenType type, string text, int line, int column, string file, string lineContent)
        {
            Type = type;
            Text = text;
            Line = line;
            Column = column;
            File = file;
            LineContent = lineContent;
        }

        /// <summary>
        ///     Compares this token with <paramref name="other" /> and determines which one comes first in the
        ///     same file (based on line and column number).
        /// </summary>
        /// <param name="other">The other token</param>
        /// <returns>The sort order for tokens</returns>
        public int CompareTo(Token other)
        {
            // The file is compared only when both are known; a null file falls through to line and
            // column order.
            if (File != other.File && File != null && other.File != null)
            {
                return File.CompareTo(other.File);
            }

            if (Line != other.Line)
            {
                return Line.CompareTo(other.Line);
            }

            if (Column != other.Column)
            {
                return Column.CompareTo(other.Column);
            }

            // Ordinal string compare on the text breaks ties, so tokens at the same place only
            // compare as equal when their text is the same.
            if (Text != other.Text)
            {
                return Text.CompareTo(other.Text);
            }

            return 0;
        }

        /// <summary>
        ///     Returns a string representation of this instance..
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return $"{Type} {Text}";
        }
    }
}

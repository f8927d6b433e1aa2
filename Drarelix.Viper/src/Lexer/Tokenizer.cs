using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Drarelix.Viper.Utils;

namespace Drarelix.Viper.Lexer
{
    public static class Symbols
    {
        public static readonly ICollection<char> Identifier = CollectionUtils.OptimizeContains("_abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789");
        public static readonly ICollection<char> Quotes = CollectionUtils.OptimizeContains<char>(new []{'\'', '\"'});
        /// <summary>
        /// '\n' is left out because the states test it separately.
        /// </summary>
        public static readonly ICollection<char> WhiteSpace = CollectionUtils.OptimizeContains<char>(new []{' ', '\t', '\r'});
    }

    public class Token : IComparable<Token>
    {
        public readonly TokenType Type;
        public readonly string Text;
        public readonly int Line;
        public readonly int Column;
        public readonly string File;
        public readonly string LineContent;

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
        /// Files are compared only when both are known and differ; otherwise ordering falls through
        /// to line, column and then text.
        /// </summary>
        public int CompareTo(Token other)
        {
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

            if (Text != other.Text)
            {
                return Text.CompareTo(other.Text);
            }

            return 0;
        }

        public override string ToString()
        {
            return $"{Type} {Text}";
        }
    }

    public class Tokenizer
    {
        private enum TokenizerState
        {
            NewToken,
            QuotedString,
            String,
            SlashComment,
            LineComment,
            BlockComment,
            BlockCommentEnd
        }

        public static IReadOnlyList<Token> TokenizeFile(string filePath, params char[] split)
        {
            // Removing '\r' keeps Windows line endings out of token text and of the stored lines;
            // TokenizeText keeps '\r', where it is treated as whitespace.
            var content = System.IO.File.ReadAllText(filePath, Encoding.UTF8).Replace("\r", "");
            var tokenizer = new Tokenizer
                            {
                                split = new HashSet<char>(split),
                                lines = content.Split('\n')
                            };
            tokenizer.Append(content, filePath);
            return tokenizer.tokens;
        }
        public static IReadOnlyList<Token> TokenizeText(string text, string fileNameRef = "Undefined file", params char[] split)
        {
            var tokenizer = new Tokenizer
                            {
                                split = new HashSet<char>(split),
                                lines = text.Split('\n')
                            };
            tokenizer.Append(text, fileNameRef);
            return tokenizer.tokens;
        }

        private Tokenizer()
        {
            this.tokens = new List<Token>();
            this.current = new StringBuilder();
        }
        private List<Token> tokens;
        private int lineNumber;
        private int column;
        private string file;
        private StringBuilder current;
        private TokenizerState state;
        private char currentChar;
        private char previousChar;
        private string[] lines;
        private HashSet<char> split;

        void Append(string content, string file)
        {
            this.lineNumber = 1;
            this.column = 1;
            this.file = file;
            this.state = TokenizerState.NewToken;

            foreach (var c in content)
            {
                this.currentChar = c;
                this.Advance();
                this.previousChar = c;

                // Counters move after the character is handled, so a token finished at its
                // terminator is positioned using the terminator's counters.
                if (c == '\n')
                {
                    this.lineNumber++;
                    this.column = 0;
                }
                else
                {
                    this.column++;
                }
            }

            // An identifier running to the end of input has no terminator, so it is flushed here.
            if (this.state == TokenizerState.String)
            {
                this.FinalizeToken(TokenType.String);
                this.SetState(TokenizerState.NewToken);
            }

            // Any other open state means an unclosed quoted string, an unclosed block comment or a
            // lone '/'. A line comment without a final newline ends without error, and its text
            // produces no token.
            if (this.state != TokenizerState.NewToken && this.state != TokenizerState.LineComment)
            {
                this.TokenError("Unexpected end of file.");
            }
        }

        private void Advance()
        {
            switch (this.state)
            {
                default:
                    throw new InvalidOperationException("Unknown state");

                case TokenizerState.NewToken:
                    this.AdvanceNewToken();
                    break;

                case TokenizerState.QuotedString:
                    this.AdvanceQuotedString();
                    break;

                case TokenizerState.String:
                    this.AdvanceString();
                    break;

                case TokenizerState.LineComment:
                    this.AdvanceLineComment();
                    break;

                case TokenizerState.SlashComment:
                    this.AdvanceSlashComment();
                    break;

                case TokenizerState.BlockComment:
                    this.AdvanceBlockComment();
                    break;

                case TokenizerState.BlockCommentEnd:
                    this.AdvanceBlockCommentEnd();
                    break;
            }
        }

        private void AdvanceNewToken()
        {
            if (this.CurrentIs(Symbols.WhiteSpace) || this.CurrentIs('\n'))
            {
                return;
            }

            if (this.CurrentIs(Symbols.Quotes))
            {
                this.SetState(TokenizerState.QuotedString);
                return;
            }

            // Split characters are tested before identifier characters, so a letter or digit in
            // split always becomes a one-character token, and a '/' in split never starts a
            // comment.
            if (this.CurrentIs(this.split))
            {
                this.AppendToken();
                this.FinalizeToken(TokenType.Character);
                return;
            }
            if (this.CurrentIs(Symbols.Identifier))
            {
                this.AppendToken();
                this.SetState(TokenizerState.String);
                return;
            }

            if (this.CurrentIs('/'))
            {
                this.SetState(TokenizerState.SlashComment);
                return;
            }

            this.TokenError($"Unexpected character '{this.currentChar}'.");
        }

        private void AdvanceQuotedString()
        {
            // The delimiting quotes are not stored in the token text.
            if (this.CurrentIs(Symbols.Quotes))
            {
                // Any quote ends the string, so 'abc" is accepted; an empty pair "" is reported as a
                // parse error.
                if (this.current.Length == 0)
                {
                    this.TokenError("Quoted string must not be empty.");
                }
                this.FinalizeToken(TokenType.QuotedString);
                this.SetState(TokenizerState.NewToken);
                return;
            }

            if (this.CurrentIs('\n'))
            {
                this.TokenError("Quoted string must be closed on same line.");
                return;
            }

            this.AppendToken();
        }

        private void AdvanceString()
        {
            if (this.CurrentIs(Symbols.Identifier))
            {
                this.AppendToken();
                return;
            }

            // A split character right after an identifier ends it and adds its own token, so "f("
            // with '(' in split gives String "f" and Character "(".
            if (this.CurrentIs(this.split))
            {
                if (this.current.Length > 0)
                {
                    this.FinalizeToken(TokenType.String);
                }
                this.AppendToken();
                this.FinalizeToken(TokenType.Character);
                this.SetState(TokenizerState.NewToken);
                return;
            }

            if (this.CurrentIs(Symbols.WhiteSpace) || this.CurrentIs('\n'))
            {
                this.FinalizeToken(TokenType.String);
                this.SetState(TokenizerState.NewToken);
                return;
            }

            // A quote or '/' directly after an identifier is an error; whitespace or a split
            // character must come between them.
            this.TokenError($"Unexpected character '{this.currentChar}'.");
        }

        private void AdvanceLineComment()
        {
            if (this.CurrentIs('\n'))
            {
                if (this.current.Length > 0)
                {
                    this.FinalizeToken(TokenType.LineComment);
                }
                this.SetState(TokenizerState.NewToken);
                return;
            }

            this.AppendToken();
        }

        private void AdvanceSlashComment()
        {
            if (this.CurrentIs('/'))
            {
                // Line comment text excludes the // itself; an empty comment followed by newline
                // produces no token.
                this.SetState(TokenizerState.LineComment);
                return;
            }

            if (this.CurrentIs('*'))
            {
                this.SetState(TokenizerState.BlockComment);
                return;
            }

            this.TokenError($"Invalid character '{this.currentChar}'. Expected // or /* comment.");
        }

        private void AdvanceBlockComment()
        {
            if (this.CurrentIs('*'))
            {
                this.SetState(TokenizerState.BlockCommentEnd);
                return;
            }

            this.AppendToken();
        }

        private void AdvanceBlockCommentEnd()
        {
            if (this.CurrentIs('/'))
            {
                if (this.current.Length > 0)
                {
                    this.FinalizeToken(TokenType.BlockComment);
                }
                this.SetState(TokenizerState.NewToken);
                return;
            }

            if (this.CurrentIs('*'))
            {
                this.current.Append(this.previousChar);
                return;
            }

            this.AppendToken(this.previousChar);
            this.SetState(TokenizerState.BlockComment);
        }

        private void TokenError(string message)
        {
            // lineText is lines[lineNumber - 1], the line being read, but only when lineNumber is
            // at least 2 and within range; otherwise it is null.
            var previousLine = this.lineNumber - 1;
            var lineText = (previousLine > 0 && previousLine < this.lines.Count()) ? this.lines[previousLine] : null;
            throw new FileParseException(message, this.file, this.lineNumber, this.column, lineText);
        }

        private void SetState(TokenizerState state)
        {
            this.state = state;
        }

        /// <summary>
        /// '\0' means no held character, so a NUL held this way is never prepended.
        /// </summary>
        private void AppendToken(char previousChar = '\0')
        {
            if (previousChar != '\0')
            {
                this.current.Append(previousChar);
            }
            this.current.Append(this.currentChar);
        }

        private void FinalizeToken(TokenType type)
        {
            var text = this.current.ToString();
            if (string.IsNullOrEmpty(text))
            {
                throw new InvalidOperationException("Internal parser error. Tried to create empty token.");
            }

            this.current.Clear();

            // The column is found by stepping back from the current column by the text length
            // minus one; text containing a newline, as in block comments, gets column 1.
            var column = (text.Contains('\n')) ? 1 : this.column - text.Length + 1;

            if (this.lineNumber < 1 || column < 1)
            {
                throw new InvalidOperationException("Internal parser error. Invalid line or column.");
            }

            // Line and LineContent refer to the line on which the token ends.
            this.tokens.Add(new Token(type, text, this.lineNumber, column, this.file, this.lines[this.lineNumber - 1]));
        }

        private bool CurrentIs(char chr)
        {
            return this.currentChar == chr;
        }

        private bool CurrentIs(ICollection<char> group)
        {
            return group.Contains(this.currentChar);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Drarelix.Natrix.Lexer
{
    /// <summary>
    ///     Tokenizer that splits a file into language tokens.
    /// </summary>
    public class Tokenizer
    {
        /// <summary>
        ///     The state of the tokenizer
        /// </summary>
        private enum TokenizerState
        {
            /// <summary>
            /// NewToken waits for the next token; String is an unquoted identifier run;
            /// SlashComment has seen one '/'; BlockCommentEnd has seen '*' inside a block comment.
            /// </summary>
            NewToken,
            QuotedString,
            String,
            SlashComment,
            LineComment,
            BlockComment,
            BlockCommentEnd
        }

        /// <summary>
        ///     A list of tokens
        /// </summary>
        private List<Token> tokens;

        /// <summary>
        ///     The line number where the tokenizer currently is
        /// </summary>
        private int lineNumber;

        /// <summary>
        ///     The column where the tokenizer currently is
        /// </summary>
        private int column;

        /// <summary>
        ///     The path to the file being tokenized
        /// </summary>
        private string file;

        /// <summary>
        ///     The current token being appended
        /// </summary>
        private StringBuilder current;

        /// <summary>
        ///     The state of the tokenizer
        /// </summary>
        private TokenizerState state;

        /// <summary>
        ///     The character at the current position in the text
        /// </summary>
        private char currentChar;

        /// <summary>
        ///     The previous character in the text
        /// </summary>
        private char previousChar;

        /// <summary>
        ///     The lines of the text being tokenized (used for error reporting)
        /// </summary>
        private string[] lines;

        /// <summary>
        ///     Characters that an identifier must be split on other than whitespace and new lines.
        /// </summary>
        private HashSet<char> split;

        /// <summary>
        ///     Tokenizes a file
        /// </summary>
        /// <param name="filePath">The path to the file to tokenize</param>
        /// <param name="split">Optional characters that a string should be split on</param>
        /// <returns>The list of tokens</returns>
        public static IReadOnlyList<Token> TokenizeFile(string filePath, params char[] split)
        {
            // Carriage returns are removed so every line ends with '\n' alone, which keeps the
            // split lines in step with line counting.
            var content = File.ReadAllText(filePath, Encoding.UTF8).Replace("\r", "");
            var tokenizer = new Tokenizer
            {
                split = new HashSet<char>(split),
                lines = content.Split('\n')
            };

            tokenizer.Append(content, filePath);

            return tokenizer.tokens;
        }

        /// <summary>
        ///     Tokenizes a string
        /// </summary>
        /// <param name="text">The text to tokenize</param>
        /// <param name="fileNameRef">Optional reference to a source file from which the text was created.</param>
        /// <param name="split">Optional characters that a string should be split on</param>
        /// <returns>The list of tokens</returns>
        public static IReadOnlyList<Token> TokenizeText(string text, string fileNameRef = "Undefined file", params char[] split)
        {
            // Unlike TokenizeFile, '\r' is not removed here, but it is whitespace to the tokenizer
            // anyway.
            var tokenizer = new Tokenizer
            {
                split = new HashSet<char>(split),
                lines = text.Split('\n')
            };

            tokenizer.Append(text, fileNameRef);

            return tokenizer.tokens;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Tokenizer" /> class.
        /// </summary>
        private Tokenizer()
        {
            tokens = new List<Token>();
            current = new StringBuilder();
        }

        /// <summary>
        ///     Tokenizes the specified content.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="file">The path to source file.</param>
        private void Append(string content, string file)
        {
            lineNumber = 1;
            column = 1;
            this.file = file;
            state = TokenizerState.NewToken;

            foreach (var chr in content)
            {
                currentChar = chr;
                // The character is handled before the position moves on, so column still points at
                // it while its state runs.
                Advance();
                previousChar = chr;
                if (chr == '\n')
                {
                    lineNumber++;
                    // Set to 0, not 1, because the first character of the new line is counted only
                    // after it has been handled.
                    column = 0;
                }
                else
                {
                    column++;
                }
            }

            // An identifier at the very end of the input has no whitespace after it, so it is
            // finished here.
            if (state == TokenizerState.String)
            {
                FinalizeToken(TokenType.String);
                SetState(TokenizerState.NewToken);
            }

            // An open quoted string or block comment, or a lone '/', at the end is an error. A
            // line comment with no final newline ends without error, and its text never becomes a
            // token.
            if (state != TokenizerState.NewToken && state != TokenizerState.LineComment)
            {
                TokenError("Unexpected end of file.");
            }
        }

        /// <summary>
        ///     Advances to the next state
        /// </summary>
        private void Advance()
        {
            switch (state)
            {
                case TokenizerState.NewToken:
                    AdvanceNewToken();
                    break;
                case TokenizerState.QuotedString:
                    AdvanceQuotedString();
                    break;
                case TokenizerState.String:
                    AdvanceString();
                    break;
                case TokenizerState.LineComment:
                    AdvanceLineComment();
                    break;
                case TokenizerState.SlashComment:
                    AdvanceSlashComment();
                    break;
                case TokenizerState.BlockComment:
                    AdvanceBlockComment();
                    break;
                case TokenizerState.BlockCommentEnd:
                    AdvanceBlockCommentEnd();
                    break;
                default:
                    throw new InvalidOperationException("Unknown state");
            }
        }

        /// <summary>
        ///     Advances the state of the tokenizer from a 'NewToken' state.
        /// </summary>
        private void AdvanceNewToken()
        {
            if (CurrentIs(Symbols.WhiteSpace) || CurrentIs('\n')) return;

            // The opening quote is not stored. Any quote closes a string, so 'abc" is accepted.
            if (CurrentIs(Symbols.Quotes))
            {
                SetState(TokenizerState.QuotedString);
            }
            else if (CurrentIs(split))
            {
                AppendToken();

                FinalizeToken(TokenType.Character);
            }
            else if (CurrentIs(Symbols.Identifier))
            {
                AppendToken();

                SetState(TokenizerState.String);
            }
            else if (CurrentIs('/'))
            {
                SetState(TokenizerState.SlashComment);
            }
            else
            {
                // Anything outside these groups, such as '+' when it is not in the split set,
                // stops tokenizing.
                TokenError($"Unexpected character '{currentChar}'.");
            }
        }

        /// <summary>
        ///     Advances the state of the tokenizer from a 'QuotedString' state.
        /// </summary>
        private void AdvanceQuotedString()
        {
            if (CurrentIs(Symbols.Quotes))
            {
                if (current.Length == 0) TokenError("Quoted string must not be empty.");
                FinalizeToken(TokenType.QuotedString);
                SetState(TokenizerState.NewToken);
            }
            else if (CurrentIs('\n'))
            {
                // A quoted string may not run over a line break. An empty string "" is reported
                // as a parse error when it closes.
                TokenError("Quoted string must be closed on same line.");
            }
            else
            {
                AppendToken();
            }
        }

        /// <summary>
        ///     Advances the state of the tokenizer from a 'String' state.
        /// </summary>
        private void AdvanceString()
        {
            if (CurrentIs(Symbols.Identifier))
            {
                AppendToken();
            }
            else if (CurrentIs(split))
            {
                // In this state the text always has at least one character, so this check always
                // passes.
                if (current.Length > 0)
                {
                    FinalizeToken(TokenType.String);
                }

                AppendToken();
                FinalizeToken(TokenType.Character);
                SetState(TokenizerState.NewToken);
            }
            else if (CurrentIs(Symbols.WhiteSpace) || CurrentIs('\n'))
            {
                FinalizeToken(TokenType.String);
                SetState(TokenizerState.NewToken);
            }
            else
            {
                TokenError($"Unexpected character '{currentChar}'.");
            }
        }

        /// <summary>
        ///     Advances the state of the tokenizer from a 'LineComment' state.
        /// </summary>
        private void AdvanceLineComment()
        {
            if (CurrentIs('\n'))
            {
                if (current.Length > 0) FinalizeToken(TokenType.LineComment);
                SetState(TokenizerState.NewToken);
            }
            else
            {
                AppendToken();
            }
        }

        /// <summary>
        ///     Advances the state of the tokenizer from a 'SlashComment' state.
        /// </summary>
        private void AdvanceSlashComment()
        {
            if (CurrentIs('/'))
            {
                SetState(TokenizerState.LineComment);
            }
            else if (CurrentIs('*'))
            {
                SetState(TokenizerState.BlockComment);
            }
            else
            {
                TokenError($"Invalid character '{currentChar}'. Expected // or /* comment.");
            }
        }

        /// <summary>
        ///     Advances the state of the tokenizer from a 'BlockComment' state.
        /// </summary>
        private void AdvanceBlockComment()
        {
            // The '*' is held back until the next character shows whether it ends the comment.
            if (CurrentIs('*'))
            {
                SetState(TokenizerState.BlockCommentEnd);
            }
            else
            {
                AppendToken();
            }
        }

        /// <summary>
        ///     Advances the state of the tokenizer from a 'BlockCommentEnd' state (which is the state that happens when after a *
        ///     character).
        /// </summary>
        private void AdvanceBlockCommentEnd()
        {
            if (CurrentIs('/'))
            {
                if (current.Length > 0) FinalizeToken(TokenType.BlockComment);
                SetState(TokenizerState.NewToken);
            }
            else if (CurrentIs('*'))
            {
                current.Append(previousChar);
            }
            else
            {
                AppendToken(true);
                SetState(TokenizerState.BlockComment);
            }
        }

        /// <summary>
        ///     Logs a tokenization error based on current line and column.
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <exception cref="FileParseException"></exception>
        private void TokenError(string message)
        {
            // Line numbers start at 1 while the array of lines starts at 0; the range check leaves
            // the line text null when it is out of range.
            var errLineNumber = lineNumber - 1;

            throw new FileParseException(message, file, lineNumber, column, errLineNumber >= 0 && errLineNumber < lines.Count() ? lines[errLineNumber] : null);
        }

        /// <summary>
        ///     Sets the state of the tokenizer.
        /// </summary>
        /// <param name="state">The state.</param>
        private void SetState(TokenizerState state)
        {
            this.state = state;
        }

        /// <summary>
        ///     Appends the current character to the token string.
        /// </summary>
        /// <param name="includePrevious">
        ///     if set to <c>true</c> the previous character was needed to determine a certain state change
        ///     (that meant it no longer belonged to the previous token)
        /// </param>
        private void AppendToken(bool includePrevious = false)
        {
            if (includePrevious)
            {
                current.Append(previousChar);
            }

            current.Append(currentChar);
        }

        /// <summary>
        ///     Finalizes the token and appends it to the result list.
        /// </summary>
        /// <param name="type">The token type</param>
        private void FinalizeToken(TokenType type)
        {
            var text = current.ToString();
            if (string.IsNullOrEmpty(text)) throw new InvalidOperationException("Internal parser error. Tried to create empty token.");

            current.Clear();

            // For a one-line token the start column is found by going back its length from the
            // last character, so "abc" ending at column 7 starts at 5. Text that spans lines is
            // given column 1.
            int actualColumn = text.Contains('\n') ? 1 : column - text.Length + 1;
            if (lineNumber < 1 || actualColumn < 1) throw new InvalidOperationException("Internal parser error. Invalid line or column.");

            // Line and line text are where the token ends, so a block comment over several lines
            // is reported at its last line.
            tokens.Add(new Token(type, text, lineNumber, actualColumn, file, lines[lineNumber - 1]));
        }

        /// <summary>
        ///     Checks if the current character matches <paramref name="chr" />.
        /// </summary>
        /// <param name="chr">The character</param>
        /// <returns>Value indicating if the that character is the same as the current character</returns>
        private bool CurrentIs(char chr) => currentChar == chr;

        /// <summary>
        ///     Checks if the current character is within a specific group.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <returns>Value indicating if the that character is the same as the current character</returns>
        private bool CurrentIs(ICollection<char> group) => group.Contains(currentChar);
    }
}

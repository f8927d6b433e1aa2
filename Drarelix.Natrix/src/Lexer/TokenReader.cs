using System;
using System.Collections.Generic;
using System.Linq;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Lexer
{
    /// <summary>
    ///     Token reader.
    /// </summary>
    public class TokenReader
        : List<Token>
    {
        /// <summary>
        ///     The list of tokens
        /// </summary>
        private List<Token> _tokens;

        /// <summary>
        ///     The index of the current token
        /// </summary>
        private int _currentToken;


        /// <summary>
        ///     Load the specified filePath and skipComments.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <param name="skipComments">If set to <c>true</c> skip comments.</param>
        /// <param name="split">Optional characters for which tokens should be split on</param>
        /// <returns>The token reader.</returns>
        public static TokenReader Load(string filePath, bool skipComments = true, params char[] split)
        {
            IEnumerable<Token> tokens = Tokenizer.TokenizeFile(filePath, split);
            if (skipComments)
            {
                tokens = tokens.Where(x => !x.Type.IsOneOf(TokenType.LineComment, TokenType.BlockComment));
            }

            // The list is copied, so the comment filter runs only once.
            return new TokenReader {_tokens  = new List<Token>(tokens)};
        }

        public static TokenReader Parse(string expression, string name, bool skipComments = true, params char[] split)
        {
           IEnumerable<Token> tokens = Tokenizer.TokenizeText(expression, name, split);
           if (skipComments)
           {
               tokens = tokens.Where(x => !x.Type.IsOneOf(TokenType.LineComment, TokenType.BlockComment));
           }

           return new TokenReader { _tokens = new List<Token>(tokens) };
        }
        /// <summary>
        ///     Log a parse error with the current token.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <returns>void.</returns>
        /// <exception cref="FileParseException"></exception>
        public void ParseError(string message)
        {
            var token = Current();
            // At the end there is no current token, so the file name is taken from the token
            // before, and line and column are -1.
            var fileName = token?.File ?? (_currentToken > 0 ? Current(-1)?.File : null);

            throw new FileParseException(message, fileName, token?.Line ?? -1, token?.Column ?? -1, token?.LineContent);
        }

        /// <summary>
        ///     Log a parse error - that the current token didn't match an expected token.
        /// </summary>
        /// <param name="expected">The expected value.</param>
        /// <returns>void.</returns>
        public void ParseErrorUnexpectedToken(string expected)
        {
            ParseError($"Unexpected token '{Current()?.Text}'. Expected {expected}.");
        }

        /// <summary>
        ///     Log a parse error - that the current token didn't match an expected token.
        /// </summary>
        /// <param name="expected">The expected character.</param>
        /// <returns>void.</returns>
        public void ParseErrorUnexpectedToken(char expected)
        {
            ParseErrorUnexpectedToken(expected.ToString());
        }

        /// <summary>
        ///     Gets the current token.
        /// </summary>
        /// <param name="lookAhead">look ahead relative to the token (default is 0 which means the current toke).  </param>
        /// <returns>
        ///     The valueToken object if it exists at the current pointer position or null it does not exist at that
        ///     position.
        /// </returns>
        public Token Current(int lookAhead = 0)
        {
            // A look past the end gives null instead of throwing. A negative look-behind is not
            // range checked.
            if (_currentToken + lookAhead >= _tokens.Count)
            {
                return null;
            }

            return _tokens[_currentToken + lookAhead];
        }

        /// <summary>
        ///     Advance to the next valueToken. Optionally advance multiple tokens.
        /// </summary>
        /// <param name="count">The number of tokens to advance (default is one).</param>
        /// <returns>The cumulative text for tokens advanced.</returns>
        public string Advance(int count = 1)
        {
            string result = "";
            for (var i = 0; i < count; i++)
            {
                // Advancing past the last token throws here, so the clamp below never runs on a
                // list that is too short.
                result += _tokens[_currentToken];
                _currentToken++;
            }

            // Keeps the position at most equal to Count, so IsEof and Current stay consistent.
            if (_currentToken > _tokens.Count)
            {
                _currentToken = _tokens.Count;
            }

            return result;
        }

        /// <summary>
        ///     Are we at the end of the valueToken list?
        /// </summary>
        /// <param name="lookAhead">value to look past end of valueToken list (1 means Eof token, 2 means one past the end, etc. ). </param>
        /// <returns>True if we are past the token specified by lookahead.</returns>
        public bool IsEof(int lookAhead = 0)
        {
            return _currentToken + lookAhead >= _tokens.Count;
        }

        /// <summary>
        ///     Is the current token the character token provided.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns>TRUE if the current valueToken is the token specified. FALSE otherwise.</returns>
        public bool IsCharacter(string token)
        {
            // Matches several single-character tokens in a row, so "=>" needs '=' and '>' as two
            // Character tokens next to each other. An empty string always matches.
            for (int i = 0; i < token.Length; i++)
            {
                var t = Current(i);
                if (t != null && t.Type == TokenType.Character)
                {
                    if (t.Text == token[i].ToString()) continue;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        ///     Determines if a token is a character.
        /// </summary>
        /// <param name="token">The token to look for.</param>
        /// <param name="lookAhead">look ahead relative to the token (default is 0 which means the current toke). </param>
        /// <returns>TRUE if the current valueToken is the token specified. FALSE otherwise.</returns>
        public bool IsCharacter(char token, int lookAhead = 0)
        {
            var cur = Current(lookAhead);
            if (cur == null) return false;

            return cur.Type == TokenType.Character && cur.Text == token.ToString();
        }

        /// <summary>
        ///     TRUE if the current valueToken is a string type token.
        /// </summary>
        /// <param name="lookAhead">look ahead relative to the token (default is 0 which means the current toke). </param>
        /// <returns>True if I have a string literal token.</returns>
        public bool IsString(int lookAhead = 0)
        {
            var cur = Current(lookAhead);
            if (cur == null) return false;

            return (cur.Type == TokenType.String);
        }

        /// <summary>
        ///     TRUE if the current valueToken is a quoted string type token.
        /// </summary>
        /// <param name="lookAhead">look ahead relative to the token (default is 0 which means the current toke). </param>
        /// <returns>True if I have a string literal token.</returns>
        public bool IsQuotedString(int lookAhead = 0)
        {
             var cur = Current(lookAhead);
            if (cur == null) return false;

            return (cur.Type == TokenType.QuotedString);
        }

        /// <summary>
        ///     TRUE if the current valueToken is a string of either type (QuotedString or String).
        /// </summary>
        /// <param name="lookAhead">look ahead relative to the token (default is 0 which means the current toke). </param>
        /// <returns>True if I have a string literal token.</returns>
        public bool IsAnyString(int lookAhead = 0)
        {
             var cur = Current(lookAhead);
            if (cur == null) return false;

            return cur.Type == TokenType.QuotedString || cur.Type == TokenType.String;
        }

    }
}

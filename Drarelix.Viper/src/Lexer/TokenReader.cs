/*
 * Tokenizes a file or a string and walks the resulting list with a cursor, optionally dropping
 * line and block comments first. Parsers peek with Current and the Is* tests, which return null or
 * false past the end, consume tokens with Advance, and report failures through ParseError using
 * the current token's position.
 */
using System.Linq;
using System.Collections.Generic;
using Drarelix.Viper.Utils;

namespace Drarelix.Viper.Lexer
{
    public class TokenReader : List<Token>
    {
        public static TokenReader Load(string filePath, bool skipComments = true, params char[] split)
        {
            IEnumerable<Token> tokens = Tokenizer.TokenizeFile(filePath, split);
            if(skipComments)
                tokens = tokens.Where(x => !x.Type.IsOneOf(TokenType.LineComment, TokenType.BlockComment));
            // The tokens live in _tokens; every member here reads that list, not the inherited
            // List<Token> contents.
            return new()
            {
                _tokens = new(tokens)
            };
        }

        public static TokenReader Parse(string expression, string name, bool skipComments = true, params char[] split)
        {
            IEnumerable<Token> tokens = Tokenizer.TokenizeText(expression, name, split);
            if(skipComments)
                tokens = tokens.Where(x => !x.Type.IsOneOf(TokenType.LineComment, TokenType.BlockComment));
            return new()
            {
                _tokens = new(tokens)
            };
        }

        public void ParseError(string message)
        {
            var t = Current();
            // At end of input there is no current token, so the file name comes from the last
            // token, and line and column are reported as -1.
            var file = t?.File ?? (_currentToken > 0 ? Current(-1)?.File : null);
            throw new FileParseException(message, file, t?.Line ?? -1, t?.Column ?? -1, t?.LineContent);
        }

        public void ParseErrorUnexpectedToken(string expected)
        {
            ParseError($"Unexpected token '{Current()?.Text}'. Expected {expected}.");
        }

        public void ParseErrorUnexpectedToken(char expected)
        {
            ParseErrorUnexpectedToken(expected.ToString());
        }

        public Token Current(int lookAhead = 0)
        {
            if (_currentToken + lookAhead >= _tokens.Count)
            {
                return null;
            }
            return _tokens[_currentToken + lookAhead];
        }

        /// <summary>
        /// Returns the concatenated ToString of each consumed token, which is its type and text, so
        /// consuming an identifier foo gives "String foo". Callers should check IsEof first,
        /// because indexing the list past its end throws.
        /// </summary>
        public string Advance(int count = 1)
        {
            string output = "";
            for (int i = 0; i < count; i++)
            {
                output += _tokens[_currentToken]?.ToString();
                _currentToken++;
            }
            if (_currentToken > _tokens.Count)
            {
                _currentToken = _tokens.Count;
            }
            return output;
        }

        public bool IsEof(int lookAhead = 0)
        {
            return _currentToken + lookAhead >= _tokens.Count;
        }

        /// <summary>
        /// Matches each character against consecutive tokens, so IsCharacter("-&gt;") is true only
        /// when the current token is Character "-" and the next is Character "&gt;". An empty
        /// string returns true.
        /// </summary>
        public bool IsCharacter(string token)
        {
            for (int i = 0; i < token.Length; i++)
            {
                var current = Current(i);
                if (current != null && current.Type == TokenType.Character && current.Text == token[i].ToString())
                    continue;
                return false;
            }
            return true;
        }

        public bool IsCharacter(char token, int lookAhead = 0)
        {
            var current = Current(lookAhead);
            if (current == null)
            {
                return false;
            }
            return current.Type == TokenType.Character && current.Text == token.ToString();
        }

        public bool IsString(int lookAhead = 0)
        {
            var current = Current(lookAhead);
            if (current == null)
            {
                return false;
            }
            return current.Type == TokenType.String;
        }

        public bool IsQuotedString(int lookAhead = 0)
        {
            var current = Current(lookAhead);
            if (current == null)
            {
                return false;
            }
            return current.Type == TokenType.QuotedString;
        }

        public bool IsAnyString(int lookAhead = 0)
        {
            var current = Current(lookAhead);
            if (current == null)
            {
                return false;
            }
            // Quoted strings do not count here; only plain String tokens do.
            return current.Type == TokenType.String;
        }

        /// <summary>
        /// Ranges from 0 to _tokens.Count, where Count means end of input.
        /// </summary>
        private List<Token> _tokens;
        private int _currentToken;
    }
}

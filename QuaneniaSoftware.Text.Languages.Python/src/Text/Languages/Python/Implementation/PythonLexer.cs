#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Globalization;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Lexing;
using QuaneniaSoftware.Text.Lexing.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
	/// <summary>
	/// Represents a lexer for the Python language.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Lexer")]
  public class PythonLexer : MergableLexerBase
	{
    
    private LexicalStateCollection lexicalStates;
    /// <summary>
    /// These are the line-break characters. A comment, a whitespace run or a non-triple-quoted
    /// string stops before any of them, so a line break always gets a token of its own.
    /// </summary>
    private char[] crChars = { '\n', '\u0085', '\u2028', '\u2029' };

    /// <summary>
    /// Shared by all instances and filled once, on the first construction, from the token IDs that
    /// are classified as keywords. It maps each keyword's description text to its token ID.
    /// </summary>
    private static Dictionary<string, int> keywords = new Dictionary<string, int>();

    /// <summary>
    /// Initializes a new instance of the <see cref="PythonLexer"/> class.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.String.ToLower")]
    public PythonLexer()
      : base()
    {
      this.KeyCore = "py";

      // Store a shared instance of the lexical state ID provider
      this.LexicalStateIdProviderCore = new PythonLexicalStateId();

      // Store a shared instance of the token ID provider
      this.TokenIdProviderCore = new PythonTokenId();

      // Load known keywords
      lock (keywords) {
        // The lock and the count check together make sure that concurrent first constructions fill
        // the table only once.
        if (keywords.Count == 0) {
          for (int tokenId = this.TokenIdProviderCore.MinId; tokenId <= this.TokenIdProviderCore.MaxId; tokenId++) {
            if (PythonTokenId.IsKeywordClassificationType(tokenId))
              keywords[this.TokenIdProviderCore.GetDescription(tokenId)] = tokenId;
          }
        }
      }

      // Define available lexical states
      lexicalStates = new LexicalStateCollection(this);
      // The only state. GetNextToken lexes only when the state ID equals this value.
      ProgrammaticLexicalState normalState = new ProgrammaticLexicalState(PythonLexicalStateId.Default, "Normal");
      LexicalStates.Add(normalState);

      // Define default state
      this.DefaultLexicalStateCore = normalState;
    }
    
    /// <summary>
    /// Reads the specified text if it is next in the reader; otherwise leaves the reader where it was.
    /// </summary>
    /// <param name="reader">A <see cref="ITextBufferReader"/> instance that is used to parse the token.</param>
    /// <param name="textToMatch">The text to match.</param>
    /// <returns><c>true</c> if the text was matched and read; otherwise, <c>false</c>.</returns>
    private static bool canParseStringEncoding(ITextBufferReader reader, string textToMatch)
    {
      // This counts how many characters were actually read, so that a failed match can step back
      // exactly that many and leave the reader where it started.
      int matchedLength = 0;

      for (int i = 0; i < textToMatch.Length; ++i) {
        if (reader.Peek() != textToMatch[i]) {
          continue;
        }
        matchedLength++;
        reader.Read();
      }

      // The match succeeds only when every character of the text was read. For example, when
      // looking for two quotes after an opening quote, it succeeds only if two more quotes follow.
      if (matchedLength == textToMatch.Length)
        return true;

      while (matchedLength-- > 0)
        reader.ReadReverse();

      return false;
    }

    /// <summary>
    /// Looks ahead, past blanks and line breaks, for one of the specified texts without moving the reader.
    /// </summary>
    /// <param name="reader">A <see cref="ITextBufferReader"/> instance that is used to parse the token.</param>
    /// <param name="matchFunction">An optional test for the character that follows the matched text.</param>
    /// <param name="textOptions">The texts to look for.</param>
    /// <returns><c>true</c> if one of the texts was found; otherwise, <c>false</c>.</returns>
    private static bool parseConditions(ITextBufferReader reader, Func<char, bool> matchFunction, params string[] textOptions)
    {

      // The reader is always moved back to where it started before returning, so this is a pure
      // look-ahead.
      bool isExpValid = false;
      char[] matchChars = { ' ', '\t', '\\', '\n', '\u0085', '\u2028', '\u2029' };

      int matchPosition = reader.Offset;

      while (!reader.IsAtEnd) {
        char c = reader.Peek();

        // Blanks, backslashes and line breaks are skipped, so the text searched for can sit on a
        // later line after a line continuation.
        if (Array.IndexOf(matchChars, c) != -1) {
          reader.Read();
          continue;
        }

        // Only the first character that is not skipped is tested. The loop always ends after one
        // pass over the options.
        foreach (string textToMatch in textOptions) {
          if (canParseStringEncoding(reader, textToMatch)) {
            // A text counts as found only if the optional test also accepts the character right
            // after it.
            if ((matchFunction == null) || matchFunction(reader.Peek())) {
              isExpValid = true;
              break;
            }
          }
        }
        break;
      }

      while (reader.Offset > matchPosition) {
        reader.ReadReverse();
      }

      return isExpValid;
    }

    /// <summary>
    /// Parses an identifier, keyword or prefixed string.
    /// </summary>
    /// <param name="reader">A <see cref="ITextBufferReader"/> instance that is used to parse the token.</param>
    /// <param name="startCharacter">The starting character.</param>
    /// <returns>The ID of the matched token.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.Char.ToLower(System.Char)")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    private int keyMatch(ITextBufferReader reader, char startCharacter)
    {
      bool isRaw = false;
      bool isString = false;
      bool isTriple = false;

      // The string prefixes are checked case-insensitively. If the character after a two-letter
      // prefix is not a quote, the second letter is stepped back and the text is lexed as an
      // identifier instead.
      switch (startCharacter) {
        case 'F':
        case 'f':
          switch (reader.Peek()) {
            case 'R':
            case 'r':
              reader.Read();
              // For an f or fr prefix, the true flag is passed as the fourth argument of
              // matchString, which turns on the tracking of brace expressions.
              if (reader.Peek() == '"' || reader.Peek() == '\'') {
                isString = true;
                isTriple = true;
              } else {
                reader.ReadReverse();
              }
              break;
            case '"':
            case '\'':
              isString = true;
              isTriple = true;
              break;
          }
          break;
        case 'R':
        case 'r':
          switch (reader.Peek()) {
            case 'B':
            case 'b':
              reader.Read();
              if (reader.Peek() == '"' || reader.Peek() == '\'') {
                // The b, rb and br prefixes set isRaw, and these strings all get one fixed token
                // ID whatever their quote kind.
                isRaw = true;
                break;
              } else {
                reader.ReadReverse();
              }
              break;
            case 'F':
            case 'f':
              reader.Read();
              if (reader.Peek() == '"' || reader.Peek() == '\'') {
                isString = true;
                isTriple = true;
              } else {
                reader.ReadReverse();
              }
              break;
            case '"':
            case '\'':
              isString = true;
              break;
          }
          break;
        case 'U':
        case 'u':
        case 'B':
        case 'b':
          switch (reader.Peek()) {
            case 'R':
            case 'r':
              reader.Read();
              if (reader.Peek() == '"' || reader.Peek() == '\'') {
                // A u prefix yields an ordinary string, while a b prefix yields the fixed
                // byte-string ID.
                if (char.ToUpperInvariant(startCharacter) == 'B')
                  isRaw = true;
                else
                  isString = true;
              } else {
                reader.ReadReverse();
              }
              break;
            case '"':
            case '\'':
              if (char.ToUpperInvariant(startCharacter) == 'B')
                isRaw = true;
              else
                isString = true;
              break;
          }
          break;
      }

      // Determine string type
      if (isString || isRaw) {
        // The opening quote is read here. If two more of the same quote follow, they are consumed
        // as well and the string is treated as triple-quoted.
        char stringDelimeter = reader.Read();
        int stringTokenId = matchString(reader, stringDelimeter, canParseStringEncoding(reader, stringDelimeter.ToString() + stringDelimeter.ToString()), isTriple);
        if (isRaw)
          return PythonTokenId.LiteralBytes;
        return stringTokenId;
      }

      // This is decided before the identifier is read, because only the start character and the
      // one after it show whether the name begins with "__".
      bool isDoubleUnderscore = ((startCharacter == '_') && (reader.Peek() == '_'));
      // The start character has already been read, so the identifier text begins one character
      // before the current offset.
      int keywordStartOffset = reader.Offset - 1;

      // Move to the end of the identifier
      while (!reader.IsAtEnd) {
        // The reader overshoots by one character to find the end of the identifier, then steps
        // back so that character can start the next token.
        if (!IsIdentifierPartCharacter(reader.Read())) {
          reader.ReadReverse();
          break;
        }
      }

      // Special case: check for trailing double underscore
      if (isDoubleUnderscore) {
        // A name that starts with "__" and ends with "__" gets token SystemIdentifier. For example,
        // "__init__" qualifies. The reader is moved back one character and then forward again, so
        // its offset is unchanged.
        if (reader.PeekReverse() == '_') {
          reader.ReadReverse();
          bool isTrippleUnderscore = (reader.PeekReverse() == '_');
          reader.Read();
          if (isTrippleUnderscore)
            return PythonTokenId.SystemIdentifier;
        }
      }

      // Check for keywords
      if ((startCharacter >= 'a') && (startCharacter <= 'z')) {
        int tokenId;
        if (keywords.TryGetValue(reader.GetSubstring(keywordStartOffset, reader.Offset - keywordStartOffset), out tokenId)) {
          // These four keyword IDs are lexed as plain identifiers when they directly follow a '.',
          // as in "obj.name".
          if ((tokenId == PythonTokenId.KeywordAsync) || (tokenId == PythonTokenId.KeywordAwait) || (tokenId == PythonTokenId.KeywordCase) || (tokenId == PythonTokenId.KeywordMatch)) {
            if ((keywordStartOffset > 0) && (reader.GetSubstring(keywordStartOffset - 1, 1) == "."))
              return PythonTokenId.Identifier;
          }
          // For these two IDs, when the next non-blank character is ']', ')' or a line break, the
          // word is used as a name and is lexed as an identifier.
          if ((tokenId == PythonTokenId.KeywordCase) || (tokenId == PythonTokenId.KeywordMatch)) {
            if (parseConditions(reader, null, "]", ")", "\n"))
              return PythonTokenId.Identifier;
            // A single '.' after the word means attribute access, so the word becomes an
            // identifier. A '.' followed by another '.' or by a digit keeps the keyword ID.
            if (parseConditions(reader, null, ".")) {
              if (!parseConditions(reader, (x) => (x == '.') || ((x >= '0') && (x <= '9')), ".")) {
                return PythonTokenId.Identifier;
              }
            }
          }
          return tokenId;
        }
        return PythonTokenId.Identifier;
      }
      return PythonTokenId.Identifier;
    }

    /// <summary>
    /// Parses a numeric literal.
    /// </summary>
    /// <param name="reader">A <see cref="ITextBufferReader"/> instance that is used to parse the token.</param>
    /// <param name="startCharacter">The starting character.</param>
    /// <returns>The ID of the matched token.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.Char.ToLower(System.Char)")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    private int matchDecimal(ITextBufferReader reader, char startCharacter)
    {
      int tokenId = PythonTokenId.LiteralDecimalInteger;

      // Process numeric prefix
      if (startCharacter == '0') {
        // A prefix letter is matched case-insensitively. For example, "0x1F", "0o17" and "0b101"
        // each return their own ID right away, with no fraction, exponent or imaginary part.
        switch (char.ToUpperInvariant(reader.Peek())) {
          case 'B':
            reader.Read();
            while ("01_".IndexOf(reader.Peek()) != -1) {
              // An underscore is accepted only when a valid digit follows it. In "0b1_1" the
              // underscore is consumed, but in "0b1_" the reader steps back so the underscore is
              // left unread.
              if ((reader.Read() == '_') && ("01".IndexOf(reader.Peek()) == -1)) {
                reader.ReadReverse();
                break;
              }
            }
            return PythonTokenId.LiteralBinaryInteger;
          case 'O':
            reader.Read();
            while ("01234567_".IndexOf(reader.Peek()) != -1) {
              if ((reader.Read() == '_') && ("01234567".IndexOf(reader.Peek()) == -1)) {
                reader.ReadReverse();
                break;
              }
            }
            return PythonTokenId.LiteralOctalInteger;
          case 'X':
            reader.Read();
            while ("0123456789abcdefABCDEF_".IndexOf(reader.Peek()) != -1) {
              if ((reader.Read() == '_') && ("0123456789abcdefABCDEF".IndexOf(reader.Peek()) == -1)) {
                reader.ReadReverse();
                break;
              }
            }
            return PythonTokenId.LiteralHexadecimalInteger;
          // Any run of leading zeros is consumed here, so "000" is lexed as one integer.
          case '0':
            while (reader.Peek() == '0')
              reader.Read();
            break;
        }
      }

      // Parse integer digit(s)
      if (startCharacter != '.') {
        while ("0123456789_".IndexOf(reader.Peek()) != -1) {
          if ((reader.Read() == '_') && ("0123456789".IndexOf(reader.Peek()) == -1)) {
            reader.ReadReverse();
            break;
          }
        }
      }

      // Parse optional fraction portion
      if ((startCharacter == '.') || (reader.Peek() == '.')) {
        tokenId = PythonTokenId.LiteralReal;
        if (startCharacter != '.')
          reader.Read(); // Move past the '.'
        if (char.IsNumber(reader.Peek())) {
          reader.Read();
          while ("0123456789_".IndexOf(reader.Peek()) != -1) {
            if ((reader.Read() == '_') && ("0123456789".IndexOf(reader.Peek()) == -1)) {
              reader.ReadReverse();
              break;
            }
          }
        }
      }

      // Parse optional exponent
      if (char.ToUpperInvariant(reader.Peek()) == 'E') {
        tokenId = PythonTokenId.LiteralReal;
        reader.Read();  // Move past [eE]
        // An 'e' that is not followed by a sign or a digit is stepped back. So in "1else" the
        // number ends at "1", and "else" is lexed next.
        if ("+-0123456789".IndexOf(reader.Peek()) == -1) {
          reader.ReadReverse();
        } else {
          if ("+-".IndexOf(reader.Peek()) != -1)
            reader.Read();
          if (char.IsNumber(reader.Peek())) {
            reader.Read();
            while ("0123456789_".IndexOf(reader.Peek()) != -1) {
              if ((reader.Read() == '_') && ("0123456789".IndexOf(reader.Peek()) == -1)) {
                reader.ReadReverse();
                break;
              }
            }
          }
        }
      }

      // Parse optional imaginary suffix
      if (char.ToUpperInvariant(reader.Peek()) == 'J') {
        reader.Read();
        tokenId = PythonTokenId.LiteralImaginary;
      }

      return tokenId;
	  }

    /// <summary>
    /// Parses a single line comment up to the end of the line.
    /// </summary>
    /// <param name="reader">A <see cref="ITextBufferReader"/> instance that is used to parse the token.</param>
    /// <returns>The ID of the comment token.</returns>
    private int singleLineCommentTypeParser(ITextBufferReader reader)
    {
      // The comment stops before the line break, so the break is lexed as its own token.
      while (!reader.IsAtEnd) {
        if (Array.IndexOf(crChars, reader.Peek()) > -1)
          break;
        reader.Read();
      }
      return PythonTokenId.CommentSingleLine;
    }

    /// <summary>
    /// Parses the rest of a string literal whose opening delimiter has been read.
    /// </summary>
    /// <param name="reader">A <see cref="ITextBufferReader"/> instance that is used to parse the token.</param>
    /// <param name="startCharacter">The quote character that opened the string.</param>
    /// <param name="isTripleString">Indicates whether this is a triple-quoted string.</param>
    /// <param name="isFormatString">Indicates whether this is a format string with embedded expressions.</param>
    /// <returns>The ID of the matched token.</returns>
    private static int matchString(ITextBufferReader reader, char startCharacter, bool isTripleString, bool isFormatString) {

      // blockDepth counts the open '{' expressions in a format string. While it is above zero,
      // quote characters start nested strings instead of closing this one.
      int blockDepth = 0;
      bool isComplete = false;
      char c;

      while ((!isComplete) && (!reader.IsAtEnd)) {
        c = reader.Read();

        switch (c) {
          case '\'':
          case '\"':
            if (blockDepth != 0) {
              // Skip a string nested in an embedded expression
              string doubleDelimiter = c.ToString() + c.ToString();
              // A nested string inside an expression is skipped as a whole, so its quotes cannot
              // end the outer string. A nested string opened with three quotes ends only at three
              // quotes.
              if (canParseStringEncoding(reader, doubleDelimiter)) {
                while (!reader.IsAtEnd) {
                  if ((reader.Read() == c) && (canParseStringEncoding(reader, doubleDelimiter)))
                    break;
                }
              } else {
                while (!reader.IsAtEnd) {
                  if (reader.Read() == c)
                    break;
                }
              }
            } else if (c == startCharacter) {
              // A triple-quoted string closes only at three of its own quotes in a row. A single
              // quote of that kind inside the string is treated as text.
              isComplete = (!isTripleString) || canParseStringEncoding(reader, startCharacter.ToString() + startCharacter.ToString());
            }
            break;
          // The character after a backslash is skipped, so an escaped quote or line break does not
          // end the string.
          case '\\':
            // Do not process escaped characters
            reader.Read();
            break;
          case '{':
            if (isFormatString) {
              // At the top level, a doubled brace "{{" or "}}" is a literal brace and does not
              // open or close an expression.
              if ((blockDepth == 0) && (reader.Peek() == '{'))
                reader.Read();
              else
                blockDepth++;
            }
            break;
          case '}':
            if (isFormatString) {
              if ((blockDepth == 0) && (reader.Peek() == '}'))
                reader.Read();
              else
                blockDepth = Math.Max(0, blockDepth - 1);
            }
            break;
          case '\n':
          case '\u0085'  /* next line */:
          case '\u2028'  /* line separator */:
          case '\u2029'  /* paragraph separator */:
            // A line break ends a single-line string that was never closed. The break is stepped
            // back so it gets its own token, and the string still gets its normal ID.
            if (!isTripleString) {
              reader.ReadReverse();
              isComplete = true;
            }
            break;
        }
      }

      // The ID depends only on the quote kind and on whether the string is triple-quoted. A string
      // that is never closed keeps the same ID and runs to the end of the text.
      if (isTripleString)
        return (startCharacter == '"') ? PythonTokenId.LiteralDoubleQuoteLongString : PythonTokenId.LiteralSingleQuoteLongString;
      return (startCharacter == '"') ? PythonTokenId.LiteralDoubleQuoteString : PythonTokenId.LiteralSingleQuoteString;
    }

    /// <summary>
    /// Returns all lexical state transitions of this lexer.
    /// </summary>
    /// <returns>The lexical state transitions.</returns>
    public override IEnumerable<ILexicalStateTransition> GetAllLexicalStateTransitions() {
      return lexicalStates.GetAllLexicalStateTransitions();
    }

    /// <summary>
    /// Returns the collection of available lexical states for this parser.
    /// </summary>
    /// <returns>An <see cref="ILexicalStateCollection"/>.</returns>
    public ILexicalStateCollection LexicalStates {
      get { return lexicalStates; }
    }

    /// <summary>
    /// Returns the next token from the specified <see cref="ITextBufferReader"/>.
    /// </summary>
    /// <param name="reader">A <see cref="ITextBufferReader"/> instance that is used to parse the token.</param>
    /// <param name="lexicalState">The starting <see cref="ILexicalState"/> for the parse.</param>
    /// <returns>A <see cref="MergableLexerResult"/> containing the results of the parse.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
    public override MergableLexerResult GetNextToken(ITextBufferReader reader, ILexicalState lexicalState) {
      if (reader == null)
        throw new ArgumentNullException("reader");
      if (lexicalState == null)
        throw new ArgumentNullException("lexicalState");

      // Declare locals
      int matchedTokenId = -2;
      char c;
      char c2;

      // One character is always read first. Each branch then reads on from it, and a branch that
      // does not match leaves the ID at -2.
      c = reader.Read();

      if (lexicalState.Id == PythonLexicalStateId.Default) {
        // State: start
        switch (c) {
          case '#':
            matchedTokenId = singleLineCommentTypeParser(reader);
            break;
          case '\n':
          case '\u0085':
          case '\u2028':
          case '\u2029':
            matchedTokenId = PythonTokenId.LineTerminator;
            break;
          case '\\':
            c2 = reader.Peek();
            // A backslash counts as a line continuation only when a line break follows it, and the
            // two are read as one token. Otherwise the backslash matches nothing.
            if (Array.IndexOf(crChars, c2) != -1) {
              reader.Read();
              matchedTokenId = PythonTokenId.LineContinuation;
            }
            break;
          case '{':
            matchedTokenId = PythonTokenId.OpenCurlyBrace;
            break;
          case '}':
            matchedTokenId = PythonTokenId.CloseCurlyBrace;
            break;
          case '[':
            matchedTokenId = PythonTokenId.OpenSquareBrace;
            break;
          case ']':
            matchedTokenId = PythonTokenId.CloseSquareBrace;
            break;
          case '(':
            matchedTokenId = PythonTokenId.OpenParenthesis;
            break;
          case ')':
            matchedTokenId = PythonTokenId.CloseParenthesis;
            break;
          case ';':
            matchedTokenId = PythonTokenId.SemiColon;
            break;
          case ',':
            matchedTokenId = PythonTokenId.Comma;
            break;
          case '.':
            c2 = reader.Peek();
            // A '.' followed by a digit starts a float such as ".5". Otherwise it is a dot token.
            if ((c2 >= '0') && (c2 <= '9'))
              matchedTokenId = matchDecimal(reader, c);
            else
              matchedTokenId = PythonTokenId.Dot;
            break;
          case '!':
            // A lone '!' matches nothing. Only "!=" is a token.
            if (reader.Peek() == '=') {
              reader.Read();
              matchedTokenId = PythonTokenId.OperatorInequality;
            }
            break;
          case '=':
            if (reader.Peek() == '=') {
              reader.Read();
              matchedTokenId = PythonTokenId.OperatorEquality;
            } else {
              matchedTokenId = PythonTokenId.OperatorAssignment;
            }
            break;
          case '-':
            c2 = reader.Peek();
            switch (c2) {
              case '=':
                reader.Read();
                matchedTokenId = PythonTokenId.OperatorSubtractionAssignment;
                break;
              case '>':
                reader.Read();
                matchedTokenId = PythonTokenId.RightArrow;
                break;
              default:
                matchedTokenId = PythonTokenId.OperatorSubtraction;
                break;
            }
            break;
          case '+':
            if (reader.Peek() == '=') {
              reader.Read();
              matchedTokenId = PythonTokenId.OperatorAdditionAssignment;
            } else {
              matchedTokenId = PythonTokenId.OperatorAddition;
            }
            break;
          case '*':
            // Longer operators are checked first, so "**=" wins over "**", and "**" wins over "*".
            c2 = reader.Peek();
            switch (c2) {
              case '*':
                reader.Read();
                c2 = reader.Peek();
                switch (c2) {
                  case '=':
                    reader.Read();
                    matchedTokenId = PythonTokenId.OperatorPowerAssignment;
                    break;
                  default:
                    matchedTokenId = PythonTokenId.OperatorPower;
                    break;
                }
                break;
              case '=':
                reader.Read();
                matchedTokenId = PythonTokenId.OperatorMultiplicationAssignment;
                break;
              default:
                matchedTokenId = PythonTokenId.OperatorMultiplication;
                break;
            }
            break;
          case '~':
            matchedTokenId = PythonTokenId.OperatorOnesComplement;
            break;
          case '>':
            c2 = reader.Peek();
            switch (c2) {
              case '>':
                reader.Read();
                c2 = reader.Peek();
                switch (c2) {
                  case '=':
                    reader.Read();
                    matchedTokenId = PythonTokenId.OperatorRightShiftAssignment;
                    break;
                  default:
                    matchedTokenId = PythonTokenId.OperatorRightShift;
                    break;
                }
                break;
              case '=':
                reader.Read();
                matchedTokenId = PythonTokenId.OperatorGreaterThanOrEqual;
                break;
              default:
                matchedTokenId = PythonTokenId.OperatorGreaterThan;
                break;
            }
            break;
          case '<':
            c2 = reader.Peek();
            switch (c2) {
              case '<':
                reader.Read();
                c2 = reader.Peek();
                switch (c2) {
                  case '=':
                    reader.Read();
                    matchedTokenId = PythonTokenId.OperatorLeftShiftAssignment;
                    break;
                  default:
                    matchedTokenId = PythonTokenId.OperatorLeftShift;
                    break;
                }
                break;
              case '=':
                reader.Read();
                matchedTokenId = PythonTokenId.OperatorLessThanOrEqual;
                break;
              default:
                matchedTokenId = PythonTokenId.OperatorLessThan;
                break;
            }
            break;
          case '/':
            c2 = reader.Peek();
            switch (c2) {
              case '/':
                reader.Read();
                c2 = reader.Peek();
                switch (c2) {
                  case '=':
                    reader.Read();
                    matchedTokenId = PythonTokenId.OperatorFloorDivisionAssignment;
                    break;
                  default:
                    matchedTokenId = PythonTokenId.OperatorFloorDivision;
                    break;
                }
                break;
              case '=':
                reader.Read();
                matchedTokenId = PythonTokenId.OperatorDivisionAssignment;
                break;
              default:
                matchedTokenId = PythonTokenId.OperatorDivision;
                break;
            }
            break;
          case '%':
            if (reader.Peek() == '=') {
              reader.Read();
              matchedTokenId = PythonTokenId.OperatorModulusAssignment;
            } else {
              matchedTokenId = PythonTokenId.OperatorModulus;
            }
            break;
          case '&':
            c2 = reader.Peek();
            switch (c2) {
              case '=':
                reader.Read();
                matchedTokenId = PythonTokenId.OperatorBitwiseAndAssignment;
                break;
              default:
                matchedTokenId = PythonTokenId.OperatorBitwiseAnd;
                break;
            }
            break;
          case '|':
            if (reader.Peek() == '=') {
              reader.Read();
              matchedTokenId = PythonTokenId.OperatorBitwiseOrAssignment;
            } else {
              matchedTokenId = PythonTokenId.OperatorBitwiseOr;
            }
            break;
          case '^':
            if (reader.Peek() == '=') {
              reader.Read();
              matchedTokenId = PythonTokenId.OperatorExclusiveOrAssignment;
            } else {
              matchedTokenId = PythonTokenId.OperatorExclusiveOr;
            }
            break;
          case '@':
            if (reader.Peek() == '=') {
              reader.Read();
              matchedTokenId = PythonTokenId.OperatorMatrixMultiplicationAssignment;
            } else {
              matchedTokenId = PythonTokenId.OperatorMatrixMultiplication;
            }
            break;
          case ':':
            if (reader.Peek() == '=') {
              reader.Read();
              matchedTokenId = PythonTokenId.OperatorWalrus;
            } else {
              matchedTokenId = PythonTokenId.Colon;
            }
            break;
          case '0':
          case '1':
          case '2':
          case '3':
          case '4':
          case '5':
          case '6':
          case '7':
          case '8':
          case '9':
            matchedTokenId = matchDecimal(reader, c);
            break;
          case '\'':
          case '\"':
            matchedTokenId = matchString(reader, c, canParseStringEncoding(reader, c.ToString() + c.ToString()), isFormatString: false);
            break;
          // These letters may begin a string prefix, so they go to keyMatch, which handles both
          // prefixed strings and ordinary identifiers.
          case 'u':
          case 'U':
          case 'b':
          case 'B':
          case 'r':
          case 'R':
          case 'f':
          case 'F':
            matchedTokenId = keyMatch(reader, c);
            break;
          default:
            if (IsIdentifierStartCharacter(c)) {
              matchedTokenId = keyMatch(reader, c);
            } else if (Char.IsWhiteSpace(c)) {
              // The whitespace run stops before a line break, so each line break still gets its
              // own token. Whitespace uses the same value as the state ID as its token ID.
              while ((Array.IndexOf(crChars, reader.Peek()) == -1) && (Char.IsWhiteSpace(reader.Peek())))
                reader.Read();
              matchedTokenId = PythonTokenId.Whitespace;
            }
            break;
        }
      }

      // Return the find info
      if (matchedTokenId != -2)
        return new MergableLexerResult(MatchType.ExactMatch, new LexicalStateTokenData(lexicalState, matchedTokenId));

      // On no match, the one character that was read is stepped back, leaving the reader unchanged
      // for other lexers.
      reader.ReadReverse();

      return MergableLexerResult.NoMatch;

	  }

    /// <summary>
    /// Returns a value indicating whether the specified character represents a
    /// valid identifier part character.
    /// </summary>
    /// <param name="ch">The character to validate.</param>
    /// <returns><c>true</c> if <paramref name="ch"/> represents an identifier part
    /// character; otherwise, <c>false</c>.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "ch")]
    public static bool IsIdentifierPartCharacter(char ch) {
      // Compared with the start rules, part characters also include marks, decimal digits,
      // connector punctuation and the extra characters below.
      switch (CharUnicodeInfo.GetUnicodeCategory(ch)) {
        case UnicodeCategory.UppercaseLetter:               // Lu
        case UnicodeCategory.LowercaseLetter:               // Ll
        case UnicodeCategory.TitlecaseLetter:               // Lt
        case UnicodeCategory.ModifierLetter:                // Lm
        case UnicodeCategory.OtherLetter:                   // Lo
        case UnicodeCategory.LetterNumber:                  // Nl
        case UnicodeCategory.NonSpacingMark:                // Mn
        case UnicodeCategory.SpacingCombiningMark:          // Mc
        case UnicodeCategory.DecimalDigitNumber:            // Nd
        case UnicodeCategory.ConnectorPunctuation:          // Pc
          return true;
        default:
          if ((ch == '_') ||
              (ch == '\u00b7' || ch == '\u0387') ||                       // Middle dot, Greek ano teleia
              (ch == '\u1369' || ch == '\u1370' || ch == '\u1371') ||     // Ethiopic digits
              (ch == '\u19da') ||                                         // New Tai Lue tham digit one
              (ch == '\u1885' || ch == '\u1886') ||                       // Mongolian letters
              (ch == '\u2118' || ch == '\u212e') ||                       // Script capital P, estimated symbol
              (ch == '\u309b' || ch == '\u309c')) {                       // Katakana-hiragana sound marks
            return true;
          }
          break;
      }
      return false;
    }

    /// <summary>
    /// Returns a value indicating whether the specified character represents a
    /// valid identifier start character.
    /// </summary>
    /// <param name="ch">The character to validate.</param>
    /// <returns><c>true</c> if <paramref name="ch"/> represents a valid identifier
    /// start character; otherwise, <c>false</c>.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "ch")]
    public static bool IsIdentifierStartCharacter(char ch) {
      // Digits and marks are not allowed as the first character, so "1a" is not an identifier.
      switch(CharUnicodeInfo.GetUnicodeCategory(ch)) {
        case UnicodeCategory.UppercaseLetter:               // Lu
        case UnicodeCategory.LowercaseLetter:               // Ll
        case UnicodeCategory.TitlecaseLetter:               // Lt
        case UnicodeCategory.ModifierLetter:                // Lm
        case UnicodeCategory.OtherLetter:                   // Lo
        case UnicodeCategory.LetterNumber:                  // Nl
          return true;
        default:
          if ((ch == '_') ||
              (ch == '\u1885' || ch == '\u1886') ||                       // Mongolian letters
              (ch == '\u2118' || ch == '\u212e') ||                       // Script capital P, estimated symbol
              (ch == '\u309b' || ch == '\u309c')) {                       // Katakana-hiragana sound marks
            return true;
          }
          break;
      }           
      return false;
    }

    /// <summary>
    /// Returns a value indicating whether the specified string represents a
    /// valid identifier.
    /// </summary>
    /// <param name="text">The string to validate.</param>
    /// <returns><c>true</c> if <paramref name="text"/> represents a valid
    /// identifier; otherwise, <c>false</c>.</returns>
    public static bool IsValidIdentifier(string text) {
      // Null and empty text are both rejected.
      if (string.IsNullOrEmpty(text)) {
        return false;
      }

      // Test the first character
      if (!IsIdentifierStartCharacter(text[0])) {
        return false;
      }

      // Test rest
      for (int i = 1; i < text.Length; i++) {
        if (!IsIdentifierPartCharacter(text[i])) {
          return false;
        }
      }

      return true;
    }
	}
}

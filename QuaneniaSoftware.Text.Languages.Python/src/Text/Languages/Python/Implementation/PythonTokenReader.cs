using System;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Text.Lexing;
using QuaneniaSoftware.Text.Lexing.Implementation;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using QuaneniaSoftware.Text.Parsing.LLParser;
using QuaneniaSoftware.Text.Parsing.LLParser.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Implementation {
  
  /// <summary>
  /// Represents a proxy to the lexer that reads from a text source, returning a token stream.
  /// </summary>
  public class PythonTokenReader : MergableTokenReader {

    /// <summary>
    /// The token ID of a generated indent token.
    /// </summary>
    private const int IndentTokenId = 14101;

    /// <summary>
    /// The token ID of a generated dedent token.
    /// </summary>
    private const int DedentTokenId = 14102;
    
    // Members
    private ReaderState stateInfo;
    private Stack<ReaderState> savedStateInfoStateStack;

    /// <summary>
    /// The number of spaces the tab character is equivalent to.
    /// </summary>
    private int tabSize = 4;

    /// <summary>
    /// Initializes a new instance of the <see cref="PythonTokenReader"/> class.
    /// </summary>
    /// <param name="reader">An <see cref="ITextBufferReader"/> to read the text from.</param>
    /// <param name="rootLexer">An <see cref="IMergableLexer"/> to read tokens from.</param>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId="Lexer")]
    public PythonTokenReader(ITextBufferReader reader, IMergableLexer rootLexer) : base(reader, rootLexer) {
      this.stateInfo = new ReaderState();
      this.savedStateInfoStateStack = new Stack<ReaderState>();
    }

    /// <summary>
    /// Returns a new generated token with the specified ID at the position of the original token.
    /// </summary>
    /// <param name="token">The original <see cref="IMergableToken"/>.</param>
    /// <param name="tokenId">The ID of the new token.</param>
    /// <returns>A new generated <see cref="IToken"/> instance.</returns>
    private static IToken GetSkippedToken(IMergableToken token, int tokenId) {
      // End of stream
      if (token.Id == -1)
        return new MergableToken(token.StartOffset, 0, token.StartPosition, token.StartPosition, MergableLexerFlags.None, token.LexicalState, new LexicalStateTokenData(token.LexicalState, tokenId));
      else
        return new MergableToken(token.StartOffset, 1, token.StartPosition, new TextPosition(token.StartPosition.Line, token.StartPosition.Character + 1), MergableLexerFlags.None, token.LexicalState, new LexicalStateTokenData(token.LexicalState, tokenId));
    }
    
    /// <summary>
    /// Returns the next queued token, or else the next token read from the lexer.
    /// </summary>
    private IToken OutdentStream() {
      // Queued tokens must drain before the lexer is read again. Generated indents and dedents,
      // and the token that followed them, wait here in LIFO order.
      if (this.stateInfo.TokenStack.Count > 0) {
        return this.stateInfo.TokenStack.Pop();
      }
      
      // This calls the base reader directly, so the result skips the indent and bracket handling
      // in the override.
      return base.GetNextToken();
    }

    /// <summary>
    /// Restores the <see cref="ReaderState"/> data from the saved state info state stack.
    /// </summary>
    private void PopStateInfo() {
      // Restore the saved state data
      if (this.savedStateInfoStateStack.Count > 0)
        this.stateInfo = this.savedStateInfoStateStack.Pop();
    }

    /// <summary>
    /// Flags that the next token is the first one on a line.
    /// </summary>
    private void BeginLine() {
      this.stateInfo.SetMerging(true);
    }

    /// <summary>
    /// Dedents to the outermost level when the first token on a line has no leading whitespace.
    /// </summary>
    /// <param name="token">The <see cref="IToken"/> that was read.</param>
    /// <returns>The token to return next.</returns>
    private IToken ResolveOutdentStream(IToken token) {
      // This is reached only when no leading whitespace came first, because
      // ProcessWhitespaceIndent already cleared the flag for indented lines.
      if (!this.stateInfo.IsMerging)
        return token;

      this.stateInfo.SetMerging(false);
      // No dedent is made inside open brackets or when already at the outermost column.
      if (this.stateInfo.HasPendingIds || this.stateInfo.CurrentIndent <= 0)
        return token;

      IMergableToken mergableToken = token as IMergableToken;
      if (mergableToken == null)
        return token;

      // Queue the token and the dedents before it
      this.stateInfo.TokenStack.Push(token);
      // One level is popped here because one dedent is returned directly below. For a stack of
      // 0,4,8 the line yields two dedents and then the token.
      this.stateInfo.PopNesting();
      while (this.stateInfo.CurrentIndent > 0) {
        this.stateInfo.TokenStack.Push(GetSkippedToken(mergableToken, DedentTokenId));
        this.stateInfo.PopNesting();
      }

      return GetSkippedToken(mergableToken, DedentTokenId);
    }

    /// <summary>
    /// Stores the <see cref="ReaderState"/> data on the saved state info state stack.
    /// </summary>
    private void PushStateInfo() {
      // The state is copied, not referenced, so the nested lexer's changes cannot leak back when
      // PopStateInfo restores it.
      this.savedStateInfoStateStack.Push(new ReaderState(this.stateInfo));
    }

    /// <summary>
    /// Processes leading whitespace on a line and returns an indent or dedent token if the indentation changed.
    /// </summary>
    /// <param name="token">The whitespace <see cref="IToken"/>.</param>
    /// <returns>An indent or dedent token; otherwise, <c>null</c>.</returns>
    private IToken ProcessWhitespaceIndent(IToken token) {
      if (!this.stateInfo.IsMerging)
        return null;

      this.stateInfo.SetMerging(false);
      IMergableToken mergableToken = token as IMergableToken;
      if (mergableToken == null)
        return null;

      // Calculate the indent column
      int column = 0;
      string tokenString = GetTokenText(token);
      for (int index = 0; index < tokenString.Length; index++) {
        char c = tokenString[index];
        if (c == '\t') {
          // Tabs advance to the next multiple of the tab size. For example, with a size of 4, a
          // tab at column 2 adds 2 and moves to column 4. Characters other than tab and space add
          // nothing.
          int tabWidth = this.tabSize - column % this.tabSize;
          column += tabWidth;
        }
        else if (c == ' ')
          column++;
      }

      // Queue the next token
      IToken nextToken = base.GetNextToken();
      // The following token is queued so that it is returned after any indent or dedent produced
      // here.
      this.stateInfo.TokenStack.Push(nextToken);

      // A line without code leaves the indentation unchanged
      int id = nextToken.Id;
      // End of stream and the IDs that GetNextToken treats as line ends or skips mean the line has
      // no code, so its whitespace must not change the indentation.
      if ((id == -1) || (id == PythonTokenId.LineTerminator) || (id == PythonTokenId.LineContinuation) || (id == PythonTokenId.CommentSingleLine))
        return null;

      if (column == this.stateInfo.CurrentIndent)
        return null;

      if (column > this.stateInfo.CurrentIndent) {
        // The new column becomes the level that later lines are compared against.
        this.stateInfo.PushNesting(column);
        return GetSkippedToken(mergableToken, IndentTokenId);
      }

      // Dedent until the column is no longer less than the current indent
      this.stateInfo.PopNesting();
      while (column < this.stateInfo.CurrentIndent) {
        this.stateInfo.TokenStack.Push(GetSkippedToken(mergableToken, DedentTokenId));
        this.stateInfo.PopNesting();
      }

      return GetSkippedToken(mergableToken, DedentTokenId);
    }
    
    #region Overrides
    
    /// <summary>
    /// Returns the next token from the stream.
    /// </summary>
    /// <returns>The next <see cref="IToken"/> from the stream.</returns>
    protected override IToken GetNextToken() {
      IToken token = this.OutdentStream();
      // Once the reader is at its end, the token is returned without any indent or bracket
      // handling.
      while (!this.IsAtEnd) {
        switch (token.Id) {
          case PythonTokenId.Whitespace: {
            // Leading whitespace only affects indentation outside of brackets
            if (!this.stateInfo.HasPendingIds) {
              IToken indentToken = this.ProcessWhitespaceIndent(token);
              if (indentToken != null)
                return indentToken;
            }
            break;
          }
          // A line end is returned only outside brackets. Either way, the next token starts a
          // line.
          case PythonTokenId.LineTerminator:
            this.BeginLine();
            if (!this.stateInfo.HasPendingIds)
              return token;
            
            // Line ends inside brackets are skipped
            token = base.GetNextToken();
            continue;
          // This ID is always dropped from the stream.
          case PythonTokenId.LineContinuation:
            token = base.GetNextToken();
            continue;
          // This ID starts a new line like a line end, but it is never returned.
          case PythonTokenId.CommentSingleLine:
            this.BeginLine();
            token = base.GetNextToken();
            continue;
          case PythonTokenId.OpenParenthesis:
            // The matching closing ID goes to the front, so the most recently opened one is first.
            token = this.ResolveOutdentStream(token);
            if (token.Id == PythonTokenId.OpenParenthesis)
              this.stateInfo.PrependPendingId(PythonTokenId.CloseParenthesis);
            return token;
          case PythonTokenId.OpenSquareBrace:
            token = this.ResolveOutdentStream(token);
            if (token.Id == PythonTokenId.OpenSquareBrace)
              this.stateInfo.PrependPendingId(PythonTokenId.CloseSquareBrace);
            return token;
          case PythonTokenId.OpenCurlyBrace:
            token = this.ResolveOutdentStream(token);
            if (token.Id == PythonTokenId.OpenCurlyBrace)
              this.stateInfo.PrependPendingId(PythonTokenId.CloseCurlyBrace);
            return token;
          case PythonTokenId.CloseParenthesis:
          case PythonTokenId.CloseSquareBrace:
          case PythonTokenId.CloseCurlyBrace:
            token = this.ResolveOutdentStream(token);
            // Everything up to and including the matching closing ID is removed, so inner openers
            // left unclosed are discarded too. For example, pending CloseParenthesis, CloseSquareBrace followed by CloseSquareBrace
            // leaves the list empty.
            this.stateInfo.ConsumePendingThrough(token.Id);
            return token;
          case PythonTokenId.KeywordClass:
          case PythonTokenId.KeywordDef:
            // Dropping all pending IDs makes later line ends and whitespace count for indentation
            // again.
            this.stateInfo.ClearPendingIds();
            return this.ResolveOutdentStream(token);
          default:
            return this.ResolveOutdentStream(token);
        }

        // Run again
        token = this.OutdentStream();
      }

      return token;
    }

    /// <summary>
    /// Pops the current lexer off the lexer stack.
    /// </summary>
    /// <returns>
    /// <c>true</c> if the lexer stack was popped; otherwise, <c>false</c> if there is no lexer to pop off the stack.
    /// </returns>
    public override bool Pop() {
      if (base.Pop()) {
        // Reader state is restored only when the lexer stack really popped, so the two stacks stay
        // in step.
        this.PopStateInfo();
        return true;
      }

      return false;
    }
    
    /// <summary>
    /// Pushes the current lexer state onto the lexer stack.
    /// </summary>
    public override void Push() {
      base.Push();
      // A state snapshot is saved for every lexer push so that Pop can restore it.
      this.PushStateInfo();
    }
    
    #endregion
    
    #region Properties

    /// <summary>
    /// Gets or sets the number of spaces represented by a tab character.  Default is 4.
    /// </summary>
    public int TabSize {
      get { return this.tabSize; }
      // Clamping to at least 1 keeps the modulo in ProcessWhitespaceIndent from dividing by zero.
      set { this.tabSize = Math.Max(1, value); }
    }
    
    #endregion
    
    #region ReaderState Class

    /// <summary>
    /// Provides state information.
    /// </summary>
    private class ReaderState {
      private Stack<IToken> tokenStack;
      private List<int> pendingIds;
      private Stack<int> nestingStack;
      private bool isMerging;

      /// <summary>
      /// Initializes a new instance of the <see cref="ReaderState"/> class.
      /// </summary>
      public ReaderState() {
        this.TokenStack = new Stack<IToken>();
        this.NestingStack = new Stack<int>();
        // The outermost column 0 is the base level. PopNesting never removes it.
        this.NestingStack.Push(0);
        // The first token of the text counts as the start of a line.
        this.SetMerging(true);
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="ReaderState"/> class.
      /// </summary>
      /// <param name="source">The source <see cref="ReaderState"/> from which values are copied.</param>
      public ReaderState(ReaderState source) {
        if (source == null)
          throw new ArgumentNullException("source");

        // A stack enumerates from the top, and the constructor pushes items in order, so reversing
        // keeps the same top. For example, a stack with 8 on top of 4 is copied with 8 still on
        // top.
        this.TokenStack = source.TokenStack != null ? new Stack<IToken>(source.TokenStack.Reverse()) : null;
        this.PendingIds = source.PendingIds != null ? new List<int>(source.PendingIds) : null;
        this.NestingStack = source.NestingStack != null ? new Stack<int>(source.NestingStack.Reverse()) : null;
        this.SetMerging(source.IsMerging);
      }

      /// <summary>
      /// Gets the stack of queued tokens.
      /// </summary>
      public Stack<IToken> TokenStack {
        get { return this.tokenStack; }
        private set { this.tokenStack = value; }
      }
      
      /// <summary>
      /// Clears the pending closing token IDs.
      /// </summary>
      public void ClearPendingIds() {
        if ((this.PendingIds != null) && (this.PendingIds.Count > 0))
          this.PendingIds.Clear();
      }

      /// <summary>
      /// Gets the pending closing token IDs, the most recent first.
      /// </summary>
      public List<int> PendingIds {
        get { return this.pendingIds; }
        private set { this.pendingIds = value; }
      }

      /// <summary>
      /// Gets the stack of indent columns.
      /// </summary>
      public Stack<int> NestingStack {
        get { return this.nestingStack; }
        private set { this.nestingStack = value; }
      }

      /// <summary>
      /// Gets whether there are pending closing token IDs.
      /// </summary>
      public bool HasPendingIds {
        get {
          if (this.PendingIds == null)
            return false;
          return this.PendingIds.Count > 0;
        }
      }

      /// <summary>
      /// Gets whether the next token is the first one on a line.
      /// </summary>
      public bool IsMerging {
        get { return this.isMerging; }
      }

      /// <summary>
      /// Sets whether the next token is the first one on a line.
      /// </summary>
      /// <param name="value">The new value.</param>
      public void SetMerging(bool value) {
        this.isMerging = value;
      }

      /// <summary>
      /// Gets the current indent column.
      /// </summary>
      public int CurrentIndent {
        get {
          if ((this.NestingStack != null) && (this.NestingStack.Count > 0))
            return this.NestingStack.Peek();
          
          // With no nesting stack, the indent is treated as column 0.
          return 0;
        }
      }

      /// <summary>
      /// Removes the pending closing token IDs up to and including the specified one.
      /// </summary>
      /// <param name="id">The closing token ID.</param>
      public void ConsumePendingThrough(int id) {
        if (this.PendingIds == null)
          return;
        
        int index = this.PendingIds.IndexOf(id);
        if (index != -1)
          this.PendingIds.RemoveRange(0, index + 1);
      }

      /// <summary>
      /// Pops the current indent column, keeping the outermost one.
      /// </summary>
      public void PopNesting() {
        // The last entry is kept so that CurrentIndent stays at the base column after any number
        // of dedents.
        if ((this.NestingStack != null) && (this.NestingStack.Count > 1))
          this.NestingStack.Pop();
      }

      /// <summary>
      /// Inserts a pending closing token ID at the front.
      /// </summary>
      /// <param name="id">The closing token ID.</param>
      public void PrependPendingId(int id) {
        if (this.PendingIds == null)
          this.PendingIds = new List<int>();
        
        // Inserting at index 0 keeps the newest closing ID first, which ConsumePendingThrough
        // relies on.
        this.PendingIds.Insert(0, id);
      }

      /// <summary>
      /// Pushes an indent column.
      /// </summary>
      /// <param name="column">The indent column.</param>
      public void PushNesting(int column) {
        if (this.NestingStack != null)
          this.NestingStack.Push(column);
      }
    }
    
    #endregion
  }
}

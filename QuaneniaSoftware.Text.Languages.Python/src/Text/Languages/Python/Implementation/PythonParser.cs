namespace QuaneniaSoftware.Text.Languages.Python.Implementation;

using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Ast;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using QuaneniaSoftware.Text.Parsing.LLParser;
using QuaneniaSoftware.Text.Parsing.LLParser.Implementation;
using System;

/// <summary>
/// Represents a parser for the Python language.
/// </summary>
public partial class PythonParser : LLParserBase
{
    /// <summary>
    /// Static, so one instance serves every PythonParser in the process.
    /// </summary>
    private static ExpressionParser _expressionParser;

    /// <summary>
    /// Initializes a new instance of the <see cref="PythonParser"/> class.
    /// </summary>
    /// <param name="grammar">The grammar.</param>
    public PythonParser(Grammar grammar)
        : base(grammar)
    {
    }

    /// <summary>
    /// Creates a new <see cref="IParseData"/> instance.
    /// </summary>
    /// <param name="request">The <see cref="IParseRequest"/> being performed.</param>
    /// <param name="state">The internal <see cref="IParserState"/> instance being used.</param>
    /// <returns>
    /// An <see cref="ILLParseData"/> instance.
    /// </returns>
    protected override IParseData CreateParseData(IParseRequest request, IParserState state)
    {
        // Always the Python type, including for ExpressionParser, so the cast in ParseExpression
        // can succeed.
        var parseData = new PythonParseData();
        this.InitializeParseData(parseData, state);
        return parseData;
    }

    /// <summary>
    /// Creates a new <see cref="ITokenReader"/> given a <see cref="ITextSnapshot"/>
    /// that contains the source text to read.
    /// </summary>
    /// <param name="reader">The <see cref="ITextBufferReader"/> containing the source text to read.</param>
    /// <returns>
    /// An <see cref="ITokenReader"/> instance.
    /// </returns>
    public override ITokenReader CreateTokenReader(ITextBufferReader reader)
    {
        // Lexers are not thread-safe so we need to create a new instance now
        return new PythonTokenReader(reader, new PythonLexer());
    }

    /// <summary>
    /// Initializes the specified internal parser state given the specified <see cref="IParseRequest"/> instance.
    /// </summary>
    /// <param name="state">The internal <see cref="IParserState"/> instance being used.</param>
    /// <param name="request">The <see cref="IParseRequest"/> being performed.</param>
    protected override void InitializeParserState(IParserState state, Parsing.IParseRequest request)
    {
        base.InitializeParserState(state, request);

        // Exclude necessary tokens from targeting
        if (state != null)
        {
            // Parse errors are never placed on these ids: -1 and the two line-end token kinds.
            state.UntargetableParseErrorTokenIds =
            [
                -1,
                PythonTokenId.LineContinuation,
                PythonTokenId.LineTerminator
            ];
        }

        // Update tab size of line terminator handling
        if ((state != null) && (request != null) && (request.Snapshot != null) && (request.Snapshot.Document != null))
        {
            // Only a PythonTokenReader takes the document's tab size. If any link from request to
            // Document is null, or the reader is another type, the reader keeps its own tab size.
            if (state.TokenReader is PythonTokenReader tokenReader)
                tokenReader.TabSize = request.Snapshot.Document.TabSize;
        }
    }

    /// <summary>
    /// Parses a Python expression and returns a <see cref="IPythonParseData"/>.
    /// </summary>
    /// <param name="text">The Python expression to be parsed.</param>
    /// <returns>
    /// A <see cref="IPythonParseData"/> containing the results of the parse.
    /// </returns>
    public static IPythonParseData ParseExpression(string text)
    {
        // Created on the first call and reused by every later call.
        _expressionParser ??= new ExpressionParser();
        // A fresh GUID string gives each request its own key, so no two expression parses share
        // one.
        Parsing.IParseRequest parseRequest = new ParseRequest($"{Guid.NewGuid()}", new StringTextBufferReader(text), _expressionParser);
        // Yields null if the parse result is not an IPythonParseData.
        return _expressionParser.Parse(parseRequest) as IPythonParseData;
    }

    /// <summary>
    /// Represents a parser used for parsing standalone expressions.
    /// </summary>
    private partial class ExpressionParser : PythonParser
    {
        private PythonLexer _pythonLexer;

        /// <summary>
        /// Creates a new <see cref="ITokenReader"/> given a <see cref="ITextSnapshot"/>
        /// that contains the source text to read.
        /// </summary>
        /// <param name="reader">The <see cref="ITextBufferReader"/> containing the source text to read.</param>
        /// <returns>
        /// An <see cref="ITokenReader"/> instance.
        /// </returns>
        public override ITokenReader CreateTokenReader(ITextBufferReader reader)
        {
            // Lexers are not thread-safe, so each token reader gets its own lexer instance,
            // even though a single static instance serves every ParseExpression call.
            return new PythonTokenReader(reader, new PythonLexer());
        }
    }
}

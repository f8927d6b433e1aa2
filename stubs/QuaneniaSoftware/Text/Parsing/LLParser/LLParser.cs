// Stand-in for QuaneniaSoftware.Text.Parsing.LLParser and its Implementation namespace (the suite's LL parser framework).
using System.Collections.Generic;
using QuaneniaSoftware.Text.Lexing;
using QuaneniaSoftware.Text.Parsing.LLParser.Implementation;

namespace QuaneniaSoftware.Text.Parsing.LLParser
{
    /// <summary>
    /// The result of an LL parse.
    /// </summary>
    public interface ILLParseData : IParseData
    {
        IAstNode Ast { get; }

        ITextSnapshot Snapshot { get; }
    }

    /// <summary>
    /// The state of an LL parse in progress.
    /// </summary>
    public interface IParserState
    {
        IAstNode Ast { get; set; }

        IParseRequest Request { get; }

        ITextSnapshot Snapshot { get; }

        ITokenReader TokenReader { get; }

        int[] UntargetableParseErrorTokenIds { get; set; }
    }

    /// <summary>
    /// The grammar of a language, whose root builds the syntax tree.
    /// </summary>
    public class Grammar
    {
        public Grammar(string languageKey)
        {
            LanguageKey = languageKey;
        }

        public string LanguageKey { get; }

        /// <summary>
        /// Builds the syntax tree of the text the state reads.
        /// </summary>
        public virtual IAstNode Parse(IParserState state) => null;
    }
}

namespace QuaneniaSoftware.Text.Parsing.LLParser.Implementation
{
    /// <summary>
    /// The result of an LL parse.
    /// </summary>
    public class LLParseData : ILLParseData
    {
        public IAstNode Ast { get; set; }

        public ITextSnapshot Snapshot { get; set; }
    }

    /// <summary>
    /// The state of an LL parse in progress.
    /// </summary>
    public class ParserState : IParserState
    {
        public ParserState(IParseRequest request, ITokenReader tokenReader)
        {
            Request = request;
            TokenReader = tokenReader;
        }

        public IAstNode Ast { get; set; }

        public IParseRequest Request { get; }

        public ITextSnapshot Snapshot => Request?.Snapshot;

        public ITokenReader TokenReader { get; }

        public int[] UntargetableParseErrorTokenIds { get; set; }
    }

    /// <summary>
    /// Base of the parsers that follow a grammar.
    /// </summary>
    public abstract class LLParserBase : IParser
    {
        protected LLParserBase(Grammar grammar)
        {
            Grammar = grammar;
        }

        public Grammar Grammar { get; }

        public virtual string Key => Grammar?.LanguageKey;

        public abstract ITokenReader CreateTokenReader(ITextBufferReader reader);

        public virtual IParseData Parse(IParseRequest request)
        {
            ParserState state = new ParserState(request, CreateTokenReader(request.TextBufferReader));
            InitializeParserState(state, request);
            state.Ast = Grammar?.Parse(state);
            return CreateParseData(request, state);
        }

        protected virtual IParseData CreateParseData(IParseRequest request, IParserState state)
        {
            LLParseData parseData = new LLParseData();
            InitializeParseData(parseData, state);
            return parseData;
        }

        protected virtual void InitializeParseData(LLParseData parseData, IParserState state)
        {
            parseData.Ast = state.Ast;
            parseData.Snapshot = state.Snapshot;
        }

        protected virtual void InitializeParserState(IParserState state, IParseRequest request)
        {
        }
    }
}

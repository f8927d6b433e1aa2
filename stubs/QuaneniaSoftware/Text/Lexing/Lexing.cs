// Stand-in for QuaneniaSoftware.Text.Lexing and its Implementation namespace (the suite's text framework): tokens, lexical states, mergable lexers and token readers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QuaneniaSoftware.Text.Lexing.Implementation;

namespace QuaneniaSoftware.Text.Lexing
{
    /// <summary>
    /// How a lexer matched its text.
    /// </summary>
    public enum MatchType
    {
        NoMatch,
        ExactMatch,
    }

    /// <summary>
    /// Flags of a token read by a mergable lexer.
    /// </summary>
    [Flags]
    public enum MergableLexerFlags
    {
        None = 0,
    }

    /// <summary>
    /// A token read from a text.
    /// </summary>
    public interface IToken
    {
        int Id { get; }

        string Key { get; }

        int StartOffset { get; }

        int EndOffset { get; }

        int Length { get; }

        TextPosition StartPosition { get; }

        TextPosition EndPosition { get; }

        TextRange TextRange { get; }

        int LexicalStateId { get; }
    }

    /// <summary>
    /// A token read by a mergable lexer.
    /// </summary>
    public interface IMergableToken : IToken
    {
        ILexicalState LexicalState { get; }
    }

    /// <summary>
    /// Provides the keys and descriptions of IDs.
    /// </summary>
    public interface IIdProvider
    {
        int MinId { get; }

        int MaxId { get; }

        bool ContainsId(int id);

        string GetDescription(int id);

        string GetKey(int id);
    }

    /// <summary>
    /// Provides the token IDs of a language.
    /// </summary>
    public interface ITokenIdProvider : IIdProvider
    {
    }

    /// <summary>
    /// Provides the lexical state IDs of a language.
    /// </summary>
    public interface ILexicalStateIdProvider : IIdProvider
    {
    }

    /// <summary>
    /// A state a lexer is in.
    /// </summary>
    public interface ILexicalState
    {
        int Id { get; }

        string Key { get; }

        ILexicalStateTransition Transition { get; }
    }

    /// <summary>
    /// The move of a lexer from one state into another.
    /// </summary>
    public interface ILexicalStateTransition
    {
        ILexicalState LexicalState { get; }
    }

    /// <summary>
    /// The lexical states of a lexer.
    /// </summary>
    public interface ILexicalStateCollection : IList<ILexicalState>
    {
        IEnumerable<ILexicalStateTransition> GetAllLexicalStateTransitions();
    }

    /// <summary>
    /// A lexer.
    /// </summary>
    public interface ILexer
    {
        string Key { get; }
    }

    /// <summary>
    /// A lexer that can be merged with others.
    /// </summary>
    public interface IMergableLexer : ILexer
    {
        ILexicalState DefaultLexicalState { get; }

        IEnumerable<ILexicalStateTransition> GetAllLexicalStateTransitions();

        MergableLexerResult GetNextToken(ITextBufferReader reader, ILexicalState lexicalState);
    }

    /// <summary>
    /// The token data a lexer gives for a state.
    /// </summary>
    public class LexicalStateTokenData
    {
        public LexicalStateTokenData(ILexicalState lexicalState, int id)
        {
            LexicalState = lexicalState;
            Id = id;
        }

        public ILexicalState LexicalState { get; }

        public int Id { get; }
    }

    /// <summary>
    /// The result of one lexing step.
    /// </summary>
    public class MergableLexerResult
    {
        public static readonly MergableLexerResult NoMatch = new MergableLexerResult(MatchType.NoMatch, null);

        public MergableLexerResult(MatchType matchType, LexicalStateTokenData tokenData)
        {
            MatchType = matchType;
            TokenData = tokenData;
        }

        public MatchType MatchType { get; }

        public LexicalStateTokenData TokenData { get; }
    }
}

namespace QuaneniaSoftware.Text.Parsing
{
    /// <summary>
    /// Reads tokens one after another.
    /// </summary>
    public interface ITokenReader
    {
        bool IsAtEnd { get; }

        bool Pop();

        void Push();
    }
}

namespace QuaneniaSoftware.Text.Lexing.Implementation
{
    using QuaneniaSoftware.Text.Parsing;

    /// <summary>
    /// A token read by a mergable lexer.
    /// </summary>
    public class MergableToken : IMergableToken
    {
        public MergableToken(int startOffset, int length, TextPosition startPosition, TextPosition endPosition, MergableLexerFlags lexerFlags, ILexicalState lexicalState, LexicalStateTokenData tokenData)
        {
            StartOffset = startOffset;
            Length = length;
            StartPosition = startPosition;
            EndPosition = endPosition;
            LexicalState = lexicalState;
            Id = tokenData?.Id ?? -1;
        }

        public int Id { get; }

        public string Key => Id.ToString();

        public int StartOffset { get; }

        public int EndOffset => StartOffset + Length;

        public int Length { get; }

        public TextPosition StartPosition { get; }

        public TextPosition EndPosition { get; }

        public TextRange TextRange => new TextRange(StartOffset, EndOffset);

        public int LexicalStateId => LexicalState?.Id ?? 0;

        public ILexicalState LexicalState { get; }
    }

    /// <summary>
    /// Base of the ID providers of a language.
    /// </summary>
    public abstract class IdProviderBase : IIdProvider
    {
        public abstract int MinId { get; }

        public abstract int MaxId { get; }

        public abstract bool ContainsId(int id);

        public abstract string GetDescription(int id);

        public abstract string GetKey(int id);
    }

    /// <summary>
    /// Base of the token ID providers of a language.
    /// </summary>
    public abstract class TokenIdProviderBase : IdProviderBase, ITokenIdProvider
    {
    }

    /// <summary>
    /// Base of the lexical state ID providers of a language.
    /// </summary>
    public abstract class LexicalStateIdProviderBase : IdProviderBase, ILexicalStateIdProvider
    {
    }

    /// <summary>
    /// A lexical state whose tokens a program reads.
    /// </summary>
    public class ProgrammaticLexicalState : ILexicalState
    {
        public ProgrammaticLexicalState(int id, string key)
        {
            Id = id;
            Key = key;
        }

        public int Id { get; }

        public string Key { get; }

        public ILexicalStateTransition Transition { get; set; }
    }

    /// <summary>
    /// The lexical states of a lexer.
    /// </summary>
    public class LexicalStateCollection : Collection<ILexicalState>, ILexicalStateCollection
    {
        public LexicalStateCollection(IMergableLexer lexer)
        {
            Lexer = lexer;
        }

        public IMergableLexer Lexer { get; }

        public IEnumerable<ILexicalStateTransition> GetAllLexicalStateTransitions()
        {
            return this.Where(state => state.Transition != null).Select(state => state.Transition);
        }
    }

    /// <summary>
    /// Base of the lexers that can be merged with others.
    /// </summary>
    public abstract class MergableLexerBase : IMergableLexer
    {
        protected string KeyCore { get; set; }

        protected ILexicalState DefaultLexicalStateCore { get; set; }

        protected ILexicalStateIdProvider LexicalStateIdProviderCore { get; set; }

        protected ITokenIdProvider TokenIdProviderCore { get; set; }

        public string Key => KeyCore;

        public ILexicalState DefaultLexicalState => DefaultLexicalStateCore;

        public abstract IEnumerable<ILexicalStateTransition> GetAllLexicalStateTransitions();

        public abstract MergableLexerResult GetNextToken(ITextBufferReader reader, ILexicalState lexicalState);
    }

    /// <summary>
    /// Reads the tokens that a mergable lexer finds in a text.
    /// </summary>
    public class MergableTokenReader : ITokenReader
    {
        private readonly ITextBufferReader reader;
        private readonly IMergableLexer rootLexer;
        private readonly Stack<int> savedOffsets = new Stack<int>();

        public MergableTokenReader(ITextBufferReader reader, IMergableLexer rootLexer)
        {
            this.reader = reader ?? throw new ArgumentNullException(nameof(reader));
            this.rootLexer = rootLexer ?? throw new ArgumentNullException(nameof(rootLexer));
        }

        public bool IsAtEnd => reader.IsAtEnd;

        /// <summary>
        /// Saves the reader's position.
        /// </summary>
        public virtual void Push()
        {
            savedOffsets.Push(reader.Offset);
        }

        /// <summary>
        /// Goes back to the last saved position.
        /// </summary>
        public virtual bool Pop()
        {
            if (savedOffsets.Count == 0)
                return false;
            reader.Offset = savedOffsets.Pop();
            return true;
        }

        /// <summary>
        /// Returns the text of a token read by this reader.
        /// </summary>
        protected string GetTokenText(IToken token) => token == null ? string.Empty : reader.GetSubstring(token.StartOffset, token.Length);

        /// <summary>
        /// Reads the next token from the lexer; an unmatched character becomes a one-character token of ID 0, the end a token of ID -1.
        /// </summary>
        protected virtual IToken GetNextToken()
        {
            ILexicalState state = rootLexer.DefaultLexicalState;
            int start = reader.Offset;
            if (reader.IsAtEnd)
                return new MergableToken(start, 0, new TextPosition(0, start), new TextPosition(0, start), MergableLexerFlags.None, state, new LexicalStateTokenData(state, -1));
            MergableLexerResult result = rootLexer.GetNextToken(reader, state);
            int id = 0;
            if (result.MatchType == MatchType.NoMatch || reader.Offset == start)
                reader.Read();
            else
                id = result.TokenData.Id;
            return new MergableToken(start, reader.Offset - start, new TextPosition(0, start), new TextPosition(0, reader.Offset), MergableLexerFlags.None, state, new LexicalStateTokenData(state, id));
        }
    }
}

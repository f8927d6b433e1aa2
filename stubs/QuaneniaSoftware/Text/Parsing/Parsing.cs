// Stand-in for QuaneniaSoftware.Text.Parsing and its Implementation namespace (the suite's text framework): AST nodes, parse data, parse requests and their dispatch.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using QuaneniaSoftware.Text.Parsing.Implementation;

namespace QuaneniaSoftware.Text.Parsing
{
    /// <summary>
    /// A node of an abstract syntax tree.
    /// </summary>
    public interface IAstNode
    {
        int Id { get; }

        IAstNode Parent { get; set; }

        IList<IAstNode> Children { get; }

        IAstNode Root { get; }

        bool HasChildren { get; }

        int? StartOffset { get; set; }

        int? EndOffset { get; set; }

        int? Length { get; }

        string Value { get; set; }

        bool Contains(int offset);

        IAstNode FindDescendantNode(int offset);
    }

    /// <summary>
    /// Lets a child enumerator be walked with <c>foreach</c>.
    /// </summary>
    public static class AstNodeEnumeratorExtensions
    {
        public static IEnumerator<IAstNode> GetEnumerator(this IEnumerator<IAstNode> enumerator) => enumerator;
    }

    /// <summary>
    /// Provides the AST node IDs of a language.
    /// </summary>
    public interface IAstNodeIdProvider : QuaneniaSoftware.Text.Lexing.IIdProvider
    {
    }

    /// <summary>
    /// The result of a parse.
    /// </summary>
    public interface IParseData
    {
    }

    /// <summary>
    /// A parser.
    /// </summary>
    public interface IParser
    {
        string Key { get; }

        IParseData Parse(IParseRequest request);
    }

    /// <summary>
    /// A request to parse a text.
    /// </summary>
    public interface IParseRequest
    {
        string Key { get; }

        IParser Parser { get; }

        ITextBufferReader TextBufferReader { get; }

        ITextSnapshot Snapshot { get; set; }

        object Tag { get; set; }

        int Priority { get; set; }

        int RepeatedRequestPause { get; set; }
    }

    /// <summary>
    /// Runs parse requests.
    /// </summary>
    public partial interface IParseRequestDispatcher
    {
        void QueueRequest(IParseRequest request);
    }

    /// <summary>
    /// Holds the dispatcher that the application sets for parse requests.
    /// </summary>
    public static class AmbientParseRequestDispatcherProvider
    {
        public static IParseRequestDispatcher Dispatcher { get; set; }
    }
}

namespace QuaneniaSoftware.Text.Parsing.Implementation
{
    /// <summary>
    /// Base of the nodes of an abstract syntax tree.
    /// </summary>
    public abstract class AstNodeBase : IAstNode
    {
        public abstract int Id { get; }

        public IAstNode Parent { get; set; }

        public IList<IAstNode> Children
        {
            get
            {
                List<IAstNode> children = new List<IAstNode>();
                IEnumerator<IAstNode> enumerator = GetChildrenEnumerator();
                while (enumerator != null && enumerator.MoveNext())
                    children.Add(enumerator.Current);
                return children;
            }
        }

        public bool HasChildren => Children.Count > 0;

        public IAstNode Root
        {
            get
            {
                IAstNode node = this;
                while (node.Parent != null)
                    node = node.Parent;
                return node;
            }
        }

        /// <summary>
        /// Returns the deepest node under this one that contains the offset.
        /// </summary>
        public IAstNode FindDescendantNode(int offset)
        {
            foreach (IAstNode child in Children)
            {
                if (child != null && child.Contains(offset))
                    return child.FindDescendantNode(offset) ?? child;
            }
            return null;
        }

        public int? StartOffset { get; set; }

        public int? EndOffset { get; set; }

        public int? Length => StartOffset.HasValue && EndOffset.HasValue ? EndOffset - StartOffset : null;

        public virtual string Value
        {
            get => string.Format(CultureInfo.CurrentCulture, "[{0}]", GetType().Name);
            set => throw new NotSupportedException();
        }

        public bool Contains(int offset) => StartOffset.HasValue && EndOffset.HasValue && offset >= StartOffset.Value && offset <= EndOffset.Value;

        protected virtual IEnumerator<IAstNode> GetChildrenEnumerator()
        {
            yield break;
        }

        public override string ToString() => Value;
    }

    /// <summary>
    /// Base of the AST node ID providers of a language.
    /// </summary>
    public abstract class AstNodeIdProviderBase : QuaneniaSoftware.Text.Lexing.Implementation.IdProviderBase, IAstNodeIdProvider
    {
    }

    /// <summary>
    /// A request to parse a text.
    /// </summary>
    public class ParseRequest : IParseRequest
    {
        public ParseRequest(string key, ITextBufferReader textBufferReader, IParser parser, object tag = null)
        {
            Key = key;
            TextBufferReader = textBufferReader;
            Parser = parser;
            Tag = tag;
        }

        public string Key { get; }

        public IParser Parser { get; }

        public ITextBufferReader TextBufferReader { get; }

        public ITextSnapshot Snapshot { get; set; }

        public object Tag { get; set; }

        public int Priority { get; set; }

        public int RepeatedRequestPause { get; set; }
    }

    /// <summary>
    /// Runs parse requests on worker threads.
    /// </summary>
    public partial class ThreadedParseRequestDispatcher : IParseRequestDispatcher
    {
        public void QueueRequest(IParseRequest request)
        {
            Task.Run(() => request.Parser.Parse(request));
        }
    }
}

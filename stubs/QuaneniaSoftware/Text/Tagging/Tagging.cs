// Stand-in for QuaneniaSoftware.Text.Tagging and its Implementation namespace (the suite's text framework): classification types, tags and taggers.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Lexing;
using QuaneniaSoftware.Text.Tagging;

namespace QuaneniaSoftware.Text
{
    /// <summary>
    /// A kind of text that a highlighting style is given to.
    /// </summary>
    public interface IClassificationType
    {
        string Key { get; }

        string Description { get; }
    }
}

namespace QuaneniaSoftware.Text.Implementation
{
    /// <summary>
    /// A kind of text that a highlighting style is given to.
    /// </summary>
    public class ClassificationType : IClassificationType
    {
        public ClassificationType(string key, string description)
        {
            Key = key;
            Description = description;
        }

        public ClassificationType(string key) : this(key, key)
        {
        }

        public string Key { get; }

        public string Description { get; }
    }
}

namespace QuaneniaSoftware.Text.Tagging
{
    /// <summary>
    /// A tag given to a range of text.
    /// </summary>
    public interface ITag
    {
    }

    /// <summary>
    /// A tag that classifies a range of text.
    /// </summary>
    public interface IClassificationTag : ITag
    {
        IClassificationType ClassificationType { get; }
    }

    /// <summary>
    /// A tag of a token.
    /// </summary>
    public interface ITokenTag : IClassificationTag
    {
        IToken Token { get; }
    }

    /// <summary>
    /// Gives tags to the text of a document.
    /// </summary>
    public interface ITagger<T> where T : ITag
    {
    }

    /// <summary>
    /// Gives taggers for a document.
    /// </summary>
    public interface ICodeDocumentTaggerProvider
    {
        ITagger<T> GetTagger<T>(ICodeDocument document) where T : ITag;
    }
}

namespace QuaneniaSoftware.Text.Tagging.Implementation
{
    /// <summary>
    /// Base of the providers of one kind of tagger.
    /// </summary>
    public abstract class TaggerProviderBase<TTagger>
    {
        protected TaggerProviderBase()
        {
        }
    }

    /// <summary>
    /// A tagger that classifies the tokens of a document.
    /// </summary>
    public class TokenTagger : ITagger<ITokenTag>
    {
        public TokenTagger(ICodeDocument document)
        {
            Document = document;
        }

        public ICodeDocument Document { get; }

        public virtual IClassificationType ClassifyToken(IToken token) => null;
    }
}

// Stand-in for QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt and its Implementation namespace (the suite's syntax editor): completion, quick info, parameter info and navigable symbols.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Windows.Input;
using System.Windows.Media;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;

namespace QuaneniaSoftware.Text
{
    /// <summary>
    /// A set of characters.
    /// </summary>
    public class CharClass
    {
        private readonly string characters;

        public CharClass(string characters)
        {
            this.characters = characters ?? string.Empty;
        }

        public bool Contains(char c) => characters.IndexOf(c) >= 0;
    }
}

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    /// <summary>
    /// The kinds of IntelliPrompt session.
    /// </summary>
    public enum IntelliPromptSessionType
    {
        Completion,
        ParameterInfo,
        QuickInfo,
    }

    /// <summary>
    /// The kinds of IntelliPrompt session.
    /// </summary>
    public static class IntelliPromptSessionTypes
    {
        public const IntelliPromptSessionType Completion = IntelliPromptSessionType.Completion;

        public const IntelliPromptSessionType ParameterInfo = IntelliPromptSessionType.ParameterInfo;

        public const IntelliPromptSessionType QuickInfo = IntelliPromptSessionType.QuickInfo;
    }

    /// <summary>
    /// The common images of completion items.
    /// </summary>
    public enum CommonImageKind
    {
        Assembly,
        ClassPrivate,
        ClassPublic,
        ConstantPublic,
        FieldPublic,
        Keyword,
        MethodPrivate,
        MethodPublic,
        Namespace,
        Parameter,
    }

    /// <summary>
    /// Whether a completion filter keeps an item.
    /// </summary>
    public enum CompletionFilterResult
    {
        Included,
        Excluded,
    }

    /// <summary>
    /// How a completion filter is shown.
    /// </summary>
    public enum CompletionFilterDisplayMode
    {
        Hidden,
        ToggleButton,
        Tab,
        AllTab,
    }

    /// <summary>
    /// How typed text matches completion items.
    /// </summary>
    [Flags]
    public enum CompletionMatchOptions
    {
        None = 0,
        UseAcronyms = 1,
        UseShorthand = 2,
    }

    /// <summary>
    /// Provides the content of a popup.
    /// </summary>
    public interface IContentProvider
    {
        object GetContent();
    }

    /// <summary>
    /// Provides content that marks the current parameter.
    /// </summary>
    public interface IParameterizedContentProvider : IContentProvider
    {
        int? ParameterIndex { get; set; }
    }

    /// <summary>
    /// Provides an image.
    /// </summary>
    public interface IImageSourceProvider
    {
        ImageSource GetImageSource();
    }

    /// <summary>
    /// An IntelliPrompt popup session.
    /// </summary>
    public interface IIntelliPromptSession
    {
        bool IsOpen { get; }

        IntelliPromptSessionType SessionType { get; }

        IEditorView View { get; }

        void Close(bool cancelled);

        void Open(IEditorView view, TextRange textRange);
    }

    /// <summary>
    /// An item of a completion list.
    /// </summary>
    public interface ICompletionItem
    {
        IImageSourceProvider ImageSourceProvider { get; }

        object Tag { get; }

        string Text { get; }
    }

    /// <summary>
    /// A completion session.
    /// </summary>
    public interface ICompletionSession : IIntelliPromptSession
    {
        void SortItems();
    }

    /// <summary>
    /// A signature of a parameter info session.
    /// </summary>
    public interface ISignatureItem
    {
        IContentProvider ContentProvider { get; }

        object Tag { get; }
    }

    /// <summary>
    /// A parameter info session.
    /// </summary>
    public interface IParameterInfoSession : IIntelliPromptSession
    {
        IList<ISignatureItem> Items { get; }

        TextSnapshotRange SnapshotRange { get; }

        void Refresh();
    }

    /// <summary>
    /// A quick info session.
    /// </summary>
    public interface IQuickInfoSession : IIntelliPromptSession
    {
        object Content { get; set; }

        object Context { get; set; }
    }

    /// <summary>
    /// The context of a request for navigable symbols.
    /// </summary>
    public interface INavigableRequestContext
    {
    }

    /// <summary>
    /// The contexts of requests for navigable symbols.
    /// </summary>
    public static class NavigableRequestContexts
    {
        public static readonly INavigableRequestContext NavigableSymbolSelector = new NavigableRequestContext();

        private sealed class NavigableRequestContext : INavigableRequestContext
        {
        }
    }

    /// <summary>
    /// A symbol that a view can navigate to.
    /// </summary>
    public interface INavigableSymbol
    {
        IContentProvider ContentProvider { get; }

        int HierarchyLevel { get; }

        TextSnapshotRange SnapshotRange { get; }
    }

    /// <summary>
    /// A set of navigable symbols.
    /// </summary>
    public interface INavigableSymbolSet : IEnumerable<INavigableSymbol>
    {
    }

    /// <summary>
    /// Provides the navigable symbols of a document.
    /// </summary>
    public interface INavigableSymbolProvider
    {
        INavigableSymbolSet GetSymbols(INavigableRequestContext context, TextSnapshotOffset snapshotOffset, INavigableSymbol parentSymbol);
    }
}

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    /// <summary>
    /// Writes a color as an HTML color.
    /// </summary>
    public static class ColorExtensions
    {
        public static string ToWebColor(this Color color) => string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
    }

    /// <summary>
    /// Content given as HTML.
    /// </summary>
    public class HtmlContentProvider : IContentProvider
    {
        private readonly string htmlSnippet;

        public HtmlContentProvider(string htmlSnippet)
        {
            this.htmlSnippet = htmlSnippet;
        }

        public Color? BackgroundColorHint { get; set; }

        public object GetContent() => htmlSnippet;

        public static string Escape(string text) => WebUtility.HtmlEncode(text ?? string.Empty);

        public static Color GetCommentForegroundColor(IHighlightingStyleRegistry registry) => Colors.Green;

        public static Color GetKeywordForegroundColor(IHighlightingStyleRegistry registry) => Colors.Blue;

        public static Color GetNeutralForegroundColor(IHighlightingStyleRegistry registry) => Colors.Black;

        public static Color GetTypeNameForegroundColor(IHighlightingStyleRegistry registry) => Colors.Teal;
    }

    /// <summary>
    /// Provides one of the common images.
    /// </summary>
    public partial class CommonImageSourceProvider : IImageSourceProvider
    {
        public CommonImageSourceProvider(CommonImageKind imageKind)
        {
            ImageKind = imageKind;
        }

        public CommonImageKind ImageKind { get; }

        public ImageSource GetImageSource() => null;
    }

    /// <summary>
    /// An item of a completion list.
    /// </summary>
    public class CompletionItem : ICompletionItem
    {
        public CompletionItem(string text, IImageSourceProvider imageSourceProvider, IContentProvider descriptionProvider, string autoCompletePreText, string autoCompletePostText, object tag)
        {
            Text = text;
            ImageSourceProvider = imageSourceProvider;
            Tag = tag;
        }

        public IImageSourceProvider ImageSourceProvider { get; }

        public object Tag { get; }

        public string Text { get; }
    }

    /// <summary>
    /// A filter of a completion list.
    /// </summary>
    public class CompletionFilter
    {
        public CompletionFilter(string key, Func<ICompletionSession, ICompletionItem, CompletionFilterResult> filter)
        {
            Key = key;
            Filter = filter;
        }

        public object Content { get; set; }

        public CompletionFilterDisplayMode DisplayMode { get; set; }

        public Func<ICompletionSession, ICompletionItem, CompletionFilterResult> Filter { get; }

        public string GroupName { get; set; }

        public KeyGesture KeyGesture { get; set; }

        public string Key { get; }

        public object ToolTip { get; set; }
    }

    /// <summary>
    /// A list that is filled in batches.
    /// </summary>
    public class BatchList<T> : List<T>
    {
        public IDisposable CreateBatch() => new Batch();

        private sealed class Batch : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }

    /// <summary>
    /// Base of the IntelliPrompt sessions; this stand-in shows no popup.
    /// </summary>
    public abstract class IntelliPromptSessionBase : IIntelliPromptSession
    {
        public bool IsOpen { get; private set; }

        public abstract IntelliPromptSessionType SessionType { get; }

        public TextRange TextRange { get; private set; }

        public IEditorView View { get; private set; }

        public void Close(bool cancelled)
        {
            IsOpen = false;
        }

        public void Open(IEditorView view)
        {
            Open(view, view?.Selection?.TextRange ?? new TextRange(0));
        }

        public void Open(IEditorView view, TextRange textRange)
        {
            View = view;
            TextRange = textRange;
            IsOpen = true;
        }
    }

    /// <summary>
    /// A completion session.
    /// </summary>
    public class CompletionSession : IntelliPromptSessionBase, ICompletionSession
    {
        public bool CanCommitWithoutPopup { get; set; }

        public bool CanFilterUnmatchedItems { get; set; }

        public CharClass CommitCharacters { get; set; }

        public object Context { get; set; }

        public Collection<CompletionFilter> Filters { get; } = new Collection<CompletionFilter>();

        public BatchList<ICompletionItem> Items { get; } = new BatchList<ICompletionItem>();

        public CompletionMatchOptions MatchOptions { get; set; }

        public override IntelliPromptSessionType SessionType => IntelliPromptSessionType.Completion;

        public void SortItems() => Items.Sort((x, y) => string.Compare(x?.Text, y?.Text, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A signature of a parameter info session.
    /// </summary>
    public class SignatureItem : ISignatureItem
    {
        public SignatureItem(IContentProvider contentProvider, object tag)
        {
            ContentProvider = contentProvider;
            Tag = tag;
        }

        public IContentProvider ContentProvider { get; }

        public object Tag { get; }
    }

    /// <summary>
    /// A parameter info session.
    /// </summary>
    public class ParameterInfoSession : IntelliPromptSessionBase, IParameterInfoSession
    {
        public IList<ISignatureItem> Items { get; } = new List<ISignatureItem>();

        public override IntelliPromptSessionType SessionType => IntelliPromptSessionType.ParameterInfo;

        public TextSnapshotRange SnapshotRange => new TextSnapshotRange(View?.CurrentSnapshot, TextRange);

        public void Refresh()
        {
        }
    }

    /// <summary>
    /// A quick info session.
    /// </summary>
    public class QuickInfoSession : IntelliPromptSessionBase, IQuickInfoSession
    {
        public object Content { get; set; }

        public object Context { get; set; }

        public override IntelliPromptSessionType SessionType => IntelliPromptSessionType.QuickInfo;

        public void Open(IEditorView view, TextSnapshotRange snapshotRange) => Open(view, snapshotRange.TextRange);
    }

    /// <summary>
    /// Base of the completion providers of a language.
    /// </summary>
    public abstract class CompletionProviderBase
    {
        public abstract bool RequestSession(IEditorView view, bool canCommitWithoutPopup);
    }

    /// <summary>
    /// Base of the parameter info providers of a language.
    /// </summary>
    public abstract class ParameterInfoProviderBase
    {
        public abstract bool RequestSession(IEditorView view);
    }

    /// <summary>
    /// Base of the quick info providers of a language.
    /// </summary>
    public abstract class QuickInfoProviderBase
    {
        public bool CanTrackPointerInput { get; set; } = true;

        protected abstract IEnumerable<Type> ContextTypes { get; }

        public abstract object GetContext(IEditorView view, int offset);

        protected abstract bool RequestSession(IEditorView view, object context);

        protected virtual bool OnSessionOpening(IQuickInfoSession session) => true;
    }

    /// <summary>
    /// A symbol that a view can navigate to.
    /// </summary>
    public class NavigableSymbol : INavigableSymbol
    {
        public IContentProvider ContentProvider { get; set; }

        public int HierarchyLevel { get; set; }

        public TextSnapshotRange SnapshotRange { get; set; }
    }

    /// <summary>
    /// A set of navigable symbols.
    /// </summary>
    public class NavigableSymbolSet : List<INavigableSymbol>, INavigableSymbolSet
    {
        public NavigableSymbolSet(IEnumerable<INavigableSymbol> symbols)
        {
            if (symbols != null)
                AddRange(symbols);
        }
    }
}

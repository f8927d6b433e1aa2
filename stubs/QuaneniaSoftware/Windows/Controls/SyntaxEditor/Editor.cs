// Stand-in for the editor, view and event types of QuaneniaSoftware.Windows.Controls.SyntaxEditor (the suite's syntax editor).
using System;
using System.Collections.Generic;
using System.Windows.Media;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>
    /// How an indent provider indents new lines.
    /// </summary>
    public enum IndentMode
    {
        None,
        Block,
        Smart,
    }

    /// <summary>
    /// The selection of a view.
    /// </summary>
    public interface IEditorViewSelection
    {
        TextSnapshotOffset EndSnapshotOffset { get; }

        TextRange TextRange { get; }

        void SelectRange(TextRange textRange);
    }

    /// <summary>
    /// Scrolls a view.
    /// </summary>
    public interface IEditorViewScroller
    {
        void ScrollToCaret();
    }

    /// <summary>
    /// A view of a document in a syntax editor.
    /// </summary>
    public interface IEditorView
    {
        ITextSnapshot CurrentSnapshot { get; }

        Color DefaultBackgroundColor { get; }

        IHighlightingStyleRegistry HighlightingStyleRegistry { get; }

        IEditorViewScroller Scroller { get; }

        IEditorViewSearcher Searcher { get; }

        IEditorViewSelection Selection { get; }

        SyntaxEditor SyntaxEditor { get; }

        ITextSnapshotReader GetReader();
    }

    /// <summary>
    /// Event data of a coming change of a document's text.
    /// </summary>
    public class EditorSnapshotChangingEventArgs : EventArgs
    {
        public ITextChange TextChange { get; set; }
    }

    /// <summary>
    /// Event data of a change of a document's text.
    /// </summary>
    public class EditorSnapshotChangedEventArgs : EventArgs
    {
        public bool Handled { get; set; }

        public ITextChange TextChange { get; set; }

        public string TypedText { get; set; }
    }

    /// <summary>
    /// Event data of a change of a view's selection.
    /// </summary>
    public class EditorViewSelectionEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A language service told when a document's text changes.
    /// </summary>
    public interface IEditorDocumentTextChangeEventSink
    {
        void NotifyDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e);

        void NotifyDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e);
    }

    /// <summary>
    /// A language service told when a view's selection changes.
    /// </summary>
    public interface IEditorViewSelectionChangeEventSink
    {
        void NotifySelectionChanged(IEditorView view, EditorViewSelectionEventArgs e);
    }

    /// <summary>
    /// Provides the indent of new lines.
    /// </summary>
    public interface IIndentProvider
    {
        IndentMode Mode { get; }

        int GetIndentAmount(TextSnapshotOffset snapshotOffset, int defaultAmount);
    }

    /// <summary>
    /// The IntelliPrompt of an editor.
    /// </summary>
    public interface IIntelliPrompt
    {
        IntelliPromptSessionCollection Sessions { get; }
    }

    /// <summary>
    /// The open IntelliPrompt sessions of an editor.
    /// </summary>
    public class IntelliPromptSessionCollection : List<IIntelliPromptSession>
    {
        public IIntelliPromptSession this[IntelliPromptSessionType sessionType]
        {
            get
            {
                foreach (IIntelliPromptSession session in this)
                {
                    if (session != null && session.SessionType == sessionType)
                        return session;
                }
                return null;
            }
        }
    }
}

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Implementation
{
    /// <summary>
    /// An indent provider that indents lines inside delimiters.
    /// </summary>
    public class DelimiterIndentProvider : IIndentProvider
    {
        public bool CanAutoIndentSquareBraces { get; set; }

        public int CloseCurlyBraceTokenId { get; set; }

        public int CloseDelimiterIndentLevel { get; set; }

        public int CloseSquareBraceTokenId { get; set; }

        public int OpenCurlyBraceTokenId { get; set; }

        public int OpenSquareBraceTokenId { get; set; }

        public virtual IndentMode Mode => IndentMode.Block;

        public virtual int GetIndentAmount(TextSnapshotOffset snapshotOffset, int defaultAmount) => defaultAmount;
    }
}

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting
{
    /// <summary>
    /// A style given to a kind of text.
    /// </summary>
    public interface IHighlightingStyle
    {
        Color? Foreground { get; }

        Color? Background { get; }
    }

    /// <summary>
    /// The highlighting styles of the classification types.
    /// </summary>
    public interface IHighlightingStyleRegistry
    {
        IHighlightingStyle this[IClassificationType classificationType] { get; set; }
    }
}

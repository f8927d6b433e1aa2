// Stand-in for the view of a QuaneniaSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor (the suite's syntax editor): selection, scroller and searcher of the shown document, with no drawing and no search of its own.
using System.Collections.Generic;
using System.Windows.Media;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Searching;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public partial class SyntaxEditor
    {
        private EditorView view;

        /// <summary>
        /// The view of the editor's document.
        /// </summary>
        public IEditorView ActiveView => view ??= new EditorView(this);

        private sealed class EditorView : IEditorView, IEditorViewSelection, IEditorViewScroller, IEditorViewSearcher
        {
            public EditorView(SyntaxEditor editor)
            {
                SyntaxEditor = editor;
            }

            public ITextSnapshot CurrentSnapshot => SyntaxEditor.Document.CurrentSnapshot;

            public Color DefaultBackgroundColor => Colors.White;

            public TextSnapshotOffset EndSnapshotOffset => new TextSnapshotOffset(CurrentSnapshot, TextRange.EndOffset);

            public IHighlightingStyleRegistry HighlightingStyleRegistry => AmbientHighlightingStyleRegistry.Instance;

            public IEditorViewScroller Scroller => this;

            public IEditorViewSearcher Searcher => this;

            public IEditorViewSelection Selection => this;

            public SyntaxEditor SyntaxEditor { get; }

            public TextRange TextRange { get; private set; }

            public ISearchResultSet FindAll(IEditorSearchOptions options) => new SearchResultSet(SearchOperationType.FindAll, options);

            public ISearchResultSet FindNext(IEditorSearchOptions options) => new SearchResultSet(SearchOperationType.Find, options);

            public ITextSnapshotReader GetReader() => CurrentSnapshot.GetReader(TextRange.EndOffset);

            public ISearchResultSet ReplaceAll(IEditorSearchOptions options) => new SearchResultSet(SearchOperationType.ReplaceAll, options);

            public ISearchResultSet ReplaceNext(IEditorSearchOptions options) => new SearchResultSet(SearchOperationType.Replace, options);

            public void ScrollToCaret()
            {
            }

            public void SelectRange(TextRange textRange) => TextRange = textRange;
        }

        private sealed class SearchResultSet : ISearchResultSet
        {
            public SearchResultSet(SearchOperationType operationType, ISearchOptions options)
            {
                OperationType = operationType;
                Options = options;
            }

            public SearchOperationType OperationType { get; }

            public ISearchOptions Options { get; }

            public IList<ISearchResult> Results { get; } = new List<ISearchResult>();
        }
    }
}

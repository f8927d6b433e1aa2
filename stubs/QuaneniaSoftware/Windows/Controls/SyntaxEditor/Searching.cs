// Stand-in for the view searching of QuaneniaSoftware.Windows.Controls.SyntaxEditor (the suite's syntax editor).
using System;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Searching;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>
    /// Where a view searches.
    /// </summary>
    public enum EditorSearchScope
    {
        Document,
        SelectedRange,
    }

    /// <summary>
    /// The options of a search in a view.
    /// </summary>
    public interface IEditorSearchOptions : ISearchOptions
    {
        EditorSearchScope Scope { get; set; }
    }

    /// <summary>
    /// Searches the text of a view.
    /// </summary>
    public interface IEditorViewSearcher
    {
        ISearchResultSet FindAll(IEditorSearchOptions options);

        ISearchResultSet FindNext(IEditorSearchOptions options);

        ISearchResultSet ReplaceAll(IEditorSearchOptions options);

        ISearchResultSet ReplaceNext(IEditorSearchOptions options);
    }

    /// <summary>
    /// Event data of a search in a view.
    /// </summary>
    public class EditorViewSearchEventArgs : EventArgs
    {
        public EditorViewSearchEventArgs(ISearchResultSet resultSet)
        {
            ResultSet = resultSet;
        }

        public ISearchResultSet ResultSet { get; }
    }
}

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Implementation
{
    /// <summary>
    /// The options of a search in a view.
    /// </summary>
    public class EditorSearchOptions : IEditorSearchOptions
    {
        public string FindText { get; set; }

        public bool MatchCase { get; set; }

        public bool MatchWholeWord { get; set; }

        public ISearchPatternProvider PatternProvider { get; set; }

        public string ReplaceText { get; set; }

        public EditorSearchScope Scope { get; set; }

        public bool SearchUp { get; set; }
    }
}

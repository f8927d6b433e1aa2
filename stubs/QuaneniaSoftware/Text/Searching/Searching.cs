// Stand-in for QuaneniaSoftware.Text.Searching (the suite's text framework): search options, results and pattern providers.
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Searching
{
    /// <summary>
    /// The kind of a search operation.
    /// </summary>
    public enum SearchOperationType
    {
        Find,
        FindAll,
        Replace,
        ReplaceAll,
    }

    /// <summary>
    /// Turns find text into a search pattern, e.g. a wildcard or regular expression.
    /// </summary>
    public interface ISearchPatternProvider
    {
        string Key { get; }

        string Description { get; }
    }

    /// <summary>
    /// The options of a search.
    /// </summary>
    public interface ISearchOptions
    {
        string FindText { get; set; }

        bool MatchCase { get; set; }

        bool MatchWholeWord { get; set; }

        ISearchPatternProvider PatternProvider { get; set; }

        string ReplaceText { get; set; }

        bool SearchUp { get; set; }
    }

    /// <summary>
    /// One match of a search.
    /// </summary>
    public interface ISearchResult
    {
        TextSnapshotRange FindSnapshotRange { get; }

        TextSnapshotRange ReplaceSnapshotRange { get; }
    }

    /// <summary>
    /// The matches of a search.
    /// </summary>
    public interface ISearchResultSet
    {
        SearchOperationType OperationType { get; }

        ISearchOptions Options { get; }

        IList<ISearchResult> Results { get; }
    }
}

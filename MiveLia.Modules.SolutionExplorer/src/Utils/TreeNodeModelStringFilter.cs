/*
 * Decides whether a tree item passes a text filter by matching its ShellObjectViewModel Name
 * against Value, returning NotIncluded on a miss and IncludedFilterResult otherwise.
 */
using QuaneniaSoftware.Windows.Controls.Shell;
using QuaneniaSoftware.Windows.Data.Filtering;

namespace MiveLia.Modules.SolutionExplorer.Utils
{
    internal class TreeNodeModelStringFilter : StringFilterBase
    {
        public override DataFilterResult Filter(object item, object? context)
        {
            // Items that are not ShellObjectViewModel give null here.
            string? value = (item as ShellObjectViewModel)?.Name;

            // not included
            if (!FilterByString(value, this.Value))
                return DataFilterResult.NotIncluded;

            // included
            return this.IncludedFilterResult;
        }
    }
}

// Stand-in for the suite's string filter and filter group, used by the properties tool.
using System.Collections.ObjectModel;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;

namespace QuaneniaSoftware.Windows.Data.Filtering
{
    /// <summary>
    /// Includes data models whose display name (or name) contains <see cref="StringFilterBase.Value"/>.
    /// </summary>
    public class StringFilter : StringFilterBase
    {
        public override DataFilterResult Filter(object item, object context)
        {
            var text = (item as IPropertyModel)?.DisplayName ?? (item as IDataModel)?.Name;
            return FilterByString(text, Value) ? IncludedFilterResult : DataFilterResult.NotIncluded;
        }
    }

    /// <summary>
    /// Includes an item only when every enabled filter of the group includes it.
    /// </summary>
    public class DataFilterGroup : IDataFilter
    {
        public ObservableCollection<IDataFilter> Filters { get; } = new ObservableCollection<IDataFilter>();

        public bool IsEnabled { get; set; } = true;

        public event EventHandler FilterChanged;

        public DataFilterGroup()
        {
            Filters.CollectionChanged += (_, e) =>
            {
                foreach (IDataFilter filter in e.NewItems ?? Array.Empty<IDataFilter>())
                    filter.FilterChanged += (_, _) => FilterChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        public DataFilterResult Filter(object item, object context)
        {
            foreach (var filter in Filters.Where(f => f.IsEnabled))
            {
                var result = filter.Filter(item, context);
                if (result is DataFilterResult.NotIncluded or DataFilterResult.Excluded)
                    return result;
            }
            return DataFilterResult.Included;
        }
    }
}

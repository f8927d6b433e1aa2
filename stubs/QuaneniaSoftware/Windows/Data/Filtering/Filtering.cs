// Stand-in for QuaneniaSoftware.Windows.Data.Filtering (the suite's data filters).
namespace QuaneniaSoftware.Windows.Data.Filtering
{
    public enum DataFilterResult
    {
        Included,
        IncludedWithDescendants,
        NotIncluded,
        Excluded
    }

    public interface IDataFilter
    {
        bool IsEnabled { get; set; }
        event EventHandler FilterChanged;
        DataFilterResult Filter(object item, object context);
    }

    /// <summary>
    /// A filter that compares item text with <see cref="Value"/> (case-insensitive "contains").
    /// </summary>
    public abstract class StringFilterBase : IDataFilter
    {
        private bool _isEnabled = true;
        private string _value;

        public event EventHandler FilterChanged;

        public bool IsEnabled
        {
            get => _isEnabled;
            set { _isEnabled = value; FilterChanged?.Invoke(this, EventArgs.Empty); }
        }

        public string Value
        {
            get => _value;
            set { _value = value; FilterChanged?.Invoke(this, EventArgs.Empty); }
        }

        public DataFilterResult IncludedFilterResult { get; set; } = DataFilterResult.Included;

        public abstract DataFilterResult Filter(object item, object context);

        protected bool FilterByString(string value, string filterValue)
            => string.IsNullOrEmpty(filterValue) || (value != null && value.Contains(filterValue, StringComparison.OrdinalIgnoreCase));
    }
}

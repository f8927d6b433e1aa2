/*
 * Column header control for a session table that offers a checkbox value filter in a popup.
 * FilterPropertyName is a property path on SessionViewModel (plain, dotted, or with a [key] index)
 * that is resolved once into reflection PropertyInfo entries in _propertyCache. When the popup
 * opens, RefreshColumnValues reads that path from every session in Sessions and builds one
 * ColumnValue per distinct value under a "(Select All)" node, exposed through FilterList. Search
 * text regroups the matching values under a separate search node. ApplyFilter subscribes Filter to
 * the shared FilterHandler event; headers that share the handler mark each other stale and track
 * through _filterNotLast which of them subscribed last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Brirotra.Natrix.DatabaseControls.Utils;
using Brirotra.Natrix.DatabaseControls.ViewModels;
using Brirotra.Natrix.Project;

namespace Brirotra.Natrix.DatabaseControls.Controls.SessionTable;

public partial class FilterableColumnHeader : INotifyPropertyChanged
{
    /// <summary>
    /// For a plain or indexed path this holds one entry keyed by the whole name; for a dotted path
    /// it holds one entry per segment, added in path order.
    /// </summary>
    private Dictionary<string, PropertyInfo> _propertyCache;
    private string _filterPropertyName;
    private IEnumerable<ColumnValue> _filterList;
    private ColumnValue _selectAllNode;
    /// <summary>
    /// Set whenever the column values may be stale, so the next popup opening rebuilds them.
    /// </summary>
    private bool _needsRefresh;
    private bool _filterActive;
    private string _columnValueSearchText;
    /// <summary>
    /// True while another header's Filter was subscribed to FilterHandler after this one.
    /// </summary>
    private bool _filterNotLast;
    /// <summary>
    /// Values captured at one refresh and merged back into the next refresh when this header's
    /// filter is the last one added.
    /// </summary>
    private List<ColumnValue> _columnValuesBeforeNewFilterWasAdded;

    public static readonly DependencyProperty SessionsProperty = DependencyProperty.Register(
        nameof(Sessions),
        typeof(ICollectionView),
        typeof(FilterableColumnHeader),
        new PropertyMetadata(null));

    public ICollectionView Sessions
    {
        get => (ICollectionView)GetValue(SessionsProperty);
        set => SetValue(SessionsProperty, value);
    }

    public string FilterPropertyName
    {
        get => _filterPropertyName;
        set
        {
            if (value == _filterPropertyName)
            {
                return;
            }

            _filterPropertyName = value;
            // The cache is rebuilt immediately, so a later refresh or Filter call reads values for
            // the new path.
            ResetPropertyCache();
            OnPropertyChanged();
        }
    }


    public static readonly DependencyProperty FiltersClearedProperty = DependencyProperty.Register(
        nameof(FiltersCleared),
        typeof(bool),
        typeof(FilterableColumnHeader),
        new PropertyMetadata(false, OnFiltersCleared));

    public static readonly DependencyProperty FilterHandlerProperty = DependencyProperty.Register(
        nameof(FilterHandler),
        typeof(FilterHandler),
        typeof(FilterableColumnHeader),
        new PropertyMetadata(null));

    /// <summary>
    /// Only a change to true acts; setting the property back to false does nothing.
    /// </summary>
    private static void OnFiltersCleared(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if ((bool)e.NewValue)
        {
            ((FilterableColumnHeader)d).OnFiltersCleared();
        }
    }

    /// <summary>
    /// Marks the list stale and forgets the snapshot, so the next popup opening rebuilds the values
    /// from scratch.
    /// </summary>
    private void OnFiltersCleared()
    {
        FilterActive = false;
        _needsRefresh = true;
        _filterNotLast = false;
        _columnValuesBeforeNewFilterWasAdded = null;
    }

    public bool FiltersCleared
    {
        get => (bool)GetValue(FiltersClearedProperty);
        set => SetValue(FiltersClearedProperty, value);
    }

    public FilterHandler FilterHandler
    {
        get => (FilterHandler)GetValue(FilterHandlerProperty);
        set => SetValue(FilterHandlerProperty, value);
    }

    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
        nameof(Header), 
        typeof(object),
        typeof(FilterableColumnHeader),
        new PropertyMetadata(null));

    public object Header
    {
        get => GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public static readonly DependencyProperty EditColumnNameCommandProperty = DependencyProperty.Register(
        nameof(EditColumnNameCommand), 
        typeof(ICommand), 
        typeof(FilterableColumnHeader), 
        new PropertyMetadata(null));

    public ICommand EditColumnNameCommand
    {
        get => (ICommand)GetValue(EditColumnNameCommandProperty);
        set => SetValue(EditColumnNameCommandProperty, value);
    }

    private bool _headerEditable;

    public bool HeaderEditable
    {
        get => _headerEditable;
        set
        {
            if (value == _headerEditable)
                return;
            _headerEditable = value;
            OnPropertyChanged();
        }
    }

    private bool _isEditingHeader;

    public bool IsEditingHeader
    {
        get => _isEditingHeader;
        set
        {
            // Any change, including back to false, is ignored while HeaderEditable is false or
            // Header is not a string.
            if (value == _isEditingHeader || !HeaderEditable || Header is not string)
                return;
            _isEditingHeader = value;
            OnPropertyChanged();
        }
    }


    private List<ColumnValue> _columnValues;

    public string ColumnValueSearchText
    {
        get => _columnValueSearchText;
        set
        {
            if (value == _columnValueSearchText)
            {
                return;
            }

            _columnValueSearchText = value;
            // The list is regrouped before listeners hear of the text change.
            OnSearchTextChanged();
            OnPropertyChanged();
        }
    }

    public IEnumerable<ColumnValue> FilterList
    {
        get => _filterList;
        private set
        {
            if (Equals(value, _filterList))
            {
                return;
            }

            _filterList = value;
            OnPropertyChanged();
        }
    }

    public bool FilterActive
    {
        get => _filterActive;
        set
        {
            if (value == _filterActive)
            {
                return;
            }

            _filterActive = value;
            OnPropertyChanged();
        }
    }

    public FilterableColumnHeader()
    {
        InitializeComponent();
        _columnValues = new List<ColumnValue>();
        _propertyCache = new Dictionary<string, PropertyInfo>();
        // Starts stale so the first popup opening builds the list.
        _needsRefresh = true;
    }

    /// <summary>
    /// The rebuild is skipped when the cache keys, joined with '.', already spell
    /// FilterPropertyName. For example, "Stats.Max" caches the keys "Stats" and "Max", which join
    /// back to "Stats.Max". A name containing both '.' and '[' takes the dotted branch.
    /// </summary>
    private void ResetPropertyCache()
    {
        if (string.IsNullOrWhiteSpace(FilterPropertyName)) return;
        if (string.Join('.', _propertyCache.Keys) != FilterPropertyName)
        {
            var isNested = FilterPropertyName.Contains('.');
            var isIndexed = FilterPropertyName.Contains('[');
            if (isNested)
            {
                AddNestedPropertyInfosToCache(typeof(SessionViewModel), FilterPropertyName);
            }
            else if (isIndexed)
            {
                AddIndexedPropertyInfoToCache(typeof(SessionViewModel), FilterPropertyName);
            }
            else
            {
                var property = typeof(SessionViewModel).GetProperty(FilterPropertyName);
                _propertyCache = new Dictionary<string, PropertyInfo>
                {
                    { FilterPropertyName, property } 
                };
            }
        }
    }

    /// <summary>
    /// For example, "Histogram[A]" looks up the property "Histogram" on the type and stores it
    /// under the full name, so GetIndexedPropertyValue can find it by FilterPropertyName.
    /// </summary>
    private void AddIndexedPropertyInfoToCache(Type src, string propertyName)
    {
        var splitPropName = propertyName.Split('[');
        var parentPropertyInfo = src.GetProperty(splitPropName[0]);
        _propertyCache = new Dictionary<string, PropertyInfo>
        {
            { propertyName, parentPropertyInfo } 
        };
    }

    private void RefreshColumnValues(bool completeReset = false)
    {
        // FilterList is first reset to a lone, empty Select All node, so an early return or a
        // failure leaves only that node visible.
        _selectAllNode = new ColumnValue("(Select All)", new List<ColumnValue>());
        FilterList = new List<ColumnValue> {_selectAllNode};
        if (Sessions == null || string.IsNullOrWhiteSpace(FilterPropertyName) || !_propertyCache.Any())
        {
            return;
        }

        var values = new List<object>();
        if (completeReset)
        {
            FilterActive = false;
        }

        try
        {
            // Null property values are recorded as the string "None", which the comparer sorts
            // last and Filter matches in the same way.
            foreach (var session in Sessions)
            {
                if (session == null) continue;
                if (_propertyCache.Keys.Count == 1)
                {
                    if (_propertyCache.Keys.First().Contains('['))
                    {
                        values.Add(GetIndexedPropertyValue(session, FilterPropertyName) ?? "None");
                    }
                    else
                    {
                        values.Add(_propertyCache.Values.First().GetValue(session) ?? "None");
                    }
                }
                else
                {
                    values.Add(GetNestedPropertyValue(session, FilterPropertyName) ?? "None");
                }
            }

            // Duplicates are judged by ToString, so two values with the same text collapse into
            // one entry.
            var allValues = values
                .DistinctBy(x => x.ToString());
            var oldColumnValues = _columnValues.ToDictionary(x => x.Value ?? "None", x => IsEnabled);

            var newColumnValues = allValues
                .Select(x =>
                {
                    var enabled = true;
                    // Unless completeReset is set, a value found in oldColumnValues keeps the
                    // state stored for it there; new values, and all values on a complete reset,
                    // start checked.
                    if (!completeReset && oldColumnValues.TryGetValue(x, out var oldEnabled))
                    {
                        enabled = oldEnabled;
                    }

                    return new ColumnValue(x, new List<ColumnValue>(), enabled);
                })
                .ToList();
            
            // Enumerating Sessions yields only the items its filter accepts, so values hidden by
            // earlier filtering are missing from newColumnValues. When this header's filter is
            // last, the stored snapshot is merged back in once and then cleared. For example, a
            // snapshot {A,B,C} and current values {A,B} merge to {A,B,C}, with C taken from the
            // snapshot. Otherwise the current values become the new snapshot.
            if (!_filterNotLast && _columnValuesBeforeNewFilterWasAdded?.Any() == true)
            {
                var sourceQuery = _columnValuesBeforeNewFilterWasAdded ?? _columnValues;
                // Order of union matters, we want to keep the column that the filter removed the sessions from.
                newColumnValues = newColumnValues.UnionBy(sourceQuery, x => x.Value.ToString()).ToList();
                _columnValuesBeforeNewFilterWasAdded = null;
            }
            else
            {
                _columnValuesBeforeNewFilterWasAdded = newColumnValues.ToList();
            }

            _columnValues = newColumnValues;
            // The Select All node takes its state from the new entries. Parents are assigned
            // afterwards, so a later toggle of any entry updates this node.
            _selectAllNode = new ColumnValue("(Select All)", newColumnValues);
            foreach (var value in _columnValues)
            {
                value.Parent = _selectAllNode;
            }
            // Select All always stays first; the entries after it are sorted with
            // ColumnValuesComparer.
            FilterList = new List<ColumnValue> { _selectAllNode }
                .Concat(_columnValues.OrderBy(x => x.Value, new ColumnValuesComparer()))
                .ToList();
            _needsRefresh = false;
            if (!string.IsNullOrWhiteSpace(ColumnValueSearchText))
            {
                // A pending search text is reapplied, so the new entries are regrouped under the
                // search node.
                OnSearchTextChanged();
            }
        }
        catch (Exception)
        {
            // Any failure while reading values closes the popup and leaves only the empty Select
            // All node from the start of the method.
            FilterPopup.IsPopupOpen = false;
        }
    }

    /// <summary>
    /// Splits at the first '.' and recurses. For example, "Stats.Histogram[A]" reads "Stats" from
    /// the session, then resolves "Histogram[A]" on the result through GetIndexedPropertyValue. A
    /// null intermediate value yields the string "None". Each segment is looked up in
    /// _propertyCache under its own name.
    /// </summary>
    private object GetNestedPropertyValue(object src, string filterPropertyName)
    {
        if (src == null) return "None";
        if (filterPropertyName == null) throw new ArgumentException("Value cannot be null.", "propName");

        if (filterPropertyName.Contains("."))
        {
            var splitPropName = filterPropertyName.Split('.', 2);
            var innerValue = GetNestedPropertyValue(src, splitPropName[0]);
            return GetNestedPropertyValue(innerValue, splitPropName[1]);
        }

        if (filterPropertyName.Contains("["))
        {
            return GetIndexedPropertyValue(src, filterPropertyName);
        }

        return _propertyCache[filterPropertyName].GetValue(src);
    }

    /// <summary>
    /// The key is the text between the first '[' and the first ']'. For "Histogram[AB]", '[' sits
    /// at index 9, so indexStart is 10; ']' sits at index 12, so the length is 2 and the key is
    /// "AB". A SymbolHistogram yields the bin count, or 0 when the key is missing. A custom column
    /// dictionary parses the key as a Guid and yields the stored value, or null, which callers turn
    /// into "None". Any other type throws.
    /// </summary>
    private object GetIndexedPropertyValue(object src, string filterPropertyName)
    {
        if (src == null) return "None";
        if (filterPropertyName == null) throw new ArgumentException("Value cannot be null.", "propName");

        var value = _propertyCache[filterPropertyName].GetValue(src);
        var indexStart = filterPropertyName.IndexOf("[", StringComparison.InvariantCulture) + 1;
        var indexEnd = filterPropertyName.IndexOf("]", StringComparison.InvariantCulture) - indexStart;
        var key = filterPropertyName.Substring(indexStart, indexEnd);
        return value switch
        {
            SymbolHistogram symbolHistogram => symbolHistogram.TryGetValue(key, out var symbolBin) ? symbolBin.Count : 0,
            Dictionary<Guid, CustomColumnValue> customColumnDictionary => customColumnDictionary.TryGetValue(Guid.Parse(key), out var customColumnValue) ? customColumnValue.Value : null,
            _ => throw new ArgumentOutOfRangeException($"{value?.GetType()} not supported")
        };
    }

    /// <summary>
    /// Recurses over the dotted path, adding one entry per segment; the type searched for the next
    /// segment is the PropertyType of the entry added last. For example, "Stats.Max" caches "Stats"
    /// from SessionViewModel, then "Max" from the type of Stats. An indexed segment is stored under
    /// its full text, using the property named before '['.
    /// </summary>
    private void AddNestedPropertyInfosToCache(Type src, string propName)
    {
        if (src == null) throw new ArgumentException("Value cannot be null.", nameof(src));
        if (propName == null) throw new ArgumentException("Value cannot be null.", nameof(propName));

        if (propName.Contains("."))
        {
            var splitPropName = propName.Split('.', 2);
            AddNestedPropertyInfosToCache(src, splitPropName[0]);
            AddNestedPropertyInfosToCache(_propertyCache.Values.Last().PropertyType, splitPropName[1]);
            return;
        }

        if (propName.Contains('['))
        {
            _propertyCache.Add(propName, src.GetProperty(propName.Split('[')[0]));
            return;
        }

        _propertyCache.Add(propName, src.GetProperty(propName));
    }

    /// <summary>
    /// When the text is blank and a search node currently heads the list, its entries are
    /// re-parented to Select All, which then recomputes its state, and the full sorted list is
    /// restored. Other entries still point at Select All from the last refresh.
    /// </summary>
    private void OnSearchTextChanged()
    {
        if (string.IsNullOrWhiteSpace(_columnValueSearchText))
        {
            if (_filterList.First() != _selectAllNode)
            {
                foreach (var filter in _filterList.First().Children)
                {
                    filter.Parent = _selectAllNode;
                }

                _selectAllNode.ChildrenIsEnabledChanged();
                FilterList = new List<ColumnValue> { _selectAllNode }
                    .Concat(_columnValues.OrderBy(x => x.Value, new ColumnValuesComparer()));
            }
        }
        else
        {
            // A non-blank text gathers every entry whose text contains the trimmed search
            // case-insensitively, and an entry whose ToString is null also counts as a match.
            // Matches are re-parented to a new search node, so toggling them updates that node
            // instead of Select All.
            var filteredColumnValues = new List<ColumnValue>();
            var search = new ColumnValue("(Select All Search Results)", filteredColumnValues, true);
            foreach (var value in _columnValues)
            {
                if (value.Value.ToString()?.Contains(
                        _columnValueSearchText?.Trim() ?? string.Empty, StringComparison.InvariantCultureIgnoreCase) != false)
                {
                    value.Parent = search;
                    search.Children.Add(value);
                }
            }

            search.ChildrenIsEnabledChanged();
            FilterList = new List<ColumnValue> { search }
                .Concat(search.Children.OrderBy(x => x.Value, new ColumnValuesComparer()));
        }
    }

    /// <summary>
    /// Works from the headers currently subscribed to FilterHandler. When Select All heads the list
    /// (no search active) and is fully checked, this header unsubscribes and the header that is now
    /// last has _filterNotLast cleared. A header not yet subscribed subscribes, and the header
    /// before it is marked as not last. An already subscribed header asks the handler to refresh.
    /// In every case, the other subscribed headers are then marked stale, because the set of
    /// visible sessions has changed.
    /// </summary>
    private void ApplyFilter(object sender, RoutedEventArgs e)
    {
        if (FilterHandler == null) return;

        var invocationList = FilterHandler.GetAllInvocationTargets()
            .OfType<FilterableColumnHeader>()
            .ToList();

        // Recomputed first, so noFilterToApply sees the current checkbox states.
        _selectAllNode.ChildrenIsEnabledChanged();
        bool noFilterToApply = _selectAllNode == _filterList.First() && _selectAllNode.IsEnabled == true;
        if (noFilterToApply)
        {
            FilterHandler.Filter -= Filter;
            FilterActive = false;
            _needsRefresh = true;
            invocationList = FilterHandler.GetAllInvocationTargets()
                .OfType<FilterableColumnHeader>()
                .ToList();
            if (invocationList.Count >= 1)
                invocationList[^1]._filterNotLast = false;
        }
        else if (!invocationList.Contains(this))
        {
            FilterHandler.Filter += Filter;
            invocationList = FilterHandler.GetAllInvocationTargets()
                .OfType<FilterableColumnHeader>()
                .ToList();
            if (invocationList.Count > 1)
                invocationList[^2]._filterNotLast = true;
        }
        else
        {
            FilterHandler.Refresh();
        }

        for (int i = 0; i < invocationList.Count; i++)
        {
            if (invocationList[i] is { } handler && handler != this)
            {
                handler._needsRefresh = true;
            }
        }

        if (!noFilterToApply)
        {
            FilterActive = true;
        }

        FilterPopup.IsPopupOpen = false;
    }

    /// <summary>
    /// Accepted values come from the current FilterList, so while a search is shown, only the
    /// checked matching entries pass.
    /// </summary>
    private void Filter(object sender, FilterEventArgs e)
    {
        var filterValues = _filterList.Where(x => x.IsEnabled == true).Select(x => x.Value).ToHashSet();
        if (e.Item is not SessionViewModel)
        {
            e.Accepted = false;
        }

        // The value is read the same way as in RefreshColumnValues, so a null value becomes "None"
        // and matches the "None" entry.
        object value;
        if (_propertyCache.Keys.Count == 1)
        {
            if (_propertyCache.Keys.First().Contains('['))
            {
                value = GetIndexedPropertyValue(e.Item, FilterPropertyName)  ?? "None";
            }
            else
            {
                value = _propertyCache.Values.First().GetValue(e.Item) ?? "None";
            }
        }
        else
        {
            value = GetNestedPropertyValue(e.Item, FilterPropertyName) ?? "None";
        }

        e.Accepted = filterValues.Contains(value);
    }

    private void Cancel(object sender, RoutedEventArgs e)
    {
        FilterPopup.IsPopupOpen = false;
    }

    /// <summary>
    /// The list is rebuilt when it is marked stale, when this header's filter is inactive, or when
    /// Sessions has no filter at all; in that last case it is a complete reset that discards
    /// earlier checkbox states.
    /// </summary>
    private void FilterPopup_OnPopupOpening(object sender, QuaneniaSoftware.Windows.CancelRoutedEventArgs e)
    {
        bool noFilterAppliedYet = Sessions?.Filter == null;
        if (_needsRefresh || noFilterAppliedYet || !FilterActive)
        {
            RefreshColumnValues(noFilterAppliedYet);
        }
    }

    private void EditHeader(object sender, RoutedEventArgs e)
    {
        if (HeaderEditable)
            EditColumnNameCommand?.Execute(null);
    }

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Returns false and raises no notification when the value equals the current one.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    #endregion
}

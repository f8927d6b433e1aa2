/*
 * Tree node for a tri-state filter checkbox, holding one value with optional children and a
 * parent. A state change pushes the new value down to the direct children and asks the parent to
 * recompute its own state from all of its children, so a "select all" node and its entries stay in
 * step in both directions.
 */
using Prism.Mvvm;
using System.Collections.Generic;
using System.Linq;

namespace Brirotra.Natrix.DatabaseControls.Controls.SessionTable;

public class ColumnValue : BindableBase
{
    private bool? _isEnabled;

    public bool? IsEnabled
    {
        get => _isEnabled;
        set
        {
            // When the current state is indeterminate, any assignment becomes true, so clicking a
            // mixed checkbox checks everything rather than cycling back to indeterminate.
            if (!_isEnabled.HasValue)
            {
                value = true;
            }

            if (SetProperty(ref _isEnabled, value))
            {
                OnToggleEnabled();
            }
        }
    }

    public object Value { get; }
    public ColumnValue Parent { get; set; }
    public List<ColumnValue> Children { get; }

    public ColumnValue(object value, List<ColumnValue> children, bool? isEnabled = null)
    {
        Value = value;
        Children = children;

        if (isEnabled.HasValue)
        {
            // Parent is still null during construction, so this only pushes the given state down
            // to the children.
            SetIsEnabled(isEnabled);
            OnToggleEnabled();
        }
        else if (Children.Any())
        {
            ChildrenIsEnabledChanged();
        }
    }

    private void OnToggleEnabled()
    {
        if (IsEnabled.HasValue && Children != null && Children.Any())
        {
            foreach (var child in Children)
            {
                child.SetIsEnabled(IsEnabled.Value);
            }
        }

        Parent?.ChildrenIsEnabledChanged();
    }

    /// <summary>
    /// Children whose state is null change neither flag. Example: children true and false give
    /// null; children true and null give true; no children at all gives true.
    /// </summary>
    public void ChildrenIsEnabledChanged()
    {
        var allEnabled = true;
        var allDisabled = true;
        foreach (var child in Children)
        {
            if (child.IsEnabled == true)
            {
                allDisabled = false;
            }
            else if (child.IsEnabled == false)
            {
                allEnabled = false;
            }
        }

        if (allEnabled)
        {
            SetIsEnabled(true);
        } else if (allDisabled)
        {
            SetIsEnabled(false);
        } else
        {
            SetIsEnabled(null);
        }
    }

    /// <summary>
    /// Bypasses the public setter, so there is no forced true and no further propagation;
    /// OnToggleEnabled therefore updates only one level of children.
    /// </summary>
    private void SetIsEnabled(bool? value)
    {
        _isEnabled = value;
        RaisePropertyChanged(nameof(IsEnabled));
    }
}

/*
 * Models a tree-shaped selection grid for importing sessions. Rows are folders or sessions,
 * columns are track kinds, and each cell holds the chosen track and a tri-state check. All rows
 * share one flat observable list of visible rows, kept in Index order as rows are expanded and
 * collapsed. Checking a directory cell pushes the value to its child cells. Each change then walks
 * up the row's ancestors so that each ancestor cell in the same column recomputes checked,
 * unchecked or mixed. AddTrack decides which of several matching sources wins for a cell and
 * records a warning on conflicts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using MiveLia.Track.Entity;
using Prism.Mvvm;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.SessionSelection;

public class SessionSelectionCellViewModel : BindableBase
{
    private bool? _checked;
    private bool _isDirectory;
    /// <summary>
    /// This cell's position in its row's Cells, used to find the matching cell in each ancestor
    /// row.
    /// </summary>
    private int _columnIndex;
    private string _warningMessage;

    public ILocalTrackEntity Import { get; protected set; }
    public ImportTrackSource Source { get; set; }

    public bool Visible
    {
        get
        {
            return true;
        }
    }

    public SessionSelectionRowViewModel Row { get; }

    public SessionSelectionColumnViewModel Column { get; }

    public HashSet<SessionSelectionCellViewModel> ChildCells { get; }

    public string WarningMessage
    {
        get => _warningMessage;
        set => SetProperty(ref _warningMessage, value);
    }

    public bool IsDirectory
    {
        get => _isDirectory;
        set => SetProperty(ref _isDirectory, value);
    }

    /// <summary>
    /// The setter stores value == true, so a null assigned from the UI is stored as false. Only
    /// Update and SetCheckInternal produce the indeterminate null state.
    /// </summary>
    public bool? Checked
    {
        get => _checked;
        set
        {
            if (SetProperty(ref _checked, (value == true)))
            {
                if (IsDirectory)
                {
                    // Children are set through SetCheckInternal, which only changes each child's
                    // own field and does not walk further down from those children.
                    foreach (var item in ChildCells)
                    {
                        item.SetCheckInternal(value == true);
                    }
                }

                // Walks from the parent row up to the root. Each ancestor recomputes its cell in
                // this column, and a null entry at that index is skipped.
                for (SessionSelectionRowViewModel parent = Row.Parent; parent is not null; parent = parent.Parent)
                {
                    parent.Cells[_columnIndex]?.Update();
                }
            }
        }
    }

    public SessionSelectionCellViewModel(SessionSelectionColumnViewModel column, SessionSelectionRowViewModel row, int columnIndex)
    {
        _columnIndex = columnIndex;
        // Cells start checked.
        _checked = true;

        Column = column;
        Row = row;
        ChildCells = new();
    }

    public void AddTrack(ILocalTrackEntity track, ImportTrackSource source)
    {
        // A match must name a real source; None throws.
        if (source == ImportTrackSource.None)
        {
            throw new ArgumentException();
        }

        switch (Source)
        {
            case ImportTrackSource.None:
            case ImportTrackSource.AutoGenerate:
                Source = source;
                Import = track;
                return;
            case ImportTrackSource.DataFile:
                if(source == ImportTrackSource.SessionProject)
                {
                    Source = source;
                    Import = track;
                    return;
                }

                if(source == ImportTrackSource.DataFile)
                {
                    WarningMessage = "Two datafiles match this track.";
                    return;
                }

                if(source == ImportTrackSource.MergeFolder)
                {
                    return;
                }
                break;
            case ImportTrackSource.SessionProject:
                if(source == ImportTrackSource.SessionProject)
                {
                    WarningMessage = "Two session files found with same track.";
                    return;
                }

                if (source == ImportTrackSource.MergeFolder || source == ImportTrackSource.DataFile)
                {
                    return;
                }

                break;
            case ImportTrackSource.MergeFolder:
                WarningMessage = "Multiple matches from merge folder";
                return;
            default:
                break;
        }

        WarningMessage = "Unexpected merge condition";
    }

    private void SetCheckInternal(bool? value)
    {
        SetProperty(ref _checked, value);
    }

    /// <summary>
    /// Recomputes this cell's tri-state from its non-directory children. No children at all gives
    /// false; all such children checked gives true; all unchecked gives false; any mix gives null.
    /// For example, three file children with two checked and one unchecked give null. If every
    /// child is a directory, the filtered sequence is empty and All returns true, so the cell
    /// becomes checked.
    /// </summary>
    private void Update()
    {
        if (this.ChildCells.Count == 0)
        {
            SetCheckInternal(false);
            return;
        }

        if(this.ChildCells
            .Where(x => !x.IsDirectory)
            .All(x => x.Checked == true))
        {
            SetCheckInternal(true);
            return;
        }

        if (this.ChildCells
            .Where(x => !x.IsDirectory)
            .All(x => x.Checked == false))
        {
            SetCheckInternal(false);
            return;
        }

        SetCheckInternal(null);
    }

    public override string ToString()
    {
        return $"row={Row.Name} column={Column.Name} with {ChildCells.Count} children";
    }
}

public class SessionSelectionColumnViewModel : BindableBase
{
    private bool _autoGenerateMissingTracks;
    private string _name;
    private string _trackToolTip;
    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }
    public string TrackToolTip
    {
        get => _trackToolTip;
        set => SetProperty(ref _trackToolTip, value);
    }

    public bool IsLabelColumn { get; }
    public bool ColumnNameIsEditable { get; }

    public bool AutoGenerateMissingTracks
    {
        get => _autoGenerateMissingTracks;
        set => SetProperty(ref _autoGenerateMissingTracks, value);
    }
    public string TrackTypeId { get; set; }


    public SessionSelectionColumnViewModel(string name, bool isLabelColumn, string trackFormat, bool columnNameIsEditable)
    {
        Name = name;
        IsLabelColumn = isLabelColumn;
        ColumnNameIsEditable = columnNameIsEditable;
        // Automatic generation of missing tracks starts enabled only for label columns.
        AutoGenerateMissingTracks = isLabelColumn;
        TrackTypeId = trackFormat;
        // Unknown track formats fall back to the "Label Track" tooltip, the same as "labelcsv".
        TrackToolTip = (trackFormat) switch
        {
            "labelcsv" => "Label Track",
            "datacsv" => "Data Track",
            "audiowav" => "Audio Track",
            "videomp4" => "Video Track",
            _ => "Label Track"
        };

    }
}

public class SessionSelectionRowViewModel : BindableBase
{
    private bool _isExpanded;
    private bool _isVisible;
    private bool _isSessionDirectory;
    /// <summary>
    /// A flat list shared by all rows of the tree and passed in by the caller. Rows insert and
    /// remove themselves as their IsVisible changes.
    /// </summary>
    private readonly ObservableCollection<SessionSelectionRowViewModel> _visibleItems;


    public ObservableCollection<SessionSelectionRowViewModel> Children { get; }

    public ObservableCollection<SessionSelectionCellViewModel> Cells { get; }

    public SessionSelectionRowViewModel Parent { get; }

    public string Name { get; }

    public string Path { get; }

    public Guid SessionId { get; set; }

    public Guid? OriginalSessionId { get; set; }

    public string ErrorMessage { get; set; }

    public bool IsExpanded
    {
        get
        {
            return _isExpanded;
        }

        set
        {
            // UpdateVisibleChildren runs after SetProperty whatever its result, so children are
            // re-evaluated even when the value is unchanged.
            SetProperty(ref _isExpanded, value);
            UpdateVisibleChildren(this, value);
        }
    }

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            // Only an actual change touches the shared list, so setting true twice does not insert
            // the row twice.
            if (SetProperty(ref _isVisible, value))
            {
                if (value)
                {
                    AddVisible();
                }
                else
                {
                    RemoveVisible();
                }
            }
        }
    }

    public bool IsSessionDirectory
    {
        get => _isSessionDirectory;
        set => SetProperty(ref _isSessionDirectory, value);
    }

    /// <summary>
    /// Orders rows in the shared visible list. AddVisible assumes that list is already sorted by
    /// this value.
    /// </summary>
    public int Index { get; set; }

    public SessionSelectionRowViewModel(string path, SessionSelectionRowViewModel parent, ObservableCollection<SessionSelectionRowViewModel> visibleItems)
    {
        _visibleItems = visibleItems;
        Parent = parent;
        this.Children = new ObservableCollection<SessionSelectionRowViewModel>();
        this.Cells = new ObservableCollection<SessionSelectionCellViewModel>();
        Path = path;
        Name = System.IO.Path.GetFileName(path);
        _isExpanded = false;
        _isVisible = false;
    }

    public SessionSelectionRowViewModel(string path, SessionSelectionRowViewModel parent, ObservableCollection<SessionSelectionRowViewModel> visibleItems, string name)
        : this(path, parent, visibleItems)
    {
        this.Name = name;
    }

    /// <summary>
    /// Inserts before the first item whose Index is larger than this row's, provided this row's
    /// Index also exceeds the previous item's. Example: visible indices 1, 4, 7 and this Index 5.
    /// The first two checks fail (5&lt;1, 5&lt;4); then 5&gt;4 and 5&lt;7 hold, so the row goes in
    /// at position 2, giving 1, 4, 5, 7. With no larger Index the row is appended.
    /// </summary>
    private void AddVisible()
    {
        int start = -1;

        for (int i = 0; i < _visibleItems.Count; ++i)
        {
            SessionSelectionRowViewModel item = _visibleItems[i];
            if (Index > start && Index < item.Index)
            {
                _visibleItems.Insert(i, this);
                return;
            }
            start = item.Index;
        }

        _visibleItems.Add(this);
    }

    private void RemoveVisible()
    {
        _visibleItems.Remove(this);
    }

    /// <summary>
    /// Recursively sets visibility for all descendants. A direct child is shown only when node is
    /// expanded and visible is true, and deeper rows follow their own parent's IsExpanded.
    /// Collapsing therefore hides the whole subtree, while expanding reveals only the branches that
    /// were left expanded.
    /// </summary>
    private void UpdateVisibleChildren(SessionSelectionRowViewModel node, bool visible)
    {
        foreach (SessionSelectionRowViewModel item in node.Children)
        {
            item.IsVisible = node.IsExpanded == true && visible;
            UpdateVisibleChildren(item, visible);
        }
    }

    public override string ToString()
    {
        // Session directories print without the trailing slash; all other rows print with it.
        if (IsSessionDirectory)
        {
            return $"{Name} index={Index} children={Children.Count}";
        }
        else
        {
            return $"{Name}/ index={Index} children={Children.Count}";
        }
    }
}

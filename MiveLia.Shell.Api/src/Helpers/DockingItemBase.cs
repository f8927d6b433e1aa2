/*
 * Holds the state that every document and tool window shares with the docking area: each settable
 * property stores into its own field through SetProperty, which raises PropertyChanged only when
 * the value actually changes. Subclasses fix IsTool, may override SerializationId and
 * WindowGroupName, and release their resources by overriding Dispose(bool).
 */
using System.Windows.Media;
using MiveLia.Shell.Api.Document;
using Prism.Mvvm;

namespace MiveLia.Shell.Api.Helpers;

/// <summary>
/// Bindable base of documents and tool windows; the shell's docking area binds to these values.
/// </summary>
public abstract class DockingItemBase : BindableBase, IDockingItem
{
    private string _title;
    private string _description;
    private ImageSource _icon;
    private bool _isActive;
    /// <summary>
    /// Items start open; DocumentService removes a document whose IsOpen turns false.
    /// </summary>
    private bool _isOpen = true;
    private bool _isFloating;
    private bool _isSelected;
    private TabFlashMode _tabFlashMode;
    /// <summary>
    /// Transparent by default, so a tab shows no tint until one is set.
    /// </summary>
    private Color _tabTintColor = Colors.Transparent;
    private TabLayoutMode _tabLayoutMode;

    public string Title { get => _title; set => SetProperty(ref _title, value); }

    public string Description { get => _description; set => SetProperty(ref _description, value); }

    public ImageSource Icon { get => _icon; set => SetProperty(ref _icon, value); }

    public bool IsActive { get => _isActive; set => SetProperty(ref _isActive, value); }

    public bool IsOpen { get => _isOpen; set => SetProperty(ref _isOpen, value); }

    public bool IsFloating { get => _isFloating; set => SetProperty(ref _isFloating, value); }

    public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

    public abstract bool IsTool { get; }

    /// <summary>
    /// The type name by default, which stays the same between runs.
    /// </summary>
    public virtual string SerializationId => GetType().FullName;

    public virtual string WindowGroupName => null;

    public TabFlashMode TabFlashMode { get => _tabFlashMode; set => SetProperty(ref _tabFlashMode, value); }

    public Color TabTintColor { get => _tabTintColor; set => SetProperty(ref _tabTintColor, value); }

    public TabLayoutMode TabLayoutMode { get => _tabLayoutMode; set => SetProperty(ref _tabLayoutMode, value); }

    /// <summary>
    /// Calls Dispose(true) and suppresses finalization; DocumentService calls this on each document
    /// it removes from its collection.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}

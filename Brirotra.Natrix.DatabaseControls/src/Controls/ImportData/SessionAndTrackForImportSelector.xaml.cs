/*
 * Code-behind for a selector control that takes its data through dependency properties. These are
 * a title string, a Description given as a ready TextBlock element, column and row collections,
 * two commands and a Loading flag, all null or false by default; the class code never reads them
 * itself. It also tracks the cell under the mouse in HoverCell. HoverCell is a plain property, not
 * a dependency property, so it raises PropertyChanged through SetField. The cell enter and leave
 * handlers set and clear it, so it holds a cell view model only while the pointer is over such a
 * cell.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brirotra.Natrix.DatabaseControls.ViewModels.SessionSelection;

namespace Brirotra.Natrix.DatabaseControls.Controls.ImportData;

public partial class SessionAndTrackForImportSelector : UserControl, INotifyPropertyChanged
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title),
        typeof(string),
        typeof(SessionAndTrackForImportSelector),
        new PropertyMetadata(null));

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>
    /// Typed as a TextBlock element rather than text, so callers supply formatted content; one
    /// element instance can have only one parent in the visual tree.
    /// </summary>
    public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
        nameof(Description),
        typeof(TextBlock),
        typeof(SessionAndTrackForImportSelector),
        new PropertyMetadata(null));

    public TextBlock Description
    {
        get => (TextBlock)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
        nameof(Columns),
        typeof(ObservableCollection<SessionSelectionColumnViewModel>),
        typeof(SessionAndTrackForImportSelector),
        new PropertyMetadata(null));

    public ObservableCollection<SessionSelectionColumnViewModel> Columns
    {
        get => (ObservableCollection<SessionSelectionColumnViewModel>)GetValue(ColumnsProperty);
        set => SetValue(ColumnsProperty, value);
    }

    public static readonly DependencyProperty EditTrackNameCommandProperty = DependencyProperty.Register(
        nameof(EditTrackNameCommand),
        typeof(ICommand),
        typeof(SessionAndTrackForImportSelector),
        new PropertyMetadata(null));

    public ICommand EditTrackNameCommand
    {
        get => (ICommand)GetValue(EditTrackNameCommandProperty);
        set => SetValue(EditTrackNameCommandProperty, value);
    }

    public static readonly DependencyProperty ToggleGenerateMissingLabelTracksCommandProperty = DependencyProperty.Register(
        nameof(ToggleGenerateMissingLabelTracksCommand),
        typeof(ICommand),
        typeof(SessionAndTrackForImportSelector),
        new PropertyMetadata(null));

    public ICommand ToggleGenerateMissingLabelTracksCommand
    {
        get => (ICommand)GetValue(ToggleGenerateMissingLabelTracksCommandProperty);
        set => SetValue(ToggleGenerateMissingLabelTracksCommandProperty, value);
    }

    public static readonly DependencyProperty TreeProperty = DependencyProperty.Register(
        nameof(Tree),
        typeof(ObservableCollection<SessionSelectionRowViewModel>),
        typeof(SessionAndTrackForImportSelector),
        new PropertyMetadata(null));

    public ObservableCollection<SessionSelectionRowViewModel> Tree
    {
        get => (ObservableCollection<SessionSelectionRowViewModel>)GetValue(TreeProperty);
        set => SetValue(TreeProperty, value);
    }

    /// <summary>
    /// Tree and VisibleRows are set separately, and nothing here derives one from the other.
    /// </summary>
    public static readonly DependencyProperty VisibleRowsProperty = DependencyProperty.Register(
        nameof(VisibleRows),
        typeof(ObservableCollection<SessionSelectionRowViewModel>),
        typeof(SessionAndTrackForImportSelector),
        new PropertyMetadata(null));

    public ObservableCollection<SessionSelectionRowViewModel> VisibleRows
    {
        get => (ObservableCollection<SessionSelectionRowViewModel>)GetValue(VisibleRowsProperty);
        set => SetValue(VisibleRowsProperty, value);
    }

    public static readonly DependencyProperty LoadingProperty = DependencyProperty.Register(
        nameof(Loading),
        typeof(bool),
        typeof(SessionAndTrackForImportSelector),
        new PropertyMetadata(false));

    public bool Loading
    {
        get => (bool)GetValue(LoadingProperty);
        set => SetValue(LoadingProperty, value);
    }

    /// <summary>
    /// Backing field for HoverCell; changes go through SetField so that bindings receive
    /// PropertyChanged.
    /// </summary>
    private SessionSelectionCellViewModel _hoverCell;

    public SessionSelectionCellViewModel HoverCell
    {
        get => _hoverCell;
        set => SetField(ref _hoverCell, value);
    }

    public SessionAndTrackForImportSelector()
    {
        InitializeComponent();
    }

    private void Cell_OnMouseEnter(object sender, MouseEventArgs e)
    {
        // The DataContext is cast with as, so an element bound to anything other than a cell view
        // model sets HoverCell to null instead of throwing.
        HoverCell = ((FrameworkElement)sender)?.DataContext as SessionSelectionCellViewModel;
    }

    private void Cell_OnMouseLeave(object sender, MouseEventArgs e)
    {
        HoverCell = null;
    }
        /// <summary>
        /// The property name defaults to the caller's member name, so a call from a property setter
        /// reports that property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Returns false and raises nothing when the value is equal under the type's default
            // comparer; for example, setting HoverCell to the cell it already holds raises no
            // event.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
}

/*
 * Code-behind that keeps the grouping of the missing-tracks grid in step with an
 * ImportDataViewModel. When the DataContext changes, it moves its PropertyChanged and
 * CollectionChanged handlers from the old view model to the new one. When the view model replaces
 * its MissingTracks instance, it moves the collection handler to the new collection. A change to
 * that collection or a new group-by selection rebuilds the grid's grouping from
 * GroupMissingTracksBy.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs;

namespace Brirotra.Natrix.DatabaseControls.Views.Dialogs;

public partial class ImportDataDialog
{
    /// <summary>
    /// Holds the collection that Refresh is currently subscribed to, so the handler can be removed
    /// from that same instance.
    /// </summary>
    private ObservableCollection<MissingTrack> _missingTracks;

    public ImportDataViewModel ViewModel => DataContext as ImportDataViewModel;

    public ImportDataDialog()
    {
        InitializeComponent();
        DataContextChanged += ImportDataDialog_DataContextChanged;
    }

    private void ImportDataDialog_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is ImportDataViewModel vmOld)
        {
            vmOld.PropertyChanged -= ViewModelPropertyChanged;
            _missingTracks.CollectionChanged -= Refresh;
            _missingTracks = null;
        }

        if (e.NewValue is ImportDataViewModel vmNew)
        {
            vmNew.PropertyChanged += ViewModelPropertyChanged;
            _missingTracks = vmNew.MissingTracks;
            _missingTracks.CollectionChanged += Refresh;
        }
    }

    private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Ignores other properties and any notification that leaves the same collection instance
        // in place.
        if (e.PropertyName != nameof(ViewModel.MissingTracks) || ViewModel.MissingTracks == _missingTracks)
        {
            return;
        }

        if (_missingTracks != null)
        {
            _missingTracks.CollectionChanged -= Refresh;
        }

        _missingTracks = ViewModel.MissingTracks;
        if (_missingTracks != null)
        {
            _missingTracks.CollectionChanged += Refresh;
        }
    }

    private void Refresh(object sender, NotifyCollectionChangedEventArgs e)
    {
        RefreshGroupDescriptions();
    }

    private void GroupByComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        RefreshGroupDescriptions();
    }

    private void RefreshGroupDescriptions()
    {
        ICollectionView view = CollectionViewSource.GetDefaultView(_missingTracksDataGrid.ItemsSource);
        if (view == null)
        {
            return;
        }

        PropertyGroupDescription current = view.GroupDescriptions.OfType<PropertyGroupDescription>().FirstOrDefault();
        // Session groups rows by SessionName, and any other setting groups them by TrackName.
        string headerPropertyName = ViewModel.GroupMissingTracksBy == GroupMissingTracksBy.Session ? nameof(MissingTrack.SessionName) : nameof(MissingTrack.TrackName);

        // Skips the rebuild when the grid is already grouped by the wanted property.
        if (current?.PropertyName == headerPropertyName)
        {
            return;
        }

        // DeferRefresh makes the clear and the add regroup the view once instead of twice.
        using (view.DeferRefresh())
        {
            view.GroupDescriptions.Clear();
            view.GroupDescriptions.Add(new PropertyGroupDescription(headerPropertyName));
        }
    }
}

/*
 * Filters, groups and sorts the job grid. JobView_Filter decides each job's visibility from the
 * two check boxes and the current user of the portal view model. The check box handlers either
 * refresh the default view or add and clear grouping by user name. Expanded groups are remembered
 * by name and reopened when their expander loads again.
 */
#nullable enable
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.NatrixCloud.ViewModels.Documents;
using MiveLia.Modules.NatrixCloud.ViewModels.Satellite;
using System.ComponentModel;
using System.Windows;

namespace MiveLia.Modules.NatrixCloud.Views.Panels;

internal partial class JobListPanel : UserControl
{
    /// <summary>
    /// Keys are group names, which are user names, so the expanded state is not lost when the
    /// expander controls are recreated.
    /// </summary>
    private readonly HashSet<string> _expanded = [];
    public JobListPanel()
    {
        InitializeComponent();
    }

    private void JobView_Filter(object sender, FilterEventArgs e)
    {
        var onlyCompletedJobsChecked = ShowOnlyCompletedJobsCheckBox.IsChecked.GetValueOrDefault();
        var showAllUsersChecked = ShowAllUsersCheckBox.IsChecked.GetValueOrDefault();

        var vm = (CloudPortalDocumentViewModel)DataContext;
        var job = (JobViewModel)e.Item;

        if (onlyCompletedJobsChecked)
        {
            e.Accepted = job.Status == CloudJobStatus.Completed;
        }
        else
        {
            e.Accepted = true;
        }
        
        // This step can only reject. With all users hidden, a completed job owned by another user
        // stays out even when only completed jobs are shown.
        if (!showAllUsersChecked)
        {
            if (job.UserName != vm.User)
            {
                e.Accepted = false;
            }
        }
    }

    void ShowAllUsers_Changed(object sender, RoutedEventArgs e)
    {
        // create the grouping if show all users is true
        var cb = (CheckBox)sender;
        var cv = CollectionViewSource.GetDefaultView(JobDataGrid.ItemsSource);
        if (cb.IsChecked == true)
        {
            cv.GroupDescriptions.Add(new PropertyGroupDescription(nameof(JobViewModel.UserName)));
        }
        else
        {
            cv.GroupDescriptions.Clear();
        }
    }
    
    void OnlyCompletedJobs_Changed(object sender, RoutedEventArgs e)
    {
        var cv = CollectionViewSource.GetDefaultView(JobDataGrid.ItemsSource);
        // Refresh reruns JobView_Filter for every job; without it, the new check box state would
        // not apply to rows already shown.
        cv.Refresh();
    }
    
    private void Expander_OnLoaded(object sender, RoutedEventArgs e)
    {
        var expander = (Expander)sender;
        var groupName = ((CollectionViewGroup)expander.DataContext).Name.ToString(); 
        if (_expanded.Contains(groupName!))
        {
            expander.IsExpanded = true;
        }
    }

    private void Expander_OnExpandedChanged(object sender, RoutedEventArgs e)
    {
        var expander = (Expander)sender;
        var groupName = ((CollectionViewGroup)expander.DataContext).Name.ToString();
        if (expander.IsExpanded)
        {
            _expanded.Add(groupName!);
        }
        else
        {
            _expanded.Remove(groupName!);
        }
    }

    private void JobDataGrid_OnSorting(object? sender, DataGridSortingEventArgs e)
    {
        // This means that the control is used for the first time
        if (!e.Column.SortDirection.HasValue)
        {
            // The event is left unhandled, so the grid's default sort then flips Ascending to
            // Descending; a first click on an unsorted column therefore sorts descending.
            e.Column.SortDirection = ListSortDirection.Ascending;
        }
    }
}

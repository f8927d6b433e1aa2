/*
 * Code-behind for the task list popup: it closes the popup by clearing IsOpen on the shared
 * TaskService whenever the application loses focus or ClosePopup is triggered.
 */
using MiveLia.Modules.BackgroundTasks.Api;
using static MiveLia.Modules.BackgroundTasks.Api.Services;
using MiveLia.Wpf.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.BackgroundTasks.Views
{
    /// <summary>
    /// Interaction logic for TaskList.xaml
    /// </summary>
    internal partial class TaskList : UserControl
    {
        public TaskList()
        {
            InitializeComponent();

            // Attached to the application itself and never detached.
            Application.Current.Deactivated += OnApplicationDeactivated;
        }

        void OnApplicationDeactivated(object sender, EventArgs e)
        {
            TaskService.IsOpen = false;
        }

        void ClosePopup(object sender, RoutedEventArgs e) => TaskService.IsOpen = false;
    }
}

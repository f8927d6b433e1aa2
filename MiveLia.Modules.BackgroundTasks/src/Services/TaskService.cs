/*
 * Keeps the list of background tasks shown in the status bar, starts new tasks and derives two
 * bound flags from the list. StartNew builds a TaskHandle, adds it to TaskListItems when it is to
 * be shown, and starts it. Collection changes and Status changes keep HaveRunningTasks current.
 * Adding or removing items opens or closes the popup through IsOpen.
 */
using MiveLia.Modules.BackgroundTasks.Api;
using static MiveLia.Modules.BackgroundTasks.Api.Services;
using MiveLia.Shell.Api.Services;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace MiveLia.Modules.BackgroundTasks.Services
{
    internal class TaskService : BindableBase, ITaskService
    {
        bool _haveRunningTasks;
        private readonly ISystemDialogService _systemDialogService;
        private bool _isOpen;

        /// <summary>
        /// Yields only the list items that are task handles; handles started with showInStatusBar
        /// false are never in the list, so they do not appear here.
        /// </summary>
        public IEnumerable<ITaskHandle> Tasks => TaskListItems.OfType<ITaskHandle>();

        public ObservableCollection<ITaskListItem> TaskListItems { get; }

        public bool HaveRunningTasks {
            get => _haveRunningTasks;
            private set => SetProperty(ref _haveRunningTasks, value);
        }

        public bool IsOpen {
            get => _isOpen;
            set => SetProperty(ref _isOpen, value);
        }

        public TaskService(ISystemDialogService systemDialogService)
        {
            _systemDialogService = systemDialogService;
            TaskListItems = new ObservableCollection<ITaskListItem>();
            TaskListItems.CollectionChanged += TaskListItems_CollectionChanged;
        }

        void TaskListItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Recomputed on every change, so removing the last running item turns the flag off.
            HaveRunningTasks = TaskListItems.Any(x => x.Status == TaskStatus.Running);
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ITaskListItem item in e.NewItems)
                    {
                        item.PropertyChanged += TaskPropertyChanged;
                        var mainWindow = Application.Current.MainWindow;
                        // The popup opens only when the main window or one of its owned windows is
                        // active, so a task started while the application is in the background
                        // does not open it.
                        if (mainWindow?.IsActive != true && mainWindow?.OwnedWindows.OfType<Window>().Any(x => x.IsActive) != true)
                            continue;

                        IsOpen = true;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (ITaskListItem item in e.OldItems)
                    {
                        item.PropertyChanged -= TaskPropertyChanged;
                        // Closes the popup once the list is empty.
                        if (TaskListItems.Count == 0) IsOpen = false;
                    }
                    break;
                // Clear, Move and Replace are not handled and throw, so the list may change only
                // through Add and Remove.
                case NotifyCollectionChangedAction.Reset:
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        void TaskPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ITaskListItem.Status))
                HaveRunningTasks = TaskListItems.Any(x => x.Status == TaskStatus.Running);
        }

        public ITaskHandle StartNew(
            string title, 
            string description,
            Action<ITaskHandle> action,
            Action<ITaskHandle> completed = null, 
            Action<ITaskHandle> failed = null,
            bool isCancellable = true,
            bool showInStatusBar = true,
            bool shouldWarnOnApplicationExit = false)
        {
            var handle = new TaskHandle(this, _systemDialogService, title, description, action, completed, failed, isCancellable, shouldWarnOnApplicationExit);
            if (showInStatusBar)
            {
                // Added before Start, so the service has subscribed to the handle's
                // PropertyChanged before the thread can set Status to Running.
                TaskListItems.Add(handle);
            }
            handle.Start();
            return handle;
        }    
    }
}

/*
 * Runs one user action on its own STA thread and exposes the task's state for binding. TaskService
 * builds a handle and calls Start, which runs RunSync on a new thread. RunSync moves Status to
 * Running and then to Completed or Error, and invokes the completion or failure callback. Its
 * finally block then raises Stopped and removes the handle from the service's list. Cancel and
 * ForceCancel signal the CancellationToken, which the action is expected to observe, and then wait
 * briefly for the thread.
 */
using MiveLia.Modules.BackgroundTasks.Api;
using static MiveLia.Modules.BackgroundTasks.Api.Services;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf;
using MiveLia.Wpf.Utils;
using Brirotra.Logger;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Dialogs;
using Application = System.Windows.Application;

namespace MiveLia.Modules.BackgroundTasks.Services
{
    /// <summary>
    /// Start must have run before Cancel or ForceCancel can wait on the thread; otherwise the
    /// failed wait is swallowed.
    /// </summary>
    internal class TaskHandle : BindableTracked, ITaskHandle
    {
        public bool ShouldWarnOnApplicationExit { get; }
             
        private Thread _thread;
        private readonly ITaskService _taskService;
        private readonly ISystemDialogService _dialogService;
        private Action<ITaskHandle> _action;
        private Action<ITaskHandle> _completed;
        private Exception _error;
        private Action<ITaskHandle> _failed;
        private TaskStatus _status;
        private string _title;
        private string _description;
        private double _progress;
        private bool _isProgressIndeterminate;

        private readonly CancellationTokenSource _cancellation;
        private bool _isCanceled;
        private bool _isCancellable;
        private bool _forceCancelled;
        private bool _isRunning;

        public ICommand CancelCommand { get; }

        public TaskHandle(
            ITaskService task,
            ISystemDialogService dialog,
            string title,
            string description, 
            Action<ITaskHandle> action, 
            Action<ITaskHandle> completed = null,
            Action<ITaskHandle> failed = null, 
            bool isCancellable = true,
            bool shouldWarnOnApplicationExit = false)
        {
            ShouldWarnOnApplicationExit = shouldWarnOnApplicationExit;
            _taskService = task;
            _dialogService = dialog;
            _title = title;
            _description = description;
            _action = action;
            _completed = completed;
            // With no failed callback, failures go to DefaultErrorHandler, which shows an error
            // dialog.
            _failed = failed ?? DefaultErrorHandler;
            _status = TaskStatus.ToDo;
            _isCancellable = isCancellable;
            // Starts indeterminate because no progress has been reported; setting Progress above
            // zero switches it to determinate.
            IsProgressIndeterminate = true;
            _cancellation = new CancellationTokenSource();            
            CancelCommand = new DelegateCommand(Cancel);
            CancellationToken = _cancellation.Token;
        }

        private void DefaultErrorHandler(ITaskHandle handle)
        {
            // Only reports errors for this handle; a handle passed in from elsewhere is ignored.
            if (handle != this) return;

            // A ThreadAbortException is only logged as a warning, not shown in a dialog, since the
            // message allows that it came from a user cancel.
            if (handle.Error is ThreadAbortException)
            {
                AppLog.WriteWarn("TaskHandler", $"{handle.Title} has failed.\n{handle.Error?.Message}\nIf task was cancelled by user this can be ignored.");
                return;
            }

            _dialogService.ShowErrorDialog($"{handle.Title} has failed.\n{handle.Error?.Message}", MessageBoxButton.OK, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false);
        }

        public bool IsCanceled {
            get => _isCanceled;
            set => SetProperty(ref _isCanceled, value);
        }

        public bool IsCancellable {
            get => _isCancellable;
            set => SetProperty(ref _isCancellable, value);
        }

        public bool IsRunning {
            get => _isRunning;
            set => SetProperty(ref _isRunning, value);
        }

        public CancellationToken CancellationToken { get; }

        public string Title {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Description {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public bool IsProgressIndeterminate {
            get => _isProgressIndeterminate;
            set => SetProperty(ref _isProgressIndeterminate, value);
        }

        public Exception Error {
            get => _error;
            set => SetProperty(ref _error, value);
        }

        public TaskStatus Status {
            get => _status;
            set {
                SetProperty(ref _status, value);
                // Error counts as canceled as well: Status = Error gives IsCanceled true and
                // IsRunning false, the same flags as Status = Canceled.
                IsCanceled = value == TaskStatus.Canceled || value == TaskStatus.Error;
                IsRunning = value == TaskStatus.Running;
            }
        }

        public double Progress {
            get => _progress;
            set
            {
                SetProperty(ref _progress, value);
                // Zero or negative progress means unknown: Progress = 0 makes the bar
                // indeterminate, while Progress = 0.4 makes it determinate.
                IsProgressIndeterminate = value <= 0;
            }
        }

        public event EventHandler Stopped;

        public void Cancel()
        {
            // The user must answer OK, and any other answer leaves the task running; .Result
            // blocks until the dialog task has finished.
            if (_dialogService.ShowQuestionDialog($"Do you want to terminate task '{Title}'?\nThis action may take up to 30 seconds.\nDuring this time the application may be unresponsive.",
                MessageBoxButton.OKCancel, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false, null, "Cancel task").Result != ButtonResult.OK)
            {
                return;
            }
            // Status is set before signalling, so IsCanceled is already true when the action sees
            // the token.
            Status = TaskStatus.Canceled;
            // Passing true makes Cancel throw the first exception raised by a registered callback
            // instead of collecting them all.
            _cancellation.Cancel(true);
            try
            {
                // give task a chance to exit gracefully.
                Thread.Sleep(1000);
                // Waits about two seconds in total; a thread still running after that is left
                // running, and any error from the wait is swallowed.
                _thread.Join(1000);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Like Cancel but with no confirmation. It sets _forceCancelled, so RunSync's finally
        /// block neither raises Stopped nor removes the handle from the service's list.
        /// </summary>
        public void ForceCancel() 
        {
            Status = TaskStatus.Canceled;
            _forceCancelled = true;
            _cancellation.Cancel(true);
            try
            {
                // give task a chance to exit gracefully.
                Thread.Sleep(1000);
                _thread.Join(1000);
            }
            catch
            {

            }
        }

        public void Start()
        {
            _thread = new Thread(RunSync);
            // The apartment state must be set before the thread starts; STA lets the action create
            // WPF objects.
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
        }

        /// <summary>
        /// Public, so it can also run the action on the caller's own thread.
        /// </summary>
        public void RunSync()
        {
            try
            {
                Status = TaskStatus.Running;
                _action.Invoke(this);
                Status = TaskStatus.Completed;
                // Completion is reported only after Status is Completed, so the handler sees the
                // final state.
                DispatcherHelper.Invoke(() => _completed?.Invoke(this));
            }
            catch (OperationCanceledException)
            {
                // A cancelled action ends quietly: no Error is set, no failure callback runs, and
                // Status keeps its last value, which is Canceled when Cancel or ForceCancel set it
                // first.
                return;
            }
            catch (Exception ex)
            {                
                switch (ex)
                {
                    // Cancellation raised through Task APIs arrives wrapped in an
                    // AggregateException; if any inner exception is an OperationCanceledException,
                    // the failure is treated as a cancel and ignored.
                    case AggregateException e when e.InnerExceptions.OfType<OperationCanceledException>().Any():
                        return;
                    default:
                        // Error is set before Status, so handlers that react to the Error status
                        // can already read the exception.
                        Error = ex;
                        Status = TaskStatus.Error;
                        DispatcherHelper.Invoke(() => _failed?.Invoke(this));
                        AppLog.Write("Task", ex);
                        break;
                }
            }
            finally 
            {
                if(!_forceCancelled)
                    DispatcherHelper.Invoke(() => Stopped?.Invoke(this, EventArgs.Empty));

                // Releases the callbacks after the run, so a handle that is still referenced no
                // longer keeps them alive.
                _action = null;
                _failed = null;
                _completed = null;

                // Order matters here: Progress = 0 sets the bar to indeterminate, and the next
                // line clears that, so a finished task shows an empty determinate bar.
                Progress = 0;
                IsProgressIndeterminate = false;

                // Removing a handle that was never added, as with showInStatusBar false, has no
                // effect.
                if (!_forceCancelled)
                    DispatcherHelper.Invoke(() => _taskService.TaskListItems.Remove(this));
            }
        }
    }
}

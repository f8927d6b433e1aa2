using System.Windows.Input;

namespace MiveLia.Modules.BackgroundTasks.Api;

/// <summary>
/// A running background job: the job reports progress through it and watches its cancellation
/// token.
/// </summary>
public interface ITaskHandle : ITaskListItem
{
    new string Title { get; set; }

    new string Description { get; set; }

    /// <summary>
    /// Progress from 0 to 1; zero or less shows an indeterminate bar.
    /// </summary>
    double Progress { get; set; }

    bool IsProgressIndeterminate { get; set; }

    CancellationToken CancellationToken { get; }

    /// <summary>
    /// The exception that ended the job, if any.
    /// </summary>
    Exception Error { get; }

    bool IsCanceled { get; }

    bool IsCancellable { get; }

    bool IsRunning { get; }

    bool ShouldWarnOnApplicationExit { get; }

    ICommand CancelCommand { get; }

    /// <summary>
    /// Raised on the UI thread when the job has ended, in any way.
    /// </summary>
    event EventHandler Stopped;

    /// <summary>
    /// Asks the user, then cancels the job.
    /// </summary>
    void Cancel();

    /// <summary>
    /// Cancels the job without asking.
    /// </summary>
    void ForceCancel();
}

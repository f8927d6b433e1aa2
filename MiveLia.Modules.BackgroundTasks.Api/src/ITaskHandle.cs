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
    /// Zero or less also makes the progress indeterminate.
    /// </summary>
    new double Progress { get; set; }

    new bool IsProgressIndeterminate { get; set; }

    new TaskStatus Status { get; }

    CancellationToken CancellationToken { get; }

    /// <summary>
    /// The exception that ended the job, if any.
    /// </summary>
    Exception Error { get; }

    bool IsCanceled { get; }

    bool IsRunning { get; }

    bool ShouldWarnOnApplicationExit { get; }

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

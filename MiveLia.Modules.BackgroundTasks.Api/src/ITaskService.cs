using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MiveLia.Modules.BackgroundTasks.Api;

/// <summary>
/// Starts background jobs and lists them in the shell's task popup.
/// </summary>
public interface ITaskService : INotifyPropertyChanged
{
    IEnumerable<ITaskHandle> Tasks { get; }

    ObservableCollection<ITaskListItem> TaskListItems { get; }

    bool HaveRunningTasks { get; }

    /// <summary>
    /// Whether the task popup is open.
    /// </summary>
    bool IsOpen { get; set; }

    /// <summary>
    /// Runs <paramref name="action"/> on its own thread; <paramref name="completed"/> or
    /// <paramref name="failed"/> then runs on the UI thread.
    /// </summary>
    ITaskHandle StartNew(
        string title,
        string description,
        Action<ITaskHandle> action,
        Action<ITaskHandle> completed = null,
        Action<ITaskHandle> failed = null,
        bool isCancellable = true,
        bool showInStatusBar = true,
        bool shouldWarnOnApplicationExit = false);
}

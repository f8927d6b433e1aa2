using System.ComponentModel;
using System.Windows.Input;

namespace MiveLia.Modules.BackgroundTasks.Api;

/// <summary>
/// An entry of the background task list.
/// </summary>
public interface ITaskListItem : INotifyPropertyChanged
{
    string Title { get; }

    string Description { get; }

    /// <summary>
    /// Progress from 0 to 1, shown unless <see cref="IsProgressIndeterminate"/>.
    /// </summary>
    double Progress { get; }

    bool IsProgressIndeterminate { get; }

    bool IsCancellable { get; }

    ICommand CancelCommand { get; }

    /// <summary>
    /// An item that does not report a status counts as running while it is listed.
    /// </summary>
    TaskStatus Status => TaskStatus.Running;
}

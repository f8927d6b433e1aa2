using System.ComponentModel;

namespace MiveLia.Modules.BackgroundTasks.Api;

/// <summary>
/// An entry of the background task list.
/// </summary>
public interface ITaskListItem : INotifyPropertyChanged
{
    string Title { get; }

    string Description { get; }

    TaskStatus Status { get; }
}

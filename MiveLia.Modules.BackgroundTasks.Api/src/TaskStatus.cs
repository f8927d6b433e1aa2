namespace MiveLia.Modules.BackgroundTasks;

/// <summary>
/// State of a background task. Declared one level above the Api namespace so that, inside the
/// module's namespaces, it takes precedence over System.Threading.Tasks.TaskStatus.
/// </summary>
public enum TaskStatus
{
    ToDo,
    Running,
    Completed,
    Canceled,
    Error
}

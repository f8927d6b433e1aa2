using System.Threading;

namespace MiveLia.Modules.BackgroundTasks.Api
{
    /// <summary>
    /// A running background task as its work sees it: progress, description and cancellation.
    /// </summary>
    public interface ITaskHandle
    {
        /// <summary>
        /// Progress from 0 to 1.
        /// </summary>
        double Progress { get; set; }

        string Description { get; set; }

        CancellationToken CancellationToken { get; }
    }
}

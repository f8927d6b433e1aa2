using MiveLia.Modules.NatrixCloud.Api.JsonConverters;

using Newtonsoft.Json;

namespace MiveLia.Modules.NatrixCloud.Api;

/// <summary>
/// Possible job statuses, used by the API
/// </summary>
[JsonConverter(typeof(TolerantEnumConverter))]
public enum CloudJobStatus
{
    /// <summary>
    /// Fallback member that the tolerant converter can map unrecognised status strings to, so keep
    /// it first as the default value.
    /// </summary>
    Unknown,
    Pending,
    Starting,
    Pausing,
    Failing,
    Aborting,
    Completing,
    Started,
    Paused,
    Failed,
    Aborted,
    Completed,
}

/*
 * Payload for a new preprocessing track: the layer count plus all layer names joined in one
 * string, both kept verbatim.
 */
namespace MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;

public class PreprocessorTrackCreatedEventArgs : AnalyticsEventArgsBase
{
    public int LayerCount { get; }

    public string LayerNames { get; }

    public PreprocessorTrackCreatedEventArgs(int layerCount, string layerNames)
    {
        LayerCount = layerCount;
        LayerNames = layerNames;
    }
}

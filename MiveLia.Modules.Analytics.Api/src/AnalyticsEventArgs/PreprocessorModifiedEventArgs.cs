/*
 * Payload naming the preprocessing layer that changed and the kind of change. The kind is stored
 * as the enum member's name, so LayerMovedUp becomes "LayerMovedUp".
 */
namespace MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;

public class PreprocessorModifiedEventArgs : AnalyticsEventArgsBase
{
    public string AffectedLayerName { get; }

    public string TypeOfModification { get; }

    /// <summary>
    /// The kind comes first and the layer name second, which is the reverse of the property order.
    /// </summary>
    public PreprocessorModifiedEventArgs(TypeOfPreprocessorModification typeOfModification, string affectedLayerName)
    {
        AffectedLayerName = affectedLayerName;
        TypeOfModification = typeOfModification.ToString();
    }
}

public enum TypeOfPreprocessorModification
{
    LayerAdded,
    LayerRemoved,
    LayerMovedUp,
    LayerMovedDown,
    LayerUpdated
}

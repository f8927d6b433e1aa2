/*
 * Payload describing a change to a label. The kind of change is stored as the enum member's name,
 * so LabelEndShortened becomes "LabelEndShortened".
 */
namespace MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;

public class LabelModifiedEventArgs : AnalyticsEventArgsBase
{
    public string LabelName { get; }

    public string TypeOfLabelModification { get; }

    public LabelModifiedEventArgs(string labelName, TypeOfLabelModification typeOfLabelModification)
    {
        LabelName = labelName;
        TypeOfLabelModification = typeOfLabelModification.ToString();
    }
}

/// <summary>
/// Because the payload uses member names, renaming a member here changes the text that gets
/// reported.
/// </summary>
public enum TypeOfLabelModification
{
    LabelStartExtended,
    LabelStartShortened,
    LabelEndExtended,
    LabelEndShortened,
    LabelDeleted
}

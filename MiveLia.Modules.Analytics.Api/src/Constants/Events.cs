/*
 * Holds the internal name strings for the analytics events, and each value equals its constant's
 * identifier. Each event class passes one of these to the base constructor as its EventName. Being
 * internal, they are reachable only inside this assembly, so outside code reads the name through
 * AnalyticsEventBase.EventName.
 */
namespace MiveLia.Modules.Analytics.Api.Constants;

internal static class Events
{
    public const string ApplicationStarted = "ApplicationStarted";
    public const string CodeGenerationCompleted = "CodeGenerationCompleted";
    public const string LabelCreated = "LabelCreated";
    public const string LabelModified = "LabelModified";
    public const string DataImported = "DataImported";
    public const string DataMerged = "DataMerged";
    public const string SessionOpened = "SessionOpened";
    public const string TrainingJobStarted = "TrainingJobStarted";
    public const string PreprocessorTrackCreated = "PreprocessorTrackCreated";
    public const string PreprocessorModified = "PreprocessorModified";
    public const string ProjectCreated = "ProjectCreated";
    public const string MlAssistedLabelingCompleted = "MlAssistedLabelingCompleted";
    public const string NewLabelsFromExistingLabelTrackCompleted = "NewLabelsFromExistingLabelTrackCompleted";
    public const string DataAugmented = "DataAugmented";
}

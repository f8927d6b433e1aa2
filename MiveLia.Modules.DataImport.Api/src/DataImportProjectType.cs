/*
 * Names the project kinds a data import targets; the wizard arguments carry one.
 */
namespace MiveLia.Modules.DataImport.Api;

public enum DataImportProjectType
{
    Classification,
    Anomaly,
    Regression,
    ObjectDetection,
    ImageClassification
}

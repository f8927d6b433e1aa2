namespace Drarelix.Units.TensorFlowLite.TfLiteModel.MetaModelInfo
{
    /// <summary>
    /// What an associated file of the TFLite metadata holds; mirrors tflite.AssociatedFileType.
    /// </summary>
    public enum AssociatedFileType
    {
        Unknown,
        Descriptions,
        TensorAxisLabels,
        TensorValueLabels,
        TensorAxisScoreCalibration,
        Vocabulary,
        ScannIndexFile
    }
}

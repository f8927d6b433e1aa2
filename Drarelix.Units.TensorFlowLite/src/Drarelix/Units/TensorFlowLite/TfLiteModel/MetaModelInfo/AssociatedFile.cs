/*
 * Copies one associated-file record from TensorFlow Lite flatbuffer metadata into a plain mutable
 * object. It also translates the flatbuffer enum into the project's own AssociatedFileType.
 */
using System;

namespace Drarelix.Units.TensorFlowLite.TfLiteModel.MetaModelInfo
{
    public class AssociatedFile
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public AssociatedFileType Type { get; set; }

        public AssociatedFile(tflite.AssociatedFile info)
        {
            Name = info.Name;
            Description = info.Description;
            Version = info.Version;
            // Each listed flatbuffer value maps one-to-one. Any other value throws
            // ArgumentOutOfRangeException. The throw is not caught by ModelInfo.ParseMetadata or
            // TensorInfo.From, so it escapes ModelInfo.Parse and the model loader.
            Type = info.Type switch
            {
                tflite.AssociatedFileType.UNKNOWN => AssociatedFileType.Unknown,
                tflite.AssociatedFileType.DESCRIPTIONS => AssociatedFileType.Descriptions,
                tflite.AssociatedFileType.TENSOR_AXIS_LABELS => AssociatedFileType.TensorAxisLabels,
                tflite.AssociatedFileType.TENSOR_VALUE_LABELS => AssociatedFileType.TensorValueLabels,
                tflite.AssociatedFileType.TENSOR_AXIS_SCORE_CALIBRATION => AssociatedFileType
                    .TensorAxisScoreCalibration,
                tflite.AssociatedFileType.VOCABULARY => AssociatedFileType.Vocabulary,
                tflite.AssociatedFileType.SCANN_INDEX_FILE => AssociatedFileType.ScannIndexFile,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}

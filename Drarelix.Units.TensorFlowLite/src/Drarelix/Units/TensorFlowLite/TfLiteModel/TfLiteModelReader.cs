/*
 * Reads a TensorFlow Lite model file and describes its single input and output tensor as a
 * ValueCollection of named entries: raw bytes, shapes, element types, and quantization scale and
 * offset. Class labels are folded into the output shape. Results are kept in a process-wide
 * dictionary keyed by absolute path and reused while the file's last-write time is unchanged. The
 * tensor pair comes from the first subgraph's first input and output when there are no signatures,
 * or from a single signature's one input and one output. ModelInfo.Parse supplies the labels.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using Google.FlatBuffers;
using Brirotra;
using Drarelix.Units.TensorFlowLite.TfLiteModel.MetaModelInfo;
using Drarelix.Viper;
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using tflite;
using Model = tflite.Model;

namespace Drarelix.Units.TensorFlowLite.TfLiteModel
{
    public class TfLiteModelReader
    {
        /// <summary>
        /// Each entry's modified_utc value is compared with the file's current write time. A stale
        /// entry is replaced, not removed.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ValueCollection> _cache = new();

        /// <summary>
        /// Used only to list the supported types in GetTensorType's error message.
        /// </summary>
        private static readonly TensorType[] AllowedTensors =
        {
            TensorType.FLOAT32,
            TensorType.INT8,
            TensorType.INT16,
            TensorType.INT32
        };

        public static ValueCollection LoadTfLiteModelCached(string filePath)
        {
            // Normalizing to a full path lets relative and absolute spellings of the same file
            // share one cache entry.
            filePath = Path.GetFullPath(filePath);
            var lastWrite = File.GetLastWriteTimeUtc(filePath);

            // A differing timestamp in either direction forces a full reload.
            if (_cache.TryGetValue(filePath, out var cached) &&
                ((Dictionary<string, object>)cached)["modified_utc"] is DateTime modified &&
                modified == lastWrite)
            {
                return cached;
            }

            var data = File.ReadAllBytes(filePath);
            var model = Model.GetRootAsModel(new ByteBuffer(data));

            Tensor input;
            Tensor output;

            // Without signatures, only index 0 of the subgraph's input and output lists is read,
            // so extra inputs or outputs are ignored rather than rejected.
            if (model.SignatureDefsLength == 0)
            {
                var subGraph = model.Subgraphs(0) ?? throw new ArgumentException();
                var inputIndex = subGraph.GetInputsArray()[0];
                var outputIndex = subGraph.GetOutputsArray()[0];
                input = subGraph.Tensors(inputIndex) ?? throw new ArgumentException();
                output = subGraph.Tensors(outputIndex) ?? throw new ArgumentException();
            }
            else if (model.SignatureDefsLength == 1)
            {
                var signature = model.SignatureDefs(0) ?? throw new ArgumentException();
                var subGraph = model.Subgraphs((int)signature.SubgraphIndex) ?? throw new ArgumentException();

                if (signature.InputsLength != 1 || signature.OutputsLength != 1)
                {
                    throw new DrarelixException("TF Lite Model should have exactly one input and one output.");
                }

                var inputMap = signature.Inputs(0) ?? throw new ArgumentException();
                var outputMap = signature.Outputs(0) ?? throw new ArgumentException();
                input = subGraph.Tensors((int)inputMap.TensorIndex) ?? throw new ArgumentException();
                output = subGraph.Tensors((int)outputMap.TensorIndex) ?? throw new ArgumentException();
            }
            else
            {
                throw new DrarelixException("TF Lite Model have more than one signature head.");
            }

            var modelInfo = ModelInfo.Parse(model, data);

            var result = new ValueCollection();
            var values = (Dictionary<string, object>)result;
            values.Add("modified_utc", lastWrite);
            values.Add("bin", data.ToReadonlyBuffer());
            values.Add("file", filePath);
            values.Add("size", data.Length);
            values.Add("input_shape", GetShape(input, null));
            values.Add("output_shape", GetShape(output, modelInfo?.Labels));
            values.Add("input_type", GetTensorType(input));
            // Only the first quantization parameter is read. A tensor without quantization gets
            // scale 1 and offset 0.
            values.Add("input_scale", (double)(input.Quantization?.Scale(0) ?? 1f));
            values.Add("input_offset", (double)(input.Quantization?.ZeroPoint(0) ?? 0L));
            values.Add("input_shift", 0);
            values.Add("output_type", GetTensorType(output));
            values.Add("output_scale", (double)(output.Quantization?.Scale(0) ?? 1f));
            values.Add("output_offset", (double)(output.Quantization?.ZeroPoint(0) ?? 0L));
            values.Add("output_shift", 0);
            // Derived from the input tensor's type alone; the output type does not affect it.
            values.Add("quantization_type", GetQuantizationType(input));
            // The one input and one output read above.
            values.Add("input_count", 1);
            values.Add("output_count", 1);

            // Any exception above, such as an unsupported tensor type, leaves the previous cache
            // entry untouched.
            _cache[filePath] = result;
            return result;
        }

        /// <summary>
        /// A leading dimension of size 1 is dropped, so [1, 224, 224, 3] becomes [224, 224, 3];
        /// later size-1 dimensions are kept. Every dimension whose size equals the label count gets
        /// the labels attached. For example, output [1, 80] with 80 labels yields one 80-wide
        /// dimension carrying them.
        /// </summary>
        private static Shape GetShape(Tensor tensor, IList<string> classNames = null)
        {
            var dimensions = new List<Dimension>(tensor.ShapeLength);
            for (int i = 0; i < tensor.ShapeLength; i++)
            {
                int size = tensor.Shape(i);
                if (i == 0 && size == 1) continue;

                if (classNames != null && classNames.Count == size)
                {
                    dimensions.Add(new Dimension(size, "", classNames.ToImmutableList()));
                }
                else
                {
                    dimensions.Add(new Dimension(size, "", null));
                }
            }

            return new Shape(dimensions.ToArray());
        }

        /// <summary>
        /// Throws for any type other than the four listed. That stops LoadTfLiteModelCached before
        /// anything is cached.
        /// </summary>
        private static ImValueType GetTensorType(Tensor tensor)
        {
            return tensor.Type switch
            {
                TensorType.FLOAT32 => ImValueType.Float32,
                TensorType.INT8 => ImValueType.Int8,
                TensorType.INT16 => ImValueType.Int16,
                TensorType.INT32 => ImValueType.Int32,
                _ => throw new Exception($"Unsupported TFLite tensor type {tensor.Type}!" +
                                         $"Only the following tensor types are allowed: {string.Join(", ", AllowedTensors)}")
            };
        }

        /// <summary>
        /// INT32 and unlisted types report float, unlike GetTensorType, which rejects unlisted
        /// types.
        /// </summary>
        private static string GetQuantizationType(Tensor tensor)
        {
            return tensor.Type switch
            {
                TensorType.FLOAT32 => "float",
                TensorType.INT8 => "int8x8",
                TensorType.INT16 => "int16x8",
                TensorType.INT32 => "float",
                _ => "float"
            };
        }
    }
}

/*
 * Builds a model description from a TensorFlow Lite model: name, author, version, license, tensor
 * metadata, associated files and class labels. Parse first looks for a metadata entry named
 * TFLITE_METADATA. If it finds one, ParseMetadata decodes that buffer as a ModelMetadata
 * flatbuffer, and TryGetLabels then reads labels from a JSON file packed into the same model bytes
 * as a ZIP archive. Without such an entry, the whole byte array is opened as a ZIP and its
 * metadata.json is read instead. Both JSON readers retry once after rewriting single quotes and
 * bare numeric keys. Failures while reading the archive or JSON yield null rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Google.FlatBuffers;
using tflite;
using Model = tflite.Model;

namespace Drarelix.Units.TensorFlowLite.TfLiteModel.MetaModelInfo
{
    public class ModelInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public string Version { get; set; }
        public string License { get; set; }
        public string MinParserVersion { get; set; }
        public List<TensorInfo> Inputs { get; } = new();
        public List<TensorInfo> Outputs { get; } = new();
        public List<AssociatedFile> Files { get; } = new();
        /// <summary>
        /// Set only by the parsers: from the single output tensor's label file on the flatbuffer
        /// path, or from the names property on the metadata.json path. Stays null when neither
        /// yields labels.
        /// </summary>
        public List<string> Labels { get; private set; }

        /// <summary>
        /// data must be the same bytes the model was read from, because both the label lookup and
        /// the fallback reopen it as a ZIP archive.
        /// </summary>
        public static ModelInfo Parse(Model model, byte[] data)
        {
            for (int i = 0; i < model.MetadataLength; i++)
            {
                // A null entry, or a buffer index with no buffer, throws ArgumentException. Only
                // the first entry named TFLITE_METADATA is used.
                var meta = model.Metadata(i) ?? throw new ArgumentException();
                if (meta.Name == "TFLITE_METADATA")
                {
                    var buffer = model.Buffers((int)meta.Buffer) ?? throw new ArgumentException();
                    var modelInfo = ParseMetadata(buffer.GetDataArray());
                    modelInfo.Labels = TryGetLabels(modelInfo, data);

                    return modelInfo;
                }
            }

            // No TFLITE_METADATA entry was found, so metadata.json is read from the same bytes
            // instead. The result is null when the bytes are not a ZIP or lack that entry.
            return ParseFromZipMetadata(data);
        }

        public static ModelInfo ParseFromZipMetadata(byte[] data)
        {
            // The outer catch turns any failure into null. This includes a payload that is not a
            // ZIP, and a non-string property value passed to GetString.
            try
            {
                using var memStream = new MemoryStream(data);
                using var archive = new ZipArchive(memStream, ZipArchiveMode.Read);

                var entry = archive.GetEntry("metadata.json");
                if (entry == null) return null;

                using var stream = entry.Open();
                using var reader = new StreamReader(stream);
                var json = reader.ReadToEnd();

                JsonDocument document = null;
                try
                {
                    // First try strict JSON
                    document = JsonDocument.Parse(json);
                }
                catch (JsonException)
                {
                    // Try fixing JSON5-like malformations:
                    // 1. Replace single quotes
                    json = json.Replace('\'', '"');

                    // 2. Quote numeric keys
                    json = Regex.Replace(json, @"(?<={|\s)(\d+)(?=\s*:\s*""[^""]*"")", "\"$1\"");

                    // Worked example: {0: 'person', 1: 'car'} becomes {0: "person", 1: "car"}
                    // after the quote pass. The regex then quotes 0 (after the brace) and 1 (after
                    // a space), because each is followed by a colon and a double-quoted string,
                    // which gives valid JSON. A second parse failure returns null.
                    try
                    {
                        document = JsonDocument.Parse(json);
                    }
                    catch (JsonException)
                    {
                        return null;
                    }
                }

                if (document != null)
                {
                    var root = document.RootElement;
                    var modelInfo = new ModelInfo
                    {
                        Name = root.TryGetProperty("name", out var nameElem) ? nameElem.GetString() : null,
                        Description = root.TryGetProperty("description", out var descElem) ? descElem.GetString() : null,
                        Author = root.TryGetProperty("author", out var authElem) ? authElem.GetString() : null,
                        Version = root.TryGetProperty("version", out var verElem) ? verElem.GetString() : null,
                        License = root.TryGetProperty("license", out var licElem) ? licElem.GetString() : null,
                        MinParserVersion = root.TryGetProperty("min_parser_version", out var parserElem)
                            ? parserElem.GetString()
                            : null
                    };

                    if (root.TryGetProperty("names", out var namesElem))
                    {
                        if (namesElem.ValueKind == JsonValueKind.Array)
                        {
                            modelInfo.Labels = namesElem.EnumerateArray()
                                .Select(e => e.GetString())
                                .Where(s => s != null)
                                .ToList();
                        }
                        else if (namesElem.ValueKind == JsonValueKind.Object)
                        {
                            // Keys are ordered numerically, so {"10": "a", "2": "b"} yields [b,
                            // a]. Keys that are not integers sort after all numeric ones. JSON
                            // null values are dropped, which shifts later labels down one
                            // position.
                            modelInfo.Labels = namesElem.EnumerateObject()
                                .OrderBy(p => int.TryParse(p.Name, out int id) ? id : int.MaxValue)
                                .Select(p => p.Value.GetString())
                                .Where(s => s != null)
                                .ToList();
                        }
                    }

                    return modelInfo;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Labels are taken only when there is exactly one output tensor and it carries a
        /// TensorAxisLabels file. That file's Name is used as the ZIP entry name inside the model
        /// bytes.
        /// </summary>
        private static List<string> TryGetLabels(ModelInfo modelInfo, byte[] bytes)
        {
            // The try covers opening the archive. So model bytes that are not a ZIP, a missing
            // entry (FileNotFoundException) and non-string label values all end as null.
            try
            {
                var tensorInfo = modelInfo?.Outputs;
                if (tensorInfo == null || tensorInfo.Count != 1)
                {
                    return null;
                }

                var outputInfoFile = modelInfo.Outputs[0].Files
                    .FirstOrDefault(x => x.Type == AssociatedFileType.TensorAxisLabels);
                if (outputInfoFile == null) return null;

                var jsonDoc = GetAssociatedFileContentJson(bytes, outputInfoFile.Name);
                if (jsonDoc == null) return null;

                var root = jsonDoc.RootElement;
                // A names property takes precedence over labels. Unlike the metadata.json path,
                // object members are kept in document order without numeric sorting, and null
                // values are kept.
                if (root.TryGetProperty("names", out var namesElement) ||
                    root.TryGetProperty("labels", out namesElement))
                {
                    var labels = namesElement.ValueKind switch
                    {
                        JsonValueKind.Object => namesElement.EnumerateObject()
                            .Select(x => x.Value.GetString())
                            .ToList(),
                        JsonValueKind.Array => namesElement.EnumerateArray()
                            .Select(x => x.GetString())
                            .ToList(),
                        _ => null
                    };

                    if (labels != null)
                    {
                        return labels;
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Decodes the payload as a ModelMetadata flatbuffer. Inputs and outputs from every
        /// subgraph are appended to the same two lists, so with several subgraphs their tensors are
        /// concatenated in subgraph order.
        /// </summary>
        private static ModelInfo ParseMetadata(byte[] metaDataPayload)
        {
            var metaData = ModelMetadata.GetRootAsModelMetadata(new ByteBuffer(metaDataPayload));
            var parsed = new ModelInfo
            {
                Name = metaData.Name,
                Author = metaData.Author,
                Version = metaData.Version,
                License = metaData.License,
                Description = metaData.Description,
                MinParserVersion = metaData.MinParserVersion,
            };

            // Subgraphs (typically one).
            for (int i = 0; i < metaData.SubgraphMetadataLength; i++)
            {
                var sub = metaData.SubgraphMetadata(i);
                if (sub == null) continue;

                // Collect inputs
                for (int j = 0; j < sub.Value.InputTensorMetadataLength; j++)
                {
                    var tensorMeta = sub.Value.InputTensorMetadata(j);
                    if (tensorMeta != null)
                        parsed.Inputs.Add(TensorInfo.From(tensorMeta.Value));
                }

                // Collect outputs
                for (int j = 0; j < sub.Value.OutputTensorMetadataLength; j++)
                {
                    var tensorMeta = sub.Value.OutputTensorMetadata(j);
                    if (tensorMeta != null)
                        parsed.Outputs.Add(TensorInfo.From(tensorMeta.Value));
                }

                for (int j = 0; j < sub.Value.OutputProcessUnitsLength; j++)
                {
                    var output = sub.Value.OutputProcessUnits(j);
                }

                for (int j = 0; j < sub.Value.InputProcessUnitsLength; j++)
                {
                    var input = sub.Value.InputProcessUnits(j);
                }

                for (int j = 0; j < sub.Value.InputTensorGroupsLength; j++)
                {
                    var input = sub.Value.InputTensorGroups(j);
                }

                for (int j = 0; j < sub.Value.OutputTensorGroupsLength; j++)
                {
                    var output = sub.Value.OutputTensorGroups(j);
                }
            }

            // Model-level associated files (e.g., labels, calibrations).
            for (int i = 0; i < metaData.AssociatedFilesLength; i++)
            {
                // Model-level files go to Files. Tensor-level files stay on each TensorInfo, which
                // is where TryGetLabels looks for the label file.
                var assoc = metaData.AssociatedFiles(i);
                if (assoc != null)
                    parsed.Files.Add(new AssociatedFile(assoc.Value));
            }

            return parsed;
        }

        /// <summary>
        /// Returns the parsed JSON of the named ZIP entry. Returns null when the text cannot be
        /// parsed even after the same quote and numeric-key rewrite used in ParseFromZipMetadata.
        /// Throws FileNotFoundException when the entry is absent.
        /// </summary>
        private static JsonDocument GetAssociatedFileContentJson(byte[] modelData, string fileName)
        {
            // Open the ZIP archive in memory
            using var memStream = new MemoryStream(modelData);
            // leaveOpen stops the archive from disposing memStream; the outer using disposes it
            // instead.
            using var archive = new ZipArchive(memStream, ZipArchiveMode.Read, leaveOpen: true);

            // Find the entry (file)
            var entry = archive.GetEntry(fileName);
            if (entry != null)
            {
                using var stream = entry.Open();
                using var reader = new StreamReader(stream);

                var json = reader.ReadToEnd();
                try
                {
                    // Try strict JSON first
                    return JsonDocument.Parse(json);
                }
                catch (JsonException)
                {
                    // Try to auto-fix invalid JSON
                    json = json.Replace('\'', '"');

                    // Quote numeric keys
                    json = Regex.Replace(json, @"(?<={|\s)(\d+)(?=\s*:\s*""[^""]*"")", "\"$1\"");

                    try
                    {
                        return JsonDocument.Parse(json);
                    }
                    catch (JsonException)
                    {
                        return null;
                    }
                }
            }

            throw new FileNotFoundException($"Associated file {fileName} not found in model archive.");
        }
    }
}

/*
 * Loads a compiled MetaWare network binary together with the input shape, output shape and buffer
 * size stated in two JSON files beside it, and returns them as a value collection. The caller
 * passes a model path, from which the binary's location inside a fixed directory layout is
 * derived. Results are kept in a process-wide cache keyed by that binary path and reused while its
 * last write time is unchanged. In pre-link mode a fixed placeholder is returned and no file is
 * read.
 */
using Drarelix.Viper.Object;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Drarelix.Viper.Services.Build;
using Api = Drarelix.Viper.Api;
using Brirotra;

namespace Drarelix.Units.Metaware.MetawareModel;

public class MetawareModelReader
{
    /// <summary>
    /// Static and concurrent, so every caller in the process shares it; two threads loading the
    /// same path at once both read from disk, and the later store wins.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Api.ValueCollection> _cache = new();

    public static Api.ValueCollection LoadMetawareModelCached(string filePath, LinkedUnit context)
    {
        // Pre-link returns the placeholder before any path is derived, so no files need to exist
        // at that stage.
        if (context.Linker.Options.PreLink)
        {
            return GetDummyModel();
        }

        // Example: "/m/my-net.h5" gives the directory "/m/SynopsysMetaWare/mw_my-net/target" and
        // the file "nn_bin_my_net.bin"; hyphens become underscores only in the file name.
        var modelName = Path.GetFileNameWithoutExtension(filePath);
        var metawareDir = Path.GetDirectoryName(filePath) ?? throw new ArgumentException();
        metawareDir = Path.Combine(metawareDir, "SynopsysMetaWare", "mw_" + modelName, "target");
        filePath = Path.Combine(metawareDir, "nn_bin_" + modelName.Replace('-','_') + ".bin");
        // Only the binary's timestamp validates a cached entry, so editing just the JSON files
        // does not force a reload.
        var modifiedUTC = File.GetLastWriteTimeUtc(filePath);

        // Try to get the cached value
        if (_cache.TryGetValue(filePath, out var cached))
        {
            var fileType = cached["file_type"];
            if (fileType is ModelFileType ft && ft == ModelFileType.Binary && cached["modified_utc"] is DateTime cdt && cdt == modifiedUTC)
            {
                return cached;
            }

            fileType = cached["modified_utc"];
            if (fileType is DateTime dt && dt == modifiedUTC)
            {
                return cached;
            }
        }

        // Load from disk
        var buffer = File.ReadAllBytes(filePath) ?? throw new ArgumentException();
        // The report's blob list must be non-empty; the first blob gives the input shape and the
        // last the output shape.
        var quantizationReport = ExtractQuantizationReportFromFile(Path.Combine(metawareDir, "quantization.json"));
        var inputShape = new Brirotra.Shape(quantizationReport.Blobs[0].Shape);
        var outputShape = new Brirotra.Shape(quantizationReport.Blobs[^1].Shape);
        // Of this file's contents, only the expected vbuffer size is kept in the result.
        var memoryRequirements = ExtractMemoryRequirementsFromFile(Path.Combine(metawareDir, "distribute", "graph_resource_information.json"));
        var value = new Api.ValueCollection {
            { "file_type", ModelFileType.Binary },
            { "modified_utc", modifiedUTC },
            { "bin", buffer.ToReadonlyBuffer() },
            { "file", filePath },
            { "size", buffer.Length },
            { "input_shape", inputShape },
            { "output_shape", outputShape },
            { "memory_requirements", memoryRequirements.ExpectedVbufferSize }
        };

        _cache[filePath] = value;
        return value;
    }

    /// <summary>
    /// Placeholder with an empty binary, size zero, one-element shapes and null file and timestamp.
    /// </summary>
    private static Api.ValueCollection GetDummyModel() => new()
    {
        { "file_type", ModelFileType.Binary },
        { "modified_utc", null },
        { "bin",Array.Empty<byte>().ToReadonlyBuffer() },
        { "file", null },
        { "size", 0 },
        { "input_shape", new Shape(new[] { 1 }) },
        { "output_shape", new Shape(new[] { 1 }) },
        { "memory_requirements", 0 }
    };

    public record QuantizationReport
    {
        [JsonPropertyName("blobs")]
        public Blob[] Blobs { get; set; }
        [JsonPropertyName("weights")]
        public Weight[] Weights { get; set; }
        [JsonPropertyName("info")]
        public Info Info { get; set; }
    }

    public record Blob
    {
        [JsonPropertyName("shape")]
        public int[] Shape { get; set; }
        [JsonPropertyName("quant")]
        public float Quant { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
    }

    public record Weight
    {
        [JsonPropertyName("shape")]
        public int[] Shape { get; set; }
        [JsonPropertyName("quant")]
        public float Quant { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
    }

    public record Info
    {
        /// <summary>
        /// These JSON keys are capitalised and one contains a space, so they must match the report
        /// exactly.
        /// </summary>
        [JsonPropertyName("Title")]
        public string Title { get; set; }
        [JsonPropertyName("Date")]
        public string Date { get; set; }
        [JsonPropertyName("Model")]
        public string Model { get; set; }
        [JsonPropertyName("Quantization type")]
        public string QuantizationType { get; set; }
    }

    /// <summary>
    /// Default serializer options match property names case-sensitively; a JSON literal null
    /// becomes an ArgumentException.
    /// </summary>
    private static QuantizationReport ExtractQuantizationReportFromFile(string filePath)
    {
        var info = File.ReadAllText(filePath);
        var options = new JsonSerializerOptions();
        return JsonSerializer.Deserialize<QuantizationReport>(info, options) ?? throw new ArgumentException();
    }

    private enum ModelFileType
    {
        H5,
        Binary
    }

    public record MemoryRequirements
    {
        [JsonPropertyName("expected_vbuffer_size")]
        public int ExpectedVbufferSize { get; set; }
        [JsonPropertyName("memory_requirements_per_group")]
        public Dictionary<string, int> MemoryRequirementsPerGroup { get; set; }
        [JsonPropertyName("actual_vccm_used")]
        public int ActualVccmUsed { get; set; }
        [JsonPropertyName("reserved_vccm")]
        public int ReservedVccm { get; set; }
    }
    /// <summary>
    /// Missing keys leave the integer fields at zero and the dictionary null, since no property is
    /// marked required.
    /// </summary>
    private static MemoryRequirements ExtractMemoryRequirementsFromFile(string filePath)
    {
        var info = File.ReadAllText(filePath);
        var options = new JsonSerializerOptions();
        return JsonSerializer.Deserialize<MemoryRequirements>(info, options) ?? throw new ArgumentException();
    }
}

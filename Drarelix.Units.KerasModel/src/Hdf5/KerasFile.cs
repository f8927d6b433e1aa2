/*
 * Loads a Keras model description from a ZIP archive. The optional metadata.json supplies the
 * Keras version and a class-symbol list, and the required config.json supplies the model type, the
 * model name and the first InputLayer's shape and dtype. One KerasFile instance is filled by both
 * reads, and the results are then copied into MetaData. A missing file, a non-ZIP file, a missing
 * config, a missing layers array or a missing InputLayer throw. Everything is read while the
 * archive is open.
 */
using Brirotra;
using Drarelix.Viper.Object;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Drarelix.Units.KerasModel.Hdf5
{
    /// <summary>
    /// Keras .keras file (ZIP archive) representation.
    /// </summary>
    public class KerasFile
    {
        /// <summary>
        /// The model input shape.
        /// </summary>
        public Shape InputShape { get; private set; }

        /// <summary>
        /// The data type of the input layer.
        /// </summary>
        public ImValueType InputType { get; private set; }

        /// <summary>
        /// Meta-data information for the model's input layer.
        /// </summary>
        public Dictionary<string, object> MetaData { get; }

        /// <summary>
        /// The JSON element that contains information about the Keras model.
        /// </summary>
        public JToken KerasModelConfig { get; private set; }

        /// <summary>
        /// Taken from config.json's top-level class_name, or "Unknown" when that key is absent.
        /// </summary>
        public string ModelType { get; private set; }

        /// <summary>
        /// Comes from metadata.json first, then config.json, and finally defaults to "3.0".
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Taken from config.name, or "untitled" when absent.
        /// </summary>
        public string ModelName { get; private set; }

        /// <summary>
        /// A mapping from class indices to human-readable string symbols.
        /// </summary>
        public string[] SymbolMap { get; private set; }

        /// <summary>
        /// Sets defaults that survive when the config lacks a dtype. InputShape is always replaced
        /// on success.
        /// </summary>
        private KerasFile()
        {
            InputType = ImValueType.Float32;
            InputShape = new Shape(new[] { 1 });
            MetaData = new Dictionary<string, object>();
        }

        /// <summary>
        /// Builds a KerasFile from the archive at filePath. Exceptions other than
        /// InvalidDataException, including the FormatExceptions thrown inside and JSON parse
        /// errors, pass through unchanged.
        /// </summary>
        public static KerasFile OpenKerasFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"Unable to find file {filePath}", filePath);
            }

            try
            {
                // The using declaration keeps the archive open until the method returns, so both
                // entries can still be opened below.
                using var zipArchive = ZipFile.OpenRead(filePath);
                
                // Read metadata.json if present
                ZipArchiveEntry metadataEntry = zipArchive.GetEntry("metadata.json");
                // Created before either entry is read so that metadata and config values land on
                // the same instance.
                var kerasFile = new KerasFile();

                if (metadataEntry != null)
                {
                    using (Stream stream = metadataEntry.Open())
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        var json = JToken.Parse(reader.ReadToEnd());
                        // A missing keras_version leaves Version null, which lets the config
                        // fallback apply later.
                        kerasFile.Version = json.SelectToken("keras_version")?.Value<string>();

                        // Get symbol mapping, stored in "mapping" or "class_names"
                        JToken keyMap = json.SelectToken("mapping") ?? json.SelectToken("class_names");
                        // A token that is neither an object nor an array, such as a plain string,
                        // leaves SymbolMap null.
                        if (keyMap != null)
                        {
                            switch (keyMap.Type)
                            {
                                case JTokenType.Object:
                                    // Names are sorted by their integer values, but the values are
                                    // not used as indices. For example, {"cat":5,"dog":2} gives
                                    // ["dog","cat"].
                                    kerasFile.SymbolMap = keyMap
                                        .OfType<JProperty>()
                                        .OrderBy(x => (int)x.Value)
                                        .Select(x => x.Name)
                                        .ToArray();
                                    break;
                                case JTokenType.Array:
                                    // Array entries keep their order, so each position is the
                                    // class index.
                                    kerasFile.SymbolMap = keyMap.Values<string>().ToArray();
                                    break;
                            }
                        }
                    }
                }

                // Read config.json (required)
                var configEntry = zipArchive.GetEntry("config.json");
                if (configEntry == null)
                {
                    throw new FormatException($"Unable to find config.json in {filePath}. This may not be a valid .keras file.");
                }

                using (Stream stream = configEntry.Open())
                using (StreamReader reader = new StreamReader(stream))
                {
                    var json = reader.ReadToEnd();
                    kerasFile.KerasModelConfig = JToken.Parse(json);

                    // Version from config if not from metadata
                    if (kerasFile.Version == null)
                    {
                        kerasFile.Version = kerasFile.KerasModelConfig.SelectToken("keras_version")?.Value<string>() ?? "3.0";
                    }

                    kerasFile.ModelType = kerasFile.KerasModelConfig.SelectToken("class_name")?.Value<string>() ?? "Unknown";
                    kerasFile.ModelName = kerasFile.KerasModelConfig.SelectToken("config.name")?.Value<string>() ?? "untitled";

                    // The pattern also rejects a layers token that exists but is not an array.
                    if (kerasFile.KerasModelConfig.SelectToken("config.layers") is not JArray layers)
                    {
                        throw new FormatException("Unable to find layers in model configuration.");
                    }

                    var inputLayers = layers.Where(layer => layer.SelectToken("class_name")?.Value<string>() == "InputLayer").ToList();
                    if (inputLayers.Count == 0)
                    {
                        throw new FormatException("No InputLayer found in model. This .keras file may be malformed or from an older Keras version.");
                    }

                    // Only the first InputLayer drives InputShape and InputType. Any extra inputs
                    // are reported only through MetaData.
                    var layer0 = inputLayers[0];
                    var shapeToken = layer0.SelectToken("config.batch_shape") ?? layer0.SelectToken("config.batch_input_shape");
                    if (shapeToken == null)
                    {
                        throw new ArgumentNullException("Model input shape is not found in InputLayer!");
                    }

                    // Null dimensions are dropped. For example, [null,28,28,1] becomes [28,28,1],
                    // so the batch axis and any other unknown axis disappear.
                    kerasFile.InputShape = new Shape(shapeToken.Where(x => x.Type != JTokenType.Null).Values<int>().ToArray());
                    var dataType = layer0.SelectToken("config.dtype");
                    ImValueType inputType = default;
                    // An absent or unparsable dtype keeps the Float32 default from the
                    // constructor.
                    if (dataType != null && ValueTypeExtension.TryParseShortName((string)dataType, out inputType))
                    {
                        kerasFile.InputType = inputType;
                    }

                    // Inputs without a shape key are filtered out, so "All Input Shapes" can hold
                    // fewer entries than "Input Count".
                    if (inputLayers.Count > 1)
                    {
                        var inputShapes = inputLayers.Select(l =>
                        {
                            var st = l.SelectToken("config.batch_shape") ?? l.SelectToken("config.batch_input_shape");
                            return st == null ? null : new Shape(st.Where(x => x.Type != JTokenType.Null).Values<int>().ToArray());
                        }).Where(s => s != null).ToList();
                        kerasFile.MetaData.Add("Input Count", inputLayers.Count);
                        kerasFile.MetaData.Add("All Input Shapes", inputShapes.ToArray());
                    }

                    // Dictionary.Add throws on a repeated key, so each key here must stay
                    // distinct. The "Symbol Map" entry is null when no mapping was found.
                    kerasFile.MetaData.Add("Keras Version", kerasFile.Version);
                    kerasFile.MetaData.Add("Model Type", kerasFile.ModelType);
                    kerasFile.MetaData.Add("Model Name", kerasFile.ModelName);
                    kerasFile.MetaData.Add("Model Config", kerasFile.KerasModelConfig);
                    kerasFile.MetaData.Add("Symbol Map", kerasFile.SymbolMap);
                }

                return kerasFile;
            }
            catch (InvalidDataException ex)
            {
                // Turns ZIP read failures from opening or reading entries into a FormatException
                // and keeps the original exception as the inner one.
                throw new FormatException($"Unable to read {filePath} as a ZIP archive. This may not be a valid .keras file.", ex);
            }
        }
    }
}

using Drarelix.Natrix.Model;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.ResourceManager;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using ValueType = Drarelix.Natrix.Object.ValueType;

namespace Drarelix.Natrix.Hdf5
{
    /// <summary>
    /// A Keras model saved as .h5: the model config, the optional embedded immodel XML and the
    /// layer weights under /model_weights.
    /// </summary>
    public class TensorFlowFile : IDisposable
    {
        private Hdf5File _hdf5;

        private JToken _modelConfig;

        public Shape InputShape { get; private set; }

        public ValueType InputType { get; private set; } = ValueType.Float32;

        public Dictionary<string, object> MetaData { get; } = new Dictionary<string, object>();

        /// <summary>
        /// The embedded model XML (attribute immodel_config), or null when the file has none.
        /// </summary>
        public XmlDocument ImModelConfig { get; private set; }

        /// <summary>
        /// The Keras training config (attribute training_config), or null when the file has none.
        /// </summary>
        public JToken TensorFlowTrainingConfig { get; private set; }

        private TensorFlowFile()
        {
        }

        /// <summary>
        /// Throws when the file is missing or has no model config or input shape. The caller
        /// disposes the result to close the file.
        /// </summary>
        public static TensorFlowFile OpenH5File(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"Unable to find file {filePath}", filePath);
            }

            var model = new TensorFlowFile { _hdf5 = Hdf5File.Open(filePath) };
            var config = model._hdf5.GetAttributeString("/", "model_config");
            if (config == null)
            {
                model.Dispose();
                throw new DrarelixException($"File {filePath} has no Keras model_config.");
            }

            model._modelConfig = JToken.Parse(config);
            var trainingConfig = model._hdf5.GetAttributeString("/", "training_config");
            model.TensorFlowTrainingConfig = trainingConfig == null ? null : JToken.Parse(trainingConfig);

            // The first layer carries the input shape; the batch dimension (null) is dropped.
            var inputShape = model._modelConfig.SelectToken("config.layers[0].config.batch_input_shape") ??
                             model._modelConfig.SelectToken("config.layers[0].config.batch_shape");
            if (inputShape == null)
            {
                model.Dispose();
                throw new DrarelixException("Model input shape is not found.");
            }

            model.InputShape = new Shape(inputShape.Where(x => x.Type != JTokenType.Null).Values<int>().ToArray());
            if (((string)model._modelConfig.SelectToken("config.layers[0].config.dtype")).TryParseShortName(out var inputType))
            {
                model.InputType = inputType;
            }

            var imModel = model._hdf5.GetAttributeString("/", "immodel_config");
            if (!string.IsNullOrWhiteSpace(imModel))
            {
                model.ImModelConfig = new XmlDocument();
                model.ImModelConfig.LoadXml(imModel.Substring(imModel.IndexOf('<')));
            }

            model.MetaData.Add("Backend", model._hdf5.GetAttributeString("/", "backend"));
            model.MetaData.Add("Keras Version", model._hdf5.GetAttributeString("/", "keras_version"));
            model.MetaData.Add("Backend Model Type", (string)model._modelConfig["class_name"]);
            model.MetaData.Add("Backend Model Name", (string)model._modelConfig.SelectToken("config.name") ?? "untitled");
            return model;
        }

        /// <summary>
        /// Maps each Keras layer to the library unit whose jsonClass is the layer's class_name and
        /// reads its arguments: options from the layer JSON, data sets from the layer weights.
        /// </summary>
        public TensorFlowLayer[] ParseLayers(IUnitLibrary library)
        {
            var config = _modelConfig["config"];
            var layers = config as JArray ?? (JArray)config["layers"];
            return layers.Select(x => ParseLayer(library, x, (string)x.SelectToken("config.name", true))).ToArray();
        }

        private TensorFlowLayer ParseLayer(IUnitLibrary library, JToken json, string layerName)
        {
            var type = (string)json["class_name"];
            var unit = library.Values.OfType<FunctionUnit>().FirstOrDefault(x => x.JsonName == type);
            if (unit == null)
            {
                throw new DrarelixException($"Unknown layer '{type}'. You can add your own layer implementations with --include-lib option.");
            }

            var arguments = new Dictionary<string, object>();
            foreach (var parameter in unit.Parameters)
            {
                var token = string.IsNullOrWhiteSpace(parameter.JsonBinding) ? null : json.SelectToken(parameter.JsonBinding);
                switch (parameter)
                {
                    case DataSetParameter dataSet:
                        arguments.Add(parameter.Name, GetWeight(layerName, dataSet.ResourceKey));
                        break;
                    case LayerParameter:
                        arguments.Add(parameter.Name, ParseLayer(library, token, layerName));
                        break;
                    case ShapeOptionParameter:
                        arguments.Add(parameter.Name, token == null ? parameter.GetDefaultValue() : new Shape(token.Where(x => x.Type != JTokenType.Null).Values<int>().ToArray()));
                        break;
                    case RegularizerOptionParameter:
                        var l1 = token?.SelectToken("config.l1")?.Value<double>() ?? 0;
                        var l2 = token?.SelectToken("config.l2")?.Value<double>() ?? 0;
                        arguments.Add(parameter.Name, l1 == 0 && l2 == 0 ? null : new Regularizer(l1, l2));
                        break;
                    case StringOptionParameter stringOption:
                        var text = token == null ? stringOption.DefaultValue : token.ToString();
                        arguments.Add(parameter.Name, stringOption.OneOf?.FirstOrDefault(x => x.JsonValue == text)?.Value ?? text);
                        break;
                    case BoolOptionParameter:
                    case Int32OptionParameter:
                    case DoubleOptionParameter:
                        var value = parameter.GetDefaultValue();
                        // A one-element list such as kernel_size [3] gives its single value.
                        var single = token is JArray array ? array.Single() : token;
                        arguments.Add(parameter.Name, single == null ? value : single.ToObject(value.GetType()));
                        break;
                }
            }

            return new TensorFlowLayer(unit, arguments);
        }

        /// <summary>
        /// Picks the shortest weight name of the layer that contains key, so "kernel" matches
        /// "dense/kernel:0". Returns null when the layer has no such weight.
        /// </summary>
        private Array GetWeight(string layerName, string key)
        {
            var weightName = _hdf5.GetAttributeStringArray($"/model_weights/{layerName}", "weight_names")?
                .Where(x => x.Contains(key)).MinBy(x => x.Length);
            return weightName == null ? null : _hdf5.GetDataSet($"/model_weights/{layerName}/{weightName}");
        }

        public void Dispose()
        {
            _hdf5?.Dispose();
        }
    }
}

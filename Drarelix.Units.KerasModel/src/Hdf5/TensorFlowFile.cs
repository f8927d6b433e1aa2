/*
 * Opens a Keras model saved in HDF5 and reads its root attributes: backend, Keras version, the
 * JSON model and training configs, and an optional symbol mapping. OpenH5File is the only way to
 * build an instance; it derives the input shape and type from the first layer's config and copies
 * the values into MetaData. ParseNetwork walks the layer list and reads each layer's weights from
 * "/model_weights" through the open file. The static Write methods store XML text as root
 * attributes, and immodel_config is read back by the preprocessor methods. Disposing closes the
 * HDF5 file.
 */
using Brirotra;
using Drarelix.Viper;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Object;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Drarelix.Units.KerasModel.Hdf5;

public delegate Array FetchKernel(String layer, String kernel);

public class TensorFlowFile : IDisposable
{
	public Shape InputShape { get; private set; }
	public ImValueType InputType { get; private set; }

	public Dictionary<String, Object> MetaData { get; }
	public JToken? TensorFlowModelConfig { get; private set; }
	public JToken? TensorFlowTrainingConfig { get; private set; }

	public String? ModelType { get; private set; }
	public String? Backend { get; private set; }
	public String? Version { get; private set; }
	public String? ModelName { get; private set; }
	public String[]? SymbolMap { get; private set; }

	private Hdf5File _hdf5;

	/// <summary>
	/// Defaults that stay in place when the model config gives no dtype: no value type and a
	/// one-element shape.
	/// </summary>
	private TensorFlowFile()
	{
		InputType = ImValueType.None;
		InputShape = new Shape(new Int32[] { 1 });
		MetaData = new();
	}

	public static TensorFlowFile OpenH5File(String filePath)
	{
		if (!File.Exists(filePath))
			throw new FileNotFoundException($"Unable to find file {filePath}", filePath);

		var model = new TensorFlowFile();
		model._hdf5 = Hdf5File.Open(filePath, false);

		model.Backend = model._hdf5.GetAttributeString("/", "backend");
		model.Version = model._hdf5.GetAttributeString("/", "keras_version");
		// model_config is required here, and the training config below is optional.
		model.TensorFlowModelConfig = JToken.Parse(model._hdf5.GetAttributeString("/", "model_config")!);

		var config = model._hdf5.GetAttributeString("/", "training_config");
		if (config != null)
			model.TensorFlowTrainingConfig = JObject.Parse(config);

		model.ModelType = (String?)model.TensorFlowModelConfig["class_name"];
		model.ModelName = model.TensorFlowModelConfig.SelectToken("config.name")?.Value<String>() ?? "untitled";

		// batch_input_shape is tried first, then batch_shape.
		var inputShape = model.TensorFlowModelConfig.SelectToken("config.layers[0].config.batch_input_shape") ??
		                 model.TensorFlowModelConfig.SelectToken("config.layers[0].config.batch_shape");

		if (inputShape == null)
			throw new ArgumentNullException("Model input shape is not found!");

		// Null dimensions, usually the batch size, are dropped, so [null, 28, 28, 1] becomes a
		// shape of [28, 28, 1].
		model.InputShape = new Shape(inputShape.Where(x => x.Type != JTokenType.Null).Values<Int32>().ToArray());

		// InputType changes only when the dtype name parses; otherwise it stays None.
		if (model.TensorFlowModelConfig.SelectToken("config.layers[0].config.dtype") is var inputType &&
		    ValueTypeExtension.TryParseShortName((String?)inputType, out var inputValue))
		{
			model.InputType = inputValue;
		}

		var symbolMap = model._hdf5.GetAttributeString("/", "mapping");

		if (!String.IsNullOrEmpty(symbolMap))
		{
			// The mapping is a JSON object from name to index, turned into names sorted by index,
			// so {"b":1,"a":0} gives ["a","b"].
			model.SymbolMap = JToken.Parse(symbolMap)
				.OfType<JProperty>()
				.OrderBy(x => (Int32)x.Value!)
				.Select(x => x.Name)
				.ToArray();
		}

		// Build MetaData
		model.MetaData.Add("Backend", model.Backend);
		model.MetaData.Add("Keras Version", model.Version);
		model.MetaData.Add("Backend Model Type", model.ModelType);
		model.MetaData.Add("Backend Model Name", model.ModelName);
		model.MetaData.Add("Backend Model Config", model.TensorFlowModelConfig);
		model.MetaData.Add("Backend Training Config", model.TensorFlowTrainingConfig);
		model.MetaData.Add("Symbol Map", model.SymbolMap);

		return model;
	}

	/// <summary>
	/// Each config is stored as a one-element string array holding the document's XML text.
	/// </summary>
	public static void WriteUnitConfig(Hdf5File hdf5, XmlDocument immodel)
	{
		hdf5.SetAttributeStringArray("/", "imunit_config", [immodel.InnerXml]);
	}

	public static void WriteModelConfig(Hdf5File hdf5, XmlDocument immodel)
	{
		hdf5.SetAttributeStringArray("/", "immodel_config", [immodel.InnerXml]);
	}

	public static void WriteEdgeConfig(Hdf5File hdf5, XmlDocument immodel)
	{
		hdf5.SetAttributeStringArray("/", "imedge_config", [immodel.InnerXml]);
	}

	public LegacyPreprocessorList ParseLegacyPreprocessor(IUnitResolver resolver)
	{
		var prep = CleanString(_hdf5.GetAttributeString("/", "immodel_config"))!;
		return LegacyPreprocessorList.ParseXml(resolver, prep);
	}

	public Boolean HasPreprocessor()
	{
		// True only when the preprocessor element exists and has child nodes.
		var prep = LegacyPreprocessorList.GetPreprocessorXmlElement(CleanString(_hdf5.GetAttributeString("/", "immodel_config"))!);
		return prep?.HasChildNodes == true;
	}

	public UnitLayer[] ParseNetwork(IUnitResolver resolver)
	{
		var layers = TensorFlowModelConfig!["config"]!;
		// The config is either the layer array itself or an object that holds it under "layers".
		var layerArray = layers is JArray array ? array : (JArray?)layers["layers"]!;

		return KerasModelConverter.ParseNetwork(resolver, layerArray!, (layerName, resourceName) =>
		{
			// Among the layer's weight names that contain the requested resource name, the
			// shortest one is used.
			var weightName = _hdf5.GetAttributeStringArray($"/model_weights/{layerName}", "weight_names")!
				.Where(x => x.Contains(resourceName)).MinBy(x => x.Length);

			return _hdf5.GetKernel($"/model_weights/{layerName}/{weightName}");
		});
	}

	private static String? CleanString(String? str)
	{
		if (str == null)
		{
			return null;
		}

		// Leading characters are removed up to the first Unicode symbol character, such as the '<'
		// that opens the XML.
		while (!Char.IsSymbol(str[0]))
		{
			str = str.Remove(0, 1);
		}

		return str;
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Only managed disposal happens here: the HDF5 file is released when disposing is true.
	/// </summary>
	protected virtual void Dispose(Boolean disposing)
	{
		if (disposing)
			_hdf5.Dispose();
	}
}

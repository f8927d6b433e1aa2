/*
 * Turns a Keras HDF5 model file into compound units for the graph model. LoadNetwork and
 * LoadPreprocessor read their arguments, resolve the file path, and either return a pass-through
 * dummy or open the file through TensorFlowFile and parse its layers. CreateCompoundUnit then
 * chains those layers between an input and an output node, optionally followed by a label node.
 * The code reassigns the result of every Add call on the unit.
 */
using Drarelix.Viper;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Parser;
using System.IO;
using Drarelix.Units.KerasModel.Hdf5;
using Drarelix.Viper.Model.Deprecated;
using Drarelix.Viper.Model.Extensions;
using Drarelix.Viper.Object;
using Unit = Drarelix.Viper.Model.Unit;

namespace Drarelix.Units.KerasModel
{
  public static class KerasModel
  {
    /// <summary>
    /// Requires a File argument that is a string; relative paths are resolved against
    /// lib.ProjectDirectory. The File check runs before Active, so a missing File throws even for
    /// an inactive unit.
    /// </summary>
    public static Unit LoadNetwork(MetaData metaData, IUnitResolver lib, IExpressionParser arguments)
    {
      bool disableLabels = false;

      if (!arguments.TryGetValue("File", out object file))
        throw new Exception("Expected parameter File");

      if (file is not string filePathSubstituted)
        throw new Exception("Unable to resolve File");

      if (!Path.IsPathRooted(filePathSubstituted))
        filePathSubstituted = Path.Combine(lib.ProjectDirectory, filePathSubstituted);

      // DisableLabels and Active take effect only when their values are bool; Active false returns
      // a pass-through dummy without opening the file.
      if (arguments.TryGetValue("DisableLabels", out object dl) && dl is bool x)
        disableLabels = x;

      if (arguments.TryGetValue("Active", out object a) && a is bool ba && !ba)
        return CreateDummyUnit();

      string filename = Path.GetFileName(filePathSubstituted);
      string nameWithoutExtension = Path.GetFileNameWithoutExtension(filePathSubstituted);
      string? dir = Path.GetDirectoryName(filePathSubstituted);
      if (dir == null)
        dir = lib.ProjectDirectory;
      // Example: for /p/models/net.h5 this gives /p/models/PreprocessorTrack/net, which is handed
      // to CreateCompoundUnit.
      string datasetPath = Path.Combine(dir, "PreprocessorTrack", nameWithoutExtension);

      using var stream = TensorFlowFile.OpenH5File(filePathSubstituted);

      // Copies file metadata into the caller's MetaData, overwriting entries that have the same
      // key.
      foreach (var d in stream.MetaData)
        metaData.Objects[d.Key] = d.Value;

      return CreateCompoundUnit("Network (" + filename + ")",
        stream.ParseNetwork(lib),
        "Input Features",
        "Network Output",
        disableLabels ? null : stream.SymbolMap,
        datasetPath);
    }

    public static bool HasPreprocessor(string filePath)
    {
      using var stream = TensorFlowFile.OpenH5File(filePath);

      return stream.HasPreprocessor();
    }

    public static Unit LoadPreprocessor(IUnitResolver lib, IExpressionParser arguments)
    {
      if (!arguments.TryGetValue("File", out object file))
        throw new Exception("Expected parameter File");

      if (file is not string filePathSubstituted)
        throw new Exception("Unable to resolve File");

      if (!Path.IsPathRooted(filePathSubstituted))
        filePathSubstituted = Path.Combine(lib.ProjectDirectory, filePathSubstituted);

      if (arguments.TryGetValue("Active", out object a) && a is bool ba && !ba)
        return CreateDummyUnit();

      using var stream = TensorFlowFile.OpenH5File(filePathSubstituted);

      // A file without a legacy preprocessor yields the pass-through dummy; no label node is added
      // on this path.
      var preprocessor = stream.ParseLegacyPreprocessor(lib);
      if (preprocessor == null)
        return CreateDummyUnit();

      var name = "Preprocessor (" + Path.GetFileName(filePathSubstituted) + ")";
      return CreateCompoundUnit(name, preprocessor.Layers, "Raw Features", "Network Features");
    }

    /// <summary>
    /// Builds a unit whose input node feeds its output node directly, with a fresh lowercase GUID
    /// as its id on every call.
    /// </summary>
    private static Unit.Compound CreateDummyUnit()
    {
      var unitId = new UnitId(Guid.NewGuid().ToString().ToLower());
      Unit.Compound unit = Unit.Compound.CreateEmpty(unitId, UnitInfo.Empty);
      var inputParam = new InputParameter(new ParameterId("input"), null, null, new ParameterValueContract.Tensor());
      var outputParam = new OutputParameter(new ParameterId("output"), null, null, default);

      unit = unit.AddParameterInputNode(inputParam, null, out NodeId inputNodeId, n => n.SetUserName("input"));
      unit = unit.AddParameterOutputNode(outputParam, out NodeId outputNodeId, n => n.SetUserName("output"));

      unit = unit.AddConnection(inputNodeId, new ParameterId("value"), outputNodeId, new ParameterId("value"));

      return unit;
    }

    public static Unit.Compound CreateCompoundUnit(string displayName,
      IEnumerable<UnitLayer> layers,
      string inputName,
      string outputName,
      string[]? symbolMap = null,
      string? datasetPath = null)
    {
      Unit.Compound unit = Unit.Compound.CreateEmpty(new UnitId(Guid.NewGuid().ToString().ToLower()), UnitInfo.Empty with { DisplayName = displayName });
      var inputParam = new InputParameter(new ParameterId("input"), inputName, null, new ParameterValueContract.Tensor());
      var outputParam = new OutputParameter(new ParameterId("output"), outputName, null, ParameterValueType.Tensor);

      unit = unit.AddParameterInputNode(inputParam, null, out NodeId lastInputNode, n => n.SetUserName(inputName));
      unit = unit.AddParameterOutputNode(outputParam, out NodeId outputNode, n => n.SetUserName(outputName));

      // Tracks the tail of the chain: the input node exposes its value under value, and each layer
      // or label node exposes it under output. Every new node is wired from the previous tail's
      // port into its own input.
      NodeId lastOutputNode = lastInputNode;
      ParameterId outputParameter = new("value");

      foreach (var layer in layers)
      {
        Dictionary<ParameterId, object?> parameterDefaultValues;
        switch (layer.Unit)
        {
          case Unit.Function unitFunction:
            parameterDefaultValues = unitFunction.Parameters.ToDictionary(p => new ParameterId(p.Info.Name), p => (object?)p.GetDefaultValue());
            break;
          case Unit.Compound unitCompound:
            parameterDefaultValues = unitCompound.Nodes.OfType<Node.ParameterInput>().ToDictionary(p => p.ExternalInput.Id, p => p.ExternalInput.ValueContract.GetDefaultValue());
            break;
          // Layers backed by any other unit kind throw ArgumentException.
          default:
            throw new ArgumentException();
        }

        // Only arguments that have no matching parameter or differ from its default by
        // object.Equals become overrides. For example, default 32 with argument 64 is kept and a
        // matching default is dropped; a boxed int never equals a boxed long.
        var valueOverrides = new Dictionary<ParameterId, object?>();

        foreach (var parameter in layer.Arguments)
        {
          if (!parameterDefaultValues.TryGetValue(new ParameterId(parameter.Key), out var value) || !Equals(value, parameter.Value))
            valueOverrides.Add(new ParameterId(parameter.Key), parameter.Value);
        }

        unit = unit.AddUnitNode(layer.Unit.Id, out NodeId unitNodeId, n => valueOverrides.Aggregate(n, (acc, kvp) => acc.AddParameterValueOverride(kvp.Key, kvp.Value)))
          .AddConnection(lastOutputNode, outputParameter, unitNodeId, new ParameterId("input"));

        lastOutputNode = unitNodeId;
        outputParameter = new("output");
      }

      // Appends a Labels node whose axis_labels are the symbols joined by commas, so [cat, dog]
      // gives cat,dog.
      if (symbolMap != null)
      {
        unit = unit.AddUnitNode(new UnitId("Drarelix.Units.Math.Labels"), out NodeId unitNodeId,
          n => n.SetUserName("Labels").AddParameterValueOverride(new ParameterId("axis_names"), "Labels")
            .AddParameterValueOverride(new ParameterId("axis_labels"), string.Join(',', symbolMap)));

       unit = unit.AddConnection(lastOutputNode, outputParameter, unitNodeId, new ParameterId("input"));

       lastOutputNode = unitNodeId;
       outputParameter = new("output");
      }

      // The last tail is wired to the output node; with no layers and no labels, that tail is the
      // input node itself.
      unit = unit.AddConnection(lastOutputNode, outputParameter, outputNode, new ParameterId("value"));

      return unit;
    }
  }
}

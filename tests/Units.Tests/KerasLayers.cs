using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Deprecated;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using Brirotra;
using Unit = Drarelix.Viper.Model.Unit;

namespace Units.Tests;

/// <summary>
/// Resolves the Keras layer names InputLayer and Dense to the function units that 011's Input and
/// Dense unit files declare (parameters and Keras bindings; the bodies are not needed to load).
/// </summary>
internal sealed class KerasLayers(string projectDirectory) : IUnitResolver
{
    public const string Input = "Drarelix.Units.TensorFlow.Layers.Input";
    public const string Dense = "Drarelix.Units.TensorFlow.Layers.Dense";

    public string ProjectDirectory => projectDirectory;

    public T GetUnitFromKerasName<T>(string kerasName) where T : Unit => (T)(Unit)(kerasName switch
    {
        "InputLayer" => Function(Input, kerasName,
            new FunctionUnitParameter.InputSocket(Info(Input, "input"), false, false),
            new FunctionUnitParameter.ShapeOption(Info(Input, "shape", "config.batch_input_shape"), new ParameterValueContract.Shape(new Shape(1), null)),
            new FunctionUnitParameter.ReturnSocket(Info(Input, "output"), false)),
        "Dense" => Function(Dense, kerasName,
            new FunctionUnitParameter.InputSocket(Info(Dense, "input"), false, false),
            new FunctionUnitParameter.Int32Option(Info(Dense, "units", "config.units"), new ParameterValueContract.Integer(1, 1, null, null)),
            new FunctionUnitParameter.Kernel(Info(Dense, "weight"), "kernel", "[units, input.shape[0]]", null),
            new FunctionUnitParameter.Kernel(Info(Dense, "bias"), "bias", "[units]", null),
            new FunctionUnitParameter.StringOption(Info(Dense, "activation", "config.activation"), new ParameterValueContract.String("linear", null)),
            new FunctionUnitParameter.ReturnSocket(Info(Dense, "output"), false)),
        _ => null
    });

    private static Unit.Function Function(string id, string kerasName, params FunctionUnitParameter[] parameters) =>
        new(new UnitId(id), UnitInfo.Empty with { KerasName = kerasName }, null, parameters.ToImmutableArray(),
            GalnoZo.Embryo.Entities.EntityCollection<ParameterId, InputParameter>.Empty,
            GalnoZo.Embryo.Entities.EntityCollection<ParameterId, OutputParameter>.Empty,
            null, null, null, null, null, null);

    private static FunctionUnitParameterInfo Info(string unitId, string name, string json = null) =>
        new(name, name, null, json, false, new UnitId(unitId), null);

    public T GetUnit<T>(UnitId id) where T : Unit => throw new NotSupportedException();
    public T TryGetUnit<T>(UnitId id) where T : Unit => null;
    public bool TryGetUnitFilePath(UnitId id, [MaybeNullWhen(false)] out string path) => (path = null) != null;
    public bool TryGetDevice(BoardId boardId, DeviceId deviceId, [MaybeNullWhen(false)] out Device device) => (device = null) != null;
    public bool TryGetDevice(string boardName, DeviceId deviceId, [MaybeNullWhen(false)] out Device device) => (device = null) != null;
}

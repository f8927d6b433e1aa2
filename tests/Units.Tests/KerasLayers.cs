using System.Diagnostics.CodeAnalysis;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using Drarelix.Viper.Services.Serialization;
using Unit = Drarelix.Viper.Model.Unit;

namespace Units.Tests;

/// <summary>
/// Resolves Keras layer names to the units of 011's unit files that have one, read from its
/// assembly.
/// </summary>
internal sealed class KerasLayers(string projectDirectory) : IUnitResolver
{
    public const string Input = "Drarelix.Units.TensorFlow.Layers.Input";
    public const string Dense = "Drarelix.Units.TensorFlow.Layers.Dense";

    /// <summary>
    /// Parsed once per process from the .imunit resources of the Dense unit's assembly. Units
    /// without a Keras name are dropped, and ToDictionary throws if two units share one.
    /// </summary>
    private static readonly Dictionary<string, Unit> Units = typeof(Drarelix.Units.TensorFlow.Layers.Dense.Dense).Assembly
        .GetManifestResourceNames()
        .Where(name => name.EndsWith(".imunit"))
        .Select(name => ImunitXml.ParseUnitAsync(typeof(Drarelix.Units.TensorFlow.Layers.Dense.Dense).Assembly.GetManifestResourceStream(name)).Result)
        .Where(unit => unit.Info.KerasName is not null)
        .ToDictionary(unit => unit.Info.KerasName);

    public string ProjectDirectory => projectDirectory;

    /// <summary>
    /// An unknown name, or a unit that is not a T, gives null rather than an exception.
    /// </summary>
    public T GetUnitFromKerasName<T>(string kerasName) where T : Unit => Units.GetValueOrDefault(kerasName) as T;

    /// <summary>
    /// Lookup by id is not supported by this resolver.
    /// </summary>
    public T GetUnit<T>(UnitId id) where T : Unit => throw new NotSupportedException();
    public T TryGetUnit<T>(UnitId id) where T : Unit => null;
    /// <summary>
    /// The assignment makes the comparison always false, so every Try lookup reports not found with
    /// a null out value.
    /// </summary>
    public bool TryGetUnitFilePath(UnitId id, [MaybeNullWhen(false)] out string path) => (path = null) != null;
    public bool TryGetDevice(BoardId boardId, DeviceId deviceId, [MaybeNullWhen(false)] out Device device) => (device = null) != null;
    public bool TryGetDevice(string boardName, DeviceId deviceId, [MaybeNullWhen(false)] out Device device) => (device = null) != null;
}

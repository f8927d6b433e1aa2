using Drarelix.Viper.Api;
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using Drarelix.Viper.Model;

namespace Units.Tests;

/// <summary>
/// Hands a unit its parameter values by name; the rest of the context is unused by these units.
/// </summary>
internal sealed class TestInteropContext(Dictionary<string, object> values) : IInteropContext
{
    public IReadOnlyDictionary<string, object> RawArgs => values;
    public Node Node => null;
    public Unit Unit => null;
    public dynamic Timeline => null;
    public IReadOnlyFileAccessor TempSampleFile => null;

    public T GetParameterValue<T>(ParameterId parameterId) => (T)values[parameterId.Name];

    public bool TryGetParameterValue<T>(ParameterId parameterId, out T value)
    {
        var found = values.TryGetValue(parameterId.Name, out var raw) && raw is T;
        value = found ? (T)raw : default;
        return found;
    }
}

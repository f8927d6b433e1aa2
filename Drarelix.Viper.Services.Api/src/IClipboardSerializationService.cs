using System.Threading.Tasks;
using Drarelix.Viper.Model;

namespace  Drarelix.Viper.Services.Api;
/// <summary>
/// A service for serializating and deserializing graphs/subgraphs for clipboard operations.
/// </summary>
public interface IClipboardSerializationService
{
    /// <summary>
    /// Serializes the specified graph clipboard data to an XML string.
    /// </summary>
    /// <param name="graphClipboardData">The graph clipboard data.</param>
    /// <returns>An awaitable task with the serialized string as its result.</returns>
    Task<string> SerializeGraphDataAsync( GraphClipboardData graphClipboardData );

    /// <summary>
    /// Deserializes the graph data from the specified XML.
    /// </summary>
    /// <param name="xml">The XML to parse.</param>
    /// <param name="ownerUnitId">The owner unit identifier.</param>
    /// <returns>
    /// An awaitable <see cref="Task" /> with <see cref="GraphClipboardData" /> as its result.
    /// </returns>
    Task<GraphClipboardData?> DeserializeGraphDataAsync( string xml, UnitId ownerUnitId );
}

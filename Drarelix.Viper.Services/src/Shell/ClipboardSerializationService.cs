using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;
using Drarelix.Viper.Services.Serialization;
using System.Text;
using System.Xml;

namespace Drarelix.Viper.Services.Shell;

/// <summary>
/// Copies nodes to and from the clipboard as the XML of <see cref="ClipboardNodeXml"/>.
/// </summary>
public class ClipboardSerializationService : IClipboardSerializationService
{
    public async Task<string> SerializeGraphDataAsync(GraphClipboardData graphClipboardData)
    {
        using var stream = new MemoryStream();
        await ClipboardNodeXml.WriteClipboardDataAsync(stream, graphClipboardData);
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    /// <summary>Returns null when the clipboard text is not XML.</summary>
    public async Task<GraphClipboardData?> DeserializeGraphDataAsync(string xml, UnitId ownerUnitId)
    {
        using var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml));
        try
        {
            return await ClipboardNodeXml.ParseClipboardDataAsync(stream, ownerUnitId);
        }
        catch (XmlException)
        {
            return null;
        }
    }
}

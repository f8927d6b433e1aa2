/*
 * Converts graph clipboard data to XML and back through the serialization service for copy, cut
 * and paste. Each success or failure message is tagged with the caller's document id, so the
 * outcome can be matched to the document that asked for it.
 */
namespace Drarelix.Viper.Core.Effects;

using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;
using System.Threading.Tasks;

public static class ClipboardSerializationEffects
{
    public static Task SerializeCopiedGraphDataAsync(
        this EffectContext<IClipboardSerializationService, Message> context,
        DocumentId documentId,
        GraphClipboardData graphClipboardData)
    {
        return context.ExecuteAsync(
            service => service.SerializeGraphDataAsync(graphClipboardData),
            null,
            xml => new Message.OnSerializeCopiedGraphDataSucceeded(documentId, xml),
            exception => new Message.OnSerializeCopiedGraphDataFailed(documentId, exception));
    }

    /// <summary>
    /// Uses the same serialization call as the copy path, but the success message also carries the
    /// original clipboard data alongside the XML.
    /// </summary>
    public static Task SerializeCutGraphDataAsync(
        this EffectContext<IClipboardSerializationService, Message> context,
        DocumentId documentId,
        GraphClipboardData graphClipboardData)
    {
        return context.ExecuteAsync(
            service => service.SerializeGraphDataAsync(graphClipboardData),
            null,
            xml => new Message.OnSerializeCutGraphDataSucceeded(documentId, xml, graphClipboardData),
            exception => new Message.OnSerializeCutGraphDataFailed(documentId, exception));
    }

    /// <summary>
    /// Only the XML and owner unit id reach the service; the paste position is not sent and is
    /// attached to the success message unchanged.
    /// </summary>
    public static Task DeserializePastedGraphDataAsync(
        this EffectContext<IClipboardSerializationService, Message> context,
        DocumentId documentId,
        string xml,
        Point position,
        UnitId ownerUnitId)
    {
        return context.ExecuteAsync(
            service => service.DeserializeGraphDataAsync(xml, ownerUnitId),
            null,
            data => new Message.OnDeserializePastedGraphDataSucceeded(documentId, data, position),
            exception => new Message.OnDeserializePastedGraphDataFailed(documentId, exception));
    }
}

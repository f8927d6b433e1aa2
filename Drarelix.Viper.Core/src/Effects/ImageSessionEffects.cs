/*
 * Loads image sessions from a directory and the list of camera devices through the image-session
 * service, mapping each outcome to a message.
 */
namespace Drarelix.Viper.Core.Effects;

using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Cameras;
using Drarelix.Viper.Services.Api;
using Brirotra;
using System.Threading.Tasks;

public static class ImageSessionEffects
{
    /// <summary>
    /// Both methods are extension methods, so callers can write context.LoadImageSessions(...).
    /// </summary>
    public static Task LoadImageSessions(
        this EffectContext<IImageSessionService, Message> context,
        FileSystemPath directory,
        DocumentId documentId)
    {
        // Only the success message carries the document id; the failure message holds just the
        // exception.
        return context.ExecuteAsync(
            service => service.GetImageSessions(directory),
            null,
            result => new Message.OnLoadImageSessionsSucceeded(documentId, result),
            exception => new Message.OnLoadImageSessionsFailed(exception));
    }

    public static Task LoadImageDevices(this EffectContext<IImageSessionService, Message> context)
    {
        return context.ExecuteAsync(
            service => service.LoadImageDevices(),
            null,
            result => new Message.OnLoadCameraDevicesSucceeded(result),
            exception => new Message.OnDeleteImageSessionsFailed(exception));
    }
}

/*
 * Camera settings on a disposable view model: source, optional resolution, file type and burst
 * mode, with each captured photo reported through an event.
 */
using System;
using System.Drawing;

namespace MiveLia.Modules.ImageSession.Api
{
    public interface ICameraCaptureViewModel : IDisposable
    {
        string CameraSource { get; set; }
        Size? Resolution { get; set; }
        ImageFileType ImageFileType { get; set; }
        bool BurstMode { get; set; }
        /// <summary>
        /// The event arguments carry the image bytes together with their ImageFileType.
        /// </summary>
        event EventHandler<PhotoCapturedEventArgs> PhotoCaptured;           
    }
}

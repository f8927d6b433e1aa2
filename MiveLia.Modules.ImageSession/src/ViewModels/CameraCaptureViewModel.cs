using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Input;
using MiveLia.Modules.ImageSession.Api;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Mvvm;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;

namespace MiveLia.Modules.ImageSession.ViewModels
{
    /// <summary>
    /// The camera settings of an image session: which camera, at what resolution, in which file
    /// type and whether photos come in bursts. Captured photos are handed on through PhotoCaptured.
    /// </summary>
    public class CameraCaptureViewModel : BindableBase, ICameraCaptureViewModel
    {
        private readonly ISystemDialogService _dialogService;
        private string _cameraSource;
        private Size? _resolution;
        private ImageFileType _imageFileType;
        private bool _burstMode;

        public CameraCaptureViewModel(ISystemDialogService dialogService)
        {
            _dialogService = dialogService;
            CaptureCommand = new DelegateCommand(Capture);
        }

        public event EventHandler<PhotoCapturedEventArgs> PhotoCaptured;

        public ICommand CaptureCommand { get; }

        public string CameraSource
        {
            get => _cameraSource;
            set => SetProperty(ref _cameraSource, value);
        }

        public Size? Resolution
        {
            get => _resolution;
            set => SetProperty(ref _resolution, value);
        }

        public ImageFileType ImageFileType
        {
            get => _imageFileType;
            set => SetProperty(ref _imageFileType, value);
        }

        public bool BurstMode
        {
            get => _burstMode;
            set => SetProperty(ref _burstMode, value);
        }

        /// <summary>
        /// Captures from the camera whose source id is CameraSource, or the first camera when none
        /// is chosen; in burst mode photos follow one another until BurstMode is switched off.
        /// </summary>
        private async void Capture()
        {
            try
            {
                // Cameras are the video-record sources of the frame source groups.
                var cameraGroup = (await MediaFrameSourceGroup.FindAllAsync()).FirstOrDefault(g => g.SourceInfos.Any(s =>
                    s.MediaStreamType == MediaStreamType.VideoRecord && (string.IsNullOrEmpty(CameraSource) || s.Id == CameraSource)));
                if (cameraGroup is null)
                {
                    _dialogService.ShowErrorDialog("No camera found.");
                    return;
                }

                using var mediaCapture = new MediaCapture();
                await mediaCapture.InitializeAsync(new MediaCaptureInitializationSettings { SourceGroup = cameraGroup });
                var encoding = ImageFileType == ImageFileType.Png ? ImageEncodingProperties.CreatePng() : ImageEncodingProperties.CreateJpeg();
                // A 0 by 0 resolution keeps the camera's own size.
                if (Resolution is { IsEmpty: false } resolution)
                {
                    (encoding.Width, encoding.Height) = ((uint)resolution.Width, (uint)resolution.Height);
                }

                do
                {
                    using var stream = new MemoryStream();
                    await mediaCapture.CapturePhotoToStreamAsync(encoding, stream);
                    PhotoCaptured?.Invoke(this, new PhotoCapturedEventArgs { ImageData = stream.ToArray(), ImageFileType = ImageFileType });
                } while (BurstMode);
            }
            catch (Exception exception)
            {
                _dialogService.ShowErrorDialog(exception.Message);
            }
        }

        public void Dispose()
        {
            PhotoCaptured = null;
        }
    }
}

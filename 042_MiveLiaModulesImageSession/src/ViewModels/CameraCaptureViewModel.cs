using System;
using System.Drawing;
using MiveLia.Modules.ImageSession.Api;
using MiveLia.Shell.Api.Services;
using Prism.Mvvm;

namespace MiveLia.Modules.ImageSession.ViewModels
{
    /// <summary>
    /// The camera settings of an image session: which camera, at what resolution, in which file
    /// type and whether photos come in bursts. Captured photos are handed on through PhotoCaptured.
    /// </summary>
    public class CameraCaptureViewModel : BindableBase, ICameraCaptureViewModel
    {
        private string _cameraSource;
        private Size? _resolution;
        private ImageFileType _imageFileType;
        private bool _burstMode;

        public CameraCaptureViewModel(ISystemDialogService dialogService)
        {
        }

        public event EventHandler<PhotoCapturedEventArgs> PhotoCaptured;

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

        public void Dispose()
        {
            PhotoCaptured = null;
        }
    }
}

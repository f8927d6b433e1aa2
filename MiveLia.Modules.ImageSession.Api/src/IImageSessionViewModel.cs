/*
 * Session state that a disposable view model exposes: observable file paths with an optional
 * selection, its camera capture view model, an image folder, a file name template, document and
 * annotation modes, and predefined labels.
 */
using Brirotra;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MiveLia.Modules.ImageSession.Api
{
    public interface IImageSessionViewModel : IDisposable
    {
        /// <summary>
        /// Only a getter is exposed, so callers change the collection's contents rather than
        /// replacing it.
        /// </summary>
        ObservableCollection<FileSystemPath> SessionFilePaths { get; }
        FileSystemPath? SelectedSessionFilePath { get; set; }
        ICameraCaptureViewModel CameraCaptureViewModel { get; }
        FileSystemPath ImageFolderPath { get; set; }
        string FileNameTemplate { get; set; }
        ImageSessionDocumentMode ImageSessionDocumentMode { get; set; }
        AnnotationMode AnnotationMode { get; set; }
        IEnumerable<string> PredefinedLabels { get; set; }
    }
}

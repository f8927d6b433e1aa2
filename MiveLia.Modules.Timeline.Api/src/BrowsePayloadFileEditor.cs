/*
 * Property-grid editor for a track's payload file path. Its button opens a file-open dialog
 * filtered by the track's payload stream format. The dialog starts in the timeline's directory
 * when that folder exists. The chosen file is written back to the track's FileName, relative to
 * the timeline directory when a relative path can be computed. The command acts only when the grid
 * hands it a property model whose target is a TrackViewModelBase.
 */
using System;
using System.IO;
using Brirotra.Io;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;
using Microsoft.Win32;
using Prism.Commands;

namespace MiveLia.Modules.Timeline.Api
{
    public class BrowsePayloadFileEditor : ExtendedStringPropertyEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BrowsePayloadFileEditor"/> class.
        /// </summary>
        public BrowsePayloadFileEditor()
            : base()
        {
            // BrowsePayloadFile takes the command parameter as the property model; any other
            // argument makes the button click do nothing.
            this.ButtonCommand = new DelegateCommand<object>(BrowsePayloadFile);
        }


        private void BrowsePayloadFile(object args)
        {
            if (!(args is IPropertyModel { Target: TrackViewModelBase timeline })) return;

            string filter;
            // A format not listed falls back to showing all files. This includes a null format,
            // which occurs when the track has no repository.
            switch (timeline.PayloadStreamFormat)
            {
                case "audiowav":
                    filter = "Audio file (*.wav)|*.wav";
                    break;
                case "datacsv":
                case "datanpy":
                    filter = "Data file (*.csv;*.data;*.npy)|*.csv;*.data;*.npy";
                    break;
                case "labelcsv":
                    filter = "CSV file (*.csv;*.label)|*.csv;*.label";
                    break;
                case "videomp4":
                    filter = "Video file (*.mp4)|*.mp4";
                    break;
                default:
                    filter = "All files (*.*)|*.*";
                    break;
            }

            var dlg = new OpenFileDialog() { Filter = filter, RestoreDirectory = true, Multiselect = false };
            // The stored directory is normalized to backslashes before use. If it is null, blank
            // or missing on disk, InitialDirectory stays unset.
            var initialFolder = timeline.Timeline.DirectoryPath?.Replace('/', '\\');
            if (!string.IsNullOrWhiteSpace(initialFolder) && Directory.Exists(initialFolder))
            {
                dlg.InitialDirectory = initialFolder;
            }
            var result = dlg.ShowDialog();
            // Cancelling the dialog, or a chosen name that no longer exists on disk, leaves
            // FileName untouched.
            if (result == true && File.Exists(dlg.FileName))
            {
                var relativePath = GetRelativePath(timeline.Timeline.DirectoryPath, dlg.FileName);
                // The relative path is computed against the un-normalized DirectoryPath; when that
                // yields null, the absolute path is stored. Setting FileName flags MetaModified on
                // the track.
                timeline.FileName = relativePath ?? dlg.FileName;
            }
        }

        private string GetRelativePath(string timelinePath, string trackFullPath)
        {
            // If either path is blank, the result is null, and the caller then keeps the full
            // path as FileName.
            if (string.IsNullOrWhiteSpace(trackFullPath) || string.IsNullOrWhiteSpace(timelinePath)) return null;
            return PathEx.GetRelativePath(timelinePath, trackFullPath);
        }
    }
}

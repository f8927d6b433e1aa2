/*
 * Backs the document opened for an .h5 model file. The constructor creates the Edge and Syntiant
 * panels and passes this document to Edge as its project, so edits to Edge's options mark the
 * document modified. LoadFile seeds Edge's model path, output folder and C prefix from the file's
 * path, reads the model's metadata, then clears the modified flag.
 */
using System.Collections.Generic;
using System.IO;
using Brirotra.Natrix.LayerUIControls.ViewModels;
using Brirotra.Natrix.Storage.Drive;
using Drarelix.Natrix.Hdf5;
using MiveLia.Modules.NatrixEdge.ViewModels.Panels;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.NatrixEdge.ViewModels.Documents
{
    /// <summary>
    /// Document for an .h5 model: shows the model's metadata and offers the edge code generation
    /// and the Syntiant options.
    /// </summary>
    internal class Hdf5DocumentViewModel : ValidatedDocumentViewModelBase, IFileDocument
    {
        private readonly ISystemDialogService _dialogService;
        private Dictionary<string, object> _metaData;

        public string SaveDescription { get; }

        public EdgeViewModel Edge { get; }

        public SyntiantViewModel Syntiant { get; }

        public Dictionary<string, object> MetaData
        {
            get => _metaData;
            private set => SetProperty(ref _metaData, value);
        }

        public Hdf5DocumentViewModel(ISystemDialogService dialogService, IPreferencesService preferencesService) : base(preferencesService)
        {
            _dialogService = dialogService;
            Edge = new EdgeViewModel(dialogService, this);
            Syntiant = new SyntiantViewModel(dialogService);
            Description = "TensorFlow Model";
            Icon = Images.FromResource("IconsVS/ModuleFile.png", "MiveLia.Wpf");
        }

        public IEnumerable<ISaveAction> GetSaveActions()
        {
            // The document offers no save actions, so callers get an empty sequence.
            yield break;
        }

        /// <summary>
        /// A file that cannot be read as a Keras model shows the error and no metadata.
        /// </summary>
        public override void LoadFile(string filePath, params object[] args)
        {
            Title = Path.GetFileName(filePath);
            SetFilePath(filePath);
            // Storage is rooted at the model's folder, so FilePath is the file name relative to
            // that root, e.g. "/net.h5".
            Storage = new FileStorage(Path.GetDirectoryName(filePath), enableEvents: false);
            FilePath = "/" + Path.GetFileName(filePath);
            Edge.ModelFile = filePath;
            Edge.OutputDirectory = Path.GetDirectoryName(filePath);
            Edge.CPrefix = Path.GetFileNameWithoutExtension(filePath);
            try
            {
                using var tf = TensorFlowFile.OpenH5File(filePath);
                MetaData = tf.MetaData;
            }
            catch (System.Exception e)
            {
                // On a read failure MetaData is left unchanged and the exception text is shown
                // instead.
                ErrorMessage = e.Message;
            }

            // The OutputDirectory and CPrefix setters above call SetModified, so a freshly loaded
            // file would otherwise open as modified.
            ClearModified();
        }
    }
}

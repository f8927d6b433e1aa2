using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using Brirotra.Natrix.Project;
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Hdf5;
using Drarelix.Natrix.Middleware.Templates.Edge;
using Drarelix.Natrix.Object;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using ResourceManager = Drarelix.Natrix.Middleware.ResourceManager;

namespace MiveLia.Modules.NatrixEdge.ViewModels.Panels
{
    /// <summary>
    /// The edge code options of an .h5 model (C prefix, output folder, quantization and compare
    /// test) and the command that generates the C files from the model.
    /// </summary>
    internal class EdgeViewModel : BindableBase
    {
        private readonly ISystemDialogService _dialogService;
        private readonly IProject _project;
        private string _cPrefix;
        private string _outputDirectory;
        private bool _keepTrackOfTimestamps;
        private bool _pythonBindings;

        public string CPrefix
        {
            get => _cPrefix;
            set => SetProperty(ref _cPrefix, value, _project.SetModified);
        }

        public string OutputDirectory
        {
            get => _outputDirectory;
            set => SetProperty(ref _outputDirectory, value, _project.SetModified);
        }

        public bool KeepTrackOfTimestamps
        {
            get => _keepTrackOfTimestamps;
            set => SetProperty(ref _keepTrackOfTimestamps, value, _project.SetModified);
        }

        public bool PythonBindings
        {
            get => _pythonBindings;
            set => SetProperty(ref _pythonBindings, value, _project.SetModified);
        }

        /// <summary>
        /// The full path of the .h5 model the code is generated from.
        /// </summary>
        public string ModelFile { get; set; }

        public QuantizationConfig Quantization { get; } = new QuantizationConfig();

        public EdgeCompareTestViewModel CompareTest { get; }

        public ICommand BrowseOutputDirectoryCommand { get; }
        public ICommand QuantizationOptionsCommand { get; }
        public ICommand TestOptionsCommand { get; }
        public ICommand GenerateCommand { get; }

        public EdgeViewModel(ISystemDialogService dialogService, IProject project)
        {
            _dialogService = dialogService;
            _project = project;
            _cPrefix = "model";
            CompareTest = new EdgeCompareTestViewModel(dialogService, project);
            BrowseOutputDirectoryCommand = new DelegateCommand(BrowseOutputDirectory);
            QuantizationOptionsCommand = new DelegateCommand(ShowQuantizationOptions);
            TestOptionsCommand = new DelegateCommand(() => _dialogService.ShowDialog("/Modules/NatrixEdge/Dialogs/TestOptionsDialog",
                new DialogParameters { { "ViewModel", CompareTest } }, _ => { }));
            GenerateCommand = new DelegateCommand(Generate);
        }

        private void BrowseOutputDirectory()
        {
            var directory = _dialogService.ShowOpenDirectoryBrowserDialog(OutputDirectory);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                OutputDirectory = directory;
            }
        }

        private void ShowQuantizationOptions()
        {
            var parameters = new DialogParameters
            {
                { "Storage", _project.Storage },
                { "BaseDir", Path.GetDirectoryName(ModelFile) },
                { "Model", Quantization },
                { "StoragePath", _project.FilePath },
            };
            _dialogService.ShowDialog("/Modules/NatrixEdge/Dialogs/QuantizationOptionsDialog", parameters, _ => { });
        }

        /// <summary>
        /// Builds the model's call graph (its embedded preprocessor when it has one, else a plain
        /// "data" pipe, then the layers), writes the C files into the output folder and shows the
        /// report.
        /// </summary>
        private void Generate()
        {
            if (string.IsNullOrWhiteSpace(OutputDirectory) || !Directory.Exists(OutputDirectory))
            {
                _dialogService.ShowErrorDialog("Select an existing output directory first.");
                return;
            }

            try
            {
                var factory = new ObjectFileFactory(new ResourceManager(true), KeepTrackOfTimestamps);
                using (var tf = TensorFlowFile.OpenH5File(ModelFile))
                {
                    if (tf.ImModelConfig != null)
                    {
                        var model = new NetworkModel(null);
                        model.ParseProjectXml((XmlElement)tf.ImModelConfig.SelectSingleNode("MiveLia/Model"));
                        factory.ModelId = model.Id;
                        model.CustomPreprocessor.Build(factory);
                    }
                    else
                    {
                        factory.CreatePipe(tf.InputShape, tf.InputType, "data");
                    }

                    foreach (var layer in tf.ParseLayers(factory.Resources.UnitLibrary))
                    {
                        var scope = factory.OutputScope;
                        var output = scope.CallFunction(layer.Unit.Function, layer.Unit.Parameters, layer.Unit.Contracts, layer.Arguments);
                        scope.Meta.AddLayer(layer.Unit, output, layer.Arguments);
                    }
                }

                var template = new EdgeTemplate();
                template.Save(OutputDirectory, factory, CPrefix, new COptions { ExternalPrefix = CPrefix }, null, PythonBindings);
                _dialogService.ShowDialog("/Modules/NatrixEdge/Dialogs/EdgeReportDialog", new DialogParameters
                {
                    { "Message", "C files written to " + OutputDirectory + "." },
                    { "Object", template.Result },
                }, _ => { });
            }
            catch (Exception e)
            {
                _dialogService.ShowErrorDialog("Failed to generate edge code. " + e.Message);
            }
        }
    }
}

/*
 * Serves as the view model of one project document. It owns the database view, the external unit
 * library, the shared preprocessor and postprocessor layer lists, the model factory settings and a
 * list of network model view models. Loading goes from the XML project file through
 * ImProject.Parse into LoadModel. Saving, export and training each build a fresh ImProject
 * snapshot with UpdateModel. ProcessModelInternal revalidates the whole project: it pushes the
 * session shape, the sample rate and the output shapes into the preprocessors and the models, then
 * turns the errors and warnings it collects into ErrorMessage or InfoMessage. The command handlers
 * open dialogs to generate, import, clone, delete, export and train models, and most of them check
 * ErrorMessage and the database's symbols first.
 */
using QuaneniaSoftware.Windows.Controls;
using QuaneniaSoftware.Windows.Extensions;
using Brirotra;
using Brirotra.Logger;
using Brirotra.Natrix.DatabaseControls.ViewModels;
using Brirotra.Natrix.LayerUIControls.ViewModels;
using Brirotra.Natrix.LayerUIControls.ViewModels.Dialogs;
using Brirotra.Natrix.Project;
using Brirotra.Natrix.Project.BuildSteps;
using Brirotra.Natrix.Storage;
using Brirotra.Natrix.Storage.Drive;
using MiveLia.Modules.Analytics.Api;
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Modules.DataImport.Api;
using MiveLia.Modules.DataImport.Helpers;
using MiveLia.Modules.DataImport.ViewModels;
using MiveLia.Modules.ExternalTools.ViewModels;
using MiveLia.Modules.NatrixProject.Helpers;
using MiveLia.Modules.NatrixProject.ViewModels.Dialogs;
using MiveLia.Modules.SolutionExplorer.ViewModels;
using MiveLia.Shell.Api.Services;
using MiveLia.Shell.Api.Document;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Track;
using Drarelix.Natrix.Backends.Python;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Hdf5;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.ResourceManager;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Common;
using Prism.Dialogs;
using Prism.Ioc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;
using Image = System.Windows.Controls.Image;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using Stream = System.IO.Stream;
using Shape = Drarelix.Natrix.Object.Shape;

#pragma warning disable CA1416
namespace MiveLia.Modules.NatrixProject.ViewModels.Documents
{
    /// <summary>
    /// Implements the shell's file document contract, so the document service can open it with
    /// LoadFile and save it through GetSaveActions.
    /// </summary>
    public class ProjectDocumentViewModel : ValidatedDocumentViewModelBase, IProjectDocumentViewModel, IFileDocument
    {
        /// <summary>
        /// Used by every command for file pickers, confirmations and error messages, and passed on
        /// to each child view model it creates.
        /// </summary>
        private readonly ISystemDialogService _dialogService;
        /// <summary>
        /// Runs the ZIP export as a background task.
        /// </summary>
        private readonly ITaskService _taskService;
        /// <summary>
        /// Backing field of SelectedModel; its setter also keeps the database's network in step
        /// with the selection.
        /// </summary>
        private NetworkModelViewModel _selectedModel;
        /// <summary>
        /// Zero means no global batch size has been chosen yet; the SelectedModel setter and
        /// LoadModel both test for that value before filling it in.
        /// </summary>
        private int _globalBatchSize;
        /// <summary>
        /// Only filled from a model together with the batch size, when GlobalBatchSize is still
        /// zero.
        /// </summary>
        private int _globalSplitCount;
        private bool _showLayerDetails;
        private ProjectType _projectType;

        public IJobViewModel Job { get; }
        public Brirotra.Natrix.DatabaseControls.ViewModels.DatabaseViewModel Database { get; }
        public UnitLibraryViewModel ExternalUnits { get; }
        public LayerListViewModel Preprocessor { get; }
        public LayerListViewModel Postprocessor { get; }
        public ModelFactoryViewModel ModelFactory { get; }
        public ObservableCollection<NetworkModelViewModel> Models { get; }

        /// <summary>
        /// Selecting a model points the database view at that model's network. While
        /// GlobalBatchSize is still zero, the model's batch size and split count are copied into
        /// the globals, and their setters then push them to every model. For example, with models
        /// of batch 8 and 32, selecting the batch-32 one first sets all of them to 32.
        /// </summary>
        public NetworkModelViewModel SelectedModel
        {
            get { return _selectedModel; }
            set
            {
                SetProperty(ref _selectedModel, value);
                // Assigned before the null check, so clearing the selection also clears the
                // database's network.
                Database.Network = value?.Network;

                if (SelectedModel == null) return;

                // The global batch size has not been set? Just load it from this model
                if (GlobalBatchSize == 0)
                {
                    GlobalBatchSize = SelectedModel.BatchSize;
                    GlobalSplitCount = SelectedModel.SplitCount;
                }
            }
        }

        public bool ShowLayerDetails
        {
            get { return _showLayerDetails; }
            set { SetProperty(ref _showLayerDetails, value); }
        }



        /// <summary>
        /// Pushes the value into every model and into the model factory on each assignment. The
        /// loop runs even when SetProperty finds the value unchanged, so per-model batch sizes are
        /// overwritten either way.
        /// </summary>
        public int GlobalBatchSize
        {
            get { return _globalBatchSize; }
            set
            {
                SetProperty(ref _globalBatchSize, value);

                // Reads the property back rather than using value, so the models receive whatever
                // SetProperty stored.
                foreach (var item in Models)
                {
                    item.BatchSize = GlobalBatchSize;
                }

                ModelFactory.BatchSize = value;
            }
        }

        /// <summary>
        /// Works the same way as GlobalBatchSize: every model and the factory receive the new split
        /// count on each assignment.
        /// </summary>
        public int GlobalSplitCount
        {
            get { return _globalSplitCount; }
            set
            {
                SetProperty(ref _globalSplitCount, value);

                foreach (var item in Models)
                {
                    item.SplitCount = GlobalSplitCount;
                }

                ModelFactory.SplitCount = value;
            }
        }

        /// <summary>
        /// Chooses between the classification, regression, anomaly and object detection rules used
        /// in StartTraining, ProcessModelInternal and the model creation commands.
        /// </summary>
        public ProjectType ProjectType
        {
            get => _projectType;
            set => SetProperty(ref _projectType, value);
        }

        public ICommand ShowModelWizardDialogCommand { get; }
        public ICommand DeleteModelCommand { get; }
        public ICommand ImportModelArchitectureCommand { get; }
        public ICommand ImportDataCommand { get; }
        public ICommand ExportModelsCommand { get; }
        public ICommand StartTrainingCommand { get; }
        public ICommand CreateModelCommand { get; }
        public ICommand CloneModelCommand { get; }

        public ICommand ShowCreatePreprocessorTrackDialogCommand { get; }
        public ICommand ShowCreatePreprocessorTrackForSessionsCommand { get; }

        public ICommand BuildPythonPreprocessorCommand { get; }

        /// <summary>
        /// Builds the child view models in dependency order. ExternalUnits comes first because the
        /// database and both layer lists are given it or its ResourceManager, and the database gets
        /// a reference to the preprocessor list after both exist.
        /// </summary>
        public ProjectDocumentViewModel(ISystemDialogService dialogService, ITaskService taskService,
            IPreferencesService preferencesService, IEventReportingService eventEventReportingService) : base(preferencesService)
        {
          
            _dialogService = dialogService;
            _taskService = taskService;
            ExternalUnits = new UnitLibraryViewModel(dialogService, this);
            Database = new Brirotra.Natrix.DatabaseControls.ViewModels.DatabaseViewModel(dialogService, taskService, this, ExternalUnits, eventEventReportingService);
            Preprocessor = new LayerListViewModel(dialogService, ExternalUnits.ResourceManager, this)
            {
                UnitFilter = UnitFilter.OnlyPreprocessorUnits
            };
            Database.Preprocessor = Preprocessor;
            Postprocessor = new LayerListViewModel(dialogService, ExternalUnits.ResourceManager, this)
            {
                UnitFilter = UnitFilter.OnlyPreprocessorUnits
            };

            ModelFactory = new ModelFactoryViewModel(this);
            Models = new ObservableCollection<NetworkModelViewModel>();
            Job = new JobViewModel();

            // The preprocessor's input is not edited by hand; ProcessModelInternal sets its shape
            // and frequency from the active sessions.
            if (Preprocessor != null)
                Preprocessor.InputReadonly = true;

            ShowModelWizardDialogCommand = new DelegateCommand(ShowModelWizardDialog);
            DeleteModelCommand = new DelegateCommand<NetworkModelViewModel>(DeleteModel);
            ImportModelArchitectureCommand = new DelegateCommand(ImportModelArchitecture);
            ImportDataCommand = new DelegateCommand(ImportData);
            ExportModelsCommand = new DelegateCommand(ShowExportModelsDialog);
            StartTrainingCommand = new DelegateCommand(StartTraining);

            CreateModelCommand = new DelegateCommand(CreateEmptyModel);
            CloneModelCommand = new DelegateCommand(CloneModel);

            ShowCreatePreprocessorTrackDialogCommand = new DelegateCommand(ShowCreatePreprocessorTrackDialog);
            BuildPythonPreprocessorCommand = new DelegateCommand(BuildPythonPreprocessor);
            ShowCreatePreprocessorTrackForSessionsCommand = new DelegateCommand<IEnumerable>(ShowCreatePreprocessorTrackForSessions);

            // Gives an initial status text before the first validation pass replaces it.
            InfoMessage = "Success, project is validated.";
            Icon = new DynamicImage
            {
                Source = MiveLia.Wpf.Utils.Images.FromResource("IconsExtra/Logo_64x.png", "MiveLia.Wpf"),
                UseMonochrome = false
            }.Source;
            // Construction assigns several bound properties; clearing the flag keeps a new
            // document from starting out marked as modified.
            ClearModified();
        }

        /// <summary>
        /// Writes the project's preprocessor chain as a Python file. A "data" input pipe is created
        /// with the preprocessor's input shape, type and frequency, each layer is built into the
        /// same factory in list order, and the result is compiled for Python with debug
        /// optimizations. Any failure, including a layer error, is shown as one error dialog, and
        /// no file is written after such a failure.
        /// </summary>
        public void BuildPythonPreprocessor()
        {
            string pythonFile = _dialogService.ShowSaveFileBrowserDialog("Python (*.py)|*.py|All files (*.*)|*.*", null, "model.py");
            // An empty or whitespace result from the save dialog stops the command without a
            // message.
            if (string.IsNullOrWhiteSpace(pythonFile)) return;

            try
            {
                ObjectFileFactory objectFileFactory = new ObjectFileFactory(ExternalUnits.ResourceManager, true);
                var inputLayer = objectFileFactory.CreatePipe(Preprocessor.InputShape, Preprocessor.InputType, "data");

                // The input rate comes from the averaged session sample rate that
                // ProcessModelInternal stores on the preprocessor.
                inputLayer.DataRateFactor = Preprocessor.InputFrequency;
                foreach (var ppLayer in Preprocessor.Layers)
                {
                    ppLayer.Build(objectFileFactory);
                    // A layer error becomes an exception so that the catch below reports it and
                    // compilation is skipped.
                    if (ppLayer.Error != null)
                        throw new Exception(ppLayer.Error);
                }

                // This single entry is passed to Compile together with the built layers.
                var exampleCode = new string[1] { "/Common/Return/ReturnStatus.py:ReturnStatus" };
                var pythonPreprocessorFile = objectFileFactory.Compile(Language.Python, Drarelix.Natrix.CompilerService.Optimizations.Debug, null, exampleCode);
                pythonPreprocessorFile.WritePyFile(pythonFile, "Model");
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog("Failed to build Python preprocessor. " + ex.Message);
            }
        }

        /// <summary>
        /// Starts preprocessor track generation for the sessions highlighted in the view. Items
        /// that are not SessionViewModel are ignored, and unassigned sessions are dropped. If none
        /// remain an error is shown; if only some were dropped, the user must confirm with Yes. The
        /// kept sessions then pass the shape checks and the data file check before the dialog
        /// opens.
        /// </summary>
        private void ShowCreatePreprocessorTrackForSessions(IEnumerable sessions)
        {
            var selectedSessions = sessions.OfType<SessionViewModel>().ToList();
            // An empty selection returns without a message.
            if (!selectedSessions.Any()) return;

            var containsAssignedSessions = selectedSessions.Where(x => x.Owner != Database.UnassignedSet).ToList();

            if (!containsAssignedSessions.Any())
            {
                _dialogService.ShowErrorDialog("All the highlighted sessions are unassigned.\nUnassigned sessions are excluded from preprocessor track generation.\n" +
                            "Assign sessions to a set (Train, Test or Validation) or use \nthe Redistribute Sets Tool and try again.");
                return;
            }

            // Example: five highlighted sessions of which three are assigned give 3 < 5, so the
            // warning appears, and any answer except Yes stops here.
            if (containsAssignedSessions.Count < selectedSessions.Count)
            {
                var dialogResult = _dialogService.ShowWarningDialog("Some of the highlighted sessions are unassigned.\nUnassigned sessions are excluded from preprocessor track generation.\n" +
                            "If you want to include those sessions assign them to a set (Train, Test or Validation) or use\n" +
                            "the Redistribute Sets Tool.\n" +
                            "Do you want to continue and exclude the unassigned sessions?", MessageBoxButton.YesNo);
                if (dialogResult.Result != ButtonResult.Yes) return;
            }

            // False selects the wording for "selected" sessions in the shape error texts.
            if (!ValidateForPreprocessor(containsAssignedSessions, false)) return;

            var sessionFilesList = containsAssignedSessions.Select(x => new SessionFiles()
            {
                DataFilePath = x.DataFilePath,
                SessionFilePath = x.SessionFilePath
            }).ToList();

            // A session without a data file cannot feed the preprocessor, so one missing path
            // blocks the whole selection.
            if (sessionFilesList.Any(x => string.IsNullOrEmpty(x.DataFilePath)))
            {
                _dialogService.ShowErrorDialog("Some of the highlighted sessions have missing data tracks.\nAdd data tracks for those sessions or remove them from the selection and try again.");
                return;
            }
            ShowCreatePreprocessorTrackDialog(sessionFilesList);
        }

        /// <summary>
        /// Returns false after showing an error, so callers only need to stop. The sessions must
        /// first share one flattened shape: the distinct Flat values are counted, and a missing
        /// shape counts as its own value, so sizes 128 and 256 give a count of 2 and fail. Each
        /// session must then match the preprocessor's input shape. The flag only changes the
        /// wording of the messages.
        /// </summary>
        private bool ValidateForPreprocessor(List<SessionViewModel> sessionList, bool validatingCompleteDb = true)
        {
            var shapes = sessionList.Select(x => x.Shape?.Flat).Distinct().Count();
            if (shapes > 1)
            {
                _dialogService.ShowErrorDialog($"The shape differs between the sessions.\nMake sure that the shape of {(validatingCompleteDb ? "all" : "selected")} sessions are consistent and try again.");
                return false;
            }

            // The first session that differs is named in the message; later ones are not listed.
            var firstDeviantSession = sessionList.FirstOrDefault(x => (Shape)x.Shape != Preprocessor.InputShape);
            if (firstDeviantSession != null)
            {
                _dialogService.ShowErrorDialog($"The shape ({firstDeviantSession.Shape}) of the {(validatingCompleteDb ? "" : "selected")} sessions\n" +
                    $"does not match the input shape ({Preprocessor.InputShape}) of the preprocessor.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the same generation for the whole database: every session not in the unassigned set
        /// is used, after the same shape validation. Unlike the selection path, it does not check
        /// for missing data file paths.
        /// </summary>
        private void ShowCreatePreprocessorTrackDialog()
        {
            // A null database or session list ends the command silently; an empty list gets an
            // error message.
            var sessions = Database?.Sessions;
            if (sessions == null) return;

            if (!sessions.Any())
            {
                _dialogService.ShowErrorDialog("This project file do not contain any sessions.\nAdd some data to the database and try again.");
                return;
            }

            //Do not include "unassigned" sessions when creating preprocessor track,
            //preprocessor track is only created for sessions assigned to "train", "test", or "validation"

            var activeSessions = sessions.Where(x => x.Owner != Database.UnassignedSet).ToList();

            if (!activeSessions.Any())
            {
                _dialogService.ShowErrorDialog("The database only contains \"Unassigned\" sessions. \n" +
                    "Assign sessions to a set (Train, Test or Validation) or use \n" +
                    "the Redistribute Sets Tool in the Data tab and try again.");
                return;
            }

            if (!ValidateForPreprocessor(activeSessions)) return;

            var sessionFilesList = activeSessions.Select(x => new SessionFiles()
            {
                DataFilePath = x.DataFilePath,
                SessionFilePath = x.SessionFilePath
            }).ToList();

            ShowCreatePreprocessorTrackDialog(sessionFilesList);

        }

        /// <summary>
        /// Hands the project, the preprocessor layer list, the unit resources and the session file
        /// pairs to the track dialog. The close callback does nothing, so any result is handled
        /// inside the dialog.
        /// </summary>
        private void ShowCreatePreprocessorTrackDialog(List<SessionFiles> sessions)
        {
            _dialogService.ShowDialog("/Modules/ModelModule/Dialogs/BuildPreprocessorTrackDialog", new DialogParameters
            {
                { "Project", this },
                { "LayerList", Preprocessor },
                { "Resources", ExternalUnits.ResourceManager },
                { "SourceFiles", sessions }
            }, x => { });
        }

        /// <summary>
        /// Runs a chain of gates, each of which shows one message and returns. Outside object
        /// detection it checks that models exist, that no model is empty and that output shapes
        /// fit, then checks the symbols, any change in class count or input shape since generation,
        /// and the anomaly shapes. Object detection needs assigned sessions and a symbol, and it
        /// makes sure a YOLO model exists. A snapshot of the project and the parameter-count check
        /// follow before the training dialog opens.
        /// </summary>
        private void StartTraining()
        {
            if (Database.IsBusy)
            {
                _dialogService.ShowErrorDialog("Your database is busy. Wait until it finishes before starting training.");
                return;
            }

            // ErrorMessage holds the result of the last ProcessModelInternal pass, so a stale
            // project error blocks training.
            if (ErrorMessage != null)
            {
                _dialogService.ShowErrorDialog("You have errors in your project. Fix them before starting training.");
                return;
            }

            if (ProjectType != ProjectType.ObjectDetection)
            {
                if (Models.Count == 0)
                {
                    _dialogService.ShowErrorDialog("You don't have any models. Click the generate models button first.");
                    return;
                }

                // For regression, the expected output size comes from the first session that has
                // both a label track and a data track, whatever set it belongs to.
                var firstActiveSessionOrDefault = ProjectType == ProjectType.Regression ? Database.Sessions.FirstOrDefault(x => x.LabelTrack != null && x.DataTrack != null) : null;
                foreach (var networkModel in Models)
                {
                    if (networkModel.Network.Layers.Count == 0)
                    {
                        _dialogService.ShowErrorDialog($"Model {networkModel.Name} is empty. Remove it or add a layer to it.");
                        return;
                    }

                    // The last layer's shape is taken as the model's output shape.
                    var outputShape = networkModel.Network.Layers[networkModel.Network.Layers.Count - 1].Shape;
                    // Outside regression, the output must be one-dimensional with one entry per
                    // symbol. With 4 symbols, [4] passes, while [2,2] fails on Count and [5] fails
                    // on size.
                    if (ProjectType != ProjectType.Regression &&
                        (outputShape == null || outputShape.Count != 1 || outputShape[0] != Database.Symbols.Count))
                    {
                        _dialogService.ShowErrorDialog($"The output shape of model {networkModel.Name} doesn't match the number of" +
                                                       $" classes. Edit the output layer and ensure its shape is [{Database.Symbols.Count}].");
                        return;
                    }

                    // Regression is only checked when a session with a label shape was found; the
                    // output must be [n] with n equal to the flattened label shape, for example
                    // [3] for a 3-value label.
                    if (ProjectType == ProjectType.Regression && firstActiveSessionOrDefault != null && firstActiveSessionOrDefault.LabelShape != null)
                    {
                        if (outputShape == null || outputShape.Count != 1 || outputShape[0] != firstActiveSessionOrDefault.LabelShape.Flat)
                        {
                            _dialogService.ShowErrorDialog($"The output shape of model {networkModel.Name} doesn't match the output shape of the active label track." +
                                                           $" Edit the output layer and ensure its shape is [{firstActiveSessionOrDefault.LabelShape.Flat}].");
                            return;
                        }
                    }
                }


                // Symbols other than the unlabeled one must number at least one for
                // classification-style projects.
                if (ProjectType != ProjectType.Regression && Database.SymbolsExceptUnlabeled.Count < 1)
                {
                    _dialogService.ShowErrorDialog("One symbol, or one symbol plus some non-labelled data, must be present in the database in order to start the training.");
                    return;
                }

                // A recorded class count of zero means no list was generated, so the warning is
                // skipped. Yes opens the model wizard and stops, No continues with the start, and
                // Cancel or any other result stops.
                if (ModelFactory.LastClassCount != 0 && ModelFactory.LastClassCount != Database.Symbols.Count)
                {
                    switch (_dialogService.ShowWarningDialog(
                            $"The number of classes has changed since the last model list was generated.\n" +
                            $"It is recommended that you regenerate the model list or update the output shape of your models.", MessageBoxButton.YesNoCancel, "Regenerate", "Force Start").Result)
                    {
                        case ButtonResult.No:
                            break;
                        case ButtonResult.Yes:
                            ShowModelWizardDialog();
                            return;
                        case ButtonResult.Cancel:
                        default:
                            return;
                    }
                }

                // LoadModel records the preprocessor output shape here, so the warning only
                // appears once that shape has changed. The button results work as in the class
                // count warning above.
                if (ModelFactory.LastNetworkInputShape != null && ModelFactory.LastNetworkInputShape != Preprocessor.OutputShape)
                {
                    switch (_dialogService.ShowWarningDialog(
                            $"The network input shape (preprocessor output shape) has changed since the last model list was generated.\n" +
                            $"There might be a compability issue between the preprocessor and the networks.\n\n" +
                            $"Regenerate - Use the Model Wizard to generate a new network list. (Recommended)\n" +
                            $"Force Start - Ignore this warning and proceed with training.\n" +
                            $"Cancel - Don't start training and manually check network/preprocessor compability.", MessageBoxButton.YesNoCancel, "Regenerate", "Force Start").Result)
                    {
                        case ButtonResult.No:
                            break;
                        case ButtonResult.Yes:
                            ShowModelWizardDialog();
                            return;
                        case ButtonResult.Cancel:
                        default:
                            return;
                    }
                }

                // Only anomaly projects can produce a message here; in ProcessModelInternal the
                // same text is only a warning, but here it blocks training.
                var shapeErrors = GetAnomalyShapeErrors();
                if (shapeErrors != null)
                {
                    _dialogService.ShowErrorDialog(shapeErrors);
                    return;
                }
            }
            else
            {
                // All returns true for an empty session list, so a database without sessions also
                // stops here with this message.
                if (Database.Sessions.All(x => x.Owner == Database.UnassignedSet))
                {
                    _dialogService.ShowErrorDialog("All sessions in the database are unassigned. Use the redistribute sets tool in the data tab and try again.");
                    return;
                }

                if (Database.SymbolsExceptUnlabeled.Count == 0)
                {
                    _dialogService.ShowErrorDialog("One symbol, or one symbol plus some non-labelled data, must be present in the database in order to start the training.");
                    return;
                }

                // Makes sure the snapshot below contains at least one model and that its batch
                // size and epochs match the current settings.
                CreateYoloModel();
            }

            // UpdateModel does not copy the project type, so it is set on the snapshot first.
            var project = new ImProject();
            project.ProjectType = ProjectType;
            try
            {

                // Any exception thrown while copying the view models into the snapshot is shown as
                // its message, and training does not start.
                UpdateModel(project);
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog(ex.Message);
                return;
            }
            // Name and BasePath are both taken from FilePath, which holds the storage-relative
            // file name set during loading.
            var dialogParam = new DialogParameters
            {
                { "Name", Path.GetFileNameWithoutExtension(FilePath) },
                { "Project", project },
                { "ProjectDocumentViewModel", this },
                { "Storage", Storage },
                { "BasePath", Path.GetDirectoryName(FilePath) },
                { "CodeResources", ExternalUnits.ResourceManager },
            };


            // Runs after the snapshot, so a failed snapshot is reported before an empty-model
            // error.
            if (!CheckModelParameters())
                return;


            _dialogService.ShowDialog("MiveLia/Modules/NatrixCloud/Dialogs/StartTrainingDialog", dialogParam);
        }

        /// <summary>
        /// For object detection, at most one YOLO model is created. With no models, the user is
        /// told and one model is built from the factory's default name, epochs and build steps and
        /// the global batch size. Otherwise every existing model is given the global batch size,
        /// the factory epochs and the factory default name.
        /// </summary>
        private void CreateYoloModel()
        {

            if (Models.Count == 0)
            {

                _dialogService.ShowInfoDialog("A YOLO model will be generated and added to project.");
                var project = new NetworkModel(null);
                project.Name = ModelFactory.DefaultModelName;
                project.Id = Guid.NewGuid();
                project.Network.ListReadOnly = false;
                project.CustomSymbolWeightsEnabled = true;
                project.BatchSize = GlobalBatchSize;
                project.Epochs = ModelFactory.Epochs;
                var model = new NetworkModelViewModel(_dialogService, ExternalUnits.ResourceManager, this);
                // A new NetworkModel is only given the factory's build steps when it has none of
                // its own.
                if (!project.BuildSteps.Any())
                {
                    project.BuildSteps.AddRange(ModelFactory.BuildSteps);
                }
                model.LoadModel(project);

                Models.Add(model);
            }
            else
            {
                // Each model receives the same default name from the factory.
                foreach (var networkModel in Models)
                {
                    networkModel.BatchSize = GlobalBatchSize;
                    networkModel.Epochs = ModelFactory.Epochs;
                    networkModel.Name = ModelFactory.DefaultModelName;
                }
            }

        }

        /// <summary>
        /// Returns false with one error when any model has zero parameters. The counts are those
        /// computed by the last ProcessModelInternal pass. Object detection projects always pass.
        /// </summary>
        private bool CheckModelParameters()
        {


            if (ProjectType != ProjectType.ObjectDetection)
            {
                foreach (var model in Models)
                {
                    if (model.Network.NumberOfParameters == 0)
                    {
                        _dialogService.ShowErrorDialog($"Some models are empty or broken. Please review your models.");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns an error text or null. Only anomaly projects with at least one model are
        /// checked, and each non-empty model must end with its input shape. The suggested divisor
        /// is 2 to the power of the largest number of one-dimensional convolution layers in any
        /// model: a model with 3 such layers gives 1 &lt;&lt; 3 = 8. The first mismatching model
        /// ends the check.
        /// </summary>
        private string GetAnomalyShapeErrors()
        {
            if (Models.Count > 0 && ProjectType == ProjectType.Anomaly)
            {
                var maxNumberOfConvLayers = Models.Max(model => model.Network.Layers.Count(x => x.UnitName == "Core.Layers.Convolution1D"));
                foreach (var networkModel in Models)
                {
                    // Empty models are skipped here; StartTraining reports them separately.
                    if (networkModel.Network.Layers.Count == 0)
                        continue;
                    if (networkModel.Network.Layers[networkModel.Network.Layers.Count - 1].Shape != networkModel.Network.InputShape)
                    {
                        var divNum = 1 << maxNumberOfConvLayers;
                        return "The input and output shapes must be equal for Anomaly models.\n" +
                            $"If you have used the AutoML tool, the first dimension of the preprocessor output must be dividable by {divNum}.\n" +
                            "Update the preprocessor or change the number of max conv layers in the model generation wizard and regenerate the model list.";
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Exports the models to a ZIP archive chosen by the user. The project is copied into a
        /// fresh ImProject on the calling thread, and the archive is then written in a background
        /// task, so the export uses the state at the moment of the click.
        /// </summary>
        private void ShowExportModelsDialog()
        {
            if (!CheckModelParameters())
                return;

            // Object detection exports create or refresh the YOLO model first, as training does.
            if (ProjectType == ProjectType.ObjectDetection)
            {
                CreateYoloModel();
            }



            var filePath = _dialogService.ShowSaveFileBrowserDialog("Compressed Archive|*.zip|All files (*.*)|*.*", null, "models.zip");
            // Only a null path counts as a cancel here.
            if (filePath == null)
                return;
            var project = new ImProject();
            project.ProjectType = ProjectType;

            // A failed UpdateModel shows an error and the export is not started.
            try
            {
                UpdateModel(project);
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog(ex.Message);
                return;
            }

            _taskService.StartNew("Export project", "Creating ZIP archive", (task) =>
            {
                // FileMode.Create replaces an existing archive at that path.
                using (var fileStream = new FileStream(filePath, FileMode.Create))
                {
                    // The document's storage and the unit resources are passed along, so the
                    // export can resolve project-relative files from the project folder.
                    project.Export(fileStream, Path.GetDirectoryName(FilePath), Storage, ExternalUnits.ResourceManager);
                }
            });
        }

        /// <summary>
        /// Asks for the source and target folders, then opens the data import wizard on this project;
        /// the sessions it imports join the project's database, which the view then reloads.
        /// </summary>
        private void ImportData()
        {
            // The import dialog starts from the folder that holds the project file.
            var projectDirectory = Path.GetDirectoryName(FileName);
            _dialogService.ShowDialog(MiveLia.Modules.DataImport.Constants.DialogNames.SelectSourceAndTargetDirectoryDialog, new DialogParameters { { "ProjectDirectory", projectDirectory } }, result =>
            {
                // Any result other than OK ends the import without changes.
                if (result.Result != ButtonResult.OK) return;
                // A scratch ImProject receives the current database contents, so the import adds
                // to the existing sessions instead of starting empty.
                var model = new ImProject();
                Database.UpdateModel(model.Database, model.PredefinedLabels, model.CustomColumns);
                var database = new LabeledDatabaseImport(model.Database, projectDirectory);
                // When the import finishes, the database view is reloaded from the scratch model
                // and the document is marked as modified.
                database.Imported += async () =>
                {
                    await Database.LoadModel(model.Database, model.PredefinedLabels, model.CustomColumns);
                    SetModified();
                };
                // The project type is converted by name, so the import enum needs a member with
                // the same name, or Enum.Parse throws.
                var args = new DataImportWizardArgs(database, result.Parameters.GetValue<string>("AbsoluteSourcePath"), result.Parameters.GetValue<string>("AbsoluteTargetPath"), Enum.Parse<DataImportProjectType>(ProjectType.ToString()));
                // The wizard is resolved from the container and opened as its own document; the
                // import runs there, not in this method.
                var wizard = (IFileDocument)ContainerLocator.Container.Resolve<IDataImportWizardDocumentViewModel>();
                wizard.LoadFile(FileName, args);
                ContainerLocator.Container.Resolve<IDocumentService>().Documents.Add(wizard);
            });
        }

        /// <summary>
        /// Imports a Keras .h5 model as a new project model. After the user picks an import mode,
        /// the file's layers become editable network layers, the Input layer is skipped, and
        /// trainable is turned off for evaluation and transfer learning. Refine, transfer learning
        /// and evaluation also record the file as the trained model and compare its stored
        /// preprocessor with this project's. Errors inside the dialog callback are logged to the
        /// console and shown.
        /// </summary>
        private void ImportModelArchitecture()
        {
            var filePath = _dialogService.ShowOpenFileBrowserDialog("TensorFlow Model (*.h5)|*.h5|All Files (*.*)|*.*", null);
            if (null == filePath)
                return;

            var extension = Path.GetExtension(filePath);

            // The comparison is case-sensitive, so a ".H5" file is reported as an unknown
            // extension.
            if (extension == ".h5")
            {
                try
                {
                    _dialogService.ShowDialog("/Modules/ModelModule/Dialogs/ImportModelDialog", new DialogParameters
                        {
                            { "Project", this }
                        }, result =>
                        {
                            if (result.Result != ButtonResult.OK) return;
                            try
                            {
                                bool shapesMatch = true;
                                var mode = result.Parameters.GetValue<ImportMode>("ImportMode");
                                // The file stays open until the model and its layers have been
                                // built, and is disposed even when an exception is thrown.
                                using (var tf = TensorFlowFile.OpenH5File(filePath))
                                {
                                    var model = CreateNetworkModelViewModel(filePath, tf, mode);

                                    if (mode == ImportMode.Refine || mode == ImportMode.TransferLearning || mode == ImportMode.Evaluation)
                                    {
                                        var item = Storage.GetInfoLocal(filePath);
                                        // Runs before the location check, so a file outside the
                                        // project folder is compared and then rejected.
                                        shapesMatch = CheckPreprocessor(tf);

                                        // A null result means the storage could not map the file;
                                        // the user is told it must sit under the project folder,
                                        // and no model is added.
                                        if (item == null)
                                        {
                                            _dialogService.ShowErrorDialog("The .h5 file has to be in the same directory as your project file, or in a sub directory");
                                            return;
                                        }
                                        // The stored path is relative to the project storage, not
                                        // the absolute path that was picked.
                                        model.TrainedModel = item.Path;
                                    }


                                    var layers = tf.ParseLayers(ExternalUnits.ResourceManager.UnitLibrary);
                                    foreach (var tfLayer in layers)
                                    {

                                        // The Input layer is not copied; the network's input shape
                                        // already comes from the file in
                                        // CreateNetworkModelViewModel.
                                        if (tfLayer.Unit.Key == "Core.Layers.Input")
                                        {
                                            continue;
                                        }

                                        // Only layers that already carry a trainable argument are
                                        // changed; refine imports keep the values from the file.
                                        if (tfLayer.Arguments.ContainsKey("trainable"))
                                        {
                                            if (mode == ImportMode.Evaluation)
                                            {
                                                tfLayer.Arguments["trainable"] = false;
                                            }
                                            if (mode == ImportMode.TransferLearning)
                                            {
                                                tfLayer.Arguments["trainable"] = false;
                                            }
                                        }
                                        var layer = new UnitLayerViewModel(tfLayer.Unit, tfLayer.Arguments, true, model.Network);
                                        layer.IsReadonly = false;
                                        model.Network.Layers.Add(layer);
                                    }

                                    // Unlike generated models, imported networks are made editable
                                    // right away.
                                    model.Network.ItemsIsReadOnly = false;
                                    model.Network.ListIsReadonly = false;


                                    Models.Add(model);

                                    // The mismatch is only a warning; the model has already been
                                    // added.
                                    if (!shapesMatch)
                                    {
                                        _dialogService.ShowWarningDialog("The preprocessor of the imported model does not match the preprocessor of this project. This might lead to poor results!");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex);
                                _dialogService.ShowErrorDialog("Error " + ex.Message);
                            }


                        });
                }
                catch (Exception ex)
                {
                    _dialogService.ShowErrorDialog(ex.Message);
                }
            }
            else
            {
                _dialogService.ShowErrorDialog($"Unknown file extension {extension}.");
                return;

            }
        }

        /// <summary>
        /// Adds one model with no layers, named "Unnamed Model", taking split count, batch size,
        /// loss and patience from the factory.
        /// </summary>
        private void CreateEmptyModel()
        {
            if (ErrorMessage?.Length > 0)
            {
                _dialogService.ShowErrorDialog("You have errors in your project. You have to resolve them before creating empty model.");
                return;
            }

            // Regression projects may have no symbols; other types need at least one symbol
            // besides the unlabeled one.
            if (ProjectType != ProjectType.Regression && Database.SymbolsExceptUnlabeled.Count < 1)
            {
                _dialogService.ShowErrorDialog("At least one symbol must be present in the database in order to create model.");
                return;
            }

            var project = new NetworkModel(null);
            project.Name = "Unnamed Model";
            project.Id = Guid.NewGuid();
            project.Network.ListReadOnly = false;
            project.CustomSymbolWeightsEnabled = true;
            project.SplitCount = ModelFactory.SplitCount;
            project.BatchSize = ModelFactory.BatchSize;
            project.LossFunction = ModelFactory.LossFunction;
            project.Patience = ModelFactory.Patience;
            var model = new NetworkModelViewModel(_dialogService, ExternalUnits.ResourceManager, this);



            // For regression, the factory's build step list itself is replaced with a no-mapping,
            // a training and a regression evaluation step, so later models that copy the factory
            // steps get this list too.
            if (ProjectType == ProjectType.Regression)
            {
                ModelFactory.BuildSteps.Clear();
                ModelFactory.BuildSteps.Add(new NoMappingBuildStep());
                ModelFactory.BuildSteps.Add(new TrainingBuildStep());
                ModelFactory.BuildSteps.Add(new RegressionEvaluationsBuildStep());
            }

            if (!project.BuildSteps.Any())
            {
                project.BuildSteps.AddRange(ModelFactory.BuildSteps);
            }
            model.LoadModel(project);

            Models.Add(model);
        }

        /// <summary>
        /// Copies the selected model by writing it into a new NetworkModel and loading that into a
        /// new view model. The copy then gets a unique name and a new Guid; both are set after
        /// LoadModel so they replace the copied values.
        /// </summary>
        private void CloneModel()
        {
            if (SelectedModel == null)
            {
                _dialogService.ShowInfoDialog("Please select a model to clone.");
                return;
            }

            var project = new NetworkModel(null);
            project.Network.ListReadOnly = false;
            project.CustomSymbolWeightsEnabled = true;
            SelectedModel.UpdateModel(project);
            var model = new NetworkModelViewModel(_dialogService, ExternalUnits.ResourceManager, this);
            model.LoadModel(project);

            model.Name = FindUniqueModelName(SelectedModel.Name);
            model.Id = Guid.NewGuid();
            Models.Add(model);
        }

        /// <summary>
        /// Appends -1, -2 and so on to the base name until no model uses it. With "Net" and "Net-1"
        /// taken, "Net" fails, "Net-1" fails and "Net-2" is returned. The suffix is always added to
        /// the base name, not to the previous try.
        /// </summary>
        private string FindUniqueModelName(string baseName)
        {
            string name = baseName;
            int counter = 1;
            while (Models.Any(m => m.Name == name))
            {
                name = $"{baseName}-{counter++}";
            }
            return name;
        }

        /// <summary>
        /// Builds the view model for an imported file. Input shape and type come from the file. The
        /// output size follows the project type: one entry per symbol, or the label shape of the
        /// first session with both tracks for regression, or [1] when there is none. Batch size,
        /// epochs, split count and patience come from the factory, and learning rate, decay and
        /// loss come from the file's training config when present.
        /// </summary>
        private NetworkModelViewModel CreateNetworkModelViewModel(string filePath, TensorFlowFile tf, ImportMode importMode)
        {
            var firstActiveSessionOrDefault = ProjectType == ProjectType.Regression ? Database.Sessions.FirstOrDefault(x => x.LabelTrack != null && x.DataTrack != null) : null;
            var modelViewModel = new NetworkModelViewModel(_dialogService, ExternalUnits.ResourceManager, this)
            {
                Name = Path.GetFileNameWithoutExtension(filePath),
                Network =
                {
                    InputShape = tf.InputShape,
                    InputType = tf.InputType,
                    OutputType = tf.InputType,
                    OutputShape = ProjectType != ProjectType.Regression ? new Shape(Database.Symbols.Count) : firstActiveSessionOrDefault?.LabelShape ?? new Shape(1)
                },
                BatchSize = ModelFactory.BatchSize,
                Epochs = ModelFactory.Epochs,
                SplitCount = ModelFactory.SplitCount,
                Patience = ModelFactory.Patience
            };

            var tfTrainingConfig = tf.TensorFlowTrainingConfig;
            // Learning rate and decay are stored as invariant-culture strings, so the decimal
            // separator is always a dot. When the config or the key is missing, the defaults 0.005
            // and 0.0005 are used.
            modelViewModel.LearningRate = tfTrainingConfig?.SelectToken("optimizer_config.config.learning_rate")?.Value<double>().ToString(CultureInfo.InvariantCulture) ?? 0.005.ToString(CultureInfo.InvariantCulture);
            modelViewModel.WeightDecay = tfTrainingConfig?.SelectToken("optimizer_config.config.decay")?.Value<double>().ToString(CultureInfo.InvariantCulture) ?? 0.0005.ToString(CultureInfo.InvariantCulture);
            modelViewModel.LossFunction = GetLossFunction(tfTrainingConfig);

            IEnumerable<IBuildStep> buildSteps = ModelFactory.BuildSteps;
            if (importMode == ImportMode.Evaluation)
            {
                // Evaluation imports drop the training step. The exact-type test keeps any step
                // whose type only derives from TrainingBuildStep.
                buildSteps = buildSteps.Where(step => step.GetType() != typeof(TrainingBuildStep));
            }
            // Steps are numbered from 1 in their order after filtering: factory steps A, Training,
            // B in evaluation mode become A=1 and B=2.
            modelViewModel.BuildSteps.AddRange(buildSteps.Select((step, order) => new BuildStepViewModel(order + 1, this, step, _dialogService)));

            // Transfer learning and evaluation always start at 10 epochs, replacing the factory
            // value set above.
            if (importMode == ImportMode.TransferLearning || importMode == ImportMode.Evaluation)
                modelViewModel.Epochs = 10;

            return modelViewModel;
        }

        /// <summary>
        /// Maps the four loss names it recognises to the matching LossFunction. Any other value,
        /// including a missing config or key, shows a warning and falls back to the factory's loss
        /// function.
        /// </summary>
        private LossFunction GetLossFunction(JToken tfTrainingConfig)
        {
            var tfLossFunction = tfTrainingConfig?.SelectToken("loss")?.Value<string>();
            switch (tfLossFunction)
            {
                case "categorical_crossentropy":
                    return LossFunction.CategoricalCrossentropy;
                case "mean_absolute_error":
                    return LossFunction.MeanAbsoluteError;
                case "mean_squared_error":
                    return LossFunction.MeanSquaredError;
                case "root_mean_squared_error":
                    return LossFunction.RootMeanSquaredError;
                default:
                    {
                        _dialogService.ShowWarningDialog("The model folder does not include loss function info, so the default loss has been selected.");
                        return ModelFactory.LossFunction;
                    }
            }
        }

        /// <summary>
        /// Reports whether the model file's stored preprocessor matches this project's layer for
        /// layer. A file without the embedded config counts as a mismatch. Layers must agree in
        /// count and, at each position, in unit name, number of arguments and each argument value
        /// by key. Values are compared as trimmed strings, so "3 " equals "3", but 3 and 3.0
        /// differ.
        /// </summary>
        private bool CheckPreprocessor(TensorFlowFile tf)
        {
            if (tf.ImModelConfig == null)
            {
                return false;
            }
            var model = new NetworkModel(null);

            // The embedded XML is parsed into a throwaway NetworkModel only to read its custom
            // preprocessor.
            model.ParseProjectXml(tf.ImModelConfig.SelectSingleNode("MiveLia/Model") as XmlElement);
            var preprocessor = model.CustomPreprocessor;

            if (preprocessor.Count != Preprocessor.Layers.Count)
            {
                return false;
            }

            for (var i = 0; i < preprocessor.Count; i++)
            {
                var pp1 = preprocessor[i];
                var pp2 = Preprocessor.Layers[i];

                if (!pp1.UnitName.Equals(pp2.UnitName))
                {
                    return false;
                }

                var orderedArgs1 = pp1.Arguments.OrderBy(kvp => kvp.Key);

                var orderedArgs2 = pp2.Arguments.OrderBy(kvp => kvp.Key);

                if (orderedArgs1.Count() != orderedArgs2.Count())
                {
                    return false;
                }

                foreach (var item1 in orderedArgs1)
                {
                    object val2 = orderedArgs2.GetValue<object>(item1.Key);
                    object val1 = item1.Value;

                    // A key missing from the project layer's arguments counts as a mismatch.
                    if (val2 == null)
                        return false;

                    if (!val1.ToString().Trim().Equals(val2.ToString().Trim()))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The command parameter selects the model to remove, or the current selection when it is
        /// null. After removal the project is revalidated, and the first remaining model, or null,
        /// becomes selected.
        /// </summary>
        private void DeleteModel(NetworkModelViewModel obj)
        {
            Models.Remove(obj ?? SelectedModel);
            SetModified();
            ValidateProject();
            SelectedModel = Models.Count > 0 ? Models[0] : null;
        }

        /// <summary>
        /// Opens the model factory wizard after the same error and symbol gates as
        /// CreateEmptyModel. On OK, the generated list replaces all existing models. Each new model
        /// starts read-only but can be made writable, like models loaded from a file.
        /// </summary>
        private void ShowModelWizardDialog()
        {
            if (ErrorMessage?.Length > 0)
            {
                _dialogService.ShowErrorDialog("You have errors in your project. You have to resolve them before generating models.");
                return;
            }

            if (ProjectType != ProjectType.Regression && Database.SymbolsExceptUnlabeled.Count < 1)
            {
                _dialogService.ShowErrorDialog("At least one symbol must be present in the database in order to generate models.");
                return;
            }

            var dialogParameters = new DialogParameters
            {
                { "Project", this },
            };

            _dialogService.ShowDialog("/Modules/ModelModule/Dialogs/ModelFactoryDialog", dialogParameters, result =>
            {
                if (result.Result != ButtonResult.OK) return;

                // Models is cleared only after the dialog returns OK, so cancelling keeps the
                // current list.
                ModelList networks = result.Parameters.GetValue<ModelList>("NewNetworks");
                Models.Clear();
                foreach (var networkModel in networks)
                {
                    var networkModelViewModel = new NetworkModelViewModel(_dialogService, ExternalUnits.ResourceManager, this);
                    networkModelViewModel.Network.CanMakeWriteable = true;
                    networkModelViewModel.Network.ListIsReadonly = true;
                    networkModelViewModel.Network.ItemsIsReadOnly = true;
                    Models.Add(networkModelViewModel);
                    networkModelViewModel.LoadModel(networkModel);
                }
            });
        }

        /// <summary>
        /// Fills the view models from a parsed project. The job, the factory, the external units,
        /// both layer lists and the project type are loaded first. The database load is awaited
        /// before the models are rebuilt, and the first model is then selected. The recorded input
        /// shape and the modified flag are reset last, so loading does not start out as a change.
        /// </summary>
        public async Task LoadModel(ImProject document)
        {
            Job.LoadModel(document.Job);
            ModelFactory.LoadModel(document.ModelFactory);
            ExternalUnits.LoadModel(document.ExternalUnits);
            ExternalUnits.Validate();
            Preprocessor.LoadModel(document.Preprocessor);
            Postprocessor.LoadModel(document.Postprocessor);
            ProjectType = document.ProjectType;
            await Database.LoadModel(document.Database, document.PredefinedLabels, document.CustomColumns);

            Models.Clear();
            foreach (var project in document.Models)
            {
                var model = new NetworkModelViewModel(_dialogService, ExternalUnits.ResourceManager, this);
                model.Network.CanMakeWriteable = true;
                model.Network.ListIsReadonly = true;
                model.Network.ItemsIsReadOnly = true;
                model.LoadModel(project);
                Models.Add(model);
            }

            // Selecting the first model lets the SelectedModel setter copy its batch size and
            // split count into the globals while GlobalBatchSize is still zero.
            SelectedModel = Models.Count > 0 ? Models[0] : null;
            // Falls back to 16 when nothing set a batch size. With no models, for example, the
            // setter then pushes 16 to the factory.
            GlobalBatchSize = GlobalBatchSize == 0 ? 16 : GlobalBatchSize;
            // Records the current preprocessor output so StartTraining can warn when it changes
            // later.
            ModelFactory.LastNetworkInputShape = Preprocessor.OutputShape;
            ClearModified();
        }

        /// <summary>
        /// Revalidates the whole project and refreshes the derived state. The database is copied
        /// into a LabeledDatabase and validated. Shapes, frequency, symbol weights and shared
        /// processors are then pushed into every model, and the preprocessors are built only when
        /// no errors exist and some session is assigned. Errors, then warnings, then a success text
        /// decide the status messages.
        /// </summary>
        public override void ProcessModelInternal()
        {
            // Skipped while the database is loading, since sessions are still incomplete;
            // StartLoadFile sets this flag around the load.
            if (Database.IsLoading)
            {
                return;
            }

            base.ProcessModelInternal();

            // Update the models and databases first so that we can compare the data
            var database = new LabeledDatabase();

            Database.UpdateModel(database);

            // Validate the database
            var databaseResult = database.Validate();

            // Sessions in the unassigned set take no part in shapes or frequency.
            var activeSessions = Database.Sessions.Where(x => x.Owner != Database.UnassignedSet).ToList();

            // Update the preprocessor to the proper shape
            Preprocessor.InputShape = activeSessions.FirstOrDefault()?.Shape ?? new Shape(1);
            var activeSessionsWithLabelTrack = Database.Sessions.Where(x => x.LabelTrack != null && x.DataTrack != null).ToList();
            var firstActiveSessionOrDefault = activeSessionsWithLabelTrack.FirstOrDefault();
            // Two or more distinct payload formats among the sessions with both tracks produce an
            // error.
            if (activeSessionsWithLabelTrack.GroupBy(x => x.LabelTrack.PayloadStreamFormat).Count() > 1)
            {
                databaseResult.Errors.Add("Mixing different types of label tracks is not allowed. Make sure all sessions have the same type of label tracks set as the active label track.");
            }

            // Figure out what the session frequency is.
            if (activeSessions.Any()) Preprocessor.InputFrequency = activeSessions.Select(x => (double)x.SampleRate).Average();
            else
            {
                Preprocessor.InputFrequency = 1;
            }

            // Old layer outputs are cleared before rebuilding, so stale shapes and errors do not
            // remain when the build below is skipped.
            foreach (var layer in Preprocessor.Layers)
            {
                layer.ClearOutput();
            }

            foreach (var layer in Postprocessor.Layers)
            {
                layer.ClearOutput();
            }

            // Update layers and make sure they are in sync
            foreach (var project in Models)
            {



                project.Network.OutputShape = ProjectType != ProjectType.Regression ? new Shape(Database.Symbols.Count) : firstActiveSessionOrDefault?.LabelShape ?? new Shape(1);

                // The model's weight list is brought in line with the current symbols first, so
                // the Single lookup below finds exactly one entry per symbol; Single throws when
                // there is no match or more than one.
                project.CustomSymbolWeights.UpdateSymbols(Database.SymbolsExceptUnlabeled.Select(x => x.Text));
                project.CustomPreprocessor.InputShape = activeSessions.FirstOrDefault()?.Shape ?? new Shape(1);

                if (!project.UseCustomPreprocessor)
                {
                    // Without a custom preprocessor, the model shares the project's list object,
                    // so later edits and builds of the project list apply to it too.
                    project.CustomPreprocessor = Preprocessor;
                }

                if (!project.UseCustomPostprocessor)
                {
                    project.CustomPostprocessor = Postprocessor;
                }


                if (!project.UseCustomSymbolWeights)
                {
                    // Without custom symbol weights, take each symbol's weight from the database.
                    foreach (var symbol in Database.SymbolsExceptUnlabeled)
                    {
                        // Without custom weights, each symbol's weight is copied from the database
                        // on every validation pass.
                        project.CustomSymbolWeights.Symbols.Single(x => x.Symbol == symbol.Text).Weight = symbol.Weight;
                    }
                }


                foreach (var layer in project.CustomPreprocessor.Layers)
                {
                    layer.ClearOutput();
                }

                foreach (var layer in project.CustomPostprocessor.Layers)
                {
                    layer.ClearOutput();
                }

            }

            // External units are only validated when the database has no errors, so at most one of
            // these error sources is added.
            if (!databaseResult.Errors.Any())
            {
                var extError = ExternalUnits.Validate();
                if (extError != null)
                {
                    databaseResult.Errors.Add(extError);
                }
            }

            if (Database.Sessions.Count == 0)
            {
                databaseResult.Errors.Add("Project data missing, add data- and label-tracks in Data tab by clicking 'Add Data...' button.");
            }

            // Building runs only when no error exists and at least one session is assigned, since
            // the preprocessor input shape depends on those sessions.
            if (!databaseResult.Errors.Any() && activeSessions.Any())
            {

                Preprocessor.Build(null);

                foreach (var layer in Preprocessor.Layers)
                {
                    if (!string.IsNullOrWhiteSpace(layer.Error))
                    {
                        databaseResult.Errors.Add(layer.Error);
                    }
                }

                // Each network's input shape follows the output of the preprocessor it actually
                // uses: its own when custom, otherwise the project's.
                foreach (var networkModel in Models)
                {
                    if (networkModel.UseCustomPreprocessor)
                    {
                        var customPreprocessor = networkModel.CustomPreprocessor;
                        customPreprocessor.Build(null);
                        networkModel.Network.InputShape = customPreprocessor.OutputShape;
                        foreach (var layer in customPreprocessor.Layers)
                        {
                            if (!string.IsNullOrWhiteSpace(layer.Error))
                            {
                                databaseResult.Errors.Add(layer.Error);
                            }
                        }
                    }
                    else
                    {
                        networkModel.Network.InputShape = Preprocessor.OutputShape;
                    }

                    // The output shape is set again after building, with the same rule as above.
                    networkModel.Network.OutputShape = ProjectType != ProjectType.Regression ? new Shape(Database.Symbols.Count) : firstActiveSessionOrDefault?.LabelShape ?? new Shape(1);

                    // Refreshes the parameter count that CheckModelParameters tests before
                    // training and export.
                    networkModel.Network.UpdateParameterCount();
                }

                Postprocessor.Build(null);
            }

            // The anomaly check only runs on an error-free pass, and its result counts as a
            // warning, not an error.
            if (!databaseResult.Errors.Any())
            {
                var shapeError = GetAnomalyShapeErrors();
                if (shapeError != null)
                {
                    databaseResult.Warnings.Add(shapeError);
                }
            }


            if (databaseResult.Errors.Any())
            {
                // Each entry gets a "- " prefix and a line of its own. Errors hide any warnings,
                // and InfoMessage is cleared.
                ErrorMessage = string.Join("\n", databaseResult.Errors.Select(x => "- " + x));
                InfoMessage = null;
            }
            else if (databaseResult.Warnings.Any())
            {
                ErrorMessage = null;
                InfoMessage = string.Join("\n", databaseResult.Warnings.Select(x => "- " + x));
            }
            else
            {
                ErrorMessage = null;
                InfoMessage = "Project successfully validated.";
            }
        }

        /// <summary>
        /// Updates the model from the current state of the Document.
        /// </summary>
        public void UpdateModel(ImProject model)
        {
            Job.UpdateModel(model.Job);
            Database.UpdateModel(model.Database, model.PredefinedLabels, model.CustomColumns);
            ExternalUnits.UpdateModel(model.ExternalUnits);
            Preprocessor.UpdateModel(model.Preprocessor);
            Postprocessor.UpdateModel(model.Postprocessor);
            ModelFactory.UpdateModel(model.ModelFactory);
            model.Models.Clear();
            foreach (var item in Models)
            {
                NetworkModel project = new NetworkModel(model);
                item.UpdateModel(project);
                model.Models.Add(project);
            }
        }


        /// <summary>
        /// The storage is rooted at the project's folder, and FilePath is kept as "/name" relative
        /// to it. StartLoadFile catches and reports its own failures, since an async void method
        /// gives its caller no task to observe.
        /// </summary>
        public override async void LoadFile(string filePath, params object[] args)
        {
            SetFilePath(filePath);

            string path = Path.GetDirectoryName(filePath);
            Storage = new FileStorage(path, true, true);
            FilePath = "/" + Path.GetFileName(filePath);
            await StartLoadFile(filePath).ConfigureAwait(true);
        }

        /// <summary>
        /// Loads the project while the database shows an indeterminate loading state. The XML is
        /// read through the storage, and parsing runs on a worker thread from the MiveLia root.
        /// ConfigureAwait(true) resumes on the captured context, so LoadModel updates the bound
        /// view models there. The load time is logged in seconds. On any failure the user sees the
        /// path and the message, the exception is logged, and the loading flag is cleared.
        /// </summary>
        private async Task StartLoadFile(string filePath)
        {
            try
            {

                System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

                Database.LoadingIsIndeterminate = true;
                Database.LoadingDescription = "Loading project...";
                Database.LoadingProgress = 0;
                // While this flag is set, ProcessModelInternal returns at once, so no validation
                // runs on a half-loaded project.
                Database.IsLoading = true;

                string path = Path.GetDirectoryName(filePath);

                Storage = new FileStorage(path, true, true);
                FilePath = "/" + Path.GetFileName(filePath);

                var model = new ImProject();
                await using (Stream stream = Storage.OpenRead(Path.GetFileName(filePath)))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlElement? rootElem = doc.DocumentElement;
                    // A missing root element is raised as a format error and reaches the catch
                    // below.
                    if (rootElem == null)
                        throw new FileFormatException("Root element is missing.");
                    await Task.Run(() =>
                    {
                        // The project folder is passed so that relative paths inside the file can
                        // be resolved against it.
                        model.Parse((XmlElement)rootElem.SelectSingleNode("/MiveLia"),
                            Path.GetDirectoryName(filePath));
                    }).ConfigureAwait(true);

                }

                await LoadModel(model).ConfigureAwait(true);
                Database.IsLoading = false;

                sw.Stop();

                string perfString = "Project Load Time";
                AppLog.WriteDebug(perfString, $"{sw.Elapsed.TotalSeconds}");
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog("Failed to load " + filePath + ". " + ex.Message);
                AppLog.Write("Project", ex, Severity.Error);
                // Resetting the flag here lets validation run again after a failed load.
                Database.IsLoading = false;
            }
        }

        /// <summary>
        /// The project saves as one action that writes the .improj file.
        /// </summary>
        public IEnumerable<ISaveAction> GetSaveActions()
        {
            // The action saves synchronously and returns an already completed task.
            yield return new SaveAction(Title, FileName, () =>
            {
                SaveFile(FileName);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Writes a fresh snapshot of the project through the storage, to the relative FilePath set
        /// during loading. The modified flag is cleared only after Write returns, so a failed save
        /// leaves the document marked as changed.
        /// </summary>
        public void SaveFile(string filePath, params object[] args)
        {
            var model = new ImProject();
            model.ProjectType = ProjectType;
            UpdateModel(model);
            using (Stream stream = Storage.OpenWrite(FilePath, true))
            {
                model.Write(stream);
                ClearModified();
            }
        }

    }
}
#pragma warning restore CA1416

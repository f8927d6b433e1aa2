/*
 * Drives the dialog that builds preprocessor tracks from a project's layer list. OnDialogOpened
 * must run first: it stores the project, layer list, resource manager and source session files
 * from the dialog parameters, builds one row per layer and applies optional overrides. The rows
 * are kept so that checked layers form an unbroken run from the top of the list. Accepting hands
 * the checked layers, sampler choice, data format, track name and output directory to
 * PreprocessorTracksHelper, along with an overwrite prompt and Execute as the command runner. Each
 * process that Execute starts is watched, and a successful exit reports an analytics event listing
 * the checked layers.
 */
namespace MiveLia.Modules.NatrixProject.ViewModels.Dialogs
{
    using Helpers;
    using Brirotra.Io;
    using Brirotra.Natrix.LayerUIControls.ViewModels;
    using Brirotra.Natrix.Project;
    using Brirotra.Natrix.Storage;
    using Brirotra.Natrix.Storage.Drive;
    using MiveLia.Modules.Analytics.Api;
    using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
    using MiveLia.Modules.Analytics.Api.Events;
    using MiveLia.Modules.ExternalTools.Api;
    using MiveLia.Shell.Api.Services;
    using Prism.Commands;
    using Prism.Dialogs;
    using Prism.Mvvm;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    public class BuildPreprocessorTrackDialogViewModel : BindableBase, IDialogAware
    {
        private string _title;
        /// <summary>
        /// OnDialogOpened fills _project, _layerList, _resourceManager and _sourceFiles, and
        /// OnAcceptDialog and BrowseDirectory read them. Before the dialog opens they are still
        /// null.
        /// </summary>
        private IProject _project;
        private readonly ISystemDialogService _dialogService;
        private string _outputDirectory;
        private string _trackName;
        private Drarelix.Natrix.ResourceManager.ICodeResourceManager _resourceManager;
        private IExternalToolsService _externalTools;
        private readonly IEventReportingService _eventReportingService;
        private LayerListViewModel _layerList;
        private List<BuildPreprocessorTrackLayerViewModel> _buildPreprocessorTrackLayerViewModels;
        /// <summary>
        /// Passed through unchanged to the build as SourceSessionFiles.
        /// </summary>
        private List<SessionFiles> _sourceFiles;

        /// <summary>
        /// Exposed only for binding: no method in this class reads them apart from their own
        /// properties.
        /// </summary>
        private bool _canBuildUsingPython;
        private bool _canBuildUsingC;
        public ICommand CancelDialogCommand { get; }

        public ICommand AcceptDialogCommand { get; }

        public ICommand BrowseOutputCommand { get; }

        public ICommand ToggleLayerEnabledCommand { get; }

        public bool CanBuildUsingPython 
        { 
            get => _canBuildUsingPython;
            set => SetProperty(ref _canBuildUsingPython, value);
        }

        public bool CanBuildUsingC
        { 
            get => _canBuildUsingC;
            set => SetProperty(ref _canBuildUsingC, value);
        }

        private bool _usePythonSampler;
        public bool UsePythonSampler
        {
            get => _usePythonSampler;
            set => SetProperty(ref _usePythonSampler, value);
        }

        private DataFileFormat _dataFileFormat;
        public DataFileFormat DataFileFormat
        {
            get => _dataFileFormat;
            set => SetProperty(ref _dataFileFormat, value);
        }

        public string OutputDirectory
        {
            get => _outputDirectory;
            set => SetProperty(ref _outputDirectory, value);
        }

        // Track name
        public string TrackName
        {
            get => _trackName;
            set => SetProperty(ref _trackName, value);
        }

        public List<BuildPreprocessorTrackLayerViewModel> BuildPreprocessorTrackLayerViewModels
        {
            get => _buildPreprocessorTrackLayerViewModels;
            private set => SetProperty(ref _buildPreprocessorTrackLayerViewModels, value);
        }

        public IPreferencesService Preferences { get; }

        public BuildPreprocessorTrackDialogViewModel(ISystemDialogService dialogService, IExternalToolsService externalTools, IPreferencesService preferencesService, IEventReportingService eventReportingService)
        {
            Title = "Create Preprocessor Track";
            Preferences = preferencesService;
            _dialogService = dialogService;
            // These defaults stay in effect when the dialog parameters carry no OutputDirectory or
            // TrackName. The output directory is a relative path, like the ones BrowseDirectory
            // returns.
            _outputDirectory = "PreprocessorTrack";
            _trackName = "Preprocessor";
            _externalTools = externalTools;
            _eventReportingService = eventReportingService;

            // Both build modes stay allowed unless OnDialogOpened receives overrides.
            CanBuildUsingPython = true;
            CanBuildUsingC = true;
            UsePythonSampler = false;

            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
            BrowseOutputCommand = new DelegateCommand(ShowBrowseOutputDialog);
            // The generic command receives the clicked row as its parameter.
            ToggleLayerEnabledCommand = new DelegateCommand<BuildPreprocessorTrackLayerViewModel>(OnToggleLayerEnabledCommand);
        }

        /// <summary>
        /// Checking a row also checks every row above it, and unchecking a row also unchecks every
        /// row below it, so the checked rows are always a leading run. For example, with four rows
        /// all checked, unchecking index 1 clears rows 3, 2 and 1 and leaves only row 0. Checking
        /// index 2 afterwards checks rows 0, 1 and 2.
        /// </summary>
        private void OnToggleLayerEnabledCommand(BuildPreprocessorTrackLayerViewModel sender)
        {
            // The new state is worked out here from the current one, so the command itself flips
            // the clicked row together with its neighbours.
            var isChecked = !sender.IsChecked;
            var index     = BuildPreprocessorTrackLayerViewModels.IndexOf(sender);
            if (isChecked)
            {
                for (var i = 0; i <= index; i++)
                {
                    BuildPreprocessorTrackLayerViewModels[i].IsChecked = true; 
                }
            }
            else
            {
                for (var i = BuildPreprocessorTrackLayerViewModels.Count - 1; i >= index; i--)
                {
                    BuildPreprocessorTrackLayerViewModels[i].IsChecked = false;
                }
            }
        }

        private void ShowBrowseOutputDialog()
        {
            var path = BrowseDirectory();

            // A null path means the picker was cancelled or the folder lay outside the workspace.
            // In both cases the previous OutputDirectory is kept.
            if (path != null)
            {
                OutputDirectory = path;
            }
        }

        private string CommonPath(ICollection<string> paths, bool skipLast)
        {
            if (paths.Count == 1)
            {
                var oneArray = paths.First().Split('\\');

                return oneArray.Length >= 2 ? string.Join('/', oneArray.Take(oneArray.Length - 2)) : paths.First();
            }

            var list = paths.OrderBy(x => x.Length).First().Split('\\').ToList();

            list.RemoveAt(list.Count - 1);

            foreach (var path in paths)
            {
                var x = path.Split('\\');
                for (var i = Math.Min(list.Count, x.Length) - 1; i >= 0; i--)
                {
                    if (list[i] != x[i])
                    {
                        list.RemoveRange(i, list.Count - i);
                    }
                }
            }

            if (skipLast)
            {
                list.RemoveAt(list.Count - 1);
            }

            return string.Join("/", list);
        }

        /// <summary>
        /// Builds a PreprocessorProject from the state stored in OnDialogOpened and runs the track
        /// build with the current settings.
        /// </summary>
        private void OnAcceptDialog()
        {
            DialogResult result;

            try
            {
                var preprocessorProject = new PreprocessorProject {
                Storage = _project.Storage,
                FilePath = _project.FilePath,
                LayerListInput = _layerList,
                ResourceManager = _resourceManager,
                SourceSessionFiles = _sourceFiles };
                // Takes only the checked rows, in list order. Because of the leading-run rule,
                // this is always the first N layers.
                var layers = BuildPreprocessorTrackLayerViewModels.Where(x => x.IsChecked).Select(x => x.UnitLayerViewModel).ToList();
                // The overwrite callback blocks on the question dialog's task and returns true
                // only when the Overwrite button, which maps to OK, is pressed. Execute is handed
                // over to run each command the helper produces.
                PreprocessorTracksHelper.BuildPreprocessorTracks(preprocessorProject, layers, UsePythonSampler, DataFileFormat, _trackName, OutputDirectory, () => _dialogService.ShowQuestionDialog("Some files in output directory already exist.\nAre you sure you want to overwrite them?", MessageBoxButton.OKCancel, "_Yes", "_No", "_Overwrite", "_Cancel", "Do this for all items", false, null, "Overwrite files").Result == ButtonResult.OK, Execute);
            }
            catch (Exception exc)
            {
                // Any failure is shown and the dialog stays open, so the user can change the
                // settings and try again.
                _dialogService.ShowErrorDialog(exc.Message, MessageBoxButton.OK);
                return;
            }

            // The dialog closes with OK as soon as the helper returns. Analytics for the build are
            // sent later, from ProcessOnExited.
            result = new DialogResult(ButtonResult.OK);

            
            RaiseRequestClose(result);
        }

        /// <summary>
        /// Sends the count and the comma-joined display names of the rows that are checked at the
        /// moment the process exits, not when Accept was pressed. For example, checked rows Filter
        /// and Normalize give a count of 2 and "Filter,Normalize". Any exception is swallowed, so
        /// reporting cannot disturb the exit handling.
        /// </summary>
        private void ReportEvent()
        {
            try
            {
                var layers = BuildPreprocessorTrackLayerViewModels.Where(x => x.IsChecked).ToList();
                var loggedData = String.Join(',', layers.Select(x => x.UnitLayerViewModel.DisplayName));
                var numberOfLayers = layers.Count();

                _eventReportingService.ReportEvent(new PreprocessorTrackCreatedEvent(new PreprocessorTrackCreatedEventArgs(numberOfLayers, loggedData)));
            }
            catch
            {

            }
        }

        /// <summary>
        /// Python commands run through the tools' Python runner and all other commands as they are,
        /// both in cmd, which expands %STUDIO_PYTHON%. Completion is observed through Exited.
        /// </summary>
        private void Execute(string workingDirectory, string command, bool runPython)
        {
            Process process;

            if (runPython)
            {
                process = _externalTools.RunPython(workingDirectory, command, ExecuteCommandShell.CmdClose, false);
            }
            else
            {
                process = _externalTools.RunCommand(workingDirectory, command, ExecuteCommandShell.CmdClose, false);
            }

            // ProcessOnExited removes this subscription, so each started process is handled once.
            process.Exited += ProcessOnExited;
        }

        /// <summary>
        /// Ignores a sender that is not a Process. Otherwise it unsubscribes, reports only when the
        /// exit code is 0, then closes and disposes the process whatever its exit code.
        /// </summary>
        private void ProcessOnExited(object sender, EventArgs e)
        {
            var process = sender as Process;

            if (process == null)
            {
                return;
            }

            process.Exited -= ProcessOnExited;

            if (process.ExitCode == 0)
            {
                ReportEvent();
            }

            process.Close();
            process.Dispose();
        }

        private void OnCancelDialog()
        {
            RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }

        /// <summary>
        /// Every close path in this class goes through this virtual method, so an override sees
        /// both OK and Cancel results.
        /// </summary>
        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            RequestClose.Invoke(dialogResult);
        }

        private string BrowseDirectory()
        {
            // Opens the picker in the project file's folder when storage resolves that folder to a
            // file-system item. Otherwise initialPath is null.
            var initialPath = (_project.Storage.GetInfo(Path.GetDirectoryName(_project.FilePath)) as FileStorageItem)?.FileSystemPath;

            var result = _dialogService.ShowOpenDirectoryBrowserDialog(initialDirectory: initialPath);

            if (result == null)
            {
                return null;
            }

            // Maps the chosen absolute folder back into project storage. A null result means the
            // folder lies outside the workspace.
            var file = _project.Storage.GetInfoLocal(result);

            if (file == null)
            {
                _dialogService.ShowErrorDialog("You can only add folders from within the open workspace!", MessageBoxButton.OK);
                return null;
            }

            // Returns the path relative to the project folder, so it can serve as an
            // OutputDirectory in the same way as the default.
            return PathEx.GetRelativePath(Path.GetDirectoryName(_project.FilePath), file.Path);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public DialogCloseListener RequestClose { get; }

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            _project = parameters.GetValue<IProject>("Project");
            _layerList = parameters.GetValue<LayerListViewModel>("LayerList");
            _resourceManager = parameters.GetValue<Drarelix.Natrix.ResourceManager.ICodeResourceManager>("Resources");
            _sourceFiles = parameters.GetValue<List<SessionFiles>>("SourceFiles");
            // Every layer starts checked except a last layer that is a sliding or contextual
            // window, which starts unchecked with help text. For example, layers [Filter,
            // Core.Queues.SlidingWindow] give Filter checked and the window unchecked. Since only
            // the last row can start unchecked, the leading-run rule holds from the start.
            BuildPreprocessorTrackLayerViewModels = _layerList.Layers.Select((x, i) => {
                var isLast = i == _layerList.Layers.Count - 1;
                var isChecked = !IsContextualWindow(isLast, x.UnitName);
                var helpText = isChecked ? null : "Disable the last sliding window to display the preprocessed data on the timeline without segmenting it.";
                return new BuildPreprocessorTrackLayerViewModel(x, isChecked, helpText);
            }).ToList();

            // Each optional override replaces the constructor default only when its key is
            // present.
            if (parameters.ContainsKey("OutputDirectory"))
            {
                OutputDirectory = parameters.GetValue<string>("OutputDirectory");
            }

            if (parameters.ContainsKey("TrackName"))
            {
                TrackName = parameters.GetValue<string>("TrackName");
            }

            if (parameters.ContainsKey("CanBuildUsingPython"))
            {
                CanBuildUsingPython = parameters.GetValue<bool>("CanBuildUsingPython");
            }

            if (parameters.ContainsKey("CanBuildUsingC"))
            {
                CanBuildUsingC = parameters.GetValue<bool>("CanBuildUsingC");
            }
        }

        /// <summary>
        /// True only for the last layer and only for these two unit names. A sliding window
        /// anywhere else in the list starts checked.
        /// </summary>
        private bool IsContextualWindow(bool isLast, string unitName) => isLast && (unitName == "Core.Queues.SlidingWindow" || unitName == "Core.Packages.ContextualWindow");
    }
}

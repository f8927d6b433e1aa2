/*
 * Drives a dialog that adds recorded background sound to the chosen audio files. When opened, it
 * reads an XML bucket listing from the sound catalogue server and builds a category tree in which
 * only the folder just above each sound's own folder can be selected, and a change handler keeps
 * one such category selected. Accepting validates the choice, then downloads every listed file of
 * that category into a fresh temp folder on a background task. The base accept path is reached
 * only after that completes, because the fields read by GetAugmentationParams, GetDirectoryName
 * and OnAugmentationFinished are filled by the download step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Xml;
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Modules.ExternalTools.Api;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs.Augmentation
{
    public class AddBackgroundSoundAugmentationViewModel : AugmentationTechniqueViewModelBase
    {
        private readonly ISystemDialogService _dialogService;
        private readonly ITaskService _taskService;

        // The sound catalogue server is a setting (DatabaseControlsTool.BackgroundSoundDataUrl).
        private static string _dataUrl => DatabaseControlsTool.BackgroundSoundDataUrl;

        //All sounds have this prefix in the database
        private const string _prefix = "SoundDatabase/BackgroundSounds/";

        private const string _tempFolderName = "temp_background_sounds";

        private HttpClient _httpClient;

        /// <summary>
        /// Flat list of every category node created, selectable or not; the selection handler and
        /// validation scan it instead of walking the tree from RootNode.
        /// </summary>
        private List<BackgroundSoundCategoryTreeNode> _backgroundSoundCategories;
        private BackgroundSoundCategoryTreeNode _rootNode;

        /// <summary>
        /// Filled only by the download step: local paths of the .wav files, later passed on as the
        /// background files, and of the .json attribution files moved into the output in
        /// OnAugmentationFinished.
        /// </summary>
        private List<string> _backgroundSoundFiles;
        private List<string> _attributionFiles;
        private List<string> _inputFiles;

        private string _projectDirectory;

        private ITaskHandle _downloadTask;

        private string _tempBackgroundSoundsDir;

        public BackgroundSoundCategoryTreeNode RootNode
        {
            get => _rootNode;
            set => SetProperty(ref _rootNode, value);
        }

        public ITaskHandle DownloadTask
        {
            get => _downloadTask;
            private set => SetProperty(ref _downloadTask, value);
        }

        private double _signalToNoiseRatioInDb;

        public double SignalToNoiseRatioInDb
        {
            get => _signalToNoiseRatioInDb;
            set => SetProperty(ref _signalToNoiseRatioInDb, value);
        }

        private BackgroundSoundCategoryTreeNode _backgroundCategoryToUse;

        public AddBackgroundSoundAugmentationViewModel(ISystemDialogService dialogService, ITaskService taskService, IExternalToolsService externalToolsService, IOutputWindowService outputWindowService)
            : base("Add Background Sound", dialogService, externalToolsService, outputWindowService)
        {
            SignalToNoiseRatioInDb = 1;
            _dialogService = dialogService;
            _taskService = taskService;
            _httpClient = new HttpClient();
            _backgroundSoundCategories = new();
        }

        protected override void OnAcceptDialog()
        {
            // Nothing is downloaded unless validation passes, and validation includes the check
            // that exactly one category is selected.
            if (!ValidateAll()) return;
            DownloadBackgroundSound();
        }

        protected override void OnCancelDialog()
        {
            // DownloadTask is null when no download has started or the last one has ended.
            DownloadTask?.Cancel();
            base.OnCancelDialog();
        }

        private void DownloadBackgroundSound()
        {
            LoadingMessage = "Downloading Background Sounds";
            IsLoading = true;

            DownloadTask = _taskService.StartNew(
                title: "Downloading Background Sound",
                description: string.Empty,
                action: StartDownloadingBackgroundSound,
                completed: OnDownloadCompleted,
                failed: OnDownloadFailed,
                showInStatusBar: false);
        }

        private void OnDownloadFailed(ITaskHandle obj)
        {
            DownloadTask = null;
            IsLoading = false;
            _dialogService.ShowErrorDialog(obj.Error.Message);
        }

        private void OnDownloadCompleted(ITaskHandle obj)
        {
            DownloadTask = null;
            // The base accept path is reached only here, after every file of the chosen category
            // is on disk and the input, sound and attribution lists are filled.
            base.OnAcceptDialog();
        }

        private void StartDownloadingBackgroundSound(ITaskHandle obj)
        {
            _inputFiles = Rows.Where(x => x.Use)
                .Select(x => x.FilePath)
                .ToList();

            _backgroundCategoryToUse = _backgroundSoundCategories.First(x => x.IsSelected);

            // Each run gets its own GUID-named folder under the system temp path, so repeated runs
            // do not mix files; CleanUp removes it.
            _tempBackgroundSoundsDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_tempBackgroundSoundsDir);

            _backgroundSoundFiles = new List<string>();
            _attributionFiles = new List<string>();

            // Each file adds an equal share of 100 percent, e.g. 4 files give 25 per file, added
            // to Progress after that file is written.
            var oneFileProgress = 1.0 / _backgroundCategoryToUse.PathsToDownload.Count * 100.0;

            foreach (var downloadPath in _backgroundCategoryToUse.PathsToDownload)
            {
                // Builds the server object key from the full path with every slash turned into a
                // double underscore, e.g. Nature/Rain/rain1/rain1.wav becomes
                // SoundDatabase__BackgroundSounds__Nature__Rain__rain1__rain1.wav.
                var key = (_prefix + downloadPath).Replace("/", "__");
                // The local copy keeps the relative folder layout under the temp folder, so each
                // attribution file's parent folder still carries the sound's folder name later.
                var tempBackgroundSoundDir = _tempBackgroundSoundsDir + "/" + Path.GetDirectoryName(downloadPath);
                var filePath = Brirotra.Io.PathEx.Normalize(tempBackgroundSoundDir + "/" + Path.GetFileName(downloadPath));

                // Refuses any listed path that, once resolved, lands outside the temp folder, such
                // as one with .. segments; the exception ends the loop before anything is fetched
                // for that path.
                if (!IsInsideDirectory(_tempBackgroundSoundsDir, filePath))
                    throw new InvalidDataException($"Invalid background sound path: {downloadPath}");

                using var stream = _httpClient.GetStreamAsync(_dataUrl + "/Object/" + key).Result;
                Directory.CreateDirectory(tempBackgroundSoundDir);

                using var fileStream = File.OpenWrite(filePath);
                stream.CopyToAsync(fileStream).Wait();

                // The listing only queues paths ending in .wav or .json, so each downloaded file
                // lands in one of these two lists.
                if (downloadPath.EndsWith(".wav"))
                    _backgroundSoundFiles.Add(filePath);
                else if (downloadPath.EndsWith(".json"))
                    _attributionFiles.Add(filePath);

                obj.Progress += oneFileProgress;
            }
        }

        /// <summary>
        /// Compares full paths, ignoring case, after making sure the base ends with a separator;
        /// without it a sibling such as /tmp/abc2 would count as inside /tmp/abc.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            var basePath = Path.GetFullPath(baseDirectory);
            if (!Path.EndsInDirectorySeparator(basePath))
                basePath += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads the sound and input files collected by the download step and the chosen category's
        /// name; the random seed is drawn anew on each call, from 1 to 499, and the tolerance is
        /// fixed at 0.01 dB.
        /// </summary>
        protected override AugmentationConfig GetAugmentationParams(string outputDirectory)
        {
            return new AugmentationConfig(
                augmentations: new List<Augmentation>
                {
                    new Augmentation(
                        name: "background-noise",
                        augmentationParams: new AddBackgroundSoundParams(
                            backgroundSoundFiles: _backgroundSoundFiles,
                            checkDistortion: true,
                            signalToNoiseRatioInDb: SignalToNoiseRatioInDb,
                            toleranceInDb: 0.01,
                            randomSeed: new Random().Next(1, 500),
                            backgroundSoundCategory: _backgroundCategoryToUse.Name))
                },
                inputFiles: _inputFiles,
                outputDirectory: outputDirectory);
        }

        /// <summary>
        /// Moves each downloaded attribution file that still exists into an .attributions folder in
        /// the output, created only when the first file is moved.
        /// </summary>
        protected override void OnAugmentationFinished(string outputDirectory)
        {
            var attributionDir = Path.Combine(outputDirectory, ".attributions");

            foreach (var file in _attributionFiles)
            {
                // Names each moved file after its parent folder, e.g.
                // .../Nature/Rain/rain1/rain1.json becomes .attributions/rain1.json; a later file
                // whose folder has the same name overwrites the earlier one.
                var dirName = Path.GetFileName(Path.GetDirectoryName(file));
                if (File.Exists(file))
                {
                    if (!Directory.Exists(attributionDir))
                        Directory.CreateDirectory(attributionDir);

                    File.Move(file, Path.Combine(attributionDir, dirName + ".json"), true);
                }
            }
        }

        /// <summary>
        /// Spaces in the category name become underscores, e.g. City Traffic gives
        /// Augmentation_Add_City_Traffic_Background_Sound_ followed by the date and time as
        /// yyyy-MM-dd--HH-mm-ss.
        /// </summary>
        protected override string GetDirectoryName(string outputRootDirectory, DateTime now)
        {
            return Path.Combine(outputRootDirectory, $"Augmentation_Add_{string.Join('_', _backgroundCategoryToUse.Name.Split(" "))}_Background_Sound_{now:yyyy-MM-dd}--{now:HH}-{now:mm}-{now:ss}");
        }

        /// <summary>
        /// Reads the catalogue listing synchronously, builds the category tree and publishes it
        /// through RootNode before updating the total size.
        /// </summary>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);

            _projectDirectory = parameters.GetValue<string>("ProjectDirectory");

            XmlDocument items = new();
            //This URL only accepts / when they have been replaced by "__"
            string prefix = _prefix.Replace("/", "__");
            string url = _dataUrl + "/List/" + prefix;
            var str = _httpClient.GetStringAsync(url).Result;
            items.LoadXml(str);
            var rootItems = (XmlElement)items.GetElementsByTagName("ListBucketResult")[0];

            var contents = rootItems.GetElementsByTagName("Contents");

            var nodes = new Dictionary<string, BackgroundSoundCategoryTreeNode>();
            bool selectNode = true;
            var rootNode = new BackgroundSoundCategoryTreeNode("Background Sounds", true, false);

            foreach (XmlElement contentElement in contents)
            {
                XmlElement keyElement = contentElement.GetElementsByTagName("Key")[0] as XmlElement;
                // Every key carries the prefix, so cutting its length leaves the path relative to
                // the sound root; the bare prefix itself becomes empty and is skipped.
                string relativePath = keyElement.InnerText.Remove(0, _prefix.Length);

                if (string.IsNullOrWhiteSpace(relativePath)) continue;

                if (relativePath.EndsWith(".wav") || relativePath.EndsWith(".json"))
                {
                    // The last segment is the file and the one before it is the sound's own
                    // folder, so categories are segments 0 up to Length minus 3, the last being
                    // selectable. E.g. Nature/Rain/rain1/rain1.wav has 4 segments: Nature is an
                    // unselectable ancestor and Rain is selectable and collects the path; keys
                    // with fewer than three segments add no node.
                    var splits = relativePath.Split('/');
                    int parentIndexToSelect = splits.Length - 3;
                    for (int i = 0; i < splits.Length - 2; i++)
                    {
                        string category = splits[i];
                        // Nodes are looked up by segment name alone, so the same name under two
                        // different parents maps to one shared node.
                        if (!nodes.TryGetValue(category, out var node))
                        {
                            // Only the first selectable category created starts out selected.
                            // Ancestor nodes are created unselected, are not selectable and have
                            // no change handler.
                            node = new BackgroundSoundCategoryTreeNode(category, selectNode && i == parentIndexToSelect, i == parentIndexToSelect);
                            _backgroundSoundCategories.Add(node);
                            nodes.Add(category, node);

                            if (i == parentIndexToSelect)
                            {
                                selectNode = false;
                                node.PropertyChanged += BackgroundSoundCategoryTreeNode_PropertyChanged;
                                node.PathsToDownload.Add(relativePath); 
                            }

                            if (i > 0 && nodes.TryGetValue(splits[i - 1], out var parent))
                            {
                                parent.Children.Add(node);
                            }

                            if (i == 0)
                                rootNode.Children.Add(node);
                        }
                        else
                        {
                            if (i == parentIndexToSelect)
                                node.PathsToDownload.Add(relativePath);
                        }
                    }
                }
            }

            RootNode = rootNode;

            UpdateTotalSize();
        }

        /// <summary>
        /// Reacts only to a node becoming selected: it clears every other node, whose own handler
        /// then returns early because its IsSelected is false, so the clearing does not cascade.
        /// </summary>
        private void BackgroundSoundCategoryTreeNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(BackgroundSoundCategoryTreeNode.IsSelected) || sender is BackgroundSoundCategoryTreeNode { IsSelected: false })
                return;

            foreach (var node in _backgroundSoundCategories)
            {
                if (node != sender)
                {
                    node.IsSelected = false;
                }
            }

            ValidateSelectedBackgroundSounds();
        }

        protected override void CleanUp()
        {
            if (!string.IsNullOrWhiteSpace(_tempBackgroundSoundsDir) && Path.Exists(_tempBackgroundSoundsDir))
                Directory.Delete(_tempBackgroundSoundsDir, true);

            base.CleanUp();
        }

        protected override bool ValidateAll()
        {
            ValidateSelectedBackgroundSounds();

            return base.ValidateAll();
        }

        /// <summary>
        /// Clears earlier errors on RootNode and then records one when more than one category, or
        /// none, is selected.
        /// </summary>
        private void ValidateSelectedBackgroundSounds()
        {
            RemoveAllErrors(nameof(RootNode));

            if (_backgroundSoundCategories.Count(x => x.IsSelected) > 1)
            {
                string error = "Only one background sound category can be selected";
                AddError(nameof(RootNode), error, false);
            }

            if (_backgroundSoundCategories.Count(x => x.IsSelected) == 0)
            {
                string error = "One background sound category needs to be selected";
                AddError(nameof(RootNode), error, false);
            }
        }
    }

    public class BackgroundSoundCategoryTreeNode : BindableBase
    {
        public string Name { get; }

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool IsSelectable { get; }

        public List<BackgroundSoundCategoryTreeNode> Children { get; }

        /// <summary>
        /// List of paths relative to the root of the tree node that is used when downloading the data.
        /// </summary>
        public List<string> PathsToDownload { get; }

        public BackgroundSoundCategoryTreeNode(string name, bool isSelected = true, bool isSelectable = true)
        {
            Name = name;
            Children = new();
            // IsSelected is set before the dialog can attach its handler, so the starting value
            // triggers no selection logic.
            IsSelected = isSelected;
            IsSelectable = isSelectable;
            PathsToDownload = new();
        }
    }
}

/*
 * Mirrors one cloud training job in bindable properties and lets the user save its output files.
 * Update copies status, blob ids, per-set metrics and training-log series from a CloudModel,
 * loading confusion matrices and regression metrics into child view models and turning each log
 * array into plot points. DownloadModelCommand runs DownloadModel as a background task: it
 * downloads the model archive, lets the user pick entries, and writes them under a folder named
 * after the model, optionally adding predictions from a second archive. The child view models are
 * created once in the constructor and reloaded in place by Update.
 */
using MiveLia.ConfusionMatrixControls.ViewModels;
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.RegressionEvaluationControls.ViewModels;
using MiveLia.Shell.Api.Services;
using OxyPlot;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ConfusionMatrix = Brirotra.ConfusionMatrix.ConfusionMatrix;
using ConfusionSession = Brirotra.ConfusionMatrix.ConfusionSession;
using Brirotra.RegressionEvaluation;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Satellite
{
    class CloudModelViewModel : BindableBase
    {
        private CloudJobStatus _status;
        private string _statusMessage;
        private int _numParameters;
        private DateTime _startedUtc;
        private DateTime _stoppedUtc;
        /// <summary>
        /// Set by Update, which stores null for Guid.Empty; DownloadModel reads its Value, so
        /// downloading expects a model blob to be present.
        /// </summary>
        private Guid? _modelBlob;
        /// <summary>
        /// Null when the job has no evaluation archive; DownloadModel offers the "Predictions"
        /// choice only when this has a value.
        /// </summary>
        private Guid? _evalBlob;
        private IClientApi _client;

        private ITaskService _taskService;
        private ISystemDialogService _dialogService;

        private List<DataPoint> _lossPlot;
        private List<DataPoint> _lossPlotEval;
        private List<DataPoint> _accuracyPlot;
        private List<DataPoint> _accuracyPlotEval;
        private List<DataPoint> _boxLossPlot;
        private List<DataPoint> _clsLossPlot;
        private List<DataPoint> _dflLossPlot;
        private double _tfTrainAccuracy;
        private double _tfValidationAccuracy;
        private double _tfTestAccuracy;
        private double _anomalyThreshold;
        private double _anomalyThresholdPercentage;

        /// <summary>
        /// Lowest non-NaN training loss from the log, or null when there is no log, no loss series
        /// or no finite value.
        /// </summary>
        private double? _trainBestLoss;
        private double? _validationBestLoss;
        
        private ConfusionMatrixViewModel _tfValidation;
        private ConfusionMatrixViewModel _tfTest;
        private ConfusionMatrixViewModel _tfTrain;
        private RegressionEvaluationViewModel _reValidation;

        private RegressionEvaluationViewModel _reTest;

        private RegressionEvaluationViewModel _reTrain;

        public string Name { get; }
        
        public int NumParameters
        {
            set => SetProperty(ref _numParameters, value);
            get => _numParameters;
        }

        public ConfusionMatrixViewModel TFValidation
        {
            set => SetProperty(ref _tfValidation, value);
            get => _tfValidation;
        }

        public ConfusionMatrixViewModel TFTest
        {
            set => SetProperty(ref _tfTest, value);
            get => _tfTest;
        }

        public ConfusionMatrixViewModel TFTrain
        {
            set => SetProperty(ref _tfTrain, value);
            get => _tfTrain;
        }
        public RegressionEvaluationViewModel REValidation
        {
            set => SetProperty(ref _reValidation, value);
            get => _reValidation;
        }

        public RegressionEvaluationViewModel RETrain
        {
            set => SetProperty(ref _reTrain, value);
            get => _reTrain;
        }

        public RegressionEvaluationViewModel RETest
        {
            set => SetProperty(ref _reTest, value);
            get => _reTest;
        }

        public List<DataPoint> LossPlot
        {
            set => SetProperty(ref _lossPlot, value);
            get => _lossPlot;
        }

        public double TFTrainAccuracy
        {
            set => SetProperty(ref _tfTrainAccuracy, value);
            get => _tfTrainAccuracy;
        }

        public double TFValidationAccuracy
        {
            set => SetProperty(ref _tfValidationAccuracy, value);
            get => _tfValidationAccuracy;
        }

        public double TFTestAccuracy
        {
            set => SetProperty(ref _tfTestAccuracy, value);
            get => _tfTestAccuracy;
        }

        public double? TrainBestLoss
        {
            set => SetProperty(ref _trainBestLoss, value);
            get => _trainBestLoss;
        }

        public double? ValidationBestLoss
        {
            set => SetProperty(ref _validationBestLoss, value);
            get => _validationBestLoss;
        }

        public List<DataPoint> LossPlotEval
        {
            set => SetProperty(ref _lossPlotEval, value);
            get => _lossPlotEval;
        }

        public List<DataPoint> AccuracyPlot
        {
            set => SetProperty(ref _accuracyPlot, value);
            get => _accuracyPlot;
        }

        public List<DataPoint> AccuracyPlotEval
        {
            set => SetProperty(ref _accuracyPlotEval, value);
            get => _accuracyPlotEval;
        }

        public List<DataPoint> BoxLossPlot
        {
            set => SetProperty(ref _boxLossPlot, value);
            get => _boxLossPlot;
        }

        public List<DataPoint> ClsLossPlot
        {
            set => SetProperty(ref _clsLossPlot, value);
            get => _clsLossPlot;
        }

        public List<DataPoint> DflLossPlot
        {
            set => SetProperty(ref _dflLossPlot, value);
            get => _dflLossPlot;
        }

        public CloudJobStatus Status {
            set => SetProperty(ref _status, value);
            get => _status;
        }

        public string StatusMessage {
            set => SetProperty(ref _statusMessage, value);
            get => _statusMessage;
        }

        public DateTime StartedUtc {
            set => SetProperty(ref _startedUtc, value);
            get => _startedUtc;
        }

        public DateTime StoppedUtc {
            set => SetProperty(ref _stoppedUtc, value);
            get => _stoppedUtc;
        }

        public Guid? EvalBlob {
            set => SetProperty(ref _evalBlob, value);
            get => _evalBlob;
        }

        public Guid? ModelBlob {
            set => SetProperty(ref _modelBlob, value);
            get => _modelBlob;
        }

        public ICommand DownloadModelCommand { get; }

        public double AnomalyThreshold {
            get => _anomalyThreshold;
            set => SetProperty(ref _anomalyThreshold, value);
        }

        public double AnomalyThresholdPercentage {
            get => _anomalyThresholdPercentage;
            set => SetProperty(ref _anomalyThresholdPercentage, value);
        }

        /// <summary>
        /// The six evaluation view models are built here and never replaced; Update only calls
        /// LoadModel on them, so bindings to TFTrain and the others keep the same instances.
        /// </summary>
        public CloudModelViewModel(string name, IClientApi client, ITaskService taskService, ISystemDialogService dialogService) {
            _client = client;
            _taskService = taskService;
            _dialogService = dialogService;
            Name = name;
            DownloadModelCommand = new DelegateCommand(DownloadModel);
            TFTrain = new ConfusionMatrixViewModel();
            TFValidation = new ConfusionMatrixViewModel();
            TFTest = new ConfusionMatrixViewModel();
            REValidation = new RegressionEvaluationViewModel();
            RETrain = new RegressionEvaluationViewModel();
            RETest = new RegressionEvaluationViewModel();
        }

        /// <summary>
        /// Shows the folder picker through the dispatcher because DownloadModel calls this from its
        /// background task; the caller treats a blank result as a cancel.
        /// </summary>
        private string GetBrowsedDirectory() {
            string newFolder = "";
            Wpf.Utils.DispatcherHelper.Invoke(() => {
                newFolder = _dialogService.ShowOpenDirectoryBrowserDialog(null, null);
            });

            return newFolder;
        }
        /// <summary>
        /// Both paths go through GetFullPath, so ".." segments are resolved before comparing; an
        /// entry "../x.bin" under C:\out\M becomes C:\out\x.bin and is rejected.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            var root = Path.GetFullPath(folder);
            // The trailing separator stops a sibling with the same prefix from matching: without
            // it, root C:\out\M would accept C:\out\MX\file.
            if (!root.EndsWith(Path.DirectorySeparatorChar))
                root += Path.DirectorySeparatorChar;
            // Case is ignored, in line with Windows paths.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes one archive entry to target, replacing any file already there.
        /// </summary>
        internal static void ExtractToFile(ZipArchiveEntry zipEntry, string target)
        {
            using (Stream stream = zipEntry.Open())
            using (FileStream targetStream = File.OpenWrite(target))
            {
                // File.OpenWrite opens an existing file without truncating it, so the length is
                // cleared first; otherwise a shorter entry would leave trailing bytes of the old
                // file.
                targetStream.SetLength(0);
                stream.CopyTo(targetStream);
            }
        }
        /// <summary>
        /// Everything inside the first delegate runs on the task; its progress callbacks feed the
        /// task's Progress and Description, and the last delegate reports failures.
        /// </summary>
        private void DownloadModel() {
            _taskService.StartNew($"Downloading {Name} files", "Downloading Model files from AI Training Service",
                task =>
                {
                    // Result blocks the task until the blob stream is ready; the download's
                    // progress messages are shown on the task while it runs.
                    using (var responseStream = new ZipArchive(_client.DownloadBlob(_modelBlob.Value, (message, progress) =>
                    {
                        task.Progress = progress;
                        task.Description = message;
                    }, task.CancellationToken).Result, ZipArchiveMode.Read))
                    {
                        // Entries of length zero, such as folder entries and empty files, are left
                        // out of both the files to write and the names offered to the user.
                        var downloadableItems = responseStream.Entries.Where(x => x.Length > 0).ToList();
                        var downloadableItemsNames = downloadableItems.Select(x => x.FullName).ToList();
                        // "Predictions" is not an archive entry; it stands for the whole
                        // evaluation archive and is handled after the model entries.
                        if (_evalBlob.HasValue)
                            downloadableItemsNames.Add("Predictions");

                        Wpf.Utils.DispatcherHelper.Invoke(() =>
                        {
                            var param = new DialogParameters();
                            param.Add("DownloadItemList", downloadableItemsNames);

                            // The dialog receives the full name list and, on OK, returns the
                            // user's selection under the same key.
                            _dialogService.ShowDialog("MiveLia/Modules/NatrixCloud/Dialogs/DownloadModelDialog", param, result =>
                            {
                                // The list is cleared first, so any result other than OK leaves it
                                // empty and the Count check below skips all writing and the
                                // completion message.
                                downloadableItemsNames.Clear();
                                if (result.Result == ButtonResult.OK)
                                {
                                    downloadableItemsNames = result.Parameters.GetValue<List<string>>("DownloadItemList");
                                }
                            });
                        });

                        if (downloadableItemsNames.Count > 0)
                        {
                            var folder = GetBrowsedDirectory();
                            // A cancelled or blank folder choice ends the task quietly, without
                            // the completion dialog.
                            if (string.IsNullOrWhiteSpace(folder)) return;
                            // Output goes into a subfolder named after the model, e.g. D:\exports
                            // with Name "Net1" gives D:\exports\Net1.
                            folder = System.IO.Path.Combine(folder, this.Name);
                            if (Directory.Exists(folder))
                            {
                                // Any answer other than Yes to the overwrite warning stops the
                                // task before a file is written; Result waits for the answer.
                                if (_dialogService.ShowWarningDialog($"You are about to overwrite contents in folder {folder}. Do you want to continue?", MessageBoxButton.YesNo).Result != ButtonResult.Yes)
                                    return;
                            }
                            Directory.CreateDirectory(folder);
                            foreach (var downloadItem in downloadableItems)
                            {
                                // Only entries whose full name is in the returned selection are
                                // written, and the "Predictions" pseudo-name never matches an
                                // entry.
                                if (downloadableItemsNames.Contains(downloadItem.FullName))
                                {
                                    var fileNameAndPathWithoutPrefix = Path.Combine(folder, downloadItem.FullName);
                                    // Entries whose resolved path would fall outside the target
                                    // folder are skipped.
                                    if (!IsInsideFolder(folder, fileNameAndPathWithoutPrefix))
                                        continue;
                                    // Nested entries such as "weights/best.bin" need their
                                    // subfolder created before the file is opened.
                                    var directoryPath = Path.GetDirectoryName(fileNameAndPathWithoutPrefix);
                                    if (!Directory.Exists(directoryPath))
                                        Directory.CreateDirectory(directoryPath);

                                    ExtractToFile(downloadItem, fileNameAndPathWithoutPrefix);
                                }
                            }
                            if (downloadableItemsNames.Contains("Predictions"))
                            {
                                // The evaluation archive is downloaded only after the model
                                // entries are written, reusing the same progress reporting.
                                using (var evalStream = new ZipArchive(_client.DownloadBlob(_evalBlob.Value, (message, progress) =>
                                {
                                    task.Progress = progress;
                                    task.Description = message;
                                }, task.CancellationToken).Result, System.IO.Compression.ZipArchiveMode.Read))
                                {
                                    var items = evalStream.Entries.Where(x => x.Length > 0).ToList();
                                    var itemsCount = items.Count;
                                    for (var i = 0; i < itemsCount; i++)
                                    {
                                        var item = items[i];
                                        // The text before the first slash is dropped, so the
                                        // archive's top folder is not repeated under Predictions.
                                        var firstSlash = item.FullName.IndexOf('/');
                                        using (var inputStream = item.Open())
                                        {
                                            task.Description = $"{item.Name} {i + 1} of {itemsCount}";
                                            // From here progress counts extracted files rather
                                            // than download bytes: the third of four items gives
                                            // 0.75.
                                            task.Progress = (i + 1) / (double)itemsCount;

                                            // "run1/preds/a.csv" has its first slash at index 4,
                                            // so it becomes folder\Predictions\preds\a.csv;
                                            // "a.csv" with no slash becomes
                                            // folder\Predictions\a.csv.
                                            var outName = firstSlash < 0 ?
                                                   folder + "\\Predictions\\" + item.FullName
                                                 : folder + "\\Predictions" + item.FullName.Substring(firstSlash).Replace('/', '\\');

                                            // Checked against the Predictions folder so a name
                                            // with ".." segments cannot write elsewhere.
                                            if (!IsInsideFolder(Path.Combine(folder, "Predictions"), outName))
                                                continue;

                                            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(outName));
                                            // File.Create truncates an existing file, so no length
                                            // reset is needed here unlike ExtractToFile.
                                            using (var outStream = System.IO.File.Create(outName))
                                            {
                                                inputStream.CopyTo(outStream);
                                            }
                                        }
                                    }
                                }
                            }
                            
                            // Reached only when the user selected at least one item and both write
                            // phases finished.
                            _dialogService.ShowInfoDialog($"Task 'Downloading {Name} files' completed. Files was successfully downloaded.");
                        }
                    }
                }, null, task =>
                {
                    // A cancelled task ends without an error dialog; any other failure shows its
                    // message.
                    if (task.CancellationToken.IsCancellationRequested)
                        return;
                    _dialogService.ShowErrorDialog($"Task '{task.Title}' failed. {task.Error?.Message}");
                });
        }

        /// <summary>
        /// Must be called after construction, since it loads data into the child view models made
        /// there.
        /// </summary>
        public void Update(CloudModel model, IReadOnlyList<string> symbols) {
            this.StartedUtc = model.StartedUtc;
            this.Status = model.Status;
            this.StatusMessage = model.StatusMessage;
            this.NumParameters = model.Parameters;
            // Guid.Empty is mapped to null so HasValue on ModelBlob and EvalBlob tells whether the
            // blob exists.
            this.ModelBlob = model.ModelBlob != Guid.Empty ? model.ModelBlob : null;
            this.EvalBlob = model.EvalBlob != Guid.Empty ? model.EvalBlob : null;

            // When Sets is null, the accuracies and child view models keep what an earlier Update
            // loaded.
            if (model.Sets != null) {
                CloudModelMetrics metrics;
                // A missing set zeroes its accuracy but leaves the previously loaded matrix in its
                // view model.
                if (model.Sets.TryGetValue("train_tf", out metrics)) {
                    TFTrain.LoadModel(UpdateCM(metrics, symbols));
                    TFTrainAccuracy = metrics.Accuracy;
                } else
                    TFTrainAccuracy = 0;

                if (model.Sets.TryGetValue("validation_tf", out metrics)) {
                    TFValidationAccuracy = metrics.Accuracy;
                    TFValidation.LoadModel(UpdateCM(metrics, symbols));
                } else
                    TFValidationAccuracy = 0;

                if (model.Sets.TryGetValue("test_tf", out metrics))
                {
                    TFTestAccuracy = metrics.Accuracy;
                    TFTest.LoadModel(UpdateCM(metrics, symbols));
                }
                else
                    TFTestAccuracy = 0;
                // Maps each regression set key to the LoadModel of the view model that shows it;
                // keys absent from Sets leave that view model unchanged.
                Dictionary<string, Action<RegressionEvaluation>> setToReMap = new Dictionary<string, Action<RegressionEvaluation>>()
                {
                    {"train_re", RETrain.LoadModel },
                    {"validation_re", REValidation.LoadModel },
                    {"test_re", RETest.LoadModel },
                };

                foreach(var key in setToReMap.Keys)
                {
                    if (model.Sets.TryGetValue(key, out metrics))
                    {
                        // The set key is passed as the evaluation's name, together with the
                        // regression scores and residual values from the metrics.
                        setToReMap[key](new RegressionEvaluation(key, metrics.RegressionEvals.RSquare,
                            metrics.RegressionEvals.MeanAbsoluteError, metrics.RegressionEvals.MeanSquareError,
                            metrics.RegressionEvals.RootMeanSquaredError, null, metrics.ResidualsMax,
                            metrics.ResidualsAvg));
                    }
                }
            }

            // Each series point uses its array index as x, e.g. [0.9, 0.7] gives (0, 0.9) and (1,
            // 0.7); a missing log or series yields null.
            this.AccuracyPlot = model.Log?.Accuracy?.Select((value, index) => new DataPoint(index, value)).ToList() ?? null;
            this.AccuracyPlotEval = model.Log?.ValidationAccuracy?.Select((value, index) => new DataPoint(index, value)).ToList() ?? null;
            this.LossPlot = model.Log?.Loss?.Select((value, index) => new DataPoint(index, value)).ToList() ?? null;
            this.LossPlotEval = model.Log?.ValidationLoss?.Select((value, index) => new DataPoint(index, value)).ToList() ?? null;
            this.BoxLossPlot = model.Log?.BoxLoss?.Select((value, index) => new DataPoint(index, value)).ToList() ?? null;
            this.ClsLossPlot = model.Log?.ClsLoss?.Select((value, index) => new DataPoint(index, value)).ToList() ?? null;
            this.DflLossPlot = model.Log?.DflLoss?.Select((value, index) => new DataPoint(index, value)).ToList() ?? null;
            // NaN values are excluded before taking the minimum. If a series is empty or contains
            // only NaN, the result is null. A null series gives
            // null.
            this.TrainBestLoss = model.Log?.Loss?.Where(x => !double.IsNaN(x))?.Select(x => (double?)x).Min() ?? null;
            this.ValidationBestLoss = model.Log?.ValidationLoss?.Where(x => !double.IsNaN(x))?.Select(x => (double?)x).Min() ?? null;
        }

        /// <summary>
        /// Turns a square score matrix into one session per cell. Index 0 on either axis is
        /// "(none)" and index i above zero is symbols[i - 1], so symbols needs at least Count - 1
        /// entries.
        /// </summary>
        private static ConfusionMatrix UpdateCM(CloudModelMetrics source, IReadOnlyList<string> symbols) {
            var sessions = new List<ConfusionSession>();

            // A null matrix gives zero sessions and so an empty confusion matrix.
            var ct = source.Matrix?.Count ?? 0;
            for (var j = 0; j < ct; ++j) {
                for (var k = 0; k < ct; ++k) {
                    var score = source.Matrix[j][k];

                    // Rows give the candidate class and columns the result class: with symbols [A,
                    // B], Matrix[2][1] is candidate B, result A.
                    var classCand = j == 0 ? "(none)" : symbols[j - 1];
                    var classRes = k == 0 ? "(none)" : symbols[k - 1];

                    // The result class comes before the candidate class in the argument order, the
                    // reverse of the loop nesting.
                    var session = new ConfusionSession(classRes, classCand, score, 0, 0, null, 0);
                    sessions.Add(session);
                }
            }

            return new ConfusionMatrix(sessions);
        }
    }
}

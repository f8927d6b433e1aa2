/*
 * Holds the editable settings of one compare test: an input file and an expected file, each with a
 * format and CSV flags, plus five tolerance limits that each have an enabled flag. LoadModel
 * copies an EdgeCompareTest into the bindable properties, and UpdateModel writes them back.
 * CreateCompareTest turns the current values into a CModelCompareTest. The two browse commands
 * open a file dialog filtered by the chosen format and store the picked file as a path relative to
 * the project file's folder. CheckFiles resolves those relative paths against the same folder to
 * flag missing files.
 */
using Drarelix.Natrix.Middleware.Templates.Edge;
using Brirotra.Natrix.Project;
using Brirotra.Natrix.Storage;
using Brirotra.Natrix.Storage.Drive;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Mvvm;
using System.IO;
using System.Windows;

namespace MiveLia.Modules.NatrixEdge.ViewModels
{
    internal partial class EdgeCompareTestViewModel : BindableBase
    {
        /// <summary>
        /// Used both for the open-file dialog and for the error shown when a picked file lies
        /// outside the workspace.
        /// </summary>
        readonly ISystemDialogService _dialogService;
        /// <summary>
        /// Supplies the storage and the project file path; every relative path kept here is
        /// relative to the folder that holds the project file.
        /// </summary>
        IProject _project;

        string _inputFile;
        string _expectedFile;
        bool _enabled;
        /// <summary>
        /// Set only by CheckFiles, which leaves both error flags false while the test is disabled.
        /// </summary>
        bool _inputFileError;
        bool _expectedFileError;
        /// <summary>
        /// Each limit value below is paired with an enabled flag; CreateCompareTest uses the value
        /// only when its flag is set and UseDefaultConfig is false.
        /// </summary>
        double _maxAbsoluteError;
        bool _maxAbsoluteErrorEnabled;
        double _maxRelativeError;
        bool _maxRelativeErrorEnabled;
        double _maxMeanError;
        bool _maxMeanErrorEnabled;
        double _maxArgmaxError;
        bool _maxArgmaxErrorEnabled;
        double _maxTimestampError;
        bool _maxTimestampErrorEnabled;
        /// <summary>
        /// When true, the five limit pairs are ignored and fixed default limits are used instead.
        /// </summary>
        bool _useDefaultConfig;

        TestFileFormat _inputFileFormat;
        bool _inputFileCsvHasHeader;
        bool _inputFileCsvHasTimestamps;
        bool _inputFileCsvHasDuration;

        TestFileFormat _expectedFileFormat;
        bool _expectedFileCsvHasHeader;
        bool _expectedFileCsvHasTimestamps;
        bool _expectedFileCsvHasDuration;

        public bool Enabled { get => _enabled; set => SetProperty(ref _enabled, value); }
        public string InputFile { get => _inputFile; set => SetProperty(ref _inputFile, value); }
        public System.Windows.Input.ICommand BrowseInputFileCommand { get; }
        public TestFileFormat InputFileFormat { get => _inputFileFormat; set => SetProperty(ref _inputFileFormat, value); }
        public bool InputFileCsvHasHeader { get => _inputFileCsvHasHeader; set => SetProperty(ref _inputFileCsvHasHeader, value); }
        public bool InputFileCsvHasTimestamps { get => _inputFileCsvHasTimestamps; set => SetProperty(ref _inputFileCsvHasTimestamps, value); }
        public bool InputFileCsvHasDuration { get => _inputFileCsvHasDuration; set => SetProperty(ref _inputFileCsvHasDuration, value); }
        public bool InputFileError
        {
            get => _inputFileError;
            set => SetProperty(ref _inputFileError, value);
        }
        public string ExpectedFile { get => _expectedFile; set => SetProperty(ref _expectedFile, value); }
        public System.Windows.Input.ICommand BrowseExpectedFileCommand { get; }
        public TestFileFormat ExpectedFileFormat { get => _expectedFileFormat; set => SetProperty(ref _expectedFileFormat, value); }
        public bool ExpectedFileCsvHasHeader { get => _expectedFileCsvHasHeader; set => SetProperty(ref _expectedFileCsvHasHeader, value); }
        public bool ExpectedFileCsvHasTimestamps { get => _expectedFileCsvHasTimestamps; set => SetProperty(ref _expectedFileCsvHasTimestamps, value); }
        public bool ExpectedFileCsvHasDuration { get => _expectedFileCsvHasDuration; set => SetProperty(ref _expectedFileCsvHasDuration, value); }
        public bool ExpectedFileError
        {
            get => _expectedFileError;
            set => SetProperty(ref _expectedFileError, value);
        }

        public double MaxAbsoluteError { get => _maxAbsoluteError; set => SetProperty(ref _maxAbsoluteError, value); }
        public bool MaxAbsoluteErrorEnabled { get => _maxAbsoluteErrorEnabled; set => SetProperty(ref _maxAbsoluteErrorEnabled, value); }
        public double MaxRelativeError { get => _maxRelativeError; set => SetProperty(ref _maxRelativeError, value); }
        public bool MaxRelativeErrorEnabled { get => _maxRelativeErrorEnabled; set => SetProperty(ref _maxRelativeErrorEnabled, value); }
        public double MaxTimestampError { get => _maxTimestampError; set => SetProperty(ref _maxTimestampError, value); }
        public bool MaxTimestampErrorEnabled { get => _maxTimestampErrorEnabled; set => SetProperty(ref _maxTimestampErrorEnabled, value); }
        public double MaxMeanError { get => _maxMeanError; set => SetProperty(ref _maxMeanError, value); }
        public bool MaxMeanErrorEnabled { get => _maxMeanErrorEnabled; set => SetProperty(ref _maxMeanErrorEnabled, value); }
        public double MaxArgmaxError { get => _maxArgmaxError; set => SetProperty(ref _maxArgmaxError, value); }
        public bool MaxArgmaxErrorEnabled { get => _maxArgmaxErrorEnabled; set => SetProperty(ref _maxArgmaxErrorEnabled, value); }
        public bool UseDefaultConfig { get => _useDefaultConfig; set => SetProperty(ref _useDefaultConfig, value); }

        void CheckFiles()
        {
            // A flag is true only when the test is enabled and the path does not resolve to an
            // existing non-directory item, so disabling the test clears both flags on the next
            // check.
            InputFileError = Enabled && !StorageExist(InputFile);
            ExpectedFileError = Enabled && !StorageExist(ExpectedFile);
        }

        /// <summary>
        /// Defaults are written to the fields rather than the properties, so no change
        /// notifications fire while the object is still being built.
        /// </summary>
        public EdgeCompareTestViewModel(ISystemDialogService dialogService, IProject project)
        {
            _dialogService = dialogService;
            _project = project;
           
            // define defaults
            _inputFileFormat = TestFileFormat.BrirotraDataFile;
            _expectedFileFormat = TestFileFormat.BrirotraDataFile;
            _useDefaultConfig = true;

            BrowseInputFileCommand = new DelegateCommand(BrowseInputFile);
            BrowseExpectedFileCommand = new DelegateCommand(BrowseExpectedFile);
        }

        /// <summary>
        /// The exact inverse of LoadModel; a new setting must be added to both methods, or it will
        /// not survive a save and reload.
        /// </summary>
        public void UpdateModel(EdgeCompareTest model)
        {
            model.Enabled = Enabled;
            // input
            model.InputTestFile = InputFile;
            model.InputTestFileFormat = InputFileFormat;
            model.InputTestFileCsvHasHeader = InputFileCsvHasHeader;
            model.InputTestFileCsvHasTimestamps = InputFileCsvHasTimestamps;
            model.InputTestFileCsvHasDuration = InputFileCsvHasDuration;
            //expected
            model.ExpectedTestFile = ExpectedFile;
            model.ExpectedTestFileFormat = ExpectedFileFormat;
            model.ExpectedTestFileCsvHasHeader = ExpectedFileCsvHasHeader;
            model.ExpectedTestFileCsvHasTimestamps = ExpectedFileCsvHasTimestamps;
            model.ExpectedTestFileCsvHasDuration = ExpectedFileCsvHasDuration;

            model.MaxAbsoluteError = MaxAbsoluteError;
            model.MaxAbsoluteErrorEnabled = MaxAbsoluteErrorEnabled;
            model.MaxRelativeError = MaxRelativeError;
            model.MaxRelativeErrorEnabled = MaxRelativeErrorEnabled;
            model.MaxMeanError = MaxMeanError;
            model.MaxMeanErrorEnabled = MaxMeanErrorEnabled;
            model.MaxArgmaxError = MaxArgmaxError;
            model.MaxArgmaxErrorEnabled = MaxArgmaxErrorEnabled;
            model.MaxTimestampError = MaxTimestampError;
            model.MaxTimestampErrorEnabled = MaxTimestampErrorEnabled;
            model.UseDefaultConfig = UseDefaultConfig;
        }

        /// <summary>
        /// Goes through the property setters, so each value that differs from the current one
        /// raises a change notification for the bound view. It does not call CheckFiles, so the
        /// error flags are not recomputed here.
        /// </summary>
        public void LoadModel(EdgeCompareTest model)
        {
            Enabled = model.Enabled;
            // input
            InputFile = model.InputTestFile;
            InputFileFormat = model.InputTestFileFormat;
            InputFileCsvHasHeader = model.InputTestFileCsvHasHeader;
            InputFileCsvHasTimestamps = model.InputTestFileCsvHasTimestamps;
            InputFileCsvHasDuration = model.InputTestFileCsvHasDuration;
            //expected
            ExpectedFile = model.ExpectedTestFile;
            ExpectedFileFormat = model.ExpectedTestFileFormat;
            ExpectedFileCsvHasHeader = model.ExpectedTestFileCsvHasHeader;
            ExpectedFileCsvHasTimestamps = model.ExpectedTestFileCsvHasTimestamps;
            ExpectedFileCsvHasDuration = model.ExpectedTestFileCsvHasDuration;

            MaxAbsoluteError = model.MaxAbsoluteError;
            MaxAbsoluteErrorEnabled = model.MaxAbsoluteErrorEnabled;
            MaxRelativeError = model.MaxRelativeError;
            MaxRelativeErrorEnabled = model.MaxRelativeErrorEnabled;
            MaxMeanError = model.MaxMeanError;
            MaxMeanErrorEnabled = model.MaxMeanErrorEnabled;
            MaxArgmaxError = model.MaxArgmaxError;
            MaxArgmaxErrorEnabled = model.MaxArgmaxErrorEnabled;
            MaxTimestampError = model.MaxTimestampError;
            MaxTimestampErrorEnabled = model.MaxTimestampErrorEnabled;
            UseDefaultConfig = model.UseDefaultConfig;
        }

        /// <summary>
        /// The test as the edge template writes it; files are relative to baseDirectory. With the
        /// default configuration the template's own limits apply, else each enabled limit.
        /// </summary>
        public CModelCompareTest CreateCompareTest(string baseDirectory)
        {
            // For example, with UseDefaultConfig true the absolute limit is 1e-5, argmax 0.0,
            // timestamp 1e-4, and mean and relative null, whatever was entered. With
            // UseDefaultConfig false, a disabled limit gives null and an enabled MaxAbsoluteError
            // of 0.01 gives 0.01.
            double? Limit(bool enabled, double value, double? standard) => UseDefaultConfig ? standard : enabled ? value : null;
            // The relative paths are passed unchanged first, then again joined to baseDirectory.
            // For example, "C:\out" with "tests\in.data" gives "C:\out\tests\in.data", while a
            // rooted path is returned as is by Path.Combine. Both file paths must be non-null
            // here, since Path.Combine throws on null.
            return new CModelCompareTest(InputFile, ExpectedFile, Path.Combine(baseDirectory, InputFile), InputFileFormat, InputFileCsvHasHeader, InputFileCsvHasTimestamps, InputFileCsvHasDuration,
                Path.Combine(baseDirectory, ExpectedFile), ExpectedFileFormat, ExpectedFileCsvHasHeader, ExpectedFileCsvHasTimestamps, ExpectedFileCsvHasDuration,
                Limit(MaxAbsoluteErrorEnabled, MaxAbsoluteError, 1e-5), Limit(MaxArgmaxErrorEnabled, MaxArgmaxError, 0.0), Limit(MaxMeanErrorEnabled, MaxMeanError, null),
                Limit(MaxRelativeErrorEnabled, MaxRelativeError, null), Limit(MaxTimestampErrorEnabled, MaxTimestampError, 1e-4));
        }

        /// <summary>
        /// Returns null when the dialog is cancelled or the file is outside the workspace storage;
        /// otherwise it returns the path relative to the project file's folder.
        /// </summary>
        string BrowseFile(string filter)
        {
            var projectItem = _project.Storage.GetInfo(Path.GetDirectoryName(_project.FilePath));

            // The dialog starts in the project folder only when that storage item is file-system
            // backed; otherwise the initial directory passed is null.
            string initialDirectory = (projectItem as FileStorageItem)?.FileSystemPath;
            var file = _dialogService.ShowOpenFileBrowserDialog(filter, initialDirectory);

            if (file is null)
            {
                return null;
            }

            // Maps the chosen local file back to a storage item; null means the file is not
            // reachable through the project's storage.
            IStorageItem item = _project.Storage.GetInfoLocal(file);

            if (item is null)
            {
                _dialogService.ShowErrorDialog("You can only select files from within the open workspace!");
                return null;
            }

            // Made relative to the same folder that StorageExist resolves against, so the stored
            // value round-trips. For example, a project file in ws/proj and a pick of
            // ws/proj/tests/a.wav yields tests/a.wav.
            return Brirotra.Io.PathEx.GetRelativePath(Path.GetDirectoryName(_project.FilePath), item.Path);
        }

        void BrowseExpectedFile()
        {
            string expectedFile;

            // The dialog filter follows the currently selected format, so the format should be
            // chosen before browsing; an enum value outside the three handled ones throws.
            switch (ExpectedFileFormat)
            {
                case TestFileFormat.BrirotraDataFile:
                    expectedFile = BrowseFile("Brirotra Data file (*.data)|*.data|All Files (*.*)|*.*");
                    break;
                case TestFileFormat.WaveFile:
                    expectedFile = BrowseFile("Wave file (*.wav)|*.wav|All Files (*.*)|*.*");
                    break;
                case TestFileFormat.CsvFile:
                    expectedFile = BrowseFile("CSV file (*.csv)|*.csv|All Files (*.*)|*.*");
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
            // A null result from a cancel or a rejected file keeps the previous path instead of
            // clearing it.
            if(expectedFile != null)
            {
                ExpectedFile = expectedFile;
            }
        }

        void BrowseInputFile()
        {
            string inputFile;

            // Same format-to-filter mapping as for the expected file; the two switches must be
            // kept in step.
            switch (InputFileFormat)
            {
                case TestFileFormat.BrirotraDataFile:
                    inputFile = BrowseFile("Brirotra Data file (*.data)|*.data|All Files (*.*)|*.*");
                    break;
                case TestFileFormat.WaveFile:
                    inputFile = BrowseFile("Wave file (*.wav)|*.wav|All Files (*.*)|*.*");
                    break;
                case TestFileFormat.CsvFile:
                    inputFile = BrowseFile("CSV file (*.csv)|*.csv|All Files (*.*)|*.*");
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
            // Keeps the old input path when nothing usable was picked.
            if (inputFile != null)
            {
                InputFile = inputFile;
            }

        }

        /// <summary>
        /// Joins the project folder's storage path and the relative path with "/" and normalizes
        /// the result before looking it up. It returns true only for an existing item that is not a
        /// directory.
        /// </summary>
        bool StorageExist(string relativePath)
        {
            var projectFolder = _project.Storage.GetInfo(Path.GetDirectoryName(_project.FilePath)).Path;
            var absolutePath = Brirotra.Io.PathEx.Normalize(projectFolder + "/" + relativePath);
            var item = _project.Storage.GetInfo(absolutePath);

            return item is not null && !item.IsDirectory;
        }
    }
}

/*
 * Runs a three-step conversion dialog. First the user picks source and destination directories,
 * then data, label and video file patterns, then, for CSV-like data, columns and a time mode.
 * NextStep dispatches on CurrentStep to a per-step completion method. That method checks the
 * inputs and reports problems through the system dialog service; only when the checks pass does it
 * advance CurrentStep or run the work. The work goes to DataConversionService calls: a pattern
 * guess after step one, a plain copy or a column scan after step two, and the full conversion
 * after step three. Success closes the dialog with OK and then reports how many sessions were
 * handled; cancel closes it with Cancel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Ioc;
using MiveLia.Modules.DataConversion.Services;
using Prism.Mvvm;
using System.Windows.Input;

namespace MiveLia.Modules.DataConversion.ViewModels.Dialogs;

/// <summary>
/// Implements the convert data dialog view model.
/// </summary>
internal class ConvertDataViewModel : BindableBase, IDialogAware 
{
    private readonly ISystemDialogService _dialogService;
    private readonly ITaskService _taskService;

    private ConvertStep _currentStep;
    private string _nextButtonLabel;
    private string _sourceDirectory;
    private string _destinationDirectory;
    private string _sourceDirectoryWarning;
    private string _destinationDirectoryWarning;
    private string _dataFilePattern;
    private string _labelFilePattern;
    private string _videoFilePattern;
    private TimeMode _timeMode;
    private string _timestampColumn;
    private TimeUnit _timestampUnit;
    private string _durationColumn;
    private TimeUnit _durationUnit;
    private string _frequency;
    private string _labelColumn;
    private IDialogResult? _closeIsRequested = null;

    public ConvertDataViewModel(
        ISystemDialogService dialogService,
        ITaskService taskService
    )
    {
        _dialogService = dialogService;
        _taskService = taskService;
        _nextButtonLabel = "Next";
        _sourceDirectory = string.Empty;
        _destinationDirectory = string.Empty;
        _sourceDirectoryWarning = null;
        _destinationDirectoryWarning = null;
        _dataFilePattern = string.Empty;
        _labelFilePattern = string.Empty;
        _videoFilePattern = string.Empty;
        // "None" marks an unchosen column and is turned into null when ConvertFiles is called; the
        // frequency text starts at "100".
        _timestampColumn = "None";
        _durationColumn = "None";
        _frequency = "100";
        _labelColumn = "None";

        // The dialog starts at directory selection, with timing read from columns until the user
        // switches to a fixed frequency.
        CurrentStep = ConvertStep.SelectDirectories;       
        TimeMode = TimeMode.TimeColumns;

        BrowseSourceDirectoryCommand = new DelegateCommand(BrowseSourceDirectory);
        BrowseDestinationDirectoryCommand = new DelegateCommand(BrowseDestinationDirectory);
        NextStepCommand = new DelegateCommand(NextStep);
        PreviousStepCommand = new DelegateCommand(PreviousStep);
        CancelDialogCommand = new DelegateCommand(OnCancelDialog);
    }

    public ConvertStep CurrentStep
    {
        get => _currentStep;
        set
        {
            SetProperty(ref _currentStep, value);
            // NextButtonLabel is computed from CurrentStep, so bindings must be told it changed
            // whenever the step does.
            RaisePropertyChanged(nameof(NextButtonLabel));
        }
    }

    /// <summary>
    /// Decided by the pattern's ending alone, ignoring case: "*.CSV" or "run_*.data" count as
    /// CSV-like, "*.mp4" does not. This choice splits step two into a plain copy or a column
    /// selection.
    /// </summary>
    public bool IsDataFilePatternCsvFile
    {
        get => DataFilePattern.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) ||
            DataFilePattern.EndsWith(".data", StringComparison.OrdinalIgnoreCase) ||
            DataFilePattern.EndsWith(".label", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Only at the file pattern step does the label depend on the pattern, because a non-CSV
    /// pattern makes that step the last one: "*.csv" shows Next, "*.bin" shows Convert.
    /// </summary>
    public string NextButtonLabel => CurrentStep switch
    {
        ConvertStep.SelectDirectories => "Next",
        ConvertStep.SelectFilePattern => IsDataFilePatternCsvFile ? "Next" : "Convert",
        ConvertStep.SelectCsvColumns => "Convert",
        _ => throw new NotImplementedException(),
    };

    /// <summary>
    /// Lists every TimeUnit value, as the choices for the timestamp and duration units.
    /// </summary>
    public static Array TimeUnits => Enum.GetValues(typeof(TimeUnit));

    public string SourceDirectory
    {
        get => _sourceDirectory;
        set
        {
            SetProperty(ref _sourceDirectory, value);
            // Destination validation is rerun here as well, because one of its checks compares the
            // destination against the source.
            ValidateSourceDirectory();
            ValidateDestinationDirectory();
        }
    }

    public string DestinationDirectory
    {
        get => _destinationDirectory;
        set
        {
            SetProperty(ref _destinationDirectory, value);
            ValidateDestinationDirectory();
        }
    }

    public string SourceDirectoryWarning
    {
        get { return _sourceDirectoryWarning; }
        set { SetProperty(ref _sourceDirectoryWarning, value); }
    }

    public string DestinationDirectoryWarning
    {
        get { return _destinationDirectoryWarning; }
        set { SetProperty(ref _destinationDirectoryWarning, value); }
    }

    public ICommand BrowseSourceDirectoryCommand { get; }
    public ICommand BrowseDestinationDirectoryCommand { get; }
    public string DataFilePattern {
        get => _dataFilePattern;
        set {
            SetProperty(ref _dataFilePattern, value);
            // Editing the pattern can switch the button between Next and Convert, so the computed
            // label is re-announced.
            RaisePropertyChanged(nameof(NextButtonLabel));
        }
    }
    public string LabelFilePattern {
        get => _labelFilePattern;
        set => SetProperty(ref _labelFilePattern, value);
    }
    public string VideoFilePattern {
        get => _videoFilePattern;
        set => SetProperty(ref _videoFilePattern, value);
    }
    public TimeMode TimeMode {
        get => _timeMode;
        set => SetProperty(ref _timeMode, value);
    }
    public string TimestampColumn {
        get => _timestampColumn;
        set => SetProperty(ref _timestampColumn, value);
    }
    public TimeUnit TimestampUnit {
        get => _timestampUnit;
        set => SetProperty(ref _timestampUnit, value);
    }
    public string DurationColumn {
        get => _durationColumn;
        set => SetProperty(ref _durationColumn, value);
    }
    public TimeUnit DurationUnit {
        get => _durationUnit;
        set => SetProperty(ref _durationUnit, value);
    }
    public string Frequency {
        get => _frequency;
        set => SetProperty(ref _frequency, value);
    }
    public string LabelColumn {
        get => _labelColumn;
        set => SetProperty(ref _labelColumn, value);
    }

    /// <summary>
    /// Rebuilt from the scanned CSV headers each time step two completes; the IsSelected flags the
    /// user sets pick which columns are converted.
    /// </summary>
    public ObservableCollection<CsvColumn> CsvColumnNames { get; } = new ObservableCollection<CsvColumn>();

    public ICommand NextStepCommand { get; }
    public ICommand PreviousStepCommand { get; }
    public ICommand CancelDialogCommand { get; }

    #region Command handlers

    private void BrowseSourceDirectory() {
        // The current path seeds the browser. A null return leaves the path unchanged, and
        // assigning through the property runs validation.
        var directory = _dialogService.ShowOpenDirectoryBrowserDialog(_sourceDirectory, "Select source directory");
        if (directory != null)
            SourceDirectory = directory;
    }

    private void BrowseDestinationDirectory() {
        var directory = _dialogService.ShowOpenDirectoryBrowserDialog(_destinationDirectory, "Select destination directory");
        if (directory != null)
            DestinationDirectory = directory;
    }

    /// <summary>
    /// Gives a live warning for the source field. An empty path gets no warning, so an untouched
    /// field is only rejected when Next is pressed.
    /// </summary>
    private void ValidateSourceDirectory() {
        if (_sourceDirectory == "") {
            SourceDirectoryWarning = null;
        }
        else if (!Directory.Exists(_sourceDirectory)) {
            SourceDirectoryWarning = "The source directory does not exist.";
        }
        else {
            SourceDirectoryWarning = null;
        }
    }

    /// <summary>
    /// The checks run in order and only the first failing one sets the warning. Paths are compared
    /// by plain string equality. A non-empty destination only warns; CompleteSelectDirectoriesStep
    /// does not block on it.
    /// </summary>
    private void ValidateDestinationDirectory() {
        if (_destinationDirectory == "") {
            DestinationDirectoryWarning = null;
        }
        else if (!Directory.Exists(_destinationDirectory)) {
            DestinationDirectoryWarning = "The destination directory does not exist.";
        }
        else if (_sourceDirectory == _destinationDirectory) {
            DestinationDirectoryWarning = "The source and destination directories cannot be the same.";
        }
        else if (Directory.EnumerateFileSystemEntries(_destinationDirectory).Any()) {
            DestinationDirectoryWarning = "The destination directory is not empty - contents will be overwritten.";
        }
        else {
            DestinationDirectoryWarning = null;
        }
    }

    /// <summary>
    /// Each completion method decides for itself whether to advance; on a validation error it
    /// returns and leaves CurrentStep unchanged.
    /// </summary>
    private void NextStep() {
        switch (CurrentStep) {
        case ConvertStep.SelectDirectories:
            CompleteSelectDirectoriesStep();
            break;

        case ConvertStep.SelectFilePattern:
            CompleteSelectFilePatternStep();
            break;

        case ConvertStep.SelectCsvColumns:
            CompleteSelectCsvColumnsStep();
            break;

        default:
            throw new NotImplementedException();
        }
    }

    private void PreviousStep() {
        // Steps back by subtracting one from the enum value. Earlier inputs are kept, so the user
        // can revise them and press Next again.
        CurrentStep = (ConvertStep)((int)(CurrentStep - 1));
    }

    private void CompleteSelectDirectoriesStep() {
        // These checks block advancing, unlike the live warnings, and run in this order: both
        // paths filled, paths differ, then each folder exists.
        if (_sourceDirectory == "" || _destinationDirectory == "") {
            _dialogService.ShowErrorDialog("Please fill out both source and destination folders.");
            return;
        }
        if (_sourceDirectory == _destinationDirectory) {
            _dialogService.ShowErrorDialog("The source and destination folders cannot be the same.");
            return;
        }
        if (!Directory.Exists(_sourceDirectory)) {
            _dialogService.ShowErrorDialog("The source folder does not exist.");
            return;
        }
        if (!Directory.Exists(_destinationDirectory)) {
            _dialogService.ShowErrorDialog("The destination folder does not exist.");
            return;
        }
        // A failed guess is not fatal: the patterns are cleared and the dialog still advances, so
        // the user can type them by hand.
        try {
            DataConversionService.GuessDirectoryPatterns(
                _sourceDirectory, 
                out string dataFilePattern, 
                out string labelFilePattern, 
                out string videoFilePattern);
            DataFilePattern = dataFilePattern;
            LabelFilePattern = labelFilePattern;
            VideoFilePattern = videoFilePattern;
        } catch (Exception ex) {
            _dialogService.ShowErrorDialog("Failed to guess file patterns in the source folder - please fill out manually. (" + ex.Message + ")");
            DataFilePattern = "";
            LabelFilePattern = "";
            VideoFilePattern = "";
        }
        CurrentStep = ConvertStep.SelectFilePattern;
    }

    private void CompleteSelectFilePatternStep() {
        if (_dataFilePattern == "") {
            _dialogService.ShowErrorDialog("Please fill out the data file pattern.");
            return;
        }

        // Non-CSV data needs no column choice, so this step finishes the job by copying the files
        // that match the three patterns.
        if (!IsDataFilePatternCsvFile) {
            // Simple copy without CSV transformation
            int count;
            try {
                count = DataConversionService.CopyFiles(
                    _sourceDirectory,
                    _destinationDirectory,
                    DataFilePattern,
                    LabelFilePattern,
                    VideoFilePattern
                );
            } catch (Exception ex) {
                _dialogService.ShowErrorDialog("Failed to copy files: " + ex.Message);
                return;
            }
            // The dialog is closed with OK before the message is shown; the count returned by
            // CopyFiles is reported as sessions.
            RaiseRequestClose(new DialogResult(ButtonResult.OK));
            _dialogService.ShowInfoDialog($"Copied {count} sessions into {_destinationDirectory}.");
            return;
        }

        // Obtain CSV columns
        IList<string> columns;
        // A scan failure keeps the user on this step so the data file pattern can be corrected.
        try {
            columns = DataConversionService.ObtainCsvColumns(_sourceDirectory, DataFilePattern);
        } catch (Exception ex) {
            _dialogService.ShowErrorDialog("Failed to scan for columns in the data files - please check the data file pattern. (" + ex.Message + ")");
            return;
        }

        // Clearing first drops the columns and selections from an earlier pass, so going Back and
        // then Next again starts with nothing selected.
        CsvColumnNames.Clear();
        foreach (string name in columns) {
            CsvColumnNames.Add(new CsvColumn { Name = name, IsSelected = false });
        }
        CurrentStep = ConvertStep.SelectCsvColumns;
    }

    private void CompleteSelectCsvColumnsStep() {

        // Frequency is checked only in fixed frequency mode; in column mode its text is ignored.
        if (TimeMode == TimeMode.FixedFrequency) {
            if (!double.TryParse(Frequency, out double frequency)) {
                _dialogService.ShowErrorDialog("The frequency must be a positive number.");
                return;
            }
            if (frequency <= 0.0) {
                _dialogService.ShowErrorDialog("The frequency must be greater than zero.");
                return;
            }
        }

        // Labels come from one source only: either a label file pattern or a label column, where
        // "None" means no column.
        if (LabelFilePattern != "" && LabelColumn != "None") {
            _dialogService.ShowErrorDialog("Please specify either label file pattern or label column, not both.");
            return;
        }

        // The names keep the order of CsvColumnNames, which is the order ObtainCsvColumns returned
        // them in.
        var selectedDataColumns = CsvColumnNames.Where(c => c.IsSelected).Select(c => c.Name).ToArray();
        if (selectedDataColumns.Length == 0) {
            _dialogService.ShowErrorDialog("Please select at least one data column.");
            return;
        }

        int count;
        try {
            // Arguments for the unused mode become null. In fixed frequency mode with Frequency
            // "100", both time columns are null and 100.0 is passed. In column mode the frequency
            // is null and a duration of "None" becomes null. double.Parse is reached only after
            // the TryParse check above has succeeded.
            count = DataConversionService.ConvertFiles(
                _sourceDirectory,
                _destinationDirectory,
                DataFilePattern,
                LabelFilePattern,
                VideoFilePattern,
                TimeMode == TimeMode.TimeColumns ? TimestampColumn : null,
                TimestampUnit,
                TimeMode == TimeMode.TimeColumns && DurationColumn != "None" ? DurationColumn : null,
                DurationUnit,
                TimeMode == TimeMode.FixedFrequency ? double.Parse(Frequency) : null,
                LabelColumn != "None" ? LabelColumn : null,
                selectedDataColumns
            );
        } catch (Exception ex) {
            _dialogService.ShowErrorDialog("Failed to convert files: " + ex.Message);
            return;
        }
        // As with copying, OK closes the dialog before the count of converted sessions is shown.
        RaiseRequestClose(new DialogResult(ButtonResult.OK));
        _dialogService.ShowInfoDialog($"Converted {count} sessions into {_destinationDirectory}.");
    }

    private void OnCancelDialog() {
        RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
    }

    #endregion

    #region IDialogAware

    private void RaiseRequestClose(IDialogResult dialogResult) {
        // The result is recorded before the close listener is invoked.
        _closeIsRequested = dialogResult;
        RequestClose.Invoke(dialogResult);
    }

    public string Title => string.Empty;
    public DialogCloseListener RequestClose { get; }
    /// <summary>
    /// Closing is never vetoed, whichever step the dialog is on.
    /// </summary>
    public bool CanCloseDialog() => true;
    public void OnDialogClosed() { }

    public void OnDialogOpened(IDialogParameters parameters)
    {
        // The initial directories go through the property setters, so both warnings are computed
        // as soon as the dialog opens.
        SourceDirectory = parameters.GetValue<string>("SourceDirectory");
        DestinationDirectory = parameters.GetValue<string>("DestinationDirectory");
    }

    #endregion
}

/*
 * View model for a dialog that builds a label track from a prediction track. When the dialog opens
 * it lists candidate source tracks and sets defaults. On accept it validates the input and reads
 * the source CSV. For each row it picks the highest-scoring column, turns rows into labels
 * (optionally merging equal neighbours), writes them to a .label file and adds that file as a new
 * track to the timeline.
 */
using Brirotra;
using Brirotra.Logger;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Context;
using MiveLia.Track.Io;
using MiveLia.Track.Repositories;
using Prism.Dialogs;
using System.IO;
using System.Windows;

namespace MiveLia.Modules.LabelTrack.ViewModels.Dialogs;

internal class NewPredictionsLabelTrackDialogViewModel : CreateNewTrackViewModelBase
{
    private readonly ISystemDialogService _systemDialogService;

    /// <summary>
    /// Filled in DialogOpened with the tracks that can generate labels and are not .wav files.
    /// </summary>
    private List<ITrackViewModel> _availableDataTracks;

    private ITrackViewModel _sourceTrack;
    public List<ITrackViewModel> AvailableDataTracks
    {
        get { return _availableDataTracks; }
        private set { SetProperty(ref _availableDataTracks, value); }
    }
    public ITrackViewModel SourceTrack
    {
        get { return _sourceTrack; }
        set
        {
            // Only an actual change of selection overwrites Name, proposing the source name plus
            // "_label".
            if (SetProperty(ref _sourceTrack, value))
            {
                Name = value.Name + "_label";
            }
        }
    }

    private double _threshold;
    public double Threshold
    {
        get { return _threshold; }
        set { SetProperty(ref _threshold, value); }
    }

    private ConfidenceDisplays _selectedDisplay;
    public ConfidenceDisplays SelectedDisplay
    {
        get { return _selectedDisplay; }
        set { SetProperty(ref _selectedDisplay, value); }
    }

    private bool _mergedLabel;
    public bool MergedLabel
    {
        get { return _mergedLabel; }
        set { SetProperty(ref _mergedLabel, value); }
    }

    private CreationMethods _creationMethod;
    public CreationMethods CreationMethod
    {
        get { return _creationMethod; }
        set { SetProperty(ref _creationMethod, value); }
    }
    private bool _isInputOffsetLabels;
    private string _name;



    public NewPredictionsLabelTrackDialogViewModel(ISystemDialogService systemDialogService)
            : base(systemDialogService)
    {
        _systemDialogService = systemDialogService;
    }

    /// <summary>
    /// The existing-file check runs before the empty-name check. ErrorMessage is cleared only when
    /// both pass.
    /// </summary>
    protected override void PreviewPayload()
    {
        var fullPath = ResolveFullPath(PayloadFile);
        if (fullPath != null && File.Exists(fullPath))
        {
            ErrorMessage = "File already exists";
            return;
        }
        if (string.IsNullOrWhiteSpace(PayloadFile))
        {
            ErrorMessage = "File name is required";
            return;
        }
        ErrorMessage = null;
    }

    /// <summary>
    /// The checks run in order. The first one that fails shows an error and returns, leaving the
    /// dialog open.
    /// </summary>
    protected override void OnAcceptDialog()
    {
        if (SourceTrack == null)
        {
            _systemDialogService.ShowErrorDialog("Source track required. Please select a source track and try again.");
            return;
        }

        if (Timeline.Tracks.Select(y => y.Name).ToList().Contains(Name))
        {
            _systemDialogService.ShowErrorDialog("Track names must be unique. Please supply a unique name and try again.");
            return;
        }

        if (Timeline.Tracks.Count <= 0)
        {
            _systemDialogService.ShowErrorDialog("There is no track in current session file. Please use a prediction session to genarate labels.");
            return;
        }

        if (string.IsNullOrWhiteSpace(PayloadFile))
        {
            _systemDialogService.ShowErrorDialog("File name required. Please provide a file name and try again");
            return;
        }

        // Accepts any extension that contains ".label", ignoring case.
        if (!(Path.GetExtension(PayloadFile)?.Contains(".label", StringComparison.OrdinalIgnoreCase) ?? false))
        {
            _systemDialogService.ShowErrorDialog("The provided file name needs to have extension: .label");
            return;
        }

        // Threshold is on a 0–1 scale, matching the rounded scores compared in ApplyArgMax.
        if (Threshold > 1 || Threshold < 0)
        {
            _systemDialogService.ShowErrorDialog("Invalid threshold. Threshold has to be a value between 100 and 0.");
            return;
        }

        switch (CreationMethod)
        {
            case CreationMethods.ArgMax:
                {
                    // Writes the label file first, then registers it as a "labelcsv" track with a
                    // single-element shape. A scan failure is shown to the user, but the dialog
                    // still closes with OK.
                    var fp = ResolveFullPath(PayloadFile);
                    ApplyArgMaxAndCreateLabels(fp);

                    var t = Timeline.AddNewTrack(Name, PayloadFile, "labelcsv", default, new Shape(new[] { 1 }));
                    try
                    {
                        t.ScanPayload();
                    }
                    catch (Exception ex) { _systemDialogService.ShowErrorDialog(ex.Message); }

                    RaiseRequestClose(new DialogResult(ButtonResult.OK));
                }
                break;
            default:
                _systemDialogService.ShowErrorDialog($"There are no other methods implemented");
                break;
        }
    }
    protected override bool CanAccept()
    {
        return true;
    }

    /// <summary>
    /// Reads the source track's CSV, with a duration column when its type is
    /// TimestampBeginDuration. It drops the leading time column names so the remaining names line
    /// up with each row's value array, then builds labels and writes them to filepath.
    /// </summary>
    private void ApplyArgMaxAndCreateLabels(string filepath)
    {
        var modelLabels = new List<ILabel>();
        var labelTrack = ResolveFullPath(SourceTrack.FileName);

        var type = SourceTrack.TimeCodedType;
        DataCsvFormatOptions options = new DataCsvFormatOptions
        {
            HasDurationColumn = type == TimeCodedType.TimestampBeginDuration
        };

        var labelTrackData = CsvDataFile.Read(labelTrack, options, out string[] columnsNames);
        var columns = columnsNames.Skip(type == TimeCodedType.TimestampBeginDuration ? 2 : 1).ToList();

        // When the read yields no data, no labels are built and no file is written.
        if (labelTrackData == null)
        {
            return;
        }

        // Set false after a row that produces no label, so labels on either side of a gap are
        // never merged.
        bool merge = true;
        // The last row never becomes a label itself. It only supplies the end time of the row
        // before it, since each duration is the next row's Begin minus this row's Begin.
        for (int i = 0; i < labelTrackData.Count - 1; i++)
        {
            var c = ApplyArgMax(labelTrackData[i].Value);
            // A row produces no label both when its score is below the threshold (−1) and when
            // column 0 scores highest.
            if (c > 0)
            {
                var start = labelTrackData[i].Begin;
                var duration = labelTrackData[i + 1].Begin - start;
                var confidence = labelTrackData[i].Value[c];
                var model = new LabelModel(columns[c], start, duration, confidence, "");

                // Example: three rows one second apart, all "walk", with confidences 0.9, 0.95 and
                // 0.92, merge into one 3 s label. Min keeps 0.9 and Max keeps 0.95. Average is a
                // running pairwise mean, (0.9+0.95)/2 = 0.925 and then (0.925+0.92)/2 = 0.9225,
                // which weights later rows more.
                if (MergedLabel && modelLabels.Count > 0 && modelLabels[^1].Text == model.Text && merge)
                {
                    var preModel = (LabelModel)modelLabels[^1];
                    preModel.Duration += duration;
                    switch (SelectedDisplay)
                    {
                        case ConfidenceDisplays.Max:
                            if (preModel.Confidence < confidence)
                            {
                                preModel.Confidence = confidence;
                            }
                            break;
                        case ConfidenceDisplays.Min:
                            if (preModel.Confidence > confidence)
                            {
                                preModel.Confidence = confidence;
                            }
                            break;
                        case ConfidenceDisplays.Average:
                            preModel.Confidence += confidence;
                            preModel.Confidence /= 2;
                            break;
                        default:
                            break;
                    }
                    modelLabels.RemoveAt(modelLabels.Count - 1);
                    modelLabels.Add(preModel);
                }
                else
                {
                    modelLabels.Add(model);
                }
                merge = true;
            }
            else
            {
                merge = false;
            }
        }

        CreateLabels(modelLabels, filepath);
    }
    /// <summary>
    /// File.Create overwrites an existing file. Errors are logged and shown, not rethrown, so
    /// OnAcceptDialog still goes on to add the track.
    /// </summary>
    private void CreateLabels(List<ILabel> labels, string filepath)
    {
        try
        {

            using var file = File.Create(filepath);
            CsvLabelFile.Write(file, labels);
        }
        catch (Exception e)
        {
            AppLog.WriteInfo("Label Create", e.Message);
            _systemDialogService.ShowErrorDialog($"Label couldn't be created. Error message {e.Message}");
            return;
        }
    }

    /// <summary>
    /// Tuple Max compares by value and then by index, so ties go to the highest index. An empty
    /// array makes Max throw. The score is rounded to two decimals before the threshold test, so
    /// 0.896 counts as 0.9.
    /// </summary>
    private int ApplyArgMax(float[] values)
    {
        var (max, idx) = values.Select((n, i) => (n, i)).Max();
        if (Math.Round(max, 2) >= Threshold)
        {
            return idx;
        }
        return -1;
    }

    public override string PayloadFileExtension => ".label";

    public override string PayloadFileFilter { get; }

    /// <summary>
    /// Expects the timeline under the key "Timeline". It preselects the first candidate, which also
    /// sets Name, or leaves the source null when there is none. The defaults are threshold 0.9,
    /// minimum confidence and merging on.
    /// </summary>
    protected override void DialogOpened(IDialogParameters parameters)
    {
        Timeline = parameters.GetValue<ITimelineViewModel>("Timeline");

        AvailableDataTracks = Timeline.Tracks.Where(x => x.CanGenerateLabelTrack && Path.GetExtension(x.FileName)?.ToLower() != ".wav").ToList();
        SourceTrack = AvailableDataTracks.FirstOrDefault();

        Threshold = 0.9;
        SelectedDisplay = ConfidenceDisplays.Min;
        MergedLabel = true;

    }
}

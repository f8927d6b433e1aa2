/*
 * Gathers a session name, a target folder and per-track save choices for a timeline, checks them,
 * and returns them in the dialog result. OnDialogOpened seeds every field from the parameters and
 * from the timeline's tracks, so it must run before Accept, which reads TrackOptions. Accept runs
 * all three checks, and each one writes its messages into the shared per-property error map.
 * HasErrors is true while any property still has an entry. Only with no errors does the dialog
 * close with OK and the parameters SelectedTracks, SessionName and SessionLocation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace MiveLia.Modules.Timeline.ViewModels.Dialogs;

[Obfuscation(Exclude = true)]
internal class SaveInMemoryTimelineViewModel : BindableBase, IDialogAware, INotifyDataErrorInfo
{
    private readonly ISystemDialogService _dialogService;
    private readonly ISolutionExplorerService _solutionExplorer;

    private TimelineViewModel _timeline;
    private string _saveLocation;
    private string _sessionName;
    /// <summary>
    /// Maps a property name to its messages; a key is removed once its list is emptied, which
    /// HasErrors relies on.
    /// </summary>
    private Dictionary<string, List<string>> _errors;

    public string SaveLocation { get => _saveLocation; set => SetProperty(ref _saveLocation, value); }
    public string SessionName { get => _sessionName; set => SetProperty(ref _sessionName, value); }
    public List<TrackOption> TrackOptions { get; set; }
    public ICommand BrowseLocationCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand AcceptCommand { get; }

    public SaveInMemoryTimelineViewModel(ISystemDialogService dialogService, ISolutionExplorerService solutionExplorer)
    {
        _dialogService = dialogService;
        _solutionExplorer = solutionExplorer;
        _errors = new Dictionary<string, List<string>>();
        BrowseLocationCommand = new DelegateCommand(BrowseLocation);
        CancelCommand = new DelegateCommand(Cancel);
        AcceptCommand = new DelegateCommand(Accept);
    }

    private void Accept()
    {
        if (!Validate())
        {
            return;
        }

        var selectedTracks = TrackOptions.Where(x => x.Save).ToList();
        foreach (var item in selectedTracks)
        {
            if (item.Track is IDataTrackViewModel { } csvTrack && !csvTrack.ContainsNanOrEmptyDataPoints())
            {
                _dialogService.ShowErrorDialog($"'{item.Track.Name}' track contains Nan or empty values. Please check your configuration!");
                return;
            }
        }

        RaiseRequestClose(new DialogResult(ButtonResult.OK) { Parameters = new DialogParameters { { "SelectedTracks", selectedTracks }, { "SessionName", SessionName }, { "SessionLocation", SaveLocation } } });
    }

    private void Cancel()
    {
        RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
    }

    protected virtual void RaiseRequestClose(IDialogResult dialogResult)
    {
        RequestClose.Invoke(dialogResult);
    }

    private void BrowseLocation()
    {
        var dialog = _dialogService.ShowOpenDirectoryBrowserDialog(SaveLocation);
        // A null path means nothing was chosen, so the current location is kept.
        if (dialog == null)
        {
            return;
        }

        SaveLocation = dialog;
    }

    #region IDialogAware Members

    public string Title => "Save New Session";

    public DialogCloseListener RequestClose { get; }

    public bool CanCloseDialog()
    {
        return true;
    }

    public void OnDialogClosed()
    {
    }

    public void OnDialogOpened(IDialogParameters parameters)
    {
        _timeline = parameters.GetValue<TimelineViewModel>("Timeline");

        var projectDirectory = parameters.GetValue<string>("ProjectDirectory");
        var fileName = parameters.GetValue<string>("FileName");

        var now = DateTime.Now;
        // A FileName with a folder part is split: "D:\logs\run1" gives SessionName "run1" and
        // SaveLocation "D:\logs". A null or bare name takes the else branch.
        if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
        {
            SessionName = Path.GetFileName(fileName);
            SaveLocation = Path.GetDirectoryName(fileName);
        }
        else
        {
            // Time-stamped default such as "Session-yyyy-MM-dd--14-05-09", saved under the project
            // directory when one is given, else under the workspace directory.
            SessionName = $"Session-{now:yyyy-MM-dd}--{now:HH}-{now:mm}-{now:ss}";
            SaveLocation = string.IsNullOrWhiteSpace(projectDirectory) ? _solutionExplorer.WorkspaceDirectory : projectDirectory;
        }

        // Preview-only tracks are left out. Every other track starts ticked for saving, and one
        // without a file name gets its name with spaces turned to hyphens, so "Left Arm" becomes
        // "Left-Arm".
        TrackOptions = _timeline.Tracks.Where(x => !x.IsPreviewOnly).Select(x =>
        {
            var save = true;
            var trackName = x.Name;
            var trackFileName = string.IsNullOrWhiteSpace(x.FileName) ? x.Name.Replace(" ", "-") ?? "" : Path.GetFileNameWithoutExtension(x.FileName);
            var trackType = GetFileTypeFromTrackType(x);
            return new TrackOption(save, trackName, trackFileName, trackType, x);
        }).ToList();
        // TrackOptions has a plain setter with no change notification, so the binding is told
        // here.
        RaisePropertyChanged(nameof(TrackOptions));
    }

    private string GetFileTypeFromTrackType(ITrackViewModel track)
    {
        // Cases are tried in order, so an audio frequency track is labelled audio, and a frequency
        // track that is not audio falls through to "Data Track". The labels must match the ones
        // TrackOption switches on, or its constructor throws.
        return track switch
        {
            ILabelTrack => "Label Track",
            IFrequencyTrackViewModel f when f.IsAudio() => "Audio Track",
            IVideoTrackTrackViewModel => "Video Track",
            _ => "Data Track"
        };
    }

    #endregion

    #region INotifyDataErrorInfo Members

    private bool Validate()
    {
        // All three checks run even after one fails, so every field's errors are refreshed at
        // once.
        ValidateSaveLocation(SaveLocation);
        ValidateSessionName(SessionName);
        ValidateTrackOptions(TrackOptions);
        return !HasErrors;
    }

    private void ValidateTrackOptions(List<TrackOption> trackOptions)
    {
        RemoveAllErrors(nameof(TrackOptions));
        var selectedTrackOptions = trackOptions.Where(x => x.Save).ToList();

        // A set collapses duplicate names: two ticked options that both give "run.data" leave one
        // entry for two options, which is rejected.
        var fileNames = selectedTrackOptions.Select(x => x.FileNameWithExtension).ToHashSet();
        if (fileNames.Count() != selectedTrackOptions.Count)
        {
            // The empty message only marks the property as failing so that HasErrors turns true;
            // the reason is shown in the popup instead.
            AddError(nameof(TrackOptions), string.Empty);
            _dialogService.ShowErrorDialog("Some tracks selected for save have the same filename. Rename them and try again.");
            return;
        }

        // Clashes with files already in the folder are checked only when the names are unique
        // among themselves and the folder exists.
        if (!string.IsNullOrEmpty(SaveLocation) && Directory.Exists(SaveLocation))
        {
            var files = new DirectoryInfo(SaveLocation).EnumerateFiles().Select(x => x.Name).ToHashSet();
            var existingFiles = fileNames.Where(x => files.Contains(x)).ToList();
            if (existingFiles.Any())
            {
                AddError(nameof(TrackOptions), string.Empty);
                var existing = string.Join(", ", existingFiles);
                _dialogService.ShowErrorDialog($"Files {existing} already exist in the selected location. Rename them and try again.");
            }
        }
    }

    private void ValidateSessionName(string sessionName)
    {
        RemoveAllErrors(nameof(SessionName));
        // Fails only when a folder named after the session already exists inside an existing save
        // location.
        if (!string.IsNullOrEmpty(SaveLocation) && Directory.Exists(SaveLocation) && Directory.Exists(Path.Combine(SaveLocation, sessionName)))
        {
            AddError(nameof(SessionName), "A session with this name already exists in the selected location.");
        }
    }

    private void ValidateSaveLocation(string saveLocation)
    {
        RemoveAllErrors(nameof(SaveLocation));
        // An empty location and a missing directory give different messages; one replaces the
        // other because earlier errors for the property were cleared first.
        if (string.IsNullOrEmpty(SaveLocation))
        {
            AddError(nameof(SaveLocation), "Location cannot be empty.");
        }
        else if (!Directory.Exists(saveLocation))
        {
            AddError(nameof(SaveLocation), "Directory does not exist.");
        }
    }

    public void AddError(string propertyName, string error, bool isWarning = false)
    {
        if (!_errors.ContainsKey(propertyName))
        {
            _errors[propertyName] = new List<string>();
        }

        // A message already listed is not added again and raises no event. Errors go to the front
        // of the list and warnings to the end, so errors are read first.
        if (!_errors[propertyName].Contains(error))
        {
            if (isWarning)
            {
                _errors[propertyName].Add(error);
            }
            else
            {
                _errors[propertyName].Insert(0, error);
            }
            RaiseErrorsChanged(propertyName);
        }
    }


    public void RemoveError(string propertyName, string error)
    {
        if (_errors.ContainsKey(propertyName) && _errors[propertyName].Contains(error))
        {
            _errors[propertyName].Remove(error);
            // Dropping the emptied key keeps HasErrors, which counts keys, accurate.
            if (_errors[propertyName].Count == 0)
            {
                _errors.Remove(propertyName);
            }
            RaiseErrorsChanged(propertyName);
        }
    }

    private void RemoveAllErrors(string propertyName)
    {
        if (_errors.ContainsKey(propertyName))
        {
            _errors[propertyName].Clear();
            _errors.Remove(propertyName);
            RaiseErrorsChanged(propertyName);
        }
    }

    public IEnumerable GetErrors(string propertyName)
    {
        // Null or empty names, which ask for errors of the whole object, get null, as do
        // properties without errors.
        if (string.IsNullOrEmpty(propertyName) || !_errors.ContainsKey(propertyName))
        {
            return null;
        }
        return _errors[propertyName];
    }

    public void RaiseErrorsChanged(string propertyName)
    {
        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }

    public bool HasErrors => _errors.Count > 0;
    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    #endregion
}

/*
 * Shows an imsession file as an editable timeline document. LoadFile builds a TimelineViewModel
 * from the session file and assigns it to Timeline. When the MonitorExternalImsessionFileChanges
 * setting is on, it also watches the file on disk, and each change restarts a one-second
 * DispatcherTimer whose tick reloads the file. Saving takes one of two paths: a virtual timeline
 * goes through a dialog that writes a new session folder and opens it as another document, while a
 * file-backed timeline yields a save action per modified track payload plus one for the session
 * file. IsModified follows the timeline's MetaModified and PayloadModified flags through a
 * PropertyChanged subscription.
 */
#region using

using Brirotra;
using MiveLia.Modules.Analytics.Api;
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Events;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Modules.Timeline.Properties;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Context;
using MiveLia.Track.Repositories;
using MiveLia.Track.Utility;
using MiveLia.Wpf.UndoRedo;
using MiveLia.Wpf.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MiveLia.Modules.Timeline.ViewModels.Dialogs;
using MiveLia.Shell.Api.Helpers;
using MiveLia.Modules.SolutionExplorer.Api;
using Prism.Common;
using Prism.Dialogs;
using System.Windows;
using System.Windows.Threading;

#endregion

namespace MiveLia.Modules.Timeline.ViewModels.Documents
{
  internal class ImsessionDocumentViewModel : DocumentBase, IFileDocument, ITimelineDocument, ITaggedDocument, IUndoRedoDocument
  {
    #region members

    private readonly ISystemDialogService _dialogService;
    private readonly IEventReportingService _eventReportingService;
    private readonly IDocumentService _documentService;
    private readonly IPreferencesService _preferencesService;
    /// <summary>
    /// Debounce timer for external edits. Each Changed event stops and restarts it, so a burst of
    /// writes produces one tick one second after the last write.
    /// </summary>
    private readonly DispatcherTimer _reloadTimer;

    private bool _isModified;
    private ITimelineViewModel _timeline;
    private FileSystemWatcher _fileSystemWatcher;
    /// <summary>
    /// When true, the next reload tick is swallowed and the flag is cleared.
    /// </summary>
    private bool _suppressAutoLoadOnce;
    private string _projectDirectory;
    /// <summary>
    /// Set when the watched session file is deleted. It forces GetTimelineSaveActions to include
    /// the session file so the file can be written back, and CommitInternal clears it.
    /// </summary>
    private bool _timelineIsDeleted;

    #endregion

    #region constructor

    public ImsessionDocumentViewModel(ISystemDialogService dialogService, IEventReportingService eventReportingService, IDocumentService documentService, IPreferencesService preferencesService)
    {
      Icon = Images.FromResource("IconsVS/DebugTemplate.png");

      _reloadTimer = new()
      {
        Interval = TimeSpan.FromSeconds(1),
      };
      _reloadTimer.Tick += ReloadTimerTick;

      _dialogService = dialogService;
      _eventReportingService = eventReportingService;
      _documentService = documentService;
      _preferencesService = preferencesService;
    }

    /// <summary>
    /// The tick stops its own timer first, so a reload happens only once per burst of changes. The
    /// reload goes through LoadFile, which replaces Timeline with a freshly built view model.
    /// </summary>
    private void ReloadTimerTick(object sender, EventArgs e)
    {
      // Prevent the timer from starting a second time.
      ((DispatcherTimer)sender).Stop();

      if (_suppressAutoLoadOnce)
      {
        _suppressAutoLoadOnce = false;
        return;
      }

      // If settings won't allow automatic reloading, skip it.
      if (!MiveLia.Modules.Timeline.Properties.Settings.Default.MonitorExternalImsessionFileChanges)
      {
        return;
      }

      // A reload that throws, for example LoadFile rejecting image sessions or failing to read the
      // file, is shown as an error dialog instead of escaping the timer tick.
      try
      {
        // If reloading would cause us to lose unsaved changes, prompt the user to verify.
        if (IsModified)
        {
          var result = _dialogService.ShowQuestionDialog(
            $"The file has unsaved changes inside this editor and has been changed externally.\nDo you want to reload it and lose the changes made in the source editor?\n\n{FileName}",
            MessageBoxButton.OKCancel,
            "_Yes",
            "_No",
            "_Reload session",
            "_Cancel",
            "Do this for all items",
            false,
            null,
            "Reload"
          );

          // Cancel, or a null dialog result, keeps the edited timeline. The external change is
          // then ignored until another Changed event restarts the timer.
          if (result?.Result == Prism.Dialogs.ButtonResult.OK)
          {
            SilentUpdate();
            // This is cleared by hand because the new timeline is attached without raising
            // MetaModified or PayloadModified, so SetIsModified would leave the old true value.
            IsModified = false;
          }
        }
        else
        {
          SilentUpdate();
        }
      }
      catch (Exception ex)
      {
        _dialogService.ShowErrorDialog(ex.Message,
          MessageBoxButton.OK,
          "_Yes",
          "_No",
          "_OK",
          "_Cancel",
          "Do this for all items",
          false
        );
      }
    }

    private void StartFileWatcher(string path)
    {
      var folder = Path.GetDirectoryName(path);
      var filename = Path.GetFileName(path);

      if (path == _fileSystemWatcher?.Path)
      {
        // No changes needed - the solution explorer refreshes files frequently.
        return;
      }

      // Remove the previous filewatcher, if any.
      if (_fileSystemWatcher != null)
      {
        _fileSystemWatcher.Renamed -= FileSystemWatcherRenamed;
        _fileSystemWatcher.Deleted -= FileSystemWatcherDeleted;
        _fileSystemWatcher.Changed -= FileSystemWatcherChanged;
        _fileSystemWatcher.Dispose();
        _fileSystemWatcher = null;
      }

      // The filter limits events to entries with this file name. Because IncludeSubdirectories is
      // true, same-named files in subfolders also match. LastWrite drives Changed events, and
      // FileName covers renames and deletes.
      _fileSystemWatcher = new FileSystemWatcher
      {
        Path = folder,
        Filter = filename,
        EnableRaisingEvents = true,
        NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName |
                 NotifyFilters.LastWrite,
        IncludeSubdirectories = true,
      };

      // Set up event handlers.
      _fileSystemWatcher.Renamed += FileSystemWatcherRenamed;
      _fileSystemWatcher.Deleted += FileSystemWatcherDeleted;
      _fileSystemWatcher.Changed += FileSystemWatcherChanged;
    }

    /// <summary>
    /// This can run on a watcher thread, not the UI thread. Restarting the timer pushes the reload
    /// back to one second after the latest write.
    /// </summary>
    private void FileSystemWatcherChanged(object sender, FileSystemEventArgs e)
    {
      _reloadTimer?.Stop();
      _reloadTimer?.Start();
    }

    private void SilentUpdate()
    {
      LoadFile(FileName);
    }

    /// <summary>
    /// A deleted file marks the document dirty, so the user is offered a save that recreates the
    /// session file from memory.
    /// </summary>
    private void FileSystemWatcherDeleted(object sender, FileSystemEventArgs e)
    {
      _timelineIsDeleted = true;
      DispatcherHelper.Invoke(() => IsModified = true);
    }

    /// <summary>
    /// Follows the file to its new name. It updates FileName, Title and Description, and retargets
    /// the same watcher, so later writes to the renamed file still trigger reloads.
    /// </summary>
    private void FileSystemWatcherRenamed(object sender, RenamedEventArgs e)
    {
      DispatcherHelper.Invoke(() =>
      {
        FileName = e.FullPath;
        Title = Path.GetFileName(FileName);
        Description = e.FullPath;

        var fileSystemWatcher = (FileSystemWatcher)sender;
        fileSystemWatcher.Path = Path.GetDirectoryName(FileName);
        fileSystemWatcher.Filter = Path.GetFileName(FileName);
      });
    }

    #endregion

    /// <summary>
    /// Disposed is raised with a null sender before base disposal. The timeline handler is detached
    /// before the timeline is disposed, so property changes during its teardown cannot touch
    /// IsModified.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      Disposed?.Invoke(null, EventArgs.Empty);
      base.Dispose(disposing);

      if (disposing)
      {
        if (_timeline != null)
        {
          _timeline.PropertyChanged -= SetIsModified;
        }
        Timeline?.Dispose();

        if (_fileSystemWatcher != null)
        {
          _fileSystemWatcher.Renamed -= FileSystemWatcherRenamed;
          _fileSystemWatcher.Deleted -= FileSystemWatcherDeleted;
          _fileSystemWatcher.Changed -= FileSystemWatcherChanged;
          _fileSystemWatcher.Dispose();
          _fileSystemWatcher = null;
        }

        if (_reloadTimer != null)
        {
          // Stopping and unhooking the timer keeps a pending tick from reloading into a disposed
          // document.
          _reloadTimer.Stop();
          _reloadTimer.Tick -= ReloadTimerTick;
        }
      }
    }

    #region API

    public string SaveDescription => "Document changes";

    /// <summary>
    /// Starts every action from GetSaveActions together and completes when all of them have
    /// finished.
    /// </summary>
    public async Task SaveAsync()
    {
      await Task.WhenAll(GetSaveActions().Select(saveAction => saveAction?.SaveAsync()));
    }

    /// <summary>
    /// A virtual timeline has no session file yet, so its only action is the dialog-driven
    /// SaveVirtualTimeline. Otherwise the lazily evaluated track and session actions are returned.
    /// </summary>
    public IEnumerable<ISaveAction> GetSaveActions()
    {
      // If the timeline is virtual, save directly to file.
      if (Timeline.IsVirtual)
      {
        return new ISaveAction[] { new SaveAction(FileName, null, SaveVirtualTimeline) };
      }

      // Otherwise, save the timeline normally.
      return GetTimelineSaveActions();
    }

    /// <summary>
    /// Writes the selected tracks of an in-memory timeline into a new session and opens it. For
    /// example, SessionLocation "base" and SessionName "run1" give the folder base/run1 and the
    /// file base/run1/run1.imsession. Cancelling the dialog returns a completed task and changes
    /// nothing.
    /// </summary>
    private Task SaveVirtualTimeline()
    {
      // Stop the timeline in case it is currently recording.
      Timeline.Stop();

      var parameters = ShowSaveInMemoryTimelineDialog();

      if (parameters == null)
      {
        return Task.CompletedTask;
      }

      var selectedTracks = parameters.GetValue<List<TrackOption>>("SelectedTracks");
      var sessionName = parameters.GetValue<string>("SessionName");
      var sessionDirectory = Path.Combine(parameters.GetValue<string>("SessionLocation"), sessionName);

      if (!Path.Exists(sessionDirectory))
      {
        Directory.CreateDirectory(sessionDirectory);
      }

      var sessionFile = Path.Combine(sessionDirectory, $"{sessionName}.imsession");

      // The new session is written through its own context, and each selected track writes its
      // payload into it below.
      var context = new SessionFileContext(sessionFile) {WriteLegacy = true};

      var timeline = new MiveLia.Track.Entity.TimelineEntity
      {
        Name = sessionName,
      };

      var timelineRepository = new TimelineRepository(timeline, context);

      foreach (var selectedTrack in selectedTracks)
      {
        // Tracks that are not data tracks get a default Shape for their entity.
        var shape = selectedTrack.Track is IDataTrackViewModel dataTrackViewModel
          ? dataTrackViewModel.Shape
          : new Shape();
        var track = timelineRepository.CreateTrackEntity(selectedTrack.TrackName, selectedTrack.FileNameWithExtension, selectedTrack.PayloadStreamFormat, selectedTrack.Track.TimeCodedType, shape);
        timeline.Tracks.Add(track);

        // Only "audiowav" payloads take the wave encoding chosen in the dialog.
        if (selectedTrack.PayloadStreamFormat == "audiowav")
        {
          selectedTrack.Track.CreatePayload(track, context, selectedTrack.WaveFormatEncoding);
        }
        else
        {
          selectedTrack.Track.CreatePayload(track, context);
        }

        // Clearing both flags stops the in-memory tracks from still reporting unsaved data after
        // they have been written.
        selectedTrack.Track.MetaModified = false;
        selectedTrack.Track.PayloadModified = false;
      }

      timelineRepository.Save(sessionFile);

      // A separate document is loaded from the saved file, so the result opens as a normal
      // file-backed timeline.
      var imsessionDocumentViewModel =
        new ImsessionDocumentViewModel(_dialogService, _eventReportingService, _documentService,
          _preferencesService);
      imsessionDocumentViewModel.LoadFile(sessionFile);
      imsessionDocumentViewModel.IsOpen = true;

      _documentService.Documents.Add(imsessionDocumentViewModel);

      IsModified = false;
      // If the media cannot record, the in-memory document is replaced by the saved one: the new
      // document is activated, and this one is removed and disposed. Otherwise both stay open.
      if (Timeline.MediaSupportsRecording == false)
      {
        imsessionDocumentViewModel.IsActive = true;
        _documentService.Documents.Remove(this);
        Timeline.Dispose();
        Dispose();
      }

      return Task.CompletedTask;
    }

    /// <summary>
    /// Deferred iterator, so the track flags are read only when the caller enumerates. For example,
    /// FileName "dir\a.imsession" and SaveDescription "audio.wav" give "dir/audio.wav" after the
    /// slash normalisation.
    /// </summary>
    private IEnumerable<ISaveAction> GetTimelineSaveActions()
    {
      // Enumerate the tracks and find the ones that need to be updated.
      foreach (var track in Timeline.Tracks)
      {
        if (track.PayloadModified)
        {
          var relativeFileName = Path.GetDirectoryName(FileName) + "/" + track.SaveDescription;
          relativeFileName = relativeFileName.Replace('\\', '/').Replace("//", "/");
          yield return new SaveAction(relativeFileName, null, () => Task.Run(track.SavePayload));
        }
      }

      // Save the session file itself if it has changed.
      if (Timeline?.MetaModified == true || _timelineIsDeleted)
      {
        yield return new SaveAction(FileName, null, () => Task.Run(CommitInternal));
      }
    }

    /// <summary>
    /// Returns the dialog's output parameters, or null unless the dialog closed with OK. The local
    /// is read after ShowDialog returns, so it only holds a value if the callback has run by then.
    /// </summary>
    private IDialogParameters ShowSaveInMemoryTimelineDialog()
    {
      IDialogParameters resultParameters = null;

      var dialogParameters = new DialogParameters()
      {
        {"Timeline", Timeline},
        {"FileName", FileName},
        {"ProjectDirectory", _projectDirectory}
      };

      _dialogService.ShowDialog(
          "MiveLia/Modules/Timeline/Dialogs/SaveInMemoryTimelineDialog",
          dialogParameters,
          result =>
          {
            if (result.Result != ButtonResult.OK)
            {
              return;
            }

            resultParameters = result.Parameters;
          }
      );

      return resultParameters;
    }

    public bool IsModified
    {
      get { return _isModified; }
      set { SetProperty(ref _isModified, value); }
    }

    /// <summary>
    /// Moves the SetIsModified subscription from the old timeline to the new one, so it is never
    /// attached twice. UndoRedoContext is raised too because it is derived from Timeline.
    /// </summary>
    public ITimelineViewModel Timeline
    {
      get => _timeline;
      set
      {
        if (_timeline != null && _timeline != value)
        {
          _timeline.PropertyChanged -= SetIsModified;
        }

        if (SetProperty(ref _timeline, value, () => 
          { 
            RaisePropertyChanged(nameof(UndoRedoContext));
          }) &&
          _timeline != null)
        {
          _timeline.PropertyChanged += SetIsModified;
        }
      }
    }

    /// <summary>
    /// Occurs when the document has been disposed
    /// </summary>
    public event EventHandler Disposed;

    public object Tag { get; set; }

    public IUndoRedoContext UndoRedoContext => Timeline?.UndoRedoContext;

    /// <summary>
    /// Returns the absolute path of the currently displayed file.
    /// </summary>
    string IFileDocument.FileName { get => base.FileName; set => base.FileName = value; }

    /// <summary>
    /// The timer is stopped and Changed is detached while the session file is written. Without
    /// this, the editor's own write would look like an external change and trigger a reload.
    /// </summary>
    private void CommitInternal()
    {
      // Suspend reloading while the session file is being written by this editor.
      _reloadTimer.Stop();
      if (_fileSystemWatcher != null)
      {
        _fileSystemWatcher.Changed -= FileSystemWatcherChanged;
      }
      _timeline.Commit(FileName);
      if (_fileSystemWatcher != null)
      {
        _fileSystemWatcher.Changed += FileSystemWatcherChanged;
      }

      // Clearing every track's flags after the commit lets SetIsModified and
      // GetTimelineSaveActions treat the data on disk as current.
      foreach (var track in _timeline.Tracks)
      {
        track.MetaModified = false;
        track.PayloadModified = false;
      }

      _timelineIsDeleted = false;
      IsModified = false;
    }

    /// <summary>
    /// The order matters here. The path is made absolute first so the watcher, FileName and
    /// DirectoryPath all agree. DirectoryPath is set before LoadTracks so track files are found
    /// next to the session file. Timeline is assigned last so its handlers attach to the fully
    /// loaded view model.
    /// </summary>
    public void LoadFile(string filePath, params object[] args)
    {
      filePath = Path.GetFullPath(filePath);
      var absoluteDirectory = Path.GetDirectoryName(filePath);

      if (MiveLia.Modules.Timeline.Properties.Settings.Default.MonitorExternalImsessionFileChanges)
      {
        StartFileWatcher(filePath);
      }

      var context = new SessionFileContext(filePath) {WriteLegacy = true};

      // Only the first timeline in the file is used, and First throws if the file holds none.
      var timelineEntity = context.GetTimelines().First();

      // Sessions containing "imagejpg", "imagepng" or "labelxml" tracks are refused with an
      // exception.
      if (timelineEntity.Tracks.Any(x => x.PayloadStreamFormat is "imagejpg" or "imagepng" or "labelxml"))
      {
        throw new InvalidOperationException("Currently image sessions can only be opened from the \"Data\" tab of a project.");
      }

      var repository = new TimelineRepository(timelineEntity, context);

      var timeline = new TimelineViewModel(repository, _dialogService, _preferencesService);
      timeline.DirectoryPath = absoluteDirectory;

      timeline.LoadTracks();
      Timeline = timeline;

      Title = Path.GetFileName(filePath);
      FileName = filePath;
      Description = filePath;

      if (args.OfType<ImsessionDocumentLoadArgs>().FirstOrDefault() is { } loadArgs)
      {
        if (loadArgs.StartTime != TimeSpan.Zero)
        {
          var viewport = Timeline.Viewport;
          viewport = viewport with { Begin = loadArgs.StartTime };
          Timeline.Viewport = viewport;
        }

        if (loadArgs.PredefinedLabels != null)
        {
          // Labels are numbered by their position in the argument list, starting at 0.
          Timeline.PredefinedLabels.AddRange(loadArgs.PredefinedLabels.Select((x, i) => new TimelinePredefinedLabel(x, i)));
        }
      }

      ReportEvent();
    }

    /// <summary>
    /// Recomputes IsModified only when one of the two dirty flags changes. For example, if
    /// MetaModified becomes false while PayloadModified is still true, IsModified stays true.
    /// </summary>
    private void SetIsModified(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case nameof(ITimelineViewModel.MetaModified):
        case nameof(ITimelineViewModel.PayloadModified):
          IsModified = _timeline.MetaModified || _timeline.PayloadModified;
          break;
      }
    }

    /// <summary>
    /// Failures in event reporting are swallowed so they cannot stop a session from opening.
    /// </summary>
    private void ReportEvent()
    {
      try
      {
        _eventReportingService.ReportEvent(new SessionOpenedEvent(new SessionOpenedEventArgs()));
      }
      catch
      {
        // ignore
      }
    }

    /// <summary>
    /// Applies arguments passed again to an already open document. ProjectDirectory is kept for the
    /// save dialog. Missing or null labels clear the predefined label list.
    /// </summary>
    public override void UpdateArgs(params object[] args)
    {
      var loadArgs = args.OfType<ImsessionDocumentLoadArgs>().FirstOrDefault();
      if (loadArgs != null)
      {
        _projectDirectory = loadArgs.ProjectDirectory;

        if (loadArgs.StartTime != TimeSpan.Zero)
        {
          var viewport = Timeline.Viewport;
          viewport = viewport with { Begin = loadArgs.StartTime };
          Timeline.Viewport = viewport;
        }

        // Refresh predefined labels.
        var labels = loadArgs.PredefinedLabels;
        if (labels != null)
        {
          // Only names not already present are added, and Except also drops duplicates within the
          // incoming list. For example, existing [a, b] and incoming [b, c, c] add only c, with
          // index 0.
          var extraLabels = labels.Except(Timeline.PredefinedLabels.Select(x => x.Name));
          Timeline.PredefinedLabels.AddRange(extraLabels.Select((x, i) => new TimelinePredefinedLabel(x, i)));

          // A live labeling track is added only when the timeline does not have one yet.
          if (Timeline.IsVirtual && Timeline.PredefinedLabels.Any() && !Timeline.Tracks.Contains(Timeline.LiveLabelingTrack))
          {
            // Add a track for live labeling.
            var liveLabelingTrack = (IEditableLabelTrack)Timeline.AddNewTrack("Live Labeling", string.Empty, "labelcsv", Track.Context.TimeCodedType.TimestampBeginDuration, new Shape(1));
            // Storing the track makes the Contains check above true on later calls, so only one
            // live labeling track is created.
            Timeline.LiveLabelingTrack = liveLabelingTrack;
          }
        }
        else
        {
          while (Timeline.PredefinedLabels.Any())
          {
            Timeline.PredefinedLabels.RemoveAt(0);
          }
        }
      }
      else if (Timeline.PredefinedLabels != null)
      {
        while (Timeline.PredefinedLabels.Any())
        {
          Timeline.PredefinedLabels.RemoveAt(0);
        }
      }
    }

    #endregion

    /// <summary>
    /// Exposes the base IsReadOnly through the ISaveableDocument interface.
    /// </summary>
    bool ISaveableDocument.IsReadOnly => base.IsReadOnly;
  }
}

/*
 * Watches one track's payload file and reports external changes through RemoteStreamChanged.
 * Update resolves the track's file name against the session file's folder and recreates the
 * FileSystemWatcher when that path changes, so it has to be called before any events arrive.
 * Renames and deletes are reported at once. Writes instead restart a five-second one-shot timer,
 * so a burst of writes yields one Modified event, raised from the timer's callback.
 */
using System;
using System.IO;
using System.Timers;
using Brirotra.Io;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Track.Context;

namespace MiveLia.Modules.Timeline.ViewModels.Documents;

public class PayloadStreamChangedEventArgs : EventArgs
{
  public RemotePayloadChangeType ChangeType { get; }
  public string StreamName { get; }

  public PayloadStreamChangedEventArgs(RemotePayloadChangeType changeType, string streamName = null)
  {
    ChangeType = changeType;
    StreamName = streamName;
  }
}

public class PayloadFileMonitor : IDisposable
{
  public event EventHandler<PayloadStreamChangedEventArgs> RemoteStreamChanged;

  SessionFileContext _context;
  ITrackViewModel _track;
  FileSystemWatcher _fileSystemWatcher;
  /// <summary>
  /// One-shot timer, because AutoReset is false: it fires once, five seconds after the most recent
  /// restart.
  /// </summary>
  readonly System.Timers.Timer _throttle;

  public PayloadFileMonitor(SessionFileContext context, ITrackViewModel track)
  {
    _context = context;
    _track = track;

    _throttle = new System.Timers.Timer(TimeSpan.FromSeconds(5));
    _throttle.AutoReset = false;
    _throttle.Elapsed += throttleElapsed;
  }

  private void throttleElapsed(object sender, System.Timers.ElapsedEventArgs e)
  {
    // The sender passed on is the timer, not the watcher, and StreamName is left null.
    RemoteStreamChanged?.Invoke(sender, new(RemotePayloadChangeType.Modified));
  }

  ~PayloadFileMonitor() => Dispose(false);

  public void Update()
  {
    // For example, a session file at dir/s.imsession and a track FileName of "sub/a.wav" resolve
    // to the full path of dir/sub/a.wav.
    var path = Path.GetFullPath(Path.GetDirectoryName(_context.FilePath) + "/" + _track.FileName);
    var folder = Path.GetDirectoryName(path);
    var filename = Path.GetFileName(path);

    // An unchanged folder and file name keeps the existing watcher, so repeated Update calls cost
    // nothing.
    if (folder == _fileSystemWatcher?.Path && filename == _fileSystemWatcher?.Filter)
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

    _fileSystemWatcher = new FileSystemWatcher
    {
      Path = folder,
      Filter = filename,
      EnableRaisingEvents = true,
      NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName |
                     NotifyFilters.LastWrite,
      IncludeSubdirectories = false,
    };

    // Set up event handlers.
    _fileSystemWatcher.Renamed += FileSystemWatcherRenamed;
    _fileSystemWatcher.Deleted += FileSystemWatcherDeleted;
    _fileSystemWatcher.Changed += FileSystemWatcherChanged;
  }

  /// <summary>
  /// Reports the new location relative to the session file's folder, and retargets the same watcher
  /// so later writes to the moved file are still seen.
  /// </summary>
  void FileSystemWatcherRenamed(object sender, RenamedEventArgs e)
  {
    var directory = Path.GetDirectoryName(_context.FilePath);
    var relativePath = PathEx.GetRelativePath(directory, e.FullPath);
    var fileSystemWatcher = (FileSystemWatcher)sender;
    fileSystemWatcher.Path = Path.GetDirectoryName(e.FullPath);
    fileSystemWatcher.Filter = Path.GetFileName(e.FullPath);
    RemoteStreamChanged?.Invoke(sender, new (RemotePayloadChangeType.Moved, relativePath));
  }

  void FileSystemWatcherDeleted(object sender, FileSystemEventArgs e)
  {
    RemoteStreamChanged?.Invoke(sender, new (RemotePayloadChangeType.Deleted));
  }

  void FileSystemWatcherChanged(object sender, FileSystemEventArgs e)
  {
    _throttle.Stop();
    _throttle.Start();
  }

  private void ReleaseUnmanagedResources() { }

  /// <summary>
  /// On the finalizer path, with disposing false, the watcher and timer are left alone because they
  /// may already have been finalized.
  /// </summary>
  private void Dispose(bool disposing)
  {
    ReleaseUnmanagedResources();
    if (disposing)
    {
      _fileSystemWatcher?.Dispose();
      _throttle?.Dispose();
    }
  }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }
}

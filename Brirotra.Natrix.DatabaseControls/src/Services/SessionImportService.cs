/*
 * Builds the session selection rows for an import or a merge, then carries out the import.
 * ScanDirectory and MergeScanDirectory each turn session files into rows under a folder row, with
 * one cell per local track taken from each file's single timeline. ScanMetadata builds a new
 * Session that reflects the current state of its payload files. DoImport walks the rows and copies
 * each checked cell's payload file from the parent row's folder into the folder of the row's
 * session file. It then rewrites that session file's timeline, so a parent row's path must be the
 * folder the payload files are read from.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Brirotra.Io;
using Brirotra.Natrix.Storage;
using Brirotra.Natrix.Storage.Drive;
using Brirotra.Natrix.DatabaseControls.Model;
using Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs;
using Brirotra.Natrix.DatabaseControls.ViewModels.SessionSelection;
using Brirotra.Natrix.Interoperability;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Io;
using MiveLia.Track.Repositories;

namespace Brirotra.Natrix.DatabaseControls.Services
{
    /// <summary>
    /// Merges the tracks of session files in a merge folder into the database sessions of the
    /// same name (session file name), copying their payload files next to the database session.
    /// </summary>
    public class SessionImportService
    {
        /// <summary>
        /// One row per database session with a match: Nested looks in the subdirectory named after
        /// the session's folder, Flat in the merge folder itself.
        /// </summary>
        public SessionScanResult MergeScanDirectory(IStorage storage, DataDirectoryStructure directoryStructureOfMergeSourceDirectory, string mergeSourcePath, List<DatabaseSession> sessionsToMergeWith)
        {
            var result = new SessionScanResult();
            // Every row built below is given this shared collection through its constructor, but
            // only RowsLoading is returned to the caller.
            var visibleRows = new ObservableCollection<SessionSelectionRowViewModel>();

            foreach (var session in sessionsToMergeWith)
            {
                // For Nested, the subfolder is named after the database session file's parent
                // folder: session file sessions/S01/s.imsession with merge path m gives folder
                // m/S01. Flat uses m for every session.
                var folder = directoryStructureOfMergeSourceDirectory == DataDirectoryStructure.Nested
                    ? mergeSourcePath + "/" + Path.GetFileName(Path.GetDirectoryName(session.SessionFilePath))
                    : mergeSourcePath;
                // The merge file must have the same file name as the database session file, here
                // m/S01/s.imsession.
                var mergeFile = PathEx.Normalize(folder + "/" + Path.GetFileName(session.SessionFilePath));
                var mergeFileSystemPath = (storage.GetInfo(mergeFile) as FileStorageItem)?.FileSystemPath;
                // A session gets no row when it has no matching item in the merge folder or when
                // that item is not a file with a file-system path.
                if (mergeFileSystemPath == null)
                {
                    continue;
                }

                // The parent row is the merge folder, where the payload files are read from.
                var folderRow = new SessionSelectionRowViewModel(PathEx.Normalize(folder), null, visibleRows);
                // The row path is the database session file, not the merge file, so DoImport
                // writes into the existing database session; the SessionId is taken from the
                // database for the same reason.
                var row = new SessionSelectionRowViewModel(session.SessionFilePath, folderRow, visibleRows) { SessionId = session.SessionId, IsSessionDirectory = true };
                folderRow.Children.Add(row);
                // Tracks are read from the merge file. Single throws when the file holds zero or
                // several timelines, and that exception leaves the scan. Only ILocalTrackEntity
                // tracks get cells.
                var tracks = new SessionFileContext(mergeFileSystemPath).GetTimelines().Single().Tracks.OfType<ILocalTrackEntity>().ToList();
                for (var i = 0; i < tracks.Count; i++)
                {
                    // A column counts as a label column when its payload format is LabelCsv. The
                    // index i is the cell's column position, so columns follow the track order in
                    // the file.
                    var column = new SessionSelectionColumnViewModel(tracks[i].Name, tracks[i].PayloadStreamFormat == PayloadStreamFormats.LabelCsv, tracks[i].PayloadStreamFormat, false);
                    var cell = new SessionSelectionCellViewModel(column, row, i);
                    // Tracks here are tagged as coming from the merge folder; ScanDirectory tags
                    // its tracks as SessionProject.
                    cell.AddTrack(tracks[i], ImportTrackSource.MergeFolder);
                    row.Cells.Add(cell);
                }

                result.RowsLoading.Add(row);
            }

            return result;
        }

        /// <summary>
        /// One row per session file to add: Flat takes the session files in the folder itself,
        /// Nested those in its subdirectories.
        /// </summary>
        public SessionScanResult ScanDirectory(IStorage storage, DataDirectoryStructure dataDirectoryStructure, string storagePath)
        {
            var result = new SessionScanResult();
            var visibleRows = new ObservableCollection<SessionSelectionRowViewModel>();
            // All rows share this one folder row for the scanned folder. Its normalized path is
            // compared below to filter files, and DoImport uses it as the payload source.
            var folderRow = new SessionSelectionRowViewModel(PathEx.Normalize(storagePath), null, visibleRows);
            // Nested lists recursively and then drops files that sit directly in the folder,
            // keeping only files in subdirectories. Flat lists only the folder's own files.
            var sessionFiles = storage.List(storagePath, dataDirectoryStructure == DataDirectoryStructure.Nested, "*.imsession")
                .OfType<FileStorageItem>()
                .Where(x => dataDirectoryStructure == DataDirectoryStructure.Flat || PathEx.Normalize(Path.GetDirectoryName(x.Path)) != folderRow.Path);

            foreach (var file in sessionFiles)
            {
                // Each found file becomes a new session with a fresh id, and the row path is the
                // scanned file itself.
                var row = new SessionSelectionRowViewModel(file.Path, folderRow, visibleRows) { SessionId = Guid.NewGuid(), IsSessionDirectory = true };
                folderRow.Children.Add(row);
                var tracks = new SessionFileContext(file.FileSystemPath).GetTimelines().Single().Tracks.OfType<ILocalTrackEntity>().ToList();
                for (var i = 0; i < tracks.Count; i++)
                {
                    var column = new SessionSelectionColumnViewModel(tracks[i].Name, tracks[i].PayloadStreamFormat == PayloadStreamFormats.LabelCsv, tracks[i].PayloadStreamFormat, false);
                    var cell = new SessionSelectionCellViewModel(column, row, i);
                    cell.AddTrack(tracks[i], ImportTrackSource.SessionProject);
                    row.Cells.Add(cell);
                }

                result.RowsLoading.Add(row);
            }

            return result;
        }

        /// <summary>
        /// The session as its payload files now are: their modification times, the label file's
        /// histogram, and the data track's shape, sample rate and range. Paths are relative to the
        /// storage folder basePath.
        /// </summary>
        public Session ScanMetadata(IStorage storage, string basePath, Session session)
        {
            // Resolves a session-relative path against basePath. A null path, a missing item or a
            // non-file item all give null, which the code below treats as an absent file.
            FileStorageItem Item(string path) => path == null ? null : storage.GetInfo(PathEx.Normalize(basePath + "/" + path)) as FileStorageItem;
            var data = Item(session.DataFilePath);
            var labels = Item(session.LabelFilePath);
            // Every field of the input session is carried over to a new Session. The payload
            // files' modification times are swapped in, or DateTime.MinValue where a file is
            // absent.
            var result = new Session(session.Name, session.SessionFilePath, session.DataTrack, session.AvailableDataTracks?.ToList(), session.DataFilePath, data?.Modified ?? DateTime.MinValue,
                session.LabelTrack, session.AvailableLabelTracks?.ToList(), session.LabelFilePath, labels?.Modified ?? DateTime.MinValue,
                session.SessionId, session.OriginalSessionId, session.OwnerLocked, session.CustomColumnValueByColumnId)
            {
                Tags = session.Tags,
                LabelSampleRate = session.LabelSampleRate,
                LabelShape = session.LabelShape,
            };
            if (labels != null)
            {
                using var stream = File.OpenRead(labels.FileSystemPath);
                // Builds one bin per distinct label text, with its count and total duration:
                // labels A 1.5 s, A 2 s and B 1 s give A (2, 3.5 s) and B (1, 1 s).
                foreach (var symbol in CsvLabelFile.Read(stream).GroupBy(x => x.Text))
                {
                    result.Histogram.Add(new SymbolBin(symbol.Key, symbol.Count(), TimeSpan.FromSeconds(symbol.Sum(x => x.Duration))));
                }
            }

            var sessionFile = Item(session.SessionFilePath);
            // Data track details need both the data file and the session file. Without either, the
            // shape, range and rate stay as the constructor left them.
            var context = data == null || sessionFile == null ? null : new SessionFileContext(sessionFile.FileSystemPath);
            // The track is matched by name against the session's DataTrack. When there is no
            // DataTrack, the name compared is null.
            if (context != null && new TimelineRepository(context.GetTimelines().Single(), context).Tracks.FirstOrDefault(x => x.TrackName == session.DataTrack?.Name) is { } track)
            {
                track.ScanPayload();
                // Only float-array tracks, plain or time-coded, give a shape and a sample count;
                // any other track gives no shape and a count of 0.
                var (shape, count) = track switch
                {
                    IIndexedTrackRepository<float[]> x => (x.Shape, x.SampleCount),
                    IIndexedTrackRepository<TimeCoded<float[]>> x => (x.Shape, x.SampleCount),
                    _ => (null, 0),
                };
                var length = track.TrackInterval.Length.TotalSeconds;
                // The range stores the begin time and the length in seconds, not a begin and an
                // end.
                result.DataRange = new ValueRange(track.TrackInterval.Begin.TotalSeconds, length);
                result.Shape = shape == null ? null : new Drarelix.Natrix.Object.Shape(shape.Select(x => x.Size).ToArray());
                // A frequency track gives its rate directly. Otherwise the rate is intervals per
                // second, rounded: 101 samples over 10 s gives 10. A zero length gives 0.
                result.SampleRate = (uint)Math.Round(track is IFrequencyDataTrackRepository frequency ? frequency.Frequency : length > 0 ? (count - 1) / length : 0);
            }

            return result;
        }

        /// <summary>
        /// Copies each checked track's payload next to its database session file and puts the track
        /// in the session (replacing a track of the same name).
        /// </summary>
        public SessionImportResult DoImport(IStorage storage, DataDirectoryStructure dataDirectoryStructure, ObservableCollection<SessionSelectionRowViewModel> rowsLoading, Func<Exception, string, bool> shouldSkipFailedImportAndContinue)
        {
            var result = new SessionImportResult();

            foreach (var row in rowsLoading)
            {
                try
                {
                    // Payload files are placed in the folder of the row's own session file.
                    var sessionDirectory = PathEx.Normalize(Path.GetDirectoryName(row.Path));
                    // The cast needs the row path to resolve to a file item; if it does not, the
                    // exception is handled in the catch below like any other failure of that row.
                    var context = new SessionFileContext(((FileStorageItem)storage.GetInfo(row.Path)).FileSystemPath);
                    var timeline = context.GetTimelines().Single();

                    // Only cells whose Checked is exactly true and that carry an import track are
                    // written.
                    foreach (var cell in row.Cells.Where(x => x.Checked == true && x.Import != null))
                    {
                        // Copies from the parent row's folder under the same file name: with
                        // parent m/S01 and file data.csv, m/S01/data.csv goes into the session
                        // folder.
                        storage.Copy(row.Parent.Path + "/" + cell.Import.FileName, sessionDirectory + "/" + cell.Import.FileName);
                        // Removing a track with the same name first means that name appears only
                        // once in the timeline after the import.
                        var existing = timeline.Tracks.FirstOrDefault(x => x.Name == cell.Import.Name);
                        if (existing != null)
                        {
                            timeline.Tracks.Remove(existing);
                        }

                        timeline.Tracks.Add(new TrackEntity(timeline)
                        {
                            Name = cell.Import.Name,
                            FileName = cell.Import.FileName,
                            PayloadStreamFormat = cell.Import.PayloadStreamFormat,
                            TimeCoded = cell.Import.TimeCoded,
                            Frequency = cell.Import.Frequency,
                            Offset = cell.Import.Offset,
                            Shape = cell.Import.Shape,
                            IsLabelDataTrack = cell.Import.IsLabelDataTrack,
                        });
                    }

                    // WriteLegacy is set before UpdateTimeline so that this write of the session
                    // file uses that setting.
                    context.WriteLegacy = true;
                    context.UpdateTimeline(timeline);
                    // A path is added only after its write succeeded, so a row that throws is
                    // never listed.
                    result.UpdatedSessionFiles.Add(row.Path);
                }
                catch (Exception e)
                {
                    // The callback gets the exception and the row name. False stops the whole
                    // import and returns the files written so far; true moves on to the next row.
                    // A row that fails partway may already have copied some payload files.
                    if (!shouldSkipFailedImportAndContinue(e, row.Name))
                    {
                        break;
                    }
                }
            }

            return result;
        }
    }
}

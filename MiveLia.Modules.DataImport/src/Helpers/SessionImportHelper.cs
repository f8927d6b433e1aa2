/*
 * Scans a folder tree for track files and session files, groups the track files by the folder that
 * holds them, names each track and builds one shared project track per track name and extension,
 * then counts new, existing and excluded sessions. ScanDirectory links every SessionTrackImport to
 * its ProjectTrackImport. CompleteImport depends on those links because it matches files to tracks
 * by that reference. It first rewrites the existing session files and then writes new ones for
 * folders without one. The static ProgressCallback is shared by every call and reports progress
 * while sessions are written.
 */
using MiveLia.Modules.DataImport.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Brirotra.Io;
using Brirotra.Io.Csv;
using MiveLia.Track.Entity;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using MiveLia.Track.Context;
using MiveLia.Track.Repositories;
using MiveLia.Track.Io;
using Brirotra;

namespace MiveLia.Modules.DataImport.Helpers;

internal static class SessionImportHelper
{
    /// <summary>
    /// These four names are the keys of the count dictionary that GetImportSummary puts into the
    /// ImportSummary.
    /// </summary>
    public const string NumberOfNewSessionFiles = "New Session Files";
    public const string NumberOfExistingSessionFiles = "Existing Session Files";
    public const string TotalNumberOfSessions = "Total Number of Sessions to Import";
    public const string NumberOfExcludedSessions = "Number of Excluded Sessions";

    /// <summary>
    /// This is static state shared by all callers. It is invoked with a progress message at about
    /// every tenth session while sessions are written.
    /// </summary>
    public static Action<string>? ProgressCallback { get; set; }

    public static ImportScanResult ScanDirectory(string absoluteDirectoryPath, DataImportProjectType? projectType)
    {
        // This method can throw exceptions if the directory itself is not found/accessible or the user does not have the required permissions.
        var trackImportByFilePath = new Dictionary<string, SessionTrackImport>();
        var allUniqueTrackExtensions = new HashSet<string>();
        var sessionTrackImportsByTrackExtension = new Dictionary<string, HashSet<SessionTrackImport>>();
        var existingSessionsList = new List<ExistingSession>();
        // Unreadable folders are skipped instead of failing the scan. Hidden, system and
        // compressed files are never seen.
        var enumerationOptions = new EnumerationOptions()
        {
            IgnoreInaccessible = true,
            RecurseSubdirectories = true,
            AttributesToSkip = FileAttributes.Hidden | FileAttributes.System | FileAttributes.Compressed,
        };

        var allFiles = Directory.EnumerateFiles(absoluteDirectoryPath, "*", enumerationOptions);
        // Ordering by a bool puts false first, so .imsession files come after all other files.
        // OrderBy keeps the enumeration order within each group. Because every track file is
        // registered before any session file is read, HandleSessionFile can replace a default
        // file-based track name with the name stored in the session.
        var sortedFilePaths = allFiles.OrderBy(x => Path.GetExtension(x) == ".imsession");

        foreach (var filePath in sortedFilePaths)
        {
            // The extension is lowercased so that, for example, ".PNG" falls into the same case as
            // ".png".
            var extension = Path.GetExtension(filePath).ToLowerInvariant();
            switch (extension)
            {
                case ".data" or ".jpeg" or ".csv" or ".wav" or ".mp4" or ".jpg" or ".png" or ".label" or ".labelxml":
                    {
                        // HandleTrackFile uses Dictionary.Add, which throws on a repeated path, so
                        // a path that is already registered is skipped here.
                        if (trackImportByFilePath.ContainsKey(filePath))
                            break;

                        var sessionTrackImport = HandleTrackFile(filePath, trackImportByFilePath);
                        allUniqueTrackExtensions.Add(extension);

                        // The key counts files per extension per folder. For example, two .wav
                        // files in C:\d\s1 both fall under ".wav#C:\d\s1".
                        var key = extension + "#" + sessionTrackImport.SessionDirectory;

                        if (!sessionTrackImportsByTrackExtension.ContainsKey(key))
                        {
                            sessionTrackImportsByTrackExtension[key] = new HashSet<SessionTrackImport>();
                        }

                        sessionTrackImportsByTrackExtension[key].Add(sessionTrackImport);
                    }
                    break;
                case ".imsession":
                    HandleSessionFile(filePath, trackImportByFilePath, existingSessionsList);
                    break;
                default:
                    // Ignore file and move on to next
                    break;
            }
        }

        // Find all session track imports with matching track extension per session directory
        // If there's only one session track import found for a given extension then have its track name inferred from the extension
        // Else if there are multiple then we keep the original track name for each instance 
        foreach (var uniqueTrackExtension in allUniqueTrackExtensions)
        {
            // Only folders with exactly one file of this extension get the default name. A folder
            // with mic1.wav and mic2.wav keeps "mic1" and "mic2". Because of the prefix match, the
            // ".label" pass also picks up lone ".labelxml" entries, and both extensions map to the
            // same name.
            var sessionTrackImportsForUniqueTrackExtension = sessionTrackImportsByTrackExtension.Where(x => x.Key.StartsWith(uniqueTrackExtension) && x.Value.Count == 1).SelectMany(x => x.Value);

            string defaultTrackName;
            switch (uniqueTrackExtension)
            {
                case ".data":
                case ".csv":
                    defaultTrackName = "data";
                    break;
                case ".wav":
                    defaultTrackName = "audio";
                    break;
                case ".jpeg" or ".jpg" or ".png":
                    defaultTrackName = "image";
                    break;
                case ".mp4":
                    defaultTrackName = "video";
                    break;
                case ".label" or ".labelxml":
                    defaultTrackName = "label";
                    break;
                default:
                    // allUniqueTrackExtensions is filled only from the track case above, and every
                    // extension listed there has a branch here.
                    throw new ArgumentException();
            }

            foreach (var sessionTrackImport in sessionTrackImportsForUniqueTrackExtension)
            {
                sessionTrackImport.TrackName = defaultTrackName;
            }
        }

        var projectTrackImportByTrackNameAndExtension = new Dictionary<string, ProjectTrackImport>();

        foreach (SessionTrackImport trackImport in trackImportByFilePath.Values)
        {
            var extension = Path.GetExtension(trackImport.FilePath).ToLowerInvariant();
            // Files from different folders that share a name and extension share one
            // ProjectTrackImport. For example, s1\x.wav renamed to "audio" and s2\y.wav renamed to
            // "audio" both map to "audio#.wav" and give it a Count of 2.
            var key = trackImport.TrackName + "#" + extension;

            if (!projectTrackImportByTrackNameAndExtension.TryGetValue(key, out var projectTrackImport))
            {
                var isIncluded = true;
                var isIgnored = false;

                // For Anomaly projects, a track that is not an image or a .labelxml is still
                // created, but it is flagged as not included and ignored. The list returned later
                // holds every project track, flagged or not.
                if (projectType is DataImportProjectType.Anomaly
                    && extension is not (".jpg" or ".jpeg" or ".png" or ".labelxml"))
                {
                    isIncluded = false;
                    isIgnored = true;
                }

                projectTrackImport = new ProjectTrackImport(trackImport.TrackName, extension, isIncluded, isIgnored);
                projectTrackImportByTrackNameAndExtension.Add(key, projectTrackImport);
            }

            projectTrackImport.Count++;
            trackImport.ProjectTrackImport = projectTrackImport;
        }

        // Every entry in this map has at least one file, and each file already carries its
        // ProjectTrackImport.
        var sessionTracksBySessionDirectory = trackImportByFilePath.Values.GroupBy(x => x.SessionDirectory).ToDictionary(x => x.Key, x => x.ToList());
        var includedProjectTracks = projectTrackImportByTrackNameAndExtension.Values.ToList();
        var importSummary = GetImportSummary(includedProjectTracks, existingSessionsList, sessionTracksBySessionDirectory, projectType);
        return new ImportScanResult(includedProjectTracks, existingSessionsList, sessionTracksBySessionDirectory, importSummary);
    }

    /// <summary>
    /// The method checks every pair of project track and session folder. A folder counts once as
    /// existing or once as new if it holds at least one project track. Each project track it lacks
    /// adds one MissingTrack. Folders missing all project tracks, and Anomaly folders holding other
    /// file types, are reported as excluded.
    /// </summary>
    private static ImportSummary GetImportSummary(List<ProjectTrackImport> includedProjectTracks, IEnumerable<ExistingSession> existingSessions, Dictionary<string, List<SessionTrackImport>> sessionTracksBySessionDirectory, DataImportProjectType? projectType = null)
    {
        var numberOfNewSessions = 0;
        var numberOfExistingSessions = 0;
        var processedSessionDirectories = new HashSet<string>();
        var existingSessionsByPath = existingSessions.ToList().ToDictionary(x => x.FilePath, x => x);
        var missingTrackBySessionDirectoryPath = new Dictionary<string, List<MissingTrack>>();
        var sessionDirectoriesWithMissingLabel = new HashSet<string>();

        foreach (var projectTrackImport in includedProjectTracks)
        {
            foreach (var (sessionDirectoryPath, sessionTrackImports) in sessionTracksBySessionDirectory)
            {
                var sessionDirectoryInfo = new DirectoryInfo(sessionDirectoryPath);
                // The session file is expected to be named after the folder, for example
                // C:\d\s1\s1.imsession. A session file with any other name is not matched here.
                var sessionFilePath = Path.Combine(sessionDirectoryPath, sessionDirectoryInfo.Name + ".imsession");
                var sessionExists = existingSessionsByPath.ContainsKey(sessionFilePath);
                var sessionContains = sessionTrackImports.Any(x => x.ProjectTrackImport == projectTrackImport);

                // The project type is checked inside the loop, so an undefined enum value throws
                // only when there is at least one project track and one folder.
                if (projectType is not null && !Enum.IsDefined(projectType.Value))
                    throw new ArgumentOutOfRangeException(nameof(projectType), projectType, null);

                // For this project type, sessions holding anything other than images and bounding box labels are left out.
                if (projectType is DataImportProjectType.Anomaly)
                {
                    // Any file other than a .jpg, .jpeg, .png or .labelxml makes the whole folder
                    // excluded. It is then neither counted as a session nor listed as missing
                    // tracks.
                    if (sessionTrackImports.Any(x =>
                        {
                            var extension = Path.GetExtension(x.FilePath).ToLowerInvariant();
                            return extension is not (".jpg" or ".jpeg" or ".png" or ".labelxml");
                        }))
                    {
                        sessionDirectoriesWithMissingLabel.Add(sessionDirectoryPath);
                        continue;
                    }
                }

                if (sessionExists && sessionContains)
                {
                    // HashSet.Add returns false for a folder already counted, so a folder that
                    // matches several project tracks is counted only once.
                    if (processedSessionDirectories.Add(sessionDirectoryPath))
                        numberOfExistingSessions++;
                }
                else if (sessionContains)
                {
                    if (processedSessionDirectories.Add(sessionDirectoryPath))
                        numberOfNewSessions++;
                }
                else
                {
                    // For example, with three project tracks and a folder holding only one of
                    // them, the folder gets two MissingTrack entries.
                    if (!missingTrackBySessionDirectoryPath.ContainsKey(sessionDirectoryPath))
                        missingTrackBySessionDirectoryPath[sessionDirectoryPath] = new List<MissingTrack>();

                    missingTrackBySessionDirectoryPath[sessionDirectoryPath].Add(new MissingTrack(sessionDirectoryPath));
                }
            }
        }

        var missingTracks = missingTrackBySessionDirectoryPath.SelectMany(x => x.Value).ToList();

        // A folder is excluded when its missing entries equal the number of project tracks. For
        // example, with two project tracks, a folder with two MissingTrack entries is excluded.
        var excludedSessions = missingTracks
            .GroupBy(x => x.SessionDirectoryPath)
            .Where(x => x.Count() == includedProjectTracks.Count)
            .Select(x => x.Key)
            .Concat(sessionDirectoriesWithMissingLabel)
            .ToHashSet();

        // Remove any empty missing tracks that are from excluded sessions
        foreach (var excludedSession in excludedSessions.ToList())
        {
            // The ToList snapshot lets entries be removed from missingTracks while matching
            // entries are enumerated. Afterwards, missingTracks lists only folders that will still
            // be imported.
            foreach (var missingTrack in missingTracks.ToList().Where(x => x.SessionDirectoryPath == excludedSession))
            {
                missingTracks.Remove(missingTrack);
            }
        }

        // The total adds only new and existing sessions. Excluded folders are counted on their
        // own.
        var columnToCountDictionary = new Dictionary<string, int>()
        {
            { NumberOfNewSessionFiles, numberOfNewSessions },
            { NumberOfExistingSessionFiles, numberOfExistingSessions },
            { TotalNumberOfSessions, numberOfNewSessions + numberOfExistingSessions },
            { NumberOfExcludedSessions, excludedSessions.Count },
        };

        return new ImportSummary(columnToCountDictionary, missingTracks, excludedSessions, sessionDirectoriesWithMissingLabel);
    }

    /// <summary>
    /// Returns the path of each session file written. sessionsToExclude is compared against folder
    /// paths, not session file paths. Existing sessions are rewritten before new ones are created.
    /// </summary>
    public static HashSet<string> CompleteImport(
        List<ProjectTrackImport> allIncludedTracks,
        Dictionary<string, List<SessionTrackImport>> sessionTrackImportsBySessionDirectory,
        List<ExistingSession> existingSessions,
        Dictionary<string, Guid>? originalSessionIdByAugmentedFilePath = null,
        bool generateEmptyLabelTrack = false,
        IEnumerable<string>? sessionsToExclude = null)
    {
        var sessionsToExcludeSet = sessionsToExclude != null ? sessionsToExclude.ToHashSet() : null;
        var sessionFilePaths = new HashSet<string>();
        // Output tracks whose files hold wav, csv or npy payloads are later flagged as label data
        // tracks.
        var labelTracks = allIncludedTracks.Where(x => x.IsOutputTrack).ToHashSet();
        // CreateNewSessions uses these folders to skip any directory that already has a session
        // file. The null-forgiving operator covers GetDirectoryName's nullable result.
        var directoriesWithExistingSessions = existingSessions.Select(x => Path.GetDirectoryName(x.FilePath)).ToHashSet();
        UpdateExistingSessions(sessionTrackImportsBySessionDirectory, existingSessions, allIncludedTracks, labelTracks, sessionFilePaths, originalSessionIdByAugmentedFilePath, generateEmptyLabelTrack, sessionsToExcludeSet);
        CreateNewSessions(sessionTrackImportsBySessionDirectory, directoriesWithExistingSessions!, allIncludedTracks, labelTracks, sessionFilePaths, originalSessionIdByAugmentedFilePath, generateEmptyLabelTrack, sessionsToExcludeSet);
        return sessionFilePaths;
    }

    /// <summary>
    /// Single throws unless the session file holds exactly one timeline. Only local tracks whose
    /// file exists beside the session file are registered. A file that was already found on disk
    /// keeps its entry and takes the track name stored in the session.
    /// </summary>
    private static void HandleSessionFile(string filePath, Dictionary<string, SessionTrackImport> trackImportByFilePath,
        List<ExistingSession> timelines)
    {
        var fileContext = new SessionFileContext(filePath);
        var timeline = fileContext.GetTimelines().Single();

        foreach (var track in timeline.Tracks.OfType<ILocalTrackEntity>())
        {
            var filename = track.FileName;
            var sessionDirectory = Path.GetDirectoryName(filePath);
            // if absolute file path does not already exist in our import dictionary then add the newly found file path and track layer name
            if (sessionDirectory is not null)
            {
                var path = Path.Combine(sessionDirectory, filename);
                // Tracks that point to a file that is not on disk are left out of the import
                // entirely.
                if (File.Exists(path))
                {
                    if (!trackImportByFilePath.TryGetValue(path, out var sessionImport))
                    {
                        sessionImport = new SessionTrackImport(path, track.Name, sessionDirectory);
                        trackImportByFilePath.Add(path, sessionImport);
                    }
                    else
                    {
                        sessionImport.TrackName = track.Name;
                    }
                }
            }
        }

        // The session is recorded even when none of its tracks were found on disk.
        timelines.Add(new ExistingSession(filePath, timeline));
    }

    /// <summary>
    /// The default track name is the file name without its extension, and the session folder is the
    /// file's parent. For example, C:\d\s1\mic.wav becomes track "mic" in folder C:\d\s1.
    /// </summary>
    private static SessionTrackImport HandleTrackFile(string filePath, Dictionary<string, SessionTrackImport> trackImportByFilePath)
    {
        var filename = Path.GetFileNameWithoutExtension(Path.GetFileName(filePath));
        var sessionDirectory = Path.GetDirectoryName(filePath);
        var sessionTrackImport = new SessionTrackImport(filePath, filename, sessionDirectory);
        trackImportByFilePath.Add(filePath, sessionTrackImport);
        return sessionTrackImport;
    }

    /// <summary>
    /// A new session is built for each scanned folder that has no existing session file. Folders in
    /// sessionsToExclude, and folders whose files match no included track, produce no file.
    /// </summary>
    private static void CreateNewSessions(Dictionary<string, List<SessionTrackImport>> sessionTrackImportsBySessionDirectory,
        HashSet<string> directoriesWithExistingSessions, List<ProjectTrackImport> allIncludedTracks,
        HashSet<ProjectTrackImport> labelTracks, HashSet<string> sessionFilePaths, Dictionary<string, Guid>? originalSessionIdByAugmentedFilePath,
        bool generateEmptyLabelTrack,
        HashSet<string>? sessionsToExclude)
    {
        var newSessionDirectoryPaths = sessionTrackImportsBySessionDirectory.Keys.Where(x => !directoriesWithExistingSessions.Contains(x)).ToList();
        var sessionCount = newSessionDirectoryPaths.Count();
        var counter = 1;
        // For 25 sessions, 0.1 * 25 = 2.5 rounds to 3, so progress is reported at 3, 6, 9 and so
        // on. With fewer than 5 sessions this rounds to 0, the double remainder is NaN, and no
        // progress is reported.
        var printingMultiple = Math.Round(0.1 * sessionCount, MidpointRounding.AwayFromZero);

        foreach (var sessionDirectoryPath in newSessionDirectoryPaths)
        {
            if (counter % printingMultiple == 0)
            {
                ProgressCallback?.Invoke($"Creating {counter} out of {sessionCount} sessions.");
            }

            if (!directoriesWithExistingSessions.Contains(sessionDirectoryPath))
            {
                var sessionDirectoryInfo = new DirectoryInfo(sessionDirectoryPath);

                if (sessionsToExclude?.Contains(sessionDirectoryPath) == true)
                    continue;

                var sessionName = sessionDirectoryInfo.Name;
                var timeline = new TimelineEntity()
                {
                    Id = Guid.NewGuid(),
                    Name = sessionName,
                    OriginalSessionId = originalSessionIdByAugmentedFilePath?.TryGetValue(sessionDirectoryPath, out var originalSessionId) == true ? originalSessionId : null,
                };

                sessionTrackImportsBySessionDirectory.TryGetValue(sessionDirectoryPath, out var sessionTrackImports);

                // Tracks are added in the order of allIncludedTracks. A project track with no file
                // in this folder is simply left out; no empty track is generated here.
                foreach (var includedTrack in allIncludedTracks)
                {
                    var sessionTrackImport = sessionTrackImports?.FirstOrDefault(x => x.ProjectTrackImport == includedTrack);

                    if (sessionTrackImport is not null)
                    {
                        var track = ImportTools.ScanFileBasic(sessionDirectoryPath, sessionTrackImport.FilePath);
                        track.Name = includedTrack.TrackName;

                        // Only label tracks with these audio or data payload formats are flagged.
                        // Other formats of a label track are added unflagged.
                        if (track.PayloadStreamFormat is ("audiowav" or "datacsv" or "datanpy")
                            && labelTracks.Contains(includedTrack))
                        {
                            track.IsLabelDataTrack = true;
                        }

                        timeline.Tracks.Add(track);
                    }
                }

                // A folder with no matching included track would give an empty timeline, so no
                // session file is written for it.
                if (timeline.Tracks.Count == 0)
                    continue;

                // This writes label.label into the folder, replacing any file of that name.
                if(generateEmptyLabelTrack)
                {
                    var emptyLabelTrack = GenerateEmptyLabelTrack(sessionDirectoryPath);
                    timeline.Tracks.Add(emptyLabelTrack);
                }

                // The file is named after the folder, so it matches the path GetImportSummary
                // checks when it looks for an existing session.
                var fileContext = new SessionFileContext(Path.Combine(sessionDirectoryPath, timeline.Name + ".imsession")) { WriteLegacy = true };
                fileContext.UpdateTimeline(timeline);
                sessionFilePaths.Add(fileContext.FilePath);
                // The counter advances only after a file is written, so progress counts written
                // sessions.
                counter += 1;
            }
        }
    }

    /// <summary>
    /// Each existing session file is rebuilt from a new timeline that keeps its Id and Name. The
    /// timeline holds only included project tracks, so tracks of the old timeline that are not
    /// included are dropped when the file is overwritten.
    /// </summary>
    private static void UpdateExistingSessions(Dictionary<string, List<SessionTrackImport>> sessionTrackImportsBySessionDirectory, IEnumerable<ExistingSession> existingSessions
        , List<ProjectTrackImport> allIncludedTracks, HashSet<ProjectTrackImport> labelTracks, HashSet<string> sessionFilePaths, Dictionary<string, Guid>? originalSessionIdByAugmentedFilePath, bool generateEmptyLabelTrack,
        HashSet<string>? sessionsToExclude)
    {
        // Update existing sessions by creating new sessions with the new tracks and overwritting the existing session file
        var existingSessionsList = existingSessions.ToList();
        var sessionCount = existingSessionsList.Count();
        var counter = 1;
        var printingMultiple = Math.Round(0.1 * sessionCount, MidpointRounding.AwayFromZero);

        foreach (var existingSession in existingSessionsList)
        {

            if (counter % printingMultiple == 0)
            {
                ProgressCallback?.Invoke($"Updating {counter} out of {sessionCount} sessions."); 
            }
            
            var sessionDirectoryPath = Path.GetDirectoryName(existingSession.FilePath);
            if (sessionDirectoryPath is null)
                continue;

            if (sessionsToExclude?.Contains(sessionDirectoryPath) == true)
                continue;

            var timeline = new TimelineEntity()
            {
                Id = existingSession.TimelineEntity.Id,
                Name = existingSession.TimelineEntity.Name,
                OriginalSessionId = originalSessionIdByAugmentedFilePath != null ? (originalSessionIdByAugmentedFilePath.TryGetValue(sessionDirectoryPath, out var originalSessionId) ? originalSessionId : null) : existingSession.TimelineEntity.OriginalSessionId,
            };

            sessionTrackImportsBySessionDirectory.TryGetValue(sessionDirectoryPath, out var sessionTrackImports);

            foreach (var includedTrack in allIncludedTracks)
            {
                var sessionTrackImport = sessionTrackImports?.FirstOrDefault(x => x.ProjectTrackImport == includedTrack);

                // If a session does not does contain a matching track instance then generate an empty label track if configured to do so.
                // We currently assume that all missing tracks are always label tracks/outputs. 
                if (sessionTrackImport is null && includedTrack.GenerateEmptyIfMissing)
                {
                    // For example, a missing track named "label" with extension ".label" is
                    // written as label.label in the session folder.
                    var fileName = includedTrack.TrackName + includedTrack.Extension;
                    var emptyTrack = GenerateEmptyLabelTrack(sessionDirectoryPath, fileName);
                    timeline.Tracks.Add(emptyTrack);
                }
                else if (sessionTrackImport is not null)
                {
                    var track = ImportTools.ScanFileBasic(sessionDirectoryPath, sessionTrackImport.FilePath);
                    track.Name = includedTrack.TrackName;

                    if (track.PayloadStreamFormat is ("audiowav" or "datacsv" or "datanpy")
                        && labelTracks.Contains(includedTrack))
                    {
                        track.IsLabelDataTrack = true;
                    }

                    timeline.Tracks.Add(track);
                }
            }

            // This adds a label.label track in addition to any tracks generated above.
            if (generateEmptyLabelTrack)
            {
                var emptyLabelTrack = GenerateEmptyLabelTrack(sessionDirectoryPath);
                timeline.Tracks.Add(emptyLabelTrack);
            }

            // Overwrite existing session file with complete timeline
            var fileContext = new SessionFileContext(existingSession.FilePath) { WriteLegacy = true };
            fileContext.UpdateTimeline(timeline);
            sessionFilePaths.Add(fileContext.FilePath);
            counter += 1;
        }
    }

    /// <summary>
    /// The path is built with "/" and defaults to label.label. Only .label and .labelxml get empty
    /// label content. Any other extension leaves a zero-byte file with a null payload format. The
    /// track name comes from fileName when given, or "label" otherwise, and FileName is stored
    /// relative to the session folder.
    /// </summary>
    private static ILocalTrackEntity GenerateEmptyLabelTrack(string sessionDirectoryPath, string? fileName = null)
    {
        var fullPath = sessionDirectoryPath + "/" + (fileName ?? "label.label");

        var extension = Path.GetExtension(fullPath);
        // Create truncates, so an existing file is fully replaced by the empty label content.
        using var stream = File.Create(fullPath);
        string? writtenStreamFormat = null;
        switch (extension)
        {
            case ".label":
                CsvLabelFile.Write(stream, Enumerable.Empty<ILabel>());
                writtenStreamFormat = "labelcsv";
                break;
            case ".labelxml":
                XmlLabelFile.Write(stream, Enumerable.Empty<IBoundingBoxLabel>());
                writtenStreamFormat = "labelxml";
                break;
        }

        return new TrackEntity(null)
        {
            Name = Path.GetFileNameWithoutExtension(fileName ?? fullPath),
            FileName = PathEx.GetRelativePath(sessionDirectoryPath, fullPath),
            PayloadStreamFormat = writtenStreamFormat
        };
    }
    
    /// <summary>
    /// A missing file gives an empty result instead of an error. In each row, columns 0 and 1 are
    /// file paths reduced to their folders, and column 3 must equal "success" exactly for the flag
    /// to be true. ToList reads every row before the stream and reader are disposed.
    /// </summary>
    public static IEnumerable<AugmentationResult> GetAugmentationResults(string pathToAugmentationResultsCsv)
    {
        if (!Path.Exists(pathToAugmentationResultsCsv))
            return Enumerable.Empty<AugmentationResult>();

        using var sourceStream = File.OpenRead(pathToAugmentationResultsCsv);
        using var csvReader = new CsvReader(sourceStream, true, ',', true);
        var augmentationResults = csvReader
            .Select(x => new AugmentationResult(Path.GetDirectoryName(x[0])!, Path.GetDirectoryName(x[1])!, x[3] == "success"))
            .ToList();
        return augmentationResults;
    }

    /// <summary>
    /// Two lists are returned. The first holds folders that share their last name segment, for
    /// example a\s1 and b\s1. The second holds existing sessions that share a timeline Id.
    /// ToDictionary throws if two existing sessions have the same file path.
    /// </summary>
    public static (IEnumerable<DuplicateSession>, IEnumerable<DuplicateSession>) GetDuplicateSessions(HashSet<string> sessionDirectoryPaths, List<ExistingSession> existingSessionsList)
    {
        var existingSessionByPath = existingSessionsList.ToDictionary(x => x.FilePath, x => x);
        var duplicateDataPaths = sessionDirectoryPaths
            .GroupBy(x => new DirectoryInfo(x).Name)
            .Where(x => x.Count() > 1)
            .SelectMany(x => x.Select(y => new DuplicateSession(y, x.Key, existingSessionByPath.TryGetValue(x.Key, out var s) ? s.TimelineEntity.Id.ToString() : string.Empty)));

        var duplicateSessionIds = existingSessionsList
            .GroupBy(x => x.TimelineEntity.Id)
            .Where(x => x.Count() > 1)
            .SelectMany(x => x.Select(y => new DuplicateSession(Path.GetDirectoryName(y.FilePath)!, Path.GetFileNameWithoutExtension(y.FilePath), y.TimelineEntity.Id.ToString())));

        // Both sequences are deferred LINQ queries, evaluated each time they are enumerated
        // against the collections passed in.
        return (duplicateDataPaths, duplicateSessionIds);
    }
}

/*
 * Writes label tracks into session files, taking the labels either from another label track's CSV
 * file in each session's folder or from a model run over the sessions' data through an external
 * command. Both paths pass each label through Fit, then through WriteLabelTrack, which writes the
 * CSV file and updates the session's timeline. Each session file is opened with a fresh
 * SessionFileContext and must hold exactly one timeline. The configuration view model supplies
 * every setting: track names, offset, length limits, grow and shrink direction, and confidence
 * mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Brirotra.Io;
using Brirotra.Natrix.DatabaseControls.Controls.LabelGeneration;
using Brirotra.Natrix.LayerUIControls.ViewModels;
using Brirotra.Natrix.Storage;
using MiveLia.Modules.ExternalTools.Api;
using MiveLia.Modules.NatrixProject.Helpers;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Io;
using MiveLia.Track.Repositories;

namespace Brirotra.Natrix.DatabaseControls.Services
{
    /// <summary>
    /// Makes label tracks in session files from another label track of the same session or from a
    /// model's outputs, each label shifted by the offset and grown or shrunk into the length limits.
    /// </summary>
    public class LabelGenerationService : ILabelGenerationService
    {
        /// <summary>
        /// Runs the model's commands. Only GenerateFromModel uses it.
        /// </summary>
        private readonly IExternalToolsService _externalToolsService;

        public LabelGenerationService(IExternalToolsService externalToolsService)
        {
            _externalToolsService = externalToolsService;
        }

        public ILabelGenerationConfigurationViewModel CreateConfiguration(ISystemDialogService dialogService, string localProjectFilePath, HashSet<string> invalidLabelFileNames, IEnumerable<string> availableLabelTracks)
        {
            return new LabelGenerationConfigurationViewModel(dialogService, localProjectFilePath, invalidLabelFileNames, availableLabelTracks);
        }

        /// <summary>
        /// Sessions without the source track are skipped. SessionFileName is the session file's
        /// file system path.
        /// </summary>
        public void GenerateFromExistingLabelTrack(ILabelGenerationConfigurationViewModel configuration, IEnumerable<LabelGenerationSessionInfo> sessionInfos)
        {
            foreach (var info in sessionInfos)
            {
                var context = new SessionFileContext(info.SessionFileName);
                // Single throws when the session file holds zero or several timelines, which stops
                // the loop for all later sessions.
                var timeline = context.GetTimelines().Single();
                // Track file names are resolved against the session file's folder, both for
                // reading the source and for writing the target.
                var directory = Path.GetDirectoryName(info.SessionFileName);
                // Tracks are matched by name; when several share it, the first one is used.
                var source = timeline.Tracks.OfType<ILocalTrackEntity>().FirstOrDefault(x => x.Name == configuration.SelectedSourceLabelTrack);
                if (source == null)
                {
                    continue;
                }

                List<ILabel> labels;
                using (var stream = File.OpenRead(Path.Combine(directory, source.FileName)))
                {
                    // The offset in seconds goes to the CSV reader. ToList runs inside the using
                    // block because Select is lazy, so the labels must be read before the stream
                    // closes.
                    labels = CsvLabelFile.Read(stream, configuration.Offset.TotalSeconds).Select(x => Fit(x, configuration)).ToList();
                }

                WriteLabelTrack(configuration, context, timeline, directory, labels);
            }
        }

        /// <summary>
        /// Writes the labels into the track to overwrite, or into a new label track, and saves the
        /// session file.
        /// </summary>
        private static void WriteLabelTrack(ILabelGenerationConfigurationViewModel configuration, SessionFileContext context, ITimelineEntity timeline, string directory, List<ILabel> labels)
        {
            // A new track is added when overwriting is off or when no track has the name to
            // overwrite. In that second case the new track takes the overwrite name and the file
            // name "<name>.label.csv".
            var target = configuration.ShouldOverwriteExistingLabelTrack
                ? timeline.Tracks.OfType<ILocalTrackEntity>().FirstOrDefault(x => x.Name == configuration.LabelTrackToOverwrite)
                : null;
            if (target == null)
            {
                target = new TrackEntity(timeline)
                {
                    Name = configuration.ShouldOverwriteExistingLabelTrack ? configuration.LabelTrackToOverwrite : configuration.TargetTrackName,
                    FileName = configuration.ShouldOverwriteExistingLabelTrack ? configuration.LabelTrackToOverwrite + ".label.csv" : configuration.TargetTrackFileName,
                    PayloadStreamFormat = PayloadStreamFormats.LabelCsv,
                    IsLabelDataTrack = true,
                };
                timeline.Tracks.Add(target);
            }

            // File.Create truncates an existing file, so an overwritten track keeps none of its
            // old labels.
            using (var stream = File.Create(Path.Combine(directory, target.FileName)))
            {
                CsvLabelFile.Write(stream, labels);
            }

            // The timeline is saved only after its track file has been written.
            context.UpdateTimeline(timeline);
        }

        /// <summary>
        /// Brings a label's length into [MinLabelLength, MaxLabelLength] (a zero limit is no limit),
        /// moving its start, its end or both.
        /// </summary>
        private static ILabel Fit(ILabel label, ILabelGenerationConfigurationViewModel configuration)
        {
            // The minimum is applied before the maximum, so when the minimum exceeds the maximum,
            // the maximum wins. A zero limit is skipped.
            var duration = label.Duration;
            if (configuration.MinLabelLength > 0 && duration < configuration.MinLabelLength)
            {
                duration = configuration.MinLabelLength;
            }

            if (configuration.MaxLabelLength > 0 && duration > configuration.MaxLabelLength)
            {
                duration = configuration.MaxLabelLength;
            }

            // With limits 1 and 5, a 0.4 s label grows to 1 s, giving a change of 0.6. A label
            // longer than the maximum gives a negative change, so the Start direction then moves
            // the start later.
            var change = duration - label.Duration;
            // Start keeps the end fixed and BothDirections splits the change evenly; any other
            // direction keeps the start and moves only the end.
            var start = configuration.SelectedGrowShrinkDirection switch
            {
                GrowShrinkDirection.Start => label.Start - change,
                GrowShrinkDirection.BothDirections => label.Start - change / 2,
                _ => label.Start,
            };
            // The clamp at zero does not shorten the label. For example, a label at 0.2 s with
            // duration 0.4 s, grown at its start to 1 s, would start at -0.4 s. It is clamped to
            // 0, so it now ends at 1.0 s instead of 0.6 s.
            return new LabelModel(label.Text, Math.Max(0, start), duration, label.Confidence, label.Comment);
        }

        /// <summary>
        /// Runs the model file over the sessions' data (through make, as preprocessor tracks are
        /// built) and writes each session's labels, named after the output labels, into its label
        /// track; a session without outputs is left as it is.
        /// </summary>
        public CancellationTokenSource GenerateFromModel(ILabelGenerationConfigurationViewModel configuration, List<string> _outputLabels, IEnumerable<LabelGenerationSessionInfo> sessionInfos,
            UnitLibraryViewModel externalUnitLibrary, LayerListViewModel network, LayerListViewModel preprocessor, IStorage storage,
            Action onProcessingStarted, Action OnGenerationDone, Action<string> OnMessageReceived, Action<string> OnErrorReceived)
        {
            onProcessingStarted?.Invoke();
            // Turns a storage path into a path relative to the local project folder. It is used
            // for both the data and session paths handed to the preprocessor project.
            string Local(string path) => PathEx.GetRelativePath(configuration.LocalProjectDir, storage.GetInfoLocal(path).Path);
            var project = new PreprocessorProject
            {
                Storage = storage,
                // Only the folder of the file path is read: the project folder.
                FilePath = configuration.LocalProjectDir + "/",
                LayerListInput = preprocessor,
                ResourceManager = externalUnitLibrary.ResourceManager,
                SourceSessionFiles = sessionInfos.Select(x => new SessionFiles { DataFilePath = Local(x.DataFilePath), SessionFilePath = Local(x.SessionFileName) }).ToList(),
            };
            // Sets how a label's confidence values are combined. Any choice other than Min or
            // Average uses Max.
            Func<IEnumerable<double>, double> confidence = configuration.SelectedDisplay switch
            {
                ConfidenceDisplays.Min => Enumerable.Min,
                ConfidenceDisplays.Average => Enumerable.Average,
                _ => Enumerable.Max,
            };
            // Each external command is waited on with WaitForExit, so the predictions, keyed by
            // timeline id, are complete when this returns.
            var predictions = ModelLabelGeneration.Run(project, preprocessor.Layers, configuration.ModelFilePath, _outputLabels, configuration.Threshold, confidence, "LabelGeneration",
                (directory, command, _) => _externalToolsService.RunCommand(directory, command, ExecuteCommandShell.CmdClose, false).WaitForExit());

            foreach (var info in sessionInfos)
            {
                var context = new SessionFileContext(info.SessionFileName);
                var timeline = context.GetTimelines().Single();
                // A session whose timeline id has no entry in the predictions is not written to.
                if (predictions.TryGetValue(timeline.Id, out var labels))
                {
                    // Here the offset is added directly to each model start time before Fit,
                    // whereas the existing-track path hands it to the CSV reader.
                    var shifted = labels.Select(x => Fit(new LabelModel(x.Text, x.Start + configuration.Offset.TotalSeconds, x.Duration, x.Confidence, x.Comment), configuration));
                    WriteLabelTrack(configuration, context, timeline, Path.GetDirectoryName(info.SessionFileName), shifted.ToList());
                }
            }

            // Runs on the calling thread, after every session has been processed.
            OnGenerationDone?.Invoke();
            return new CancellationTokenSource();
        }
    }
}

/*
 * Keeps the project's session database as view models: sets, the flat list of every session, label
 * symbols, predefined labels and custom columns. LoadModel rebuilds all of these from a
 * LabeledDatabase, and UpdateModel writes them back. Most commands open a dialog through the
 * dialog service and apply its result in the callback, reading and writing the session files
 * through the project's storage. Moving a session between sets raises an Owner change handler,
 * which calls SetModifiedAndUpdate to recompute set totals and symbol aggregates. LoadModel must
 * run before the commands, because it creates UnassignedSet.
 */
using Brirotra.Natrix.DatabaseControls.Constants;
using Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs;
using Brirotra.Natrix.Interoperability;
using Brirotra.Natrix.LayerUIControls.ViewModels;
using Brirotra.Natrix.Project;
using MiveLia.Modules.Analytics.Api;
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Brirotra.Natrix.DatabaseControls.ViewModels
{
    /// <summary>
    /// The project's session database: its sets, their sessions and the label symbols, loaded from
    /// and written back to a LabeledDatabase.
    /// </summary>
    public class DatabaseViewModel : BindableBase
    {
        private readonly ISystemDialogService _dialogService;
        private readonly ITaskService _taskService;
        private readonly IProject _project;
        private readonly IEventReportingService _eventReportingService;
        /// <summary>
        /// Stored with the database. The properties below mark the project modified when these
        /// change. LoadModel writes the fields directly, so loading does not mark the project
        /// modified.
        /// </summary>
        private RedistributeOn _targetSizeType;
        private RedistributionScope _redistributionScope;
        private bool _isBusy;
        private bool _isLoading;
        private bool _loadingIsIndeterminate;
        private string _loadingDescription;
        private double _loadingProgress;
        /// <summary>
        /// Starts empty, so Symbols, SymbolsExceptUnlabeled and the next-id calculation in
        /// RescanSessions work before any database is loaded.
        /// </summary>
        private IReadOnlyList<SymbolViewModel> _symbols = Array.Empty<SymbolViewModel>();

        /// <summary>
        /// Handed unchanged to the label generation wizard.
        /// </summary>
        public UnitLibraryViewModel ExternalUnits { get; }

        /// <summary>
        /// The project's preprocessor and the selected model's network, which label generation
        /// runs.
        /// </summary>
        public LayerListViewModel Preprocessor { get; set; }
        public LayerListViewModel Network { get; set; }
        /// <summary>
        /// Includes the unassigned set. LoadModel appends one if the database has none.
        /// </summary>
        public ObservableCollection<SetViewModel> Sets { get; } = new ObservableCollection<SetViewModel>();
        /// <summary>
        /// Null until LoadModel runs. After that it is the last loaded set whose contract is
        /// Unassigned, or a new empty set named "unassigned". New sessions from AddSession and the
        /// unassigned-only redistribution scope both depend on it.
        /// </summary>
        public SetViewModel UnassignedSet { get; private set; }
        /// <summary>
        /// Every session of every set, augmented copies included. The parent-child nesting lives in
        /// each session's children collection, not in this list.
        /// </summary>
        public SessionCollection Sessions { get; } = new SessionCollection();
        /// <summary>
        /// Built over this same Sessions instance, so sessions added later appear in the tree.
        /// LoadModel refreshes its filtered view at the end.
        /// </summary>
        public SessionTreeNode SessionTree { get; }
        /// <summary>
        /// Each session view model gets this instance. LoadModel therefore clears and refills it in
        /// place instead of replacing it.
        /// </summary>
        public ObservableCollection<PredefinedLabelViewModel> PredefinedLabels { get; } = new ObservableCollection<PredefinedLabelViewModel>();
        /// <summary>
        /// Sessions store their values per column in a dictionary keyed by the column's ColumnId.
        /// Renaming a column keeps its values, and deleting one must also remove its entries from
        /// every session.
        /// </summary>
        public List<CustomColumn> CustomColumns { get; } = new List<CustomColumn>();

        /// <summary>
        /// All label symbols; id 0 stands for unlabelled time.
        /// </summary>
        public IReadOnlyList<SymbolViewModel> Symbols
        {
            get => _symbols;
            private set
            {
                SetProperty(ref _symbols, value);
                // SymbolsExceptUnlabeled is computed from Symbols, so bindings to it are notified
                // whenever the list is replaced.
                RaisePropertyChanged(nameof(SymbolsExceptUnlabeled));
            }
        }

        /// <summary>
        /// Builds a new list on every read. It leaves out id 0, the unlabelled entry.
        /// </summary>
        public IReadOnlyList<SymbolViewModel> SymbolsExceptUnlabeled => Symbols.Where(x => x.Id != 0).ToList();

        public ICommand AddCustomColumnCommand { get; }
        public ICommand RenameCustomColumnCommand { get; }
        public ICommand DeleteCustomColumnCommand { get; }
        public ICommand MoveSessionsCommand { get; }
        public ICommand ExportCommand { get; }
        public ICommand SelectActiveTracksCommand { get; }
        public ICommand SetCustomColumnValueCommand { get; }
        public ICommand RedistributeCommand { get; }
        public ICommand RenameLabelTrackCommand { get; }
        public ICommand ImportDataCommand { get; }
        public ICommand EditTracksCommand { get; }
        public ICommand GenerateLabelsCommand { get; }
        public ICommand AugmentDataCommand { get; }

        public RedistributeOn TargetSizeType
        {
            get => _targetSizeType;
            // Prism's SetProperty runs the callback only when the value actually changes, so
            // assigning the same value does not mark the project modified.
            set => SetProperty(ref _targetSizeType, value, SetProjectModified);
        }

        public RedistributionScope RedistributionScope
        {
            get => _redistributionScope;
            set => SetProperty(ref _redistributionScope, value, SetProjectModified);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public bool LoadingIsIndeterminate
        {
            get => _loadingIsIndeterminate;
            set => SetProperty(ref _loadingIsIndeterminate, value);
        }

        public string LoadingDescription
        {
            get => _loadingDescription;
            set => SetProperty(ref _loadingDescription, value);
        }

        public double LoadingProgress
        {
            get => _loadingProgress;
            set => SetProperty(ref _loadingProgress, value);
        }

        public DatabaseViewModel(ISystemDialogService dialogService, ITaskService taskService, IProject project,
            UnitLibraryViewModel externalUnits, IEventReportingService eventReportingService)
        {
            _dialogService = dialogService;
            _taskService = taskService;
            _project = project;
            _eventReportingService = eventReportingService;
            ExternalUnits = externalUnits;
            SessionTree = new SessionTreeNode(Sessions);
            // The IList-typed commands receive the command parameter as given. Each handler keeps
            // only the SessionViewModel items and returns when none remain.
            AddCustomColumnCommand = new DelegateCommand(AddCustomColumn);
            RenameCustomColumnCommand = new DelegateCommand<CustomColumn>(RenameCustomColumn);
            DeleteCustomColumnCommand = new DelegateCommand(DeleteCustomColumn);
            MoveSessionsCommand = new DelegateCommand<System.Collections.IList>(MoveSessions);
            ExportCommand = new DelegateCommand(Export);
            SelectActiveTracksCommand = new DelegateCommand<System.Collections.IList>(SelectActiveTracks);
            SetCustomColumnValueCommand = new DelegateCommand<System.Collections.IList>(SetCustomColumnValue);
            RedistributeCommand = new DelegateCommand(Redistribute);
            RenameLabelTrackCommand = new DelegateCommand<System.Collections.IList>(RenameLabelTrack);
            ImportDataCommand = new DelegateCommand(ImportData);
            EditTracksCommand = new DelegateCommand<System.Collections.IList>(EditTracks);
            GenerateLabelsCommand = new DelegateCommand<System.Collections.IList>(GenerateLabels);
            AugmentDataCommand = new DelegateCommand<System.Collections.IList>(AugmentData);
        }

        /// <summary>
        /// Picks a technique, then runs it on the data files of the given sessions; the augmented
        /// files go into a new folder beside the project, to be imported from there.
        /// </summary>
        private void AugmentData(System.Collections.IList sessions)
        {
            // Session paths are stored relative to the project file's directory and are joined to
            // it before the storage lookup.
            var basePath = System.IO.Path.GetDirectoryName(_project.FilePath);
            // Only storage items that are FileStorageItem have a file-system path. Sessions whose
            // data file is missing or not file-backed drop out. A null argument leaves files null.
            var files = sessions?.OfType<SessionViewModel>()
                .Where(x => x.DataFilePath != null)
                .Select(x => (_project.Storage.GetInfo(Brirotra.Io.PathEx.Normalize(basePath + "/" + x.DataFilePath)) as Brirotra.Natrix.Storage.Drive.FileStorageItem)?.FileSystemPath)
                .Where(x => x != null)
                .ToList();
            // The project directory serves both as the output root and as the project directory
            // for the technique dialog.
            var projectDirectory = (_project.Storage.GetInfo(Brirotra.Io.PathEx.Normalize(basePath)) as Brirotra.Natrix.Storage.Drive.FileStorageItem)?.FileSystemPath;
            // Nothing to augment, or no folder to write to. The method returns without showing any
            // dialog.
            if (files == null || files.Count == 0 || projectDirectory == null)
            {
                return;
            }

            // Two steps: the wizard only picks the technique, and a technique-specific dialog then
            // does the work with the file list.
            _dialogService.ShowDialog(DialogNames.DataAugmentationWizardDialog, new DialogParameters(), wizard =>
            {
                if (wizard.Result != ButtonResult.OK)
                {
                    return;
                }

                // Any technique other than volume and distance, including values added later,
                // opens the background-sound dialog.
                var dialogName = wizard.Parameters.GetValue<AugmentationTechnique>("Technique") switch
                {
                    AugmentationTechnique.ModifyVolume => DialogNames.ModifyVolumeAugmentationDialog,
                    AugmentationTechnique.SimulateDistance => DialogNames.SimulateDistanceAugmentationDialog,
                    _ => DialogNames.AddBackgroundSoundAugmentationDialog,
                };
                var parameters = new DialogParameters
                {
                    { "Files", (IEnumerable<string>)files },
                    { "OutputRootDirectory", projectDirectory },
                    { "ProjectDirectory", projectDirectory },
                };
                _dialogService.ShowDialog(dialogName, parameters, result =>
                {
                    if (result.Result == ButtonResult.OK)
                    {
                        // Only reports the folder. The augmented files are not added to the
                        // database; that is left to ImportData.
                        _dialogService.ShowInfoDialog("The augmented data is in " + result.Parameters.GetValue<string>("OutputDirectory") + ".");
                    }
                });
            });
        }

        /// <summary>
        /// Generates a label track in each given session file with the label generation wizard.
        /// </summary>
        private void GenerateLabels(System.Collections.IList sessions)
        {
            var basePath = System.IO.Path.GetDirectoryName(_project.FilePath);
            // Resolves a project-relative path to a file-system path. It returns null for a null
            // path or a storage item that is not a file.
            string FileSystemPath(string path) => path == null ? null : (_project.Storage.GetInfo(Brirotra.Io.PathEx.Normalize(basePath + "/" + path)) as Brirotra.Natrix.Storage.Drive.FileStorageItem)?.FileSystemPath;
            // Sessions whose session file cannot be resolved are skipped. Their data file may
            // still resolve to null, and that null is passed to the wizard as is.
            var selected = sessions?.OfType<SessionViewModel>().Where(x => FileSystemPath(x.SessionFilePath) != null).ToList();
            if (selected == null || selected.Count == 0)
            {
                return;
            }

            // Label tracks of all chosen sessions. Their local file names and their names tell the
            // wizard what already exists.
            var labelTracks = selected.SelectMany(x => x.AvailableLabelTracks ?? new List<MiveLia.Track.Entity.ITrackEntity>()).ToList();
            var parameters = new DialogParameters
            {
                { "ProjectFilePath", _project.FilePath },
                { "InvalidLabelFileNames", labelTracks.OfType<MiveLia.Track.Entity.ILocalTrackEntity>().Select(x => x.FileName).ToHashSet() },
                { "LabelTracks", (IEnumerable<string>)labelTracks.Select(x => x.Name).Distinct().ToList() },
                { "Sessions", selected.Select(x => new Controls.LabelGeneration.LabelGenerationSessionInfo(FileSystemPath(x.DataFilePath), x.DataTrack?.Name, x.SessionId, FileSystemPath(x.SessionFilePath))).ToList() },
                { "OutputLabels", SymbolsExceptUnlabeled.OrderBy(x => x.Id).Select(x => x.Text).ToList() },
                { "ExternalUnits", ExternalUnits },
                { "Network", Network },
                { "Preprocessor", Preprocessor },
                { "Storage", _project.Storage },
            };
            _dialogService.ShowDialog(DialogNames.GenerateLabelsWizardDialog, parameters, result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    // Only the modified flag is set. The sessions' metadata is not rescanned here.
                    SetProjectModified();
                }
            });
        }

        /// <summary>
        /// Deletes the chosen tracks from the given sessions and their session files; the active
        /// data and label tracks are not offered.
        /// </summary>
        private void EditTracks(System.Collections.IList sessions)
        {
            var selected = sessions?.OfType<SessionViewModel>().ToList();
            if (selected == null || selected.Count == 0)
            {
                return;
            }

            // Offers the union of non-active track names across the sessions. For example, if
            // session A's active data track is "mic1" and it also has "mic2", while B's active
            // track is "mic2", then "mic2" is offered. It is still kept in B, because the deletion
            // step excludes each session's own active tracks again.
            var trackNames = selected
                .SelectMany(x => (x.AvailableDataTracks ?? new List<MiveLia.Track.Entity.ITrackEntity>()).Concat(x.AvailableLabelTracks ?? new List<MiveLia.Track.Entity.ITrackEntity>())
                    .Where(t => t.Id != x.DataTrack?.Id && t.Id != x.LabelTrack?.Id))
                .Select(x => x.Name)
                .Distinct()
                .ToList();
            _dialogService.ShowDialog(DialogNames.EditTracksDialog, new DialogParameters { { "TrackNames", trackNames } }, result =>
            {
                // A cancelled dialog or an empty or missing list ends the callback without
                // touching any file.
                var deleted = result.Result == ButtonResult.OK ? result.Parameters.GetValue<List<string>>("DeletedTracks") : null;
                if (deleted == null || deleted.Count == 0)
                {
                    return;
                }

                var basePath = System.IO.Path.GetDirectoryName(_project.FilePath);
                try
                {
                    foreach (var session in selected)
                    {
                        var sessionFile = (_project.Storage.GetInfo(Brirotra.Io.PathEx.Normalize(basePath + "/" + session.SessionFilePath)) as Brirotra.Natrix.Storage.Drive.FileStorageItem)?.FileSystemPath;
                        if (sessionFile == null)
                        {
                            continue;
                        }

                        var context = new MiveLia.Track.Context.SessionFileContext(sessionFile);
                        // Single requires exactly one timeline in the file. Otherwise it throws,
                        // the catch below reports the error, and the remaining sessions are left
                        // unchanged.
                        var timeline = context.GetTimelines().Single();
                        // The matches are copied to a list before removal, so the timeline's track
                        // collection is not modified while it is being enumerated.
                        foreach (var track in timeline.Tracks.Where(x => deleted.Contains(x.Name) && x.Id != session.DataTrack?.Id && x.Id != session.LabelTrack?.Id).ToList())
                        {
                            timeline.Tracks.Remove(track);
                        }

                        context.UpdateTimeline(timeline);
                        // The view model's track lists are trimmed by the same rule, so the dialog
                        // will not offer the deleted names again. The data list spares only the
                        // active data track, and the label list spares only the active label
                        // track.
                        session.AvailableDataTracks?.RemoveAll(x => deleted.Contains(x.Name) && x.Id != session.DataTrack?.Id);
                        session.AvailableLabelTracks?.RemoveAll(x => deleted.Contains(x.Name) && x.Id != session.LabelTrack?.Id);
                    }
                }
                catch (Exception e)
                {
                    _dialogService.ShowErrorDialog("Failed to delete the tracks. " + e.Message);
                }

                SetProjectModified();
            });
        }

        /// <summary>
        /// Adds the session files of a folder to the unassigned set, or merges a folder's tracks
        /// into the database sessions of the same name.
        /// </summary>
        private void ImportData()
        {
            // Normalized because AddSession tests it as a prefix of the storage paths returned by
            // the dialog. The existing sessions are passed with full normalized paths in the same
            // form.
            var basePath = Brirotra.Io.PathEx.Normalize(System.IO.Path.GetDirectoryName(_project.FilePath));
            var parameters = new DialogParameters
            {
                { "Storage", _project.Storage },
                { "Sessions", Sessions.Select(x => new Model.DatabaseSession(x.SessionId, Brirotra.Io.PathEx.Normalize(basePath + "/" + x.SessionFilePath))).ToList() },
            };
            _dialogService.ShowDialog(DialogNames.ImportDataDialog, parameters, result =>
            {
                if (result.Result != ButtonResult.OK)
                {
                    return;
                }

                // A missing list adds nothing, but the rescan and update below still run.
                foreach (var path in result.Parameters.GetValue<List<string>>("NewSessionFiles") ?? new List<string>())
                {
                    try
                    {
                        // Each file is added on its own, so one unreadable file is reported and
                        // the others are still imported.
                        AddSession(basePath, path);
                    }
                    catch (Exception e)
                    {
                        _dialogService.ShowErrorDialog("Failed to add " + path + ". " + e.Message);
                    }
                }

                // Rescanning before the update lets the new sessions' histograms reach the symbols
                // and set totals.
                RescanSessions();
                SetModifiedAndUpdate();
            });
        }

        /// <summary>
        /// Reads the metadata of the sessions whose payload files changed since it was last read,
        /// and adds the label texts that are not yet symbols, with the next free ids.
        /// </summary>
        private void RescanSessions()
        {
            var service = new Services.SessionImportService();
            var basePath = System.IO.Path.GetDirectoryName(_project.FilePath);
            // The sessions to rescan are collected into a list before any AssignFrom call changes
            // them.
            foreach (var session in Sessions.Where(x => x.PayloadFilesModifiedOnDisk()).ToList())
            {
                session.AssignFrom(service.ScanMetadata(_project.Storage, basePath, ToModel(session)));
            }

            // The next free id is one above the highest existing id. With ids 0, 1 and 4 it is 5.
            // With no symbols, DefaultIfEmpty yields 0 and the first new id is 1.
            var nextId = Symbols.Select(x => x.Id).DefaultIfEmpty().Max() + 1;
            // Texts found in any session's histogram that match no existing symbol text, each
            // taken once.
            var texts = Sessions.SelectMany(x => x.Histogram.Select(y => y.Symbol)).Distinct().Except(Symbols.Select(x => x.Text)).ToList();
            // New symbols get consecutive ids in the order found, all with weight 1. Two new texts
            // with a next id of 5 become 5 and 6. Replacing the list raises change notifications
            // for both symbol properties.
            Symbols = Symbols.Concat(texts.Select((x, i) => new SymbolViewModel(x, nextId + i, 1, _project))).ToList();
        }

        /// <summary>
        /// Adds a session file to the unassigned set, with its first data and label tracks active.
        /// </summary>
        private void AddSession(string basePath, string path)
        {
            // A direct cast: a storage item that is not a file throws here, and ImportData reports
            // that file and goes on.
            var fsPath = ((Brirotra.Natrix.Storage.Drive.FileStorageItem)_project.Storage.GetInfo(path)).FileSystemPath;
            // The session file must hold exactly one timeline, or Single throws.
            var tracks = new MiveLia.Track.Context.SessionFileContext(fsPath).GetTimelines().Single().Tracks.ToList();
            // A track counts as a label track if flagged as label data or stored as label CSV. All
            // other tracks are data tracks.
            var labels = tracks.Where(x => x.IsLabelDataTrack || x.PayloadStreamFormat == MiveLia.Track.Context.PayloadStreamFormats.LabelCsv).ToList();
            var data = tracks.Except(labels).ToList();
            // The stored path is relative to the project directory. With base "proj" and path
            // "proj/rec/a.session" it becomes "rec/a.session". A path outside the base is kept
            // whole.
            var relative = path.StartsWith(basePath + "/") ? path[(basePath.Length + 1)..] : path;
            var directory = System.IO.Path.GetDirectoryName(relative)?.Replace('\\', '/');
            // Payload path relative to the project directory, such as "rec/a.dat". It is null for
            // a null track or one that is not a local track.
            string FilePath(MiveLia.Track.Entity.ITrackEntity track) => (track as MiveLia.Track.Entity.ILocalTrackEntity) is { } local ? directory + "/" + local.FileName : null;
            // The session is named after the file without its extension, and its first data and
            // label tracks become active. The MinValue timestamps, a fresh session id, no original
            // id, unlocked ownership and an empty custom-value dictionary make it a new top-level
            // session.
            var session = new Session(System.IO.Path.GetFileNameWithoutExtension(path), relative, data.FirstOrDefault(), data, FilePath(data.FirstOrDefault()), DateTime.MinValue,
                labels.FirstOrDefault(), labels, FilePath(labels.FirstOrDefault()), DateTime.MinValue, Guid.NewGuid(), Guid.Empty, false, new Dictionary<Guid, CustomColumnValue>());
            // A fresh, empty children collection: an imported session starts with no augmented
            // copies under it.
            var vm = new SessionViewModel(_project.Storage, System.IO.Path.GetDirectoryName(_project.FilePath), PredefinedLabels, null, new ObservableCollection<SessionViewModel>());
            vm.AssignFrom(session);
            // The owner is set before the handler is attached, so adding each file does not
            // trigger a full update. ImportData runs one update after the loop.
            vm.Owner = UnassignedSet;
            vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(SessionViewModel.Owner))
                {
                    SetModifiedAndUpdate();
                }
            };
            Sessions.Add(vm);
        }

        /// <summary>
        /// Renames the active label track of the given sessions, in their session files too.
        /// </summary>
        private void RenameLabelTrack(System.Collections.IList sessions)
        {
            // Only sessions with an active label track can be renamed.
            var selected = sessions?.OfType<SessionViewModel>().Where(x => x.LabelTrack != null).ToList();
            if (selected == null || selected.Count == 0)
            {
                return;
            }

            // The dialog is prefilled with the first selected session's track name, even if others
            // differ.
            var parameters = new DialogParameters { { "Name", selected[0].LabelTrack.Name } };
            _dialogService.ShowDialog(DialogNames.RenameTrackDialog, parameters, result =>
            {
                if (result.Result != ButtonResult.OK)
                {
                    return;
                }

                var newName = result.Parameters.GetValue<string>("NewName");
                var basePath = System.IO.Path.GetDirectoryName(_project.FilePath);
                try
                {
                    foreach (var session in selected)
                    {
                        var sessionFile = (_project.Storage.GetInfo(Brirotra.Io.PathEx.Normalize(basePath + "/" + session.SessionFilePath)) as Brirotra.Natrix.Storage.Drive.FileStorageItem)?.FileSystemPath;
                        if (sessionFile == null)
                        {
                            continue;
                        }

                        var context = new MiveLia.Track.Context.SessionFileContext(sessionFile);
                        var timeline = context.GetTimelines().Single();
                        // The track is found by id, not name. If the file lacks it, the file is
                        // left alone but the view model is still renamed below.
                        var track = timeline.Tracks.FirstOrDefault(x => x.Id == session.LabelTrack.Id);
                        if (track != null)
                        {
                            track.Name = newName;
                            context.UpdateTimeline(timeline);
                        }

                        session.LabelTrack.Name = newName;
                    }
                }
                catch (Exception e)
                {
                    _dialogService.ShowErrorDialog("Failed to rename the track. " + e.Message);
                }

                SetProjectModified();
            });
        }

        /// <summary>
        /// Edits the target shares of every set except the unassigned one, then redistributes with
        /// the returned settings.
        /// </summary>
        private void Redistribute()
        {
            var parameters = new DialogParameters
            {
                { "Targets", (IReadOnlyList<RedistributeTargetViewModel>)Sets.Where(x => x != UnassignedSet).Select(x => new RedistributeTargetViewModel(x.Name, x.TargetSizeFactor)).ToList() },
                { "TargetSizeType", TargetSizeType },
                { "RedistributionScope", RedistributionScope },
            };
            _dialogService.ShowDialog(DialogNames.RedistributeDialog, parameters, result =>
            {
                if (result.Result != ButtonResult.OK)
                {
                    return;
                }

                // Sets are matched by name. Sets missing from the result keep their factor, and
                // sets sharing a name all receive the same value.
                var targets = result.Parameters.GetValue<Dictionary<string, double>>("Targets");
                foreach (var set in Sets.Where(x => targets.ContainsKey(x.Name)))
                {
                    set.TargetSizeFactor = targets[set.Name];
                }

                // Assigning through the properties marks the project modified when the values
                // change.
                TargetSizeType = result.Parameters.GetValue<RedistributeOn>("TargetSizeType");
                RedistributionScope = result.Parameters.GetValue<RedistributionScope>("RedistributionScope");
                RedistributeSessions();
            });
        }

        /// <summary>
        /// Moves the sessions in scope (all, or only the unassigned ones; never locked sessions or
        /// augmented copies, which follow their original) to the sets with a target share, largest
        /// session first, each to the set furthest below its share of the label count or annotated
        /// length.
        /// </summary>
        public void RedistributeSessions()
        {
            // The size of a session is its number of labels or its labelled length in seconds,
            // depending on TargetSizeType.
            double Measure(SessionViewModel session) =>
                TargetSizeType == RedistributeOn.LabelCount ? session.NumberOfLabels : session.LabelLength.TotalSeconds;

            // Sets with a zero or negative factor take part neither as targets nor in the total.
            var targets = Sets.Where(x => x != UnassignedSet && x.TargetSizeFactor > 0).ToList();
            var totalShare = targets.Sum(x => x.TargetSizeFactor);
            if (targets.Count == 0 || totalShare <= 0)
            {
                _dialogService.ShowErrorDialog("Give at least one set a target size above zero.");
                return;
            }

            var topLevel = Sessions.Where(x => !x.IsChildSession).ToList();
            // Sorted largest first, so big sessions are placed while the deficits are still large
            // and small ones even out the rest.
            var movable = topLevel
                .Where(x => !x.OwnerLocked && (RedistributionScope == RedistributionScope.Everything || x.Owner == UnassignedSet))
                .OrderByDescending(Measure)
                .ToList();
            // Each target starts with the size of its sessions that stay put, either locked or
            // outside the scope.
            var amounts = targets.ToDictionary(x => x, x => topLevel.Where(s => s.Owner == x && !movable.Contains(s)).Sum(Measure));
            // The total covers everything being placed plus what already stays in the targets.
            // Sessions staying in the unassigned set or in zero-factor sets are not counted.
            var total = topLevel.Where(x => movable.Contains(x) || targets.Contains(x.Owner)).Sum(Measure);

            foreach (var session in movable)
            {
                // Picks the set with the largest deficit, factor/totalShare × total − amount. With
                // factors 3 and 1, a total of 100 and sessions of 40, 30, 20 and 10: 40 and 30 go
                // to the first set (deficits 75, then 35 against 25), 20 to the second, and 10
                // ties at 5 against 5. In a tie the stable sort keeps the earlier set.
                var set = targets.OrderByDescending(x => x.TargetSizeFactor / totalShare * total - amounts[x]).First();
                amounts[set] += Measure(session);
                // The Owner handlers attached in LoadModel and AddSession may run a full update on
                // each move. The final call below also covers the case where nothing moved.
                session.Owner = set;
            }

            SetModifiedAndUpdate();
        }

        /// <summary>
        /// Makes the tracks of the chosen names the active data and label tracks of the given
        /// sessions; a session without a track of that name keeps its own.
        /// </summary>
        private void SelectActiveTracks(System.Collections.IList sessions)
        {
            var selected = sessions?.OfType<SessionViewModel>().ToList();
            if (selected == null || selected.Count == 0)
            {
                return;
            }

            // The dialog offers the union of track names across all selected sessions.
            var parameters = new DialogParameters
            {
                { "DataTrackNames", (IReadOnlyList<string>)selected.SelectMany(x => x.AvailableDataTracks ?? new()).Select(x => x.Name).Distinct().ToList() },
                { "LabelTrackNames", (IReadOnlyList<string>)selected.SelectMany(x => x.AvailableLabelTracks ?? new()).Select(x => x.Name).Distinct().ToList() },
            };
            _dialogService.ShowDialog(DialogNames.SelectActiveTracksDialog, parameters, result =>
            {
                if (result.Result != ButtonResult.OK)
                {
                    return;
                }

                var dataTrackName = result.Parameters.GetValue<string>("DataTrackName");
                var labelTrackName = result.Parameters.GetValue<string>("LabelTrackName");
                foreach (var session in selected)
                {
                    // The ?? keeps the current track when a session has no track of the chosen
                    // name or no track list at all.
                    session.DataTrack = session.AvailableDataTracks?.FirstOrDefault(x => x.Name == dataTrackName) ?? session.DataTrack;
                    session.LabelTrack = session.AvailableLabelTracks?.FirstOrDefault(x => x.Name == labelTrackName) ?? session.LabelTrack;
                }

                SetModifiedAndUpdate();
            });
        }

        private void SetCustomColumnValue(System.Collections.IList sessions)
        {
            var selected = sessions?.OfType<SessionViewModel>().ToList();
            if (selected == null || selected.Count == 0)
            {
                return;
            }

            var parameters = new DialogParameters { { "Columns", (IReadOnlyList<CustomColumn>)CustomColumns.ToList() } };
            _dialogService.ShowDialog(DialogNames.SetCustomColumnValueDialog, parameters, result =>
            {
                if (result.Result != ButtonResult.OK)
                {
                    return;
                }

                // The value overwrites any existing value for that column. A session without a
                // dictionary gets one created first.
                var column = result.Parameters.GetValue<CustomColumn>("Column");
                var value = result.Parameters.GetValue<CustomColumnValue>("Value");
                foreach (var session in selected)
                {
                    session.CustomColumnValueByColumnId ??= new Dictionary<Guid, CustomColumnValue>();
                    session.CustomColumnValueByColumnId[column.ColumnId] = value;
                }

                // Custom values do not affect set totals or symbols, so the project is only marked
                // modified.
                SetProjectModified();
            });
        }

        private void RenameCustomColumn(CustomColumn column)
        {
            if (column == null)
            {
                return;
            }

            // Only the other columns' names are refused, so keeping the current name passes the
            // check.
            var parameters = new DialogParameters
            {
                { "Name", column.Name },
                { "InvalidCustomColumnNames", CustomColumns.Where(x => x != column).Select(x => x.Name).ToHashSet() },
            };
            _dialogService.ShowDialog(DialogNames.EditCustomColumnNameDialog, parameters, result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    // The ColumnId stays the same, so the sessions' values remain attached to the
                    // renamed column.
                    column.Name = result.Parameters.GetValue<string>("NewColumnName");
                    SetProjectModified();
                }
            });
        }

        /// <summary>
        /// Removes the chosen column and the sessions' values in it.
        /// </summary>
        private void DeleteCustomColumn()
        {
            var parameters = new DialogParameters { { "Columns", (IReadOnlyList<CustomColumn>)CustomColumns.ToList() } };
            _dialogService.ShowDialog(DialogNames.DeleteCustomColumnDialog, parameters, result =>
            {
                if (result.Result != ButtonResult.OK)
                {
                    return;
                }

                var column = result.Parameters.GetValue<CustomColumn>("Column");
                CustomColumns.Remove(column);
                foreach (var session in Sessions)
                {
                    // Sessions with no value dictionary are skipped.
                    session.CustomColumnValueByColumnId?.Remove(column.ColumnId);
                }

                SetProjectModified();
            });
        }

        /// <summary>
        /// Moves the given sessions, except locked ones, to the set the user picks.
        /// </summary>
        private void MoveSessions(System.Collections.IList sessions)
        {
            // Locked sessions are dropped before the dialog. If every chosen session is locked, no
            // dialog opens.
            var selected = sessions?.OfType<SessionViewModel>().Where(x => !x.OwnerLocked).ToList();
            if (selected == null || selected.Count == 0)
            {
                return;
            }

            var parameters = new DialogParameters { { "Sets", (IReadOnlyList<SetViewModel>)Sets.ToList() } };
            _dialogService.ShowDialog(DialogNames.SelectDataSetDialog, parameters, result =>
            {
                if (result.Result != ButtonResult.OK)
                {
                    return;
                }

                var set = result.Parameters.GetValue<SetViewModel>("Set");
                // No explicit update runs here. Marking the project modified relies on the Owner
                // handlers attached in LoadModel and AddSession.
                foreach (var session in selected)
                {
                    session.Owner = set;
                }
            });
        }

        /// <summary>
        /// Writes the database (and, when chosen, its data and label files) into a zip archive as a
        /// background task.
        /// </summary>
        private void Export()
        {
            _dialogService.ShowDialog(DialogNames.ExportDatabaseDialog, new DialogParameters(), result =>
            {
                if (result.Result != ButtonResult.OK)
                {
                    return;
                }

                var filePath = result.Parameters.GetValue<string>("FilePath");
                var includeData = result.Parameters.GetValue<bool>("IncludeFeatureAndLabelData");
                // The model is built on the calling thread before the task starts, so the
                // background action works from this LabeledDatabase instead of the view models.
                var database = new LabeledDatabase();
                UpdateModel(database);
                _taskService.StartNew(
                    title: "Exporting Database",
                    description: filePath,
                    action: task =>
                    {
                        // File.Create replaces an existing file. The using declaration closes the
                        // stream when the action ends, even if ExportZip throws.
                        using var stream = System.IO.File.Create(filePath);
                        database.ExportZip(stream, System.IO.Path.GetDirectoryName(_project.FilePath), _project.Storage, includeData, task);
                    },
                    failed: task => _dialogService.ShowErrorDialog("Export failed. " + task.Error.Message));
            });
        }

        /// <summary>
        /// Asks for the name of a new custom column; names already used are refused by the dialog.
        /// </summary>
        private void AddCustomColumn()
        {
            var parameters = new DialogParameters
            {
                { "InvalidCustomColumnNames", CustomColumns.Select(x => x.Name).ToHashSet() },
            };
            _dialogService.ShowDialog(DialogNames.AddNewCustomColumnDialog, parameters, result =>
            {
                if (result.Result != ButtonResult.OK)
                {
                    return;
                }

                // A new GUID identifies the column, so later renames leave session values keyed to
                // it.
                CustomColumns.Add(new CustomColumn(result.Parameters.GetValue<string>("NewColumnName"), Guid.NewGuid()));
                SetProjectModified();
            });
        }

        /// <summary>
        /// For changes that affect neither set totals nor symbols, which skip the aggregate
        /// recomputation.
        /// </summary>
        public void SetProjectModified()
        {
            _project.SetModified();
        }

        /// <summary>
        /// Marks the project modified and recomputes the set totals and symbol aggregates.
        /// </summary>
        public void SetModifiedAndUpdate()
        {
            _project.SetModified();
            UpdateAggregates();
            // The aggregates are recomputed before validation runs.
            _project.ValidateProject();
        }

        /// <summary>
        /// Rebuilds the sets, sessions and symbols from the model; sessions made from another session
        /// (augmented copies) are listed as children of their original.
        /// </summary>
        public Task LoadModel(LabeledDatabase database, PredefinedLabelsList predefinedLabels, CustomColumnsList customColumns)
        {
            // Refilled in place, because session view models hold this collection.
            PredefinedLabels.Clear();
            foreach (var label in predefinedLabels?.PredefinedLabels ?? new List<PredefinedLabel>())
            {
                PredefinedLabels.Add(new PredefinedLabelViewModel { Name = label.Name });
            }

            CustomColumns.Clear();
            // A missing list loads as no columns, and the same goes for predefined labels above.
            CustomColumns.AddRange(customColumns?.CustomColumns ?? new List<CustomColumn>());

            // The fields are written directly and then announced, so loading does not mark the
            // project modified.
            _targetSizeType = database.TargetSizeType;
            _redistributionScope = database.RedistributionScope;
            RaisePropertyChanged(nameof(TargetSizeType));
            RaisePropertyChanged(nameof(RedistributionScope));

            Sets.Clear();
            Sessions.Clear();
            UnassignedSet = null;

            var basePath = System.IO.Path.GetDirectoryName(_project.FilePath);
            // One children collection per session id. Each session view model is built with the
            // collection for its own id, and its augmented copies are added to it later. Sessions
            // sharing an id share a collection.
            var children = new Dictionary<Guid, ObservableCollection<SessionViewModel>>();
            foreach (var dataSet in database)
            {
                var set = new SetViewModel(this)
                {
                    Name = dataSet.Name,
                    SymbolContract = dataSet.SymbolContract,
                    TargetSizeFactor = dataSet.TargetSize,
                };
                Sets.Add(set);
                if (dataSet.SymbolContract == SymbolContract.Unassigned)
                {
                    UnassignedSet = set;
                }

                foreach (var session in dataSet)
                {
                    if (!children.TryGetValue(session.SessionId, out var sessionChildren))
                    {
                        sessionChildren = children[session.SessionId] = new ObservableCollection<SessionViewModel>();
                    }

                    var vm = new SessionViewModel(_project.Storage, basePath, PredefinedLabels, null, sessionChildren);
                    vm.AssignFrom(session);
                    // Setting the owner adds the session to its set; a later move to another set
                    // marks the project modified.
                    vm.Owner = set;
                    vm.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(SessionViewModel.Owner))
                        {
                            SetModifiedAndUpdate();
                        }
                    };
                    Sessions.Add(vm);
                }
            }

            // Each augmented copy is listed under its original.
            foreach (var session in Sessions)
            {
                // A second pass is needed because a copy may come before its original in the
                // database. A copy whose original is absent gets no parent but stays in Sessions.
                if (session.OriginalSessionId != Guid.Empty && children.TryGetValue(session.OriginalSessionId, out var originalChildren))
                {
                    originalChildren.Add(session);
                }
            }

            // Ensures the unassigned set exists, added last and empty.
            if (UnassignedSet == null)
            {
                UnassignedSet = new SetViewModel(this) { Name = "unassigned", SymbolContract = SymbolContract.Unassigned };
                Sets.Add(UnassignedSet);
            }

            // Stored symbols are loaded before the rescan, so newly found texts get ids after the
            // stored ones.
            Symbols = database.SymbolMap
                .OrderBy(x => x.Id)
                .Select(x => new SymbolViewModel(x.Symbol, x.Id, x.Weight, _project))
                .ToList();
            RescanSessions();
            UpdateAggregates();
            // The view may not exist yet, and then there is nothing to refresh.
            SessionTree.FilteredChildren.View?.Refresh();
            // All work is synchronous; the returned task is already complete.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the sets, their sessions and the symbols into the given model.
        /// </summary>
        public void UpdateModel(LabeledDatabase database)
        {
            // The model is cleared first, so it ends up holding exactly what the view models hold.
            database.Clear();
            database.TargetSizeType = TargetSizeType;
            database.RedistributionScope = RedistributionScope;
            foreach (var set in Sets)
            {
                var dataSet = new LabeledDataSet(set.Name, set.TargetSizeFactor, set.SymbolContract);
                // Sessions are taken from each set, so membership in the written model follows the
                // Owner assignments.
                foreach (var session in set)
                {
                    dataSet.Add(ToModel(session));
                }

                database.Add(dataSet);
            }

            // Every symbol is written, the unlabelled id 0 included if present.
            database.SymbolMap.Clear();
            foreach (var symbol in Symbols)
            {
                database.SymbolMap.Add(symbol.Id, symbol.Text, symbol.Weight);
            }
        }

        /// <summary>
        /// Writes the whole database with its predefined labels and custom columns.
        /// </summary>
        public void UpdateModel(LabeledDatabase database, PredefinedLabelsList predefinedLabels, CustomColumnsList customColumns)
        {
            UpdateModel(database);
            // Predefined labels get a new list of new objects. Custom columns are cleared and
            // refilled with the same CustomColumn instances.
            predefinedLabels.PredefinedLabels = PredefinedLabels.Select(x => new PredefinedLabel(x.Name)).ToList();
            customColumns.CustomColumns.Clear();
            customColumns.CustomColumns.AddRange(CustomColumns);
        }

        private static Session ToModel(SessionViewModel session)
        {
            // The session's track lists, timestamps, ids and custom-value dictionary are carried
            // over as the objects the view model holds.
            var model = new Session(session.Name, session.SessionFilePath, session.DataTrack, session.AvailableDataTracks, session.DataFilePath, session.DataFileLastModified,
                session.LabelTrack, session.AvailableLabelTracks, session.LabelFilePath, session.LabelFileLastModified,
                session.SessionId, session.OriginalSessionId, session.OwnerLocked, session.CustomColumnValueByColumnId)
            {
                Tags = session.Tags,
                DataRange = session.Range,
                SampleRate = session.SampleRate,
                LabelSampleRate = session.LabelSampleRate,
                Shape = session.Shape,
                LabelShape = session.LabelShape,
            };
            model.Histogram.Add(session.Histogram);
            return model;
        }

        /// <summary>
        /// Sets are recomputed first, then each symbol from all sets and sessions.
        /// SetModifiedAndUpdate and LoadModel both end by calling this.
        /// </summary>
        private void UpdateAggregates()
        {
            foreach (var set in Sets)
            {
                set.RecomputeAllAggregates();
            }

            foreach (var symbol in Symbols)
            {
                symbol.RefreshAggregates(Sets, Sessions);
            }
        }
    }
}

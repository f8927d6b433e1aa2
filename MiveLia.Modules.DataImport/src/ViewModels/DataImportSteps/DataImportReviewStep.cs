/*
 * Runs the wizard's review step, where the user includes or excludes project tracks before import
 * and sees how many sessions (new, existing, excluded) the choice covers. Each toggle flips track
 * flags, then OnTracksIncluded or OnTracksExcluded adjusts the session counts step by step, using
 * the per-directory track lists and the ExcludedSessions set as shared state. Completing the step
 * keeps only the included tracks and passes them on, with the existing sessions and the directory
 * map, in a DataReviewStepCompletionArgs.
 */
using MiveLia.Modules.DataImport.Helpers;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace MiveLia.Modules.DataImport.ViewModels.DataImportSteps
{
    internal class DataImportReviewStep : StepperStepBase, IDataImportWizardStep
    {
        private readonly ISystemDialogService _dialogService;
        /// <summary>
        /// The session counts are never fully recomputed here; the toggles only add to or subtract
        /// from whatever starting values the step was given.
        /// </summary>
        private int _newSessionsCount;
        private int _existingSessionsCount;
        private int _totalNumberOfSessions;
        private int _excludedSessionsCount;
        private ObservableCollection<ProjectTrackImport> _projectTracks;
        /// <summary>
        /// Three states: true when every track is included, false when none is, and null when they
        /// are mixed; ToggleAllIncluded reads this to decide its direction.
        /// </summary>
        private bool? _allTracksIncluded;

        public ObservableCollection<ProjectTrackImport> ProjectTracks
        {
            get => _projectTracks;
            set => SetProperty(ref _projectTracks, value);
        }

        public int NewSessionsCount
        {
            get => _newSessionsCount;
            set => SetProperty(ref _newSessionsCount, value);
        }

        public int ExistingSessionsCount
        {
            get => _existingSessionsCount;
            set => SetProperty(ref _existingSessionsCount, value);
        }

        public int TotalNumberOfSessions
        {
            get => _totalNumberOfSessions;
            set => SetProperty(ref _totalNumberOfSessions, value);
        }

        public int ExcludedSessionsCount
        {
            get => _excludedSessionsCount;
            set => SetProperty(ref _excludedSessionsCount, value);
        }

        public bool? AllTracksIncluded
        {
            get => _allTracksIncluded;
            set => SetProperty(ref _allTracksIncluded, value);
        }
        /// <summary>
        /// Session directory keys currently counted as excluded. This set, ExistingSessions and the
        /// directory map have no default value, so they must be assigned before any toggle runs,
        /// because both recount methods enumerate them.
        /// </summary>
        public HashSet<string> ExcludedSessions { get; set; }
        public IEnumerable<ExistingSession> ExistingSessions { get; set; }
        public Dictionary<string, List<SessionTrackImport>> SessionTrackImportsBySessionDirectory { get; set; }
        public ICommand ToggleAllIncludedCommand { get; }
        public ICommand ToggleIsTrackIncludedCommand { get; }

        public DataImportReviewStep(int stepIndex, ISystemDialogService dialogService) :
            base("Data Import", "Preview and Review", stepIndex)
        {
            _dialogService = dialogService;
            ProjectTracks = new ObservableCollection<ProjectTrackImport>();
            AllTracksIncluded = true;
            ToggleAllIncludedCommand = new DelegateCommand(ToggleAllIncluded);
            ToggleIsTrackIncludedCommand = new DelegateCommand<ProjectTrackImport>(ToggleIsTrackIncluded);
        }

        private void ToggleIsTrackIncluded(ProjectTrackImport? trackToToggle)
        {
            if (trackToToggle == null)
            {
                return;
            }

            trackToToggle.IsIncluded = !trackToToggle.IsIncluded;
            if (trackToToggle.IsIncluded) 
            {
                OnTracksIncluded();
            } 
            else
            {
                OnTracksExcluded();
            }

            // Checked across all ProjectTracks, disabled ones included. For example, with three
            // tracks of which two are included, turning one off gives null rather than false.
            AllTracksIncluded = trackToToggle.IsIncluded switch
            {
                true when ProjectTracks.All((x) => x.IsIncluded) => true,
                false when ProjectTracks.All((x) => !x.IsIncluded) => false,
                _ => null
            };
        }

        private void ToggleAllIncluded()
        {
            // A mixed state (null) or false selects everything, and true clears everything.
            var include = !AllTracksIncluded ?? true;
            // Disabled tracks keep their current flag, so the select-all toggle never changes
            // them.
            foreach (var projectTrack in ProjectTracks.Where(x => !x.IsDisabled))
            {
                projectTrack.IsIncluded = include;
            }
            if (!include) 
            {
                OnTracksExcluded();
            } 
            else
            {
                OnTracksIncluded();
            }

            // Set from the requested direction rather than rechecked, so it becomes true or false
            // even if disabled tracks differ.
            AllTracksIncluded = include;
        }

        private void OnTracksIncluded()
        {
            var existingSessions = ExistingSessionsCount;
            var newSessions = NewSessionsCount;
            // An existing session is matched by the folder holding its file, which must equal a
            // key of the directory map for it to count as existing rather than new.
            var existingSessionPaths = ExistingSessions.Select((x) => Path.GetDirectoryName(x.FilePath)).ToHashSet();
            foreach (var (dir, trackImports) in SessionTrackImportsBySessionDirectory)
            {
                // Sessions whose tracks are all disabled are never counted back in.
                if (trackImports.All(x => x.ProjectTrackImport.IsDisabled))
                {
                    continue;
                }
                // Only a session that is currently excluded and now has at least one included
                // track is restored. Other sessions are skipped, which avoids counting the same
                // session twice.
                if (!trackImports.Any(x => x.ProjectTrackImport.IsIncluded) || !ExcludedSessions.Contains(dir))
                { 
                    continue; 
                }
                if (existingSessionPaths.Contains(dir))
                {
                    existingSessions++;
                }
                else
                {
                    newSessions++;
                }
                // Removing the directory keeps a later include from counting it again and lets a
                // later exclude count it once more.
                _ = ExcludedSessions.Remove(dir);
            }
            ExistingSessionsCount = existingSessions;
            NewSessionsCount = newSessions;
            ExcludedSessionsCount = ExcludedSessions.Count;
        }

        private void OnTracksExcluded()
        {
            var existingSessions = ExistingSessionsCount;
            var newSessions = NewSessionsCount;
            var existingSessionPaths = ExistingSessions.Select((x) => Path.GetDirectoryName(x.FilePath)).ToHashSet();
            foreach (var (sessionDirectory, trackImports) in SessionTrackImportsBySessionDirectory)
            {
                // A session becomes excluded only when every one of its tracks is both not
                // included and not disabled. For example, a session with tracks A and B: turning
                // off A skips it, and turning off B then excludes it. One disabled track keeps the
                // session from ever being excluded.
                if (ExcludedSessions.Contains(sessionDirectory) || !trackImports.All(x => x.ProjectTrackImport is { IsIncluded: false, IsDisabled: false }))
                {
                    continue;
                }
                // The greater-than-zero checks keep either count from going below zero. If there
                // are no existing sessions left to subtract, the new count is reduced instead.
                if (existingSessions > 0 && existingSessionPaths.Contains(sessionDirectory))
                {
                    existingSessions--;
                }
                else if (newSessions > 0)
                {
                    newSessions--;
                }
                ExcludedSessions.Add(sessionDirectory);
            }
            ExistingSessionsCount = existingSessions;
            NewSessionsCount = newSessions;
            ExcludedSessionsCount = ExcludedSessions.Count;
        }

        protected override void ActivateInternal(StepCompletionArgs previousStepArgs)
        {          
        }

        protected override StepCompletionArgs CompleteInternal()
        {
            // Only included tracks are passed on; disabled tracks pass only if their flag is set.
            var projectTrackImports = ProjectTracks.Where(x => x.IsIncluded).ToList();
            // At least one included track must be a data track that is not an output track.
            if (!projectTrackImports.Any(x => x is { IsOutputTrack: false, IsDataTrack: true }))
            {
                _ = _dialogService.ShowErrorDialog("At least one data track needs to be selected for import.");
                // Returns null after showing the error, so no completion args are produced.
                return null;
            }
            return new DataReviewStepCompletionArgs(projectTrackImports, ExistingSessions, SessionTrackImportsBySessionDirectory);
        }
    }

    internal class DataReviewStepCompletionArgs : StepCompletionArgs
    {
        public DataReviewStepCompletionArgs(IEnumerable<ProjectTrackImport> projectTrackImports, IEnumerable<ExistingSession> existingSessions, Dictionary<string, List<SessionTrackImport>> sessionTrackImportsBySessionDirectory)
        {
            ProjectTrackImports = projectTrackImports;
            ExistingSessions = existingSessions;
            SessionTrackImportsBySessionDirectory = sessionTrackImportsBySessionDirectory;
        }

        public IEnumerable<ProjectTrackImport> ProjectTrackImports { get; }
        public IEnumerable<ExistingSession> ExistingSessions { get; }
        public Dictionary<string, List<SessionTrackImport>> SessionTrackImportsBySessionDirectory { get; }
    }
}

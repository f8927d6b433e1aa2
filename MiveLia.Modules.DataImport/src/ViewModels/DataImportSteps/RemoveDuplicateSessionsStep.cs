using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Modules.DataImport.Helpers;
using MiveLia.Wpf.Utils;
using Prism.Commands;

namespace MiveLia.Modules.DataImport.ViewModels.DataImportSteps;

/// <summary>
/// Represents the step for removing duplicate sessions in the data import process.
/// </summary>
[SuppressMessage("Style", "IDE0060:Remove unused parameter")]
internal class RemoveDuplicateSessionsStep : StepperStepBase, IDataImportWizardStep
{
    private readonly ITaskService _taskService;
    private HashSet<string>? _sessionDirectoryPaths;
    private List<ExistingSession>? _existingSessions;
    private ObservableCollection<DuplicateSession>? _activeDuplicateSessions;
    private Dictionary<string, List<SessionTrackImport>>? _sessionTrackImportsBySessionDirectory;
    private IEnumerable<ProjectTrackImport>? _includedProjectTracks;
    private bool _hasDuplicates;
    private bool? _allDuplicateSessionNamesIncluded;
    private bool? _allDuplicateSessionIDsIncluded;

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoveDuplicateSessionsStep"/> class.
    /// </summary>
    /// <param name="stepIndex">The index of the step.</param>
    /// <param name="taskService">The task service to use for managing background tasks.</param>
    public RemoveDuplicateSessionsStep(int stepIndex, ITaskService taskService)
        : base("Remove Duplicate Sessions", "", stepIndex)
    {
        _taskService = taskService;

        // Both lists start empty and both tri-states start false, so the header shows unchecked
        // until the background scan fills the lists.
        DuplicateSessionIds = [];
        DuplicateSessionNames = [];
        AllDuplicateSessionIDsIncluded = false;
        AllDuplicateSessionNamesIncluded = false;

        ToggleIncludedAllCommand = new DelegateCommand(ToggleIncludedAll);
        ToggleIncludedCommand = new DelegateCommand<DuplicateSession>(ToggleIncluded);
    }

    /// <summary>
    /// Gets or sets a value indicating whether there are duplicate sessions.
    /// </summary>
    public bool HasDuplicates
    {
        get => _hasDuplicates;
        set => SetProperty(ref _hasDuplicates, value);
    }

    /// <summary>
    /// Gets or sets the active duplicate sessions.
    /// </summary>
    public ObservableCollection<DuplicateSession>? ActiveDuplicateSessions
    {
        get => _activeDuplicateSessions;
        set
        {
            // The tri-state header binds to ActiveAllDuplicatesIncluded, which depends on which
            // list is active, so it must be re-raised whenever the active list is swapped.
            if (SetProperty(ref _activeDuplicateSessions, value))
            {
                RaisePropertyChanged(nameof(ActiveAllDuplicatesIncluded));
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether all duplicate session names are included.
    /// </summary>
    public bool? AllDuplicateSessionNamesIncluded
    {
        get => _allDuplicateSessionNamesIncluded;
        set => SetProperty(ref _allDuplicateSessionNamesIncluded, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether all duplicate session IDs are included.
    /// </summary>
    public bool? AllDuplicateSessionIDsIncluded
    {
        get => _allDuplicateSessionIDsIncluded;
        set => SetProperty(ref _allDuplicateSessionIDsIncluded, value);
    }

    /// <summary>
    /// Gets a value indicating whether all active duplicate sessions are included.
    /// </summary>
    public bool? ActiveAllDuplicatesIncluded => ActiveDuplicateSessions == DuplicateSessionIds
        ? AllDuplicateSessionIDsIncluded
        : AllDuplicateSessionNamesIncluded;

    /// <summary>
    /// Gets the duplicate session names.
    /// </summary>
    public ObservableCollection<DuplicateSession> DuplicateSessionNames { get; }

    /// <summary>
    /// Gets the duplicate session IDs.
    /// </summary>
    public ObservableCollection<DuplicateSession> DuplicateSessionIds { get; }

    /// <summary>
    /// Gets the command to toggle the inclusion of all duplicate sessions.
    /// </summary>
    public ICommand ToggleIncludedAllCommand { get; }

    /// <summary>
    /// Gets the command to toggle the inclusion of the specified duplicate session.
    /// </summary>
    public ICommand ToggleIncludedCommand { get; }

    /// <summary>
    /// Toggles the inclusion status of the specified duplicate session and its counterparts in the active duplicate
    /// sessions list.
    /// </summary>
    /// <remarks>This method ensures that the inclusion status of the specified duplicate session is
    /// mirrored  across the corresponding group of duplicate sessions in the active list. It also updates  the overall
    /// inclusion status of all duplicates in the collection.</remarks>
    /// <param name="duplicateSession">The duplicate session whose inclusion status is to be toggled. If <see
    /// langword="null"/>, nothing happens.</param>
    private void ToggleIncluded(DuplicateSession? duplicateSession)
    {
        if (duplicateSession == null)
        {
            return; // Skip null sessions
        }

        // The partner list is whichever collection is not currently shown, so a session listed
        // under both a duplicate name and a duplicate ID keeps one inclusion state across both
        // tabs.
        var otherDuplicateSessions = ActiveDuplicateSessions == DuplicateSessionIds
            ? DuplicateSessionNames
            : DuplicateSessionIds;

        // Toggle the value of the duplicate session
        duplicateSession.IsIncluded = !duplicateSession.IsIncluded;

        // Toggle the duplicates - since either all DuplicateSessionNames and DuplicateSessionIds or neither is included we can simply use
        // FirstOrDefault instead of a loop
        var matchingSession = otherDuplicateSessions.FirstOrDefault(x => x.SessionDirectoryPath == duplicateSession.SessionDirectoryPath);
        // A session may be a duplicate by name only or by ID only, in which case it has no
        // counterpart and only the shown entry changes.
        if (matchingSession != null)
        {
            matchingSession.IsIncluded = duplicateSession.IsIncluded;
        }

        // Refresh the overall tri-state value based on whether any / all duplicate sessions are now included
        UpdateAllIncluded();
    }

    /// <summary>
    /// Toggles the inclusion of all duplicate sessions based on the current selection state.
    /// </summary>
    /// <remarks>This method determines the inclusion state of all duplicate sessions by toggling their
    /// inclusion flags. If all duplicate sessions are currently included, they will all be excluded, and vice versa. The
    /// operation applies to both duplicate session IDs and duplicate session names, ensuring consistency across both sets.
    /// After toggling, the method updates the overall inclusion state to reflect the changes.</remarks>
    private void ToggleIncludedAll()
    {
        // Store all duplicate session names and IDs in a single enumerable for easy toggling
        var allDuplicateSessions = DuplicateSessionIds.Concat(DuplicateSessionNames).ToList();

        // Create a dictionary keyed by session directory path since this key is the same for duplicate names and
        // duplicate IDs - we can directly match two accross DuplicateSessionIds and DuplicateSessionNames and
        // maintain cross reference to indicate if a sessions name is a duplicate and if its ID is a duplicate or neither
        var duplicateGroupsByDir = allDuplicateSessions.GroupBy(x => x.SessionDirectoryPath).ToDictionary(x => x.Key);

        // Fetch the full toggle state for either all included or all excluded
        var allIncluded = ActiveDuplicateSessions == DuplicateSessionIds
            ? AllDuplicateSessionIDsIncluded
            : AllDuplicateSessionNamesIncluded;

        // Toggle all the duplicate names and IDs
        foreach (var duplicateSession in ActiveDuplicateSessions!)
        {
            // Every active entry is its own key in the grouping, so this lookup always succeeds;
            // each group holds the entry from both collections when the directory appears in both.
            if (duplicateGroupsByDir.TryGetValue(duplicateSession.SessionDirectoryPath, out var pair))
            {
                // There is a matching session with the same session directory in both collections
                // Align the session inclusion state accordingly
                foreach (var session in pair)
                {
                    // A null (partial) state counts as not all included, so a partial selection
                    // toggles to all included rather than all excluded.
                    session.IsIncluded = !(allIncluded == true);
                }
            }
        }

        // Refresh the overall tri-state value based on whether any / all duplicate sessions are now included
        UpdateAllIncluded();
    }

    /// <summary>
    /// Updates the inclusion state of all duplicate sessions based on the current inclusion status of individual sessions.
    /// </summary>
    /// <remarks>This method evaluates the inclusion status of duplicate sessions and updates the tri-state
    /// properties accordingly. If no sessions are included, the corresponding property is set to  <see
    /// langword="false"/>. If all sessions are included, the property is set to <see langword="true"/>. For partial
    /// inclusion, the property is set to <see langword="null"/>. After updating the properties, it raises a property
    /// change notification for  <see cref="ActiveAllDuplicatesIncluded"/>.</remarks>
    private void UpdateAllIncluded()
    {
        // Compute the inclusion status of all Duplicate Session Ids
        var duplicateSessionIdsIncludedCount = DuplicateSessionIds.Count(x => x.IsIncluded);
        // An empty list gives a count of zero and therefore false, never true.
        if (duplicateSessionIdsIncludedCount == 0)
        {
            AllDuplicateSessionIDsIncluded = false; // If none are included, set to false
        }
        else if (duplicateSessionIdsIncludedCount == DuplicateSessionIds.Count)
        {
            AllDuplicateSessionIDsIncluded = true;  // If all are included, set to true
        }
        else
        {
            AllDuplicateSessionIDsIncluded = null;  // If some are included, set to null
        }

        // Compute the inclusion status of all Duplicate Session Names
        var duplicateSessionNamesIncludedCount = DuplicateSessionNames.Count(x => x.IsIncluded);
        if (duplicateSessionNamesIncludedCount == 0)
        {
            AllDuplicateSessionNamesIncluded = false; // If none are included, set to false
        }
        else if (duplicateSessionNamesIncludedCount == DuplicateSessionNames.Count)
        {
            AllDuplicateSessionNamesIncluded = true;  // If all are included, set to true
        }
        else
        {
            AllDuplicateSessionNamesIncluded = null;  // If some are included, set to null
        }

        // The tri-state setters notify only their own properties, so the derived active value
        // needs its own notification.
        RaisePropertyChanged(nameof(ActiveAllDuplicatesIncluded));
    }

    /// <inheritdoc/>
    protected override void ActivateInternal(StepCompletionArgs? previousStepArgs)
    {
        // Extract the session data if the previous step is a data review step
        if (previousStepArgs is DataReviewStepCompletionArgs dataReviewStepCompletionArgs)
        {
            // These are kept unchanged and handed on to the next step; this step only decides
            // which session directories are excluded.
            _includedProjectTracks = dataReviewStepCompletionArgs.ProjectTrackImports;
            _sessionTrackImportsBySessionDirectory = dataReviewStepCompletionArgs.SessionTrackImportsBySessionDirectory;
            _sessionDirectoryPaths = [.. _sessionTrackImportsBySessionDirectory.Keys];
            _existingSessions = [.. dataReviewStepCompletionArgs.ExistingSessions];
        }
        else
        {
            // This step can only start from the data review step's completion args; any other
            // predecessor is rejected.
            throw new ArgumentException("Failed to initiate step.", nameof(previousStepArgs));
        }

        IsLoading = true;

        // The scan runs in the background with IsLoading set, and the lists are filled later on
        // the dispatcher thread.
        _taskService.StartNew(string.Empty, string.Empty, ScanForDuplicates);
    }

    protected override StepCompletionArgs CompleteInternal()
    {
        // Fetch all duplicate sessions so we can check which are still included and which are excluded:
        var allDuplicateSessions = DuplicateSessionIds.Concat(DuplicateSessionNames).ToList();

        // If we have both duplicate session names and duplicate session IDs where both duplicates are still included for
        // import we can't proceed so notify the user they need to exclude at least one duplicate in each case
        var nameAndIDDuplicatesIncluded = allDuplicateSessions.Where(x => x.IsIncluded).DistinctBy(x => x.SessionDirectoryPath).GroupBy(x => x.SessionName).Where(x => x.Count() > 1).Any()
            && allDuplicateSessions.Where(x => x.IsIncluded).DistinctBy(x => x.SessionDirectoryPath).GroupBy(x => x.SessionId).Where(x => x.Count() > 1).Any();

        // Checked separately so the message can say whether names, IDs or both are still
        // duplicated; the combined case must be tested first.
        var nameDuplicatesIncluded = allDuplicateSessions.Where(x => x.IsIncluded).DistinctBy(x => x.SessionDirectoryPath).GroupBy(x => x.SessionName).Where(x => x.Count() > 1).Any();
        var idDuplicatesIncluded = allDuplicateSessions.Where(x => x.IsIncluded).DistinctBy(x => x.SessionDirectoryPath).GroupBy(x => x.SessionId).Where(x => x.Count() > 1).Any();

        if (nameAndIDDuplicatesIncluded)
        {
            throw new InvalidOperationException("Duplicates are not allowed. There are still sessions with duplicate names and duplicate IDs included for import. Please exclude duplicates or select another directory for import");
        }
        if (nameDuplicatesIncluded)
        {
            throw new InvalidOperationException("Duplicates are not allowed. There are still sessions with duplicate names included for import. Please exclude duplicates or select another directory for import");
        }
        if (idDuplicatesIncluded)
        {
            throw new InvalidOperationException("Duplicates are not allowed. There are still sessions with duplicate IDs included for import. Please exclude duplicates or select another directory for import");
        }

        // Distinct is required because a session excluded under both a duplicate name and a
        // duplicate ID appears twice. For example, two sessions each in both lists with one
        // excluded gives one path, not two.
        var excludedSessions = allDuplicateSessions.Where(x => !x.IsIncluded).Select(x => x.SessionDirectoryPath).Distinct().ToList();

        // Check if all sessions are excluded
        if (excludedSessions.Count == _sessionDirectoryPaths!.Count)
        {
            throw new InvalidOperationException("No sessions are included for import. Please include some sessions for import and try again.");
        }

        // Create and return schema with the extracted session directory paths
        return new RemoveDuplicateSessionsStepCompletionArgs(excludedSessions, _includedProjectTracks!, _sessionTrackImportsBySessionDirectory!, _existingSessions!);
    }

    /// <summary>
    /// Scans the session directory paths and identifies duplicate sessions.
    /// </summary>
    /// <param name="taskHandle">The task handle for the background operation.</param>
    private void ScanForDuplicates(ITaskHandle taskHandle)
    {
        // Process duplicates for the session directory
        var (duplicateSessionNames, duplicateSessionIds) =
            SessionImportHelper.GetDuplicateSessions(_sessionDirectoryPaths!, _existingSessions!);

        // Update the UI state on main thread
        DispatcherHelper.Invoke(() =>
        {
            // Clearing before adding keeps a rescan after returning to this step from stacking
            // results on the previous scan.
            DuplicateSessionIds.Clear();
            DuplicateSessionIds.AddRange(duplicateSessionIds);

            DuplicateSessionNames.Clear();
            DuplicateSessionNames.AddRange(duplicateSessionNames);

            // The names list is shown by default after each scan, which also resets the active
            // tri-state via the setter.
            ActiveDuplicateSessions = DuplicateSessionNames;

            // HasDuplicates is set after the lists so views bound to it see both lists already filled.
            HasDuplicates = DuplicateSessionNames.Count != 0 || DuplicateSessionIds.Count != 0;

            IsLoading = false;
        });
    }
}

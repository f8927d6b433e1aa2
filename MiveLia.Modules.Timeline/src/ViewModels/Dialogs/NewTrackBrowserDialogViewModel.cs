/*
 * Builds a searchable folder tree of the timeline's track templates and passes the chosen template
 * to its own creation dialog. On open, the timeline and a snapshot of the templates are stored,
 * and the tree is built from the current search text. Each later change of SearchText filters that
 * snapshot again and rebuilds the tree from scratch. OK is enabled only while a template is
 * selected. This dialog closes with OK only after the template's creation dialog reports OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using MiveLia.Modules.Timeline.Api;
using static MiveLia.Modules.Timeline.Api.Services;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.Timeline.ViewModels.Dialogs;

internal class NewTrackBrowserDialogViewModel : BindableBase, IDialogAware
{
    private ITimelineViewModel _timeline;
    /// <summary>
    /// Snapshot taken when the dialog opens; it is null until then, which is why the search
    /// handlers return early.
    /// </summary>
    private TrackTemplate[] _templates;
    private TrackTemplate _selectedTemplate;
    private TrackFolderNode _selectedFolder;
    private TrackFolderNode _root;
    private string _searchText;
    private readonly ISystemDialogService _dialogService;

    public DelegateCommand OkButtonCommand { get; }
    public DelegateCommand CancelButtonCommand { get; }
    public TrackFolderNode Root { get => _root; set => SetProperty(ref _root, value); }
    public TrackTemplate SelectedTemplate { get => _selectedTemplate; set => SetProperty(ref _selectedTemplate, value); }
    public TrackFolderNode SelectedFolder { get => _selectedFolder; set => SetProperty(ref _selectedFolder, value); }
    public string SearchText { get => _searchText; set => SetProperty(ref _searchText, value, SearchTextChanged); }

    public NewTrackBrowserDialogViewModel(ISystemDialogService dialogService)
    {
        _dialogService = dialogService;
        // ObservesProperty re-queries CanClickOkButton whenever SelectedTemplate raises a change,
        // so the button follows the selection.
        OkButtonCommand = new DelegateCommand(OnOkButton, CanClickOkButton)
            .ObservesProperty(() => SelectedTemplate);
        CancelButtonCommand = new DelegateCommand(OnCancelButton);
    }

    private bool CanClickOkButton()
    {
        return SelectedTemplate != null;
    }

    private void SearchTextChanged()
    {
        if (_templates == null)
        {
            return;
        }

        var filtered = Filter(SearchText);
        CreateTree(filtered);
    }

    private IEnumerable<TrackTemplate> Filter(string filter)
    {
        if (_templates == null)
        {
            return Enumerable.Empty<TrackTemplate>();
        }

        // Blank or null text shows every template, so the first build after opening, with
        // SearchText still null, lists all of them.
        if (string.IsNullOrWhiteSpace(filter))
        {
            return _templates;
        }

        // A template matches when the text occurs anywhere in its name, description or display
        // path, ignoring case: "imu" matches the path "Sensors/IMU".
        return _templates.Where(i =>
            i.Name.Contains(filter, StringComparison.InvariantCultureIgnoreCase) ||
            i.Description.Contains(filter, StringComparison.InvariantCultureIgnoreCase) ||
            i.DisplayPath.Contains(filter, StringComparison.InvariantCultureIgnoreCase));
    }

    private void CreateTree(IEnumerable<TrackTemplate> templates)
    {
        var root = new TrackFolderNode(string.Empty);
        TrackFolderNode defaultItem = null;

        var selection = new HashSet<TrackFolderNode>();
        foreach (TrackTemplate item in templates)
        {
            // Each slash-separated segment is one folder level and empty segments are dropped, so
            // "Sensors//IMU/" gives ["Sensors", "IMU"], and an empty path leaves the template on
            // the root.
            var tokens = item.DisplayPath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            TrackFolderNode currentNode = root;
            foreach (var token in tokens)
            {
                // Child names stay unique under each parent because a node is added only when no
                // child of that name exists, so SingleOrDefault finds at most one.
                var node = currentNode.Children.OfType<TrackFolderNode>().SingleOrDefault(x => x.Name == token);
                if (node == null)
                {
                    node = new TrackFolderNode(token);
                    currentNode.Children.Add(node);
                    currentNode = node;
                }
                else
                {
                    currentNode = node;
                }
            }

            currentNode.Templates.Add(item);
            // The folder of the first template in enumeration order becomes the fallback
            // selection; selection collects every folder that holds at least one template.
            defaultItem ??= currentNode;
            selection.Add(currentNode);
        }

        Root = root;

        // The previous folder is kept only if it is one of this tree's template-holding nodes;
        // otherwise the fallback is selected, which is null when the filter matched nothing.
        if (SelectedFolder == null || !selection.Contains(SelectedFolder))
        {
            SelectedFolder = defaultItem;
        }

        if (SelectedTemplate == null || defaultItem == null || !defaultItem.Templates.Contains(SelectedTemplate))
        {
            SelectedTemplate = null;
        }
    }

    private void OnOkButton()
    {
        try
        {
            if (SelectedTemplate?.CreateTrackDialog == null)
            {
                return;
            }

            var result = ButtonResult.Cancel;
            // The callback stores the creation dialog's result; if it has not run by the next
            // check, result stays Cancel and this dialog stays open.
            _dialogService.ShowDialog(SelectedTemplate.CreateTrackDialog, new DialogParameters { { "Template", SelectedTemplate }, { "Timeline", _timeline } }, dialogResult => { result = dialogResult.Result; });
            if (result != ButtonResult.OK)
            {
                return;
            }

            RaiseRequestClose(new DialogResult(ButtonResult.OK));
        }
        catch (Exception ex)
        {
            _dialogService.ShowErrorDialog($"Failed to create track. {ex.Message}");
        }
    }

    private void OnCancelButton()
    {
        RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
    }

    protected virtual void RaiseRequestClose(IDialogResult dialogResult)
    {
        RequestClose.Invoke(dialogResult);
    }

    #region IDialogAware Members

    public string Title => "DEEPCRAFT™ Studio - New Track";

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
        _timeline = parameters.GetValue<ITimelineViewModel>("Timeline");
        _templates = TimelineService.TrackTemplates.ToArray();
        DispatcherHelper.Invoke(SearchTextChanged);
    }

    #endregion
}

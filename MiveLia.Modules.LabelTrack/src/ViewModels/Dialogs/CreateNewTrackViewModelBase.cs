/*
 * Adds payload-file handling for dialogs that create a brand-new track. A browse command picks a
 * file and stores it relative to the timeline directory. The payload file name follows the track
 * name until the user sets it to something else, and every payload change calls the PreviewPayload
 * hook. DialogOpened reads the template, timeline and prefix, then suggests a free track name.
 */
using System.IO;
using System.Windows.Input;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace MiveLia.Modules.LabelTrack.ViewModels.Dialogs;

internal abstract class CreateNewTrackViewModelBase : CreateTrackViewModelBase
{
    private readonly ISystemDialogService _dialogService;
    private string _payloadFile;
    /// <summary>
    /// Shown ahead of an "All files" entry in the browse dialog.
    /// </summary>
    public abstract string PayloadFileFilter { get; }
    private string _name;
    private string _namePrefix;

    public TrackTemplate Template { get; private set; }

    public override string PayloadFile
    {
        get => _payloadFile;
        set
        {
            if (SetProperty(ref _payloadFile, value, nameof(PayloadFile)))
            {
                PreviewPayload();
            }
        }
    }

    public override string Name
    {
        get => _name;
        set
        {
            string oldName = _name;
            // With prefix "lbl_", old name "A" and file "lbl_A.label", renaming to "B" changes the
            // file to "lbl_B.label". A file the user set to anything else is left alone.
            if (SetProperty(ref _name, value, nameof(Name)))
            {
                if (string.IsNullOrWhiteSpace(PayloadFile)
                    || PayloadFile == _namePrefix + oldName + PayloadFileExtension)
                {
                    PayloadFile = _namePrefix + value + PayloadFileExtension;
                }
            }
        }
    }

    public ICommand BrowsePayloadCommand { get; }

    public CreateNewTrackViewModelBase(ISystemDialogService dialogService) : base()
    {
        _dialogService = dialogService;
        BrowsePayloadCommand = new DelegateCommand(OnBrowsePayload);
    }

    private void OnBrowsePayload()
    {
        // The browser opens in the normalized timeline directory, and the chosen path is then
        // stored relative to that directory.
        var fullName = ResolveFullPath(".");
        var path = _dialogService.ShowOpenFileBrowserDialog(
            PayloadFileFilter + "|All files (*.*)|*.*", fullName);
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        PayloadFile = GetRelativePath(path);

        if (string.IsNullOrWhiteSpace(Name))
        {
            // A blank name is filled from the chosen file, so "data/run1.csv" gives "run1".
            Name = Path.GetFileNameWithoutExtension(Path.GetFileName(PayloadFile));
        }
    }

    protected override void DialogOpened(IDialogParameters parameters)
    {
        // Timeline and the prefix must be set before Name. The Name setter derives PayloadFile
        // from the prefix, and that in turn triggers PreviewPayload, which resolves paths against
        // the timeline.
        Template = parameters.GetValue<TrackTemplate>("Template");
        Timeline = parameters.GetValue<ITimelineViewModel>("Timeline");
        _namePrefix = parameters.GetValue<string>("Prefix");

        // Suggest name
        Name = Template.DefaultTrackName;

        // Tries the default name, then the suffixes "_1" through "_9". If all ten names exist, the
        // default name stays as it is.
        for (int i = 0; i < 10; i++)
        {
            string name = i == 0 ? Name : $"{Name}_{i}";
            if (!TrackNameExists(name))
            {
                Name = name;
                break;
            }
        }

        PreviewPayload();
    }

    /// <summary>
    /// Hook run after each payload change and when the dialog opens; it is empty here so that
    /// subclasses can report on the chosen file.
    /// </summary>
    protected virtual void PreviewPayload()
    {
    }
}

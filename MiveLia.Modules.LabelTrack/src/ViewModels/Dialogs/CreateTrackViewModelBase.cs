/*
 * Shared base for the track-creation dialogs under Prism. It holds the track name, payload file
 * and status messages, builds the accept and cancel commands, and maps payload paths to and from
 * the timeline directory. Prism calls OnDialogOpened, which hands off to the subclass's
 * DialogOpened; that override must set Timeline before any path or name check runs. Subclasses
 * validate input and create the track in OnAcceptDialog, then close through RaiseRequestClose.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Brirotra.Io;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace MiveLia.Modules.LabelTrack.ViewModels.Dialogs;

internal abstract class CreateTrackViewModelBase : BindableBase, IDialogAware
{
    private string _title;
    private string _errorMessage;
    private string _infoMessage;
    private string _name;
    private string _payloadFile;
    /// <summary>
    /// Extension that subclasses attach to the payload file names they generate.
    /// </summary>
    public abstract string PayloadFileExtension { get; }

    public ITimelineViewModel Timeline { get; protected set; }
    
    public ICommand CancelDialogCommand { get; }
    public ICommand AcceptDialogCommand { get; protected set; }

    public virtual string Name
    {
        get => _name;
        set => SetProperty(ref _name, value, nameof(Name));
    }

    public virtual string PayloadFile
    {
        get => _payloadFile;
        set => SetProperty(ref _payloadFile, value, nameof(PayloadFile));
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        set => SetProperty(ref _errorMessage, value, nameof(ErrorMessage));
    }

    public string InfoMessage
    {
        get => _infoMessage;
        set => SetProperty(ref _infoMessage, value, nameof(InfoMessage));
    }

    public CreateTrackViewModelBase()
    {
        CancelDialogCommand = new DelegateCommand(OnCancelDialog);
        // Accept is re-evaluated whenever Name, PayloadFile or ErrorMessage raises a change.
        // Overrides of those properties must therefore keep raising changes under the same names.
        AcceptDialogCommand = new DelegateCommand(OnAcceptDialog, CanAccept)
            .ObservesProperty(() => Name)
            .ObservesProperty(() => PayloadFile)
            .ObservesProperty(() => ErrorMessage);
    }

    protected abstract void OnAcceptDialog();

    /// <summary>
    /// Enabled only with a non-blank name and file and an empty error; InfoMessage never blocks it.
    /// </summary>
    protected virtual bool CanAccept()
    {
        return !string.IsNullOrWhiteSpace(Name)
               && !string.IsNullOrWhiteSpace(PayloadFile)
               && string.IsNullOrWhiteSpace(ErrorMessage);
    }

    public virtual void RaiseRequestClose(IDialogResult dialogResult)
    {
        // Both accept and cancel close through here, passing OK or Cancel back to whoever opened
        // the dialog.
        RequestClose.Invoke(dialogResult);
    }

    private void OnCancelDialog()
    {
        RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
    }

    /// <summary>
    /// Returns null for a blank path or while the timeline has no directory; otherwise returns the
    /// path relative to Timeline.DirectoryPath. Throws if Timeline has not been set yet.
    /// </summary>
    public string GetRelativePath(string fullPath)
    {
        if (string.IsNullOrWhiteSpace(fullPath)
            || string.IsNullOrWhiteSpace(Timeline.DirectoryPath))
        {
            return null;
        }

        return PathEx.GetRelativePath(Timeline.DirectoryPath, fullPath);
    }

    /// <summary>
    /// Combines the path with the timeline directory and normalizes the result. Returns null under
    /// the same blank conditions as GetRelativePath.
    /// </summary>
    public string ResolveFullPath(string relativePath)
    {
        if (string.IsNullOrWhiteSpace(relativePath)
            || string.IsNullOrWhiteSpace(Timeline.DirectoryPath))
        {
            return null;
        }

        return PathEx.Normalize(Path.Combine(Timeline.DirectoryPath, relativePath));
    }

    #region Implementation of IDialogAware

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value, nameof(Title));
    }

    public DialogCloseListener RequestClose { get; }


    /// <summary>
    /// Closing is never vetoed.
    /// </summary>
    public bool CanCloseDialog()
    {
        return true;
    }

    public void OnDialogClosed()
    {
    }

    public void OnDialogOpened(Prism.Dialogs.IDialogParameters parameters)
    {
        DialogOpened(parameters);
    }

    protected abstract void DialogOpened(Prism.Dialogs.IDialogParameters parameters);
    
    #endregion

    /// <summary>
    /// Uses the same ignore-case ordinal rule as the accept checks in the subclasses.
    /// </summary>
    protected bool TrackNameExists(string name)
    {
        return Timeline.Tracks.Any(x => string.Compare(x.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
    }
}

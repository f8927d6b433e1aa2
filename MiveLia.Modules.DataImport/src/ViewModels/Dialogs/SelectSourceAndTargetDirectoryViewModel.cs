/*
 * Backs the "Add Data" dialog, in which the user picks a source folder (by browsing or by dropping
 * a folder) and a target folder. Each path is shown relative to the project directory received
 * when the dialog opens, while an absolute form is kept in a separate field. Accept checks that
 * both absolute paths are set and closes with them as result parameters; cancel closes with no
 * parameters. OnDialogOpened must run before the path setters are used, because both setters
 * resolve paths against the project directory.
 */
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace MiveLia.Modules.DataImport.ViewModels.Dialogs
{
    internal class SelectSourceAndTargetDirectoryViewModel : BindableBase, IDialogAware
    {
        private readonly ISystemDialogService _dialogService;
        private string _projectDirectory;
        private string _relativeSourcePath;
        private string _absoluteSourcePath;
        private string _relativeTargetPath;
        private string _absoluteTargetPath;
        private IDialogResult _closeIsRequested;
        private bool _isBrowsingFolder;
        public string RelativeTargetPath
        {
            get => _relativeTargetPath;
            set
            {
                // relativeValueGiven holds the IsAbsolutePath result. When it is true, the shown
                // value is made relative: with a project at C:\Proj, setting C:\Proj\Data shows
                // "Data" and keeps C:\Proj\Data as the absolute path.
                var initialValue = value;
                var relativeValueGiven = IsAbsolutePath(initialValue);
                if (relativeValueGiven)
                {
                    value = Path.GetRelativePath(_projectDirectory, initialValue);
                }
                if (SetProperty(ref _relativeTargetPath, value))
                {
                    // Relative, non-blank input is joined to the project directory, so "Data"
                    // becomes C:\Proj\Data. A blank value is stored as the absolute path
                    // unchanged.
                    if (!relativeValueGiven && !string.IsNullOrWhiteSpace(initialValue))
                    {
                        initialValue = Path.Combine(_projectDirectory, initialValue);
                    }
                    // The absolute field changes only when the shown value changed, because
                    // SetProperty returns false for an equal value.
                    _absoluteTargetPath = initialValue;
                }
            }
        }
        public string RelativeSourcePath
        {
            get => _relativeSourcePath;
            set
            {
                // Same conversion as the target setter: absolute input is shown relative to the
                // project directory, and relative input is joined to that directory for the
                // absolute field.
                var initialValue = value;
                var relativeValueGiven = IsAbsolutePath(initialValue);
                if (relativeValueGiven)
                {
                    value = Path.GetRelativePath(_projectDirectory, initialValue);
                }
                if (SetProperty(ref _relativeSourcePath, value))
                {
                    if (!relativeValueGiven && !string.IsNullOrWhiteSpace(initialValue))
                    {
                        initialValue = Path.Combine(_projectDirectory, initialValue);
                    }
                    _absoluteSourcePath = initialValue;
                }
            }
        }
        public bool IsBrowsingFolder
        {
            get => _isBrowsingFolder;
            set => SetProperty(ref _isBrowsingFolder, value);
        }

        public ICommand BrowseSourceFolderCommand { get; }
        public ICommand DropSourceDirectoryCommand { get; }
        public ICommand BrowseTargetFolderCommand { get; }
        public ICommand AcceptDialogCommand { get; }
        public ICommand CancelDialogCommand { get; }

        public SelectSourceAndTargetDirectoryViewModel(ISystemDialogService dialogService)
        {
            _dialogService = dialogService;
            BrowseSourceFolderCommand = new DelegateCommand(ExecuteBrowseSourceFolder);
            DropSourceDirectoryCommand = new DelegateCommand<string>(ExecuteDropSourceDirectory);
            BrowseTargetFolderCommand = new DelegateCommand(ExecuteBrowseTargetFolder);
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
        }

        private void ExecuteDropSourceDirectory(string directoryPath)
        {
            RelativeSourcePath = directoryPath;
        }

        private void ExecuteBrowseTargetFolder()
        {
            var folder = BrowseFolder();
            if (folder == null)
            {
                return;
            }
            RelativeTargetPath = folder;
        }

        private void ExecuteBrowseSourceFolder()
        {
            var folder = BrowseFolder();
            if (folder == null)
            {
                return;
            }
            RelativeSourcePath = folder;
        }

        private string BrowseFolder()
        {
            // Stays true while the modal folder browser is open, so the view can react to it.
            IsBrowsingFolder = true;
            var folder = _dialogService.ShowOpenDirectoryBrowserDialog(_projectDirectory, "Select Source Folder");
            IsBrowsingFolder = false;
            // Null means nothing was chosen, and both callers then leave their path untouched.
            return folder;
        }

        private bool IsAbsolutePath(string path)
        {
            // A rooted path counts as absolute only when its root is more than a lone separator.
            // For example, C:\Data gives true, while \Data (root "\" on Windows) and Data give
            // false.
            if (Path.IsPathRooted(path))
            {
                return !(Path.GetPathRoot(path)?.Equals(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase) ?? false);
            }
            return false;
        }

        #region IDialogAware
        #region IDialogAware Requirements

        private event Action<IDialogResult> _requestClose;

        public string Title => "Add Data";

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
            _projectDirectory = parameters.GetValue<string>("ProjectDirectory");
            // An absolute default, so the setter shows "Data" and keeps the full path as the
            // absolute target.
            RelativeTargetPath = _projectDirectory + "\\Data";
        }

        protected virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            _closeIsRequested = dialogResult;
            RequestClose.Invoke(dialogResult);
        }
        #endregion
        #endregion

        private void OnAcceptDialog()
        {
            if (string.IsNullOrEmpty(_absoluteSourcePath))
            {
                _ = _dialogService.ShowErrorDialog("A folder needs to be selected for import. Please select a folder and try again.");
                return;
            }
            if (string.IsNullOrEmpty(_absoluteTargetPath)) 
            {
                _ = _dialogService.ShowErrorDialog("A target folder needs to be selected. Please select a folder and try again.");
                return;
            }
            // The result carries the absolute paths, not the shown relative ones, under the keys
            // AbsoluteSourcePath and AbsoluteTargetPath.
            RaiseRequestClose(new DialogResult(ButtonResult.OK) { Parameters = new DialogParameters() { { "AbsoluteSourcePath", _absoluteSourcePath }, { "AbsoluteTargetPath", _absoluteTargetPath} } });
        }

        private void OnCancelDialog()
        {
            RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }

    }
}

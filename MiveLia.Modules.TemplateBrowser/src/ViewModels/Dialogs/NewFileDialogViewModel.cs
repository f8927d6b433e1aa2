/*
 * Drives a dialog that creates one file from a registered file template. Opening it sets the
 * target folder and builds a folder tree of the templates, and picking a template fills in a file
 * name. OK checks the name, asks before overwriting and writes the file through the template. It
 * then refreshes the explorer, opens the file and closes with OK; Cancel closes without writing.
 */
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Modules.TemplateBrowser.Api;
using MiveLia.Modules.TemplateBrowser.Services;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace MiveLia.Modules.TemplateBrowser.ViewModels.Dialogs
{
    /// <summary>
    /// Dialog for creating a file from one of the registered file templates, in a chosen folder.
    /// </summary>
    internal class NewFileDialogViewModel : BindableBase, IDialogAware
    {
        private readonly ITemplateBrowserService _templateService;
        private readonly ISystemDialogService _dialogService;
        private readonly ISolutionExplorerService _explorerService;

        private FileTemplateFolderNode _root;
        private FileTemplateFolderNode _selectedFolder;
        private FileTemplate _selectedTemplate;
        private string _fileName;
        private string _location;

        public NewFileDialogViewModel(ITemplateBrowserService templateService, ISystemDialogService dialogService, ISolutionExplorerService explorerService)
        {
            _templateService = templateService;
            _dialogService = dialogService;
            _explorerService = explorerService;

            // OK stays disabled until a template is picked.
            OkButtonCommand = new DelegateCommand(OnOkButton, () => SelectedTemplate != null).ObservesProperty(() => SelectedTemplate);
            CancelButtonCommand = new DelegateCommand(OnCancelButton);
            BrowseLocationCommand = new DelegateCommand(BrowseLocation);
        }

        public DelegateCommand OkButtonCommand { get; }
        public DelegateCommand CancelButtonCommand { get; }
        public DelegateCommand BrowseLocationCommand { get; }

        public FileTemplateFolderNode Root
        {
            get { return _root; }
            set { SetProperty(ref _root, value); }
        }

        public FileTemplateFolderNode SelectedFolder
        {
            get { return _selectedFolder; }
            set { SetProperty(ref _selectedFolder, value); }
        }

        /// <summary>
        /// Picking a template proposes its default file name.
        /// </summary>
        public FileTemplate SelectedTemplate
        {
            get { return _selectedTemplate; }
            // The callback runs only when the selection actually changes; clearing the selection
            // keeps the current name, because the ?? falls back to FileName.
            set { SetProperty(ref _selectedTemplate, value, () => FileName = _selectedTemplate?.DefaultFileName ?? FileName); }
        }

        public string FileName
        {
            get { return _fileName; }
            set { SetProperty(ref _fileName, value); }
        }

        public string Location
        {
            get { return _location; }
            set { SetProperty(ref _location, value); }
        }

        public string Title => "New File";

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
            // A "Directory" parameter from the caller wins; without it the file goes into the
            // workspace directory.
            Location = parameters.TryGetValue("Directory", out string dir) ? dir : _explorerService.WorkspaceDirectory;
            CreateTree();
        }

        /// <summary>
        /// Builds the folder tree from each template's DisplayPath, e.g. "Scripts/Python" gives the
        /// folders Scripts and Python; the first folder with templates is selected.
        /// </summary>
        private void CreateTree()
        {
            var root = new FileTemplateFolderNode(string.Empty);
            foreach (var template in _templateService.FileTemplates)
            {
                var node = root;
                // A null DisplayPath, or one of only slashes, leaves node at the root, so the
                // template sits directly under it; leading, doubled or trailing slashes add no
                // empty folders.
                foreach (var token in (template.DisplayPath ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries))
                {
                    // Folders are matched by exact, case-sensitive name among the current node's
                    // children, so templates that share a path prefix share folder nodes.
                    var child = node.Children.SingleOrDefault(x => x.Name == token);
                    if (child == null)
                    {
                        child = new FileTemplateFolderNode(token);
                        node.Children.Add(child);
                    }
                    node = child;
                }
                node.Templates.Add(template);
                SelectedFolder ??= node;
            }
            // Root is published only after every template has been placed.
            Root = root;
        }

        private void OnOkButton()
        {
            // Trimming first means a name of only spaces is rejected and surrounding blanks never
            // reach the path; names with characters invalid in file names, such as a slash, are
            // rejected as well.
            var fileName = FileName?.Trim();
            if (string.IsNullOrWhiteSpace(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                _dialogService.ShowErrorDialog("Please supply a valid file name and try again.");
                return;
            }

            var path = Path.Combine(Location, fileName);
            // Overwriting needs an explicit OK; any other answer returns here without writing, and
            // the dialog stays open.
            if (File.Exists(path) && _dialogService.ShowQuestionDialog("File " + path + " does already exist.\nDo you want to replace it?",
                    MessageBoxButton.OKCancel, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false, null, "File name already in use").Result != ButtonResult.OK)
            {
                return;
            }

            try
            {
                // The target folder may not exist yet, e.g. one typed by hand, and CreateDirectory
                // does nothing if it already exists; a failure here or in the template shows an
                // error and leaves the dialog open.
                Directory.CreateDirectory(Location);
                SelectedTemplate.Create(path);
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog($"Failed to create file. {ex.Message}");
                return;
            }

            // The explorer is refreshed even if the template wrote nothing at the path; the file
            // is opened only if it exists there.
            _explorerService.RefreshFolder(Location);
            if (File.Exists(path))
            {
                _explorerService.OpenFile(path);
            }
            RequestClose.Invoke(new DialogResult(ButtonResult.OK));
        }

        private void OnCancelButton()
        {
            RequestClose.Invoke(new DialogResult(ButtonResult.Cancel));
        }

        private void BrowseLocation()
        {
            // A null result means the browser was cancelled, so the current location is kept.
            var location = _dialogService.ShowOpenDirectoryBrowserDialog(Location);
            if (location != null)
            {
                Location = location;
            }
        }
    }
}

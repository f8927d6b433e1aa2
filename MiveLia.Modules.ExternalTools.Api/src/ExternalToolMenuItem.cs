/*
 * Holds the editable settings of one external tool menu entry as bindable properties. Every setter
 * calls Prism's SetProperty, which stores the value and raises PropertyChanged only when it
 * differs from the current one, so bound views refresh after an edit.
 */
using Prism.Mvvm;

namespace MiveLia.Modules.ExternalTools.Api
{
    public class ExternalToolMenuItem : BindableBase
    {
        private string _menuPath;
        private string _command;
        private string _filePattern;
        private string _menuContext;
        private ExecuteCommandShell _shell;
        /// <summary>
        /// Starts false, but the constructor always overwrites it with its argument.
        /// </summary>
        private bool _confirmDialog = false;
        public string MenuPath
        {
            get => _menuPath;
            set => SetProperty(ref _menuPath, value);
        }
        public string Command
        {
            get => _command;
            set => SetProperty(ref _command, value);
        }
        public string FilePattern
        {
            get => _filePattern;
            set => SetProperty(ref _filePattern, value);
        }
        public ExecuteCommandShell Shell
        {
            get => _shell;
            set => SetProperty(ref _shell, value);
        }
        public bool ConfirmDialog
        {
            get => _confirmDialog;
            set => SetProperty(ref _confirmDialog, value);
        }
        public string MenuContext
        {
            get => _menuContext;
            set => SetProperty(ref _menuContext, value);
        }

        /// <summary>
        /// Assigns through the property setters rather than the fields, so construction raises a
        /// change notification for each value that differs from its field default.
        /// </summary>
        public ExternalToolMenuItem(string menuPath, string command, string filePattern, ExecuteCommandShell shell, bool confirmDialog, string menuContext)
        {
            MenuPath = menuPath;
            Command = command;
            FilePattern = filePattern;
            Shell = shell;
            MenuContext = menuContext;
            ConfirmDialog = confirmDialog;
        }
    }
}

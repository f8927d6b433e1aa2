/*
 * Collects a target path and the data flag for a database export. The browse command fills the
 * path from a save dialog. Accept refuses an empty path, and otherwise returns both values for the
 * caller to perform the export.
 */
using System.Windows.Input;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// Asks where to write the database archive and whether the data and label files go in it;
    /// returns "FilePath" and "IncludeFeatureAndLabelData".
    /// </summary>
    public class ExportDatabaseViewModel : SimpleDialogViewModelBase
    {
        private readonly ISystemDialogService _dialogService;
        private string _filePath;
        /// <summary>
        /// The data and label files are included unless the user opts out.
        /// </summary>
        private bool _includeFeatureAndLabelData = true;

        public string FilePath
        {
            get => _filePath;
            set => SetProperty(ref _filePath, value);
        }

        public bool IncludeFeatureAndLabelData
        {
            get => _includeFeatureAndLabelData;
            set => SetProperty(ref _includeFeatureAndLabelData, value);
        }

        public ICommand BrowseFileCommand { get; }

        public ExportDatabaseViewModel(ISystemDialogService dialogService) : base("Export Database")
        {
            _dialogService = dialogService;
            BrowseFileCommand = new DelegateCommand(() =>
            {
                // The save dialog suggests "database.zip" and offers zip archives first.
                var path = _dialogService.ShowSaveFileBrowserDialog("Compressed Archive|*.zip|All files (*.*)|*.*", null, "database.zip");
                // A cancelled browse returns an empty path, which leaves any earlier choice in
                // place.
                if (!string.IsNullOrWhiteSpace(path))
                {
                    FilePath = path;
                }
            });
        }

        protected override DialogParameters GetResult()
        {
            // Only emptiness is checked; the path's folder and extension are passed on as typed.
            if (string.IsNullOrWhiteSpace(FilePath))
            {
                _dialogService.ShowErrorDialog("Choose the file to export to.");
                return null;
            }

            return new DialogParameters { { "FilePath", FilePath }, { "IncludeFeatureAndLabelData", IncludeFeatureAndLabelData } };
        }

        /// <summary>
        /// This dialog takes no opening parameters.
        /// </summary>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
        }
    }
}

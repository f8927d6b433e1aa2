/*
 * Shows the current track name passed in as "Name" for editing and returns it trimmed, refusing a
 * blank one.
 */
using MiveLia.Shell.Api.Services;
using Prism.Dialogs;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// Asks for a track's new name; returns it under "NewName".
    /// </summary>
    public class RenameTrackViewModel : SimpleDialogViewModelBase
    {
        private readonly ISystemDialogService _dialogService;
        private string _name;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public RenameTrackViewModel(ISystemDialogService dialogService) : base("Rename Track")
        {
            _dialogService = dialogService;
        }

        protected override DialogParameters GetResult()
        {
            // A null, empty or whitespace-only name shows an error and returns null, which keeps
            // the dialog open on OK; otherwise surrounding spaces go, so "  acc  " comes back as
            // "acc".
            if (string.IsNullOrWhiteSpace(Name))
            {
                _dialogService.ShowErrorDialog("Please supply a valid name and try again.");
                return null;
            }

            return new DialogParameters { { "NewName", Name.Trim() } };
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            Name = parameters.GetValue<string>("Name");
        }
    }
}

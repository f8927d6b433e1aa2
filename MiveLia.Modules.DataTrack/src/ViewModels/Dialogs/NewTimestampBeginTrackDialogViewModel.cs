/*
 * Sets up the shared track-creation dialog for tracks whose samples carry a begin time, offering
 * csv, data and npy payloads.
 */
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Context;

namespace MiveLia.Modules.DataTrack.ViewModels.Dialogs
{
    internal class NewTimestampBeginTrackDialogViewModel : CreateNewDataTrackViewModelBase
    {
        public NewTimestampBeginTrackDialogViewModel(ISystemDialogService dialogService) : base(dialogService)
        {
            Title = "Add New Time Coded Track";
        }
        
        public override string PayloadFileExtension => ".data";

        public override string PayloadFileFilter => "Data file (*.csv;*.data;*.npy)|*.csv;*.data;*.npy";

        protected override void OnAcceptDialog()
        {
            // Accepting runs the base validation and creation with TimeCodedType.TimestampBegin.
            OnAcceptDialog(TimeCodedType.TimestampBegin);
        }
    }
}

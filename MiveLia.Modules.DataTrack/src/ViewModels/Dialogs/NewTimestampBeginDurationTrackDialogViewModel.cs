/*
 * Supplies the file filter, default extension and TimeCodedType.TimestampBeginDuration to the
 * shared track-creation logic, which does the validation and creation.
 */
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Context;

namespace MiveLia.Modules.DataTrack.ViewModels.Dialogs
{
    /// <summary>
    /// Dialog for tracks where each sample has a begin time and a duration
    /// (TimeCodedType.TimestampBeginDuration).
    /// </summary>
    internal class NewTimestampBeginDurationTrackDialogViewModel : CreateNewDataTrackViewModelBase
    {
        public NewTimestampBeginDurationTrackDialogViewModel(ISystemDialogService dialogService) : base(dialogService)
        {
            Title = "Add New Time and Duration Coded Track";
        }
        
        public override string PayloadFileExtension => ".data";

        /// <summary>
        /// The filter offers only csv, data and npy files.
        /// </summary>
        public override string PayloadFileFilter => "Data file (*.csv;*.data;*.npy)|*.csv;*.data;*.npy";

        protected override void OnAcceptDialog()
        {
            // The base rejects a .wav payload for this type even when the name is typed in by
            // hand.
            OnAcceptDialog(TimeCodedType.TimestampBeginDuration);
        }
    }
}

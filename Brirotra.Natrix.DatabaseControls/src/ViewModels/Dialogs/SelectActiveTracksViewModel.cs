/*
 * Offers the data and label track names passed in by the caller and returns whichever names the
 * user picked.
 */
using System.Collections.Generic;
using Prism.Dialogs;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// Picks, by name, the data track and the label track that the selected sessions use; returns
    /// "DataTrackName" and "LabelTrackName" (null leaves that track as it is).
    /// </summary>
    public class SelectActiveTracksViewModel : SimpleDialogViewModelBase
    {
        private string _dataTrackName;
        private string _labelTrackName;

        public IReadOnlyList<string> DataTrackNames { get; private set; }
        public IReadOnlyList<string> LabelTrackNames { get; private set; }

        public string DataTrackName
        {
            get => _dataTrackName;
            set => SetProperty(ref _dataTrackName, value);
        }

        public string LabelTrackName
        {
            get => _labelTrackName;
            set => SetProperty(ref _labelTrackName, value);
        }

        public SelectActiveTracksViewModel() : base("Select Active Tracks")
        {
        }

        protected override DialogParameters GetResult() =>
            new DialogParameters { { "DataTrackName", DataTrackName }, { "LabelTrackName", LabelTrackName } };

        /// <summary>
        /// Both name lists have private setters that raise no change, so they are raised once after
        /// loading; the picked names are not preset here, so an untouched choice comes back as
        /// null.
        /// </summary>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            DataTrackNames = parameters.GetValue<IReadOnlyList<string>>("DataTrackNames");
            LabelTrackNames = parameters.GetValue<IReadOnlyList<string>>("LabelTrackNames");
            RaisePropertyChanged(nameof(DataTrackNames));
            RaisePropertyChanged(nameof(LabelTrackNames));
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Prism.Dialogs;
using Prism.Mvvm;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// Lists the "TrackNames" of the selected sessions, each kept unless unticked; returns the
    /// unticked ones under "DeletedTracks".
    /// </summary>
    public class EditTracksViewModel : SimpleDialogViewModelBase
    {
        /// <summary>
        /// One track name and whether the sessions keep it.
        /// </summary>
        public class TrackItem : BindableBase
        {
            private bool _keep = true;

            public string Name { get; set; }

            public bool Keep
            {
                get => _keep;
                set => SetProperty(ref _keep, value);
            }
        }

        public List<TrackItem> Tracks { get; private set; } = new List<TrackItem>();

        public EditTracksViewModel() : base("Edit Tracks")
        {
        }

        protected override DialogParameters GetResult()
        {
            return new DialogParameters { { "DeletedTracks", Tracks.Where(x => !x.Keep).Select(x => x.Name).ToList() } };
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            Tracks = parameters.GetValue<IEnumerable<string>>("TrackNames").Select(x => new TrackItem { Name = x }).ToList();
            RaisePropertyChanged(nameof(Tracks));
        }
    }
}

/*
 * Shared base for label track view models: it names the track after the repository, sizes it from
 * the repository error state, and offers a clone-track dialog. ActiveLabel has no storage of its
 * own; it reads and writes the timeline's active label and re-raises the timeline's change
 * notification for it. Derived classes supply the Labels collection, which also decides whether
 * the property grid expands its Labels node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Repositories;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Ioc;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;

namespace MiveLia.Modules.LabelTrack.ViewModels
{
    internal abstract class LabelTrackBaseViewModel : TrackViewModelBase, ILabelTrack
    {
        private readonly ILabelTrackRepository _dataRepository;

        public abstract ICollection<ILabel> Labels { get; }

        [DisplayName("Active")]
        [Category("Labels")]
        public ILabel ActiveLabel
        {
            // Stored on the timeline, so every track bound to the same timeline shows the same
            // active label.
            get => Timeline.ActiveLabel;
            set => Timeline.ActiveLabel = value;
        }

        public ICommand CloneTrackCommand { get; }

        public LabelTrackBaseViewModel(ITimelineViewModel timeline, ILabelTrackRepository dataRepository, IPropertiesService propertiesService) : base(timeline, dataRepository, propertiesService)
        {
            _dataRepository = dataRepository;
            Name = dataRepository.TrackName;
            CloneTrackCommand = new DelegateCommand(ExecuteCloneTrackCommand);

            OverviewScroller = new ScrollerOverviewViewModel(this);

            // 180 when the repository reports an error, otherwise 45.
            Height = RepositoryHasError ? 180 : 45;

            timeline.PropertyChanged += Timeline_PropertyChanged;
        }

        private void Timeline_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Timeline.ActiveLabel))
                RaisePropertyChanged(nameof(ActiveLabel));
        }

        private void ExecuteCloneTrackCommand()
        {
            // The dialog receives the source track's name, type, shape, file and timeline; the
            // result callback does nothing.
            ContainerLocator.Current.Resolve<ISystemDialogService>()
                .ShowDialog("MiveLia/Modules/LabelTrack/Dialogs/CloneTrackDialog", new DialogParameters
                {
                    {"SourceTrackName", Name},
                    {"SourceTrackTimeCodedType", _dataRepository.TimeCodedType},
                    {"SourceTrackShape", _dataRepository.Shape},
                    {"SourceTrackFileName", FileName},
                    {"Timeline", Timeline}
                }, result =>
                {
                });
        }

        public override void OnDynamicPropertyCreated(IExtendedPropertyModel model)
        {
            base.OnDynamicPropertyCreated(model);
            // Expands the node for 10 or fewer labels; 11 or more stay collapsed.
            if (model.Name == "Labels" && Labels.Count <= 10)
            {
                model.IsExpanded = true;
            }
        }

        public override bool CanResize => false;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Timeline.PropertyChanged -= Timeline_PropertyChanged;
            }
        }
    }
}

/*
 * View model for a bounding-box label track. It passes the timeline, repository and properties
 * service to the shared track base. It also keeps the typed repository and subscribes to that
 * repository's stream-data event.
 */
using System;
using System.Windows;
using Brirotra;
using MiveLia.Modules.BoundingBoxTrack.Views;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Track.Repositories;
using Microsoft.Win32;
using System.Windows.Controls;

namespace MiveLia.Modules.BoundingBoxTrack.ViewModels;

internal class BoundingBoxTrackViewModel : TrackViewModelBase, IBoundingBoxViewModel
{
    /// <summary>
    /// Typed reference to the same repository handed to the base constructor; it is needed to reach
    /// OnStreamData.
    /// </summary>
    public IStreamTrackRepository<TimeCoded<IBoundingBoxLabel>> Repository { get; }

    public BoundingBoxTrackViewModel(ITimelineViewModel timeline, IStreamTrackRepository<TimeCoded<IBoundingBoxLabel>> dataRepository, IPropertiesService propertiesService)
        : base(timeline, dataRepository, propertiesService)
    {
        Repository = dataRepository;
        Repository.OnStreamData += OnStreamData;

    }

    private void OnStreamData(object sender, ReadOnlyMemory<TimeCoded<IBoundingBoxLabel>> e)

    {

    }



    /// <summary>
    /// Bounding-box tracks cannot be resized.
    /// </summary>
    public override bool CanResize => false;



    public override void SavePayload()

    {
    }


}

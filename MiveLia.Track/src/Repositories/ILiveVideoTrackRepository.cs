/*
 * Track repository that delivers video frames as WPF image sources through the NewFrame event.
 */
using System;
using System.Windows.Media;

namespace MiveLia.Track.Repositories;

public interface ILiveVideoTrackRepository : ITrackRepository
{
    event EventHandler<ImageSource> NewFrame;
}

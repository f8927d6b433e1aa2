using System;

namespace MiveLia.Track.Repositories;

/// <summary>
/// New bounds, in seconds, of the label at IndexOfLabel in a virtual label track.
/// </summary>
public class VirtualLabelUpdatedEventArgs : EventArgs
{
    public int IndexOfLabel { get; }
    public double NewBegin { get; }
    public double NewEnd { get; }

    public VirtualLabelUpdatedEventArgs(int indexOfLabel, double newBegin, double newEnd)
    {
        IndexOfLabel = indexOfLabel;
        NewBegin = newBegin;
        NewEnd = newEnd;
    }
}

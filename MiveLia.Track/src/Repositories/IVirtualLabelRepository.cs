/*
 * Combines the virtual, label and indexed time-coded-label repository contracts, and adds a
 * LabelUpdated event.
 */
using System;
using Brirotra;

namespace MiveLia.Track.Repositories;

public interface IVirtualLabelRepository : IVirtualRepository, ILabelTrackRepository, IIndexedTrackRepository<TimeCoded<ILabelPrimitive>>
{
    event EventHandler<VirtualLabelUpdatedEventArgs> LabelUpdated;
}

/*
 * Ties the DataAugmented name to an augmentation payload; the constructor's parameter type fixes
 * the pairing.
 */
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Constants;

namespace MiveLia.Modules.Analytics.Api.Events;

public class DataAugmentedEvent : AnalyticsEventBase
{
    public DataAugmentedEvent(DataAugmentedEventArgs eventArgs) : base(Constants.Events.DataAugmented, eventArgs)
    {
    }
}

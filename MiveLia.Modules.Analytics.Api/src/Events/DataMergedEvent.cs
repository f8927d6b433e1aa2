/*
 * Ties the DataMerged name to a merge payload; the constructor's parameter type fixes the pairing.
 */
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Constants;

namespace MiveLia.Modules.Analytics.Api.Events;

public class DataMergedEvent : AnalyticsEventBase
{
    public DataMergedEvent(DataMergedEventArgs eventArgs) : base(Constants.Events.DataMerged, eventArgs)
    {
    }
}

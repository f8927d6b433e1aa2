/*
 * Ties the DataImported name to an import payload; the constructor's parameter type fixes the
 * pairing.
 */
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Constants;

namespace MiveLia.Modules.Analytics.Api.Events;

public class DataImportedEvent : AnalyticsEventBase
{
    public DataImportedEvent(DataImportedEventArgs eventArgs) : base(Constants.Events.DataImported, eventArgs)
    {
    }
}

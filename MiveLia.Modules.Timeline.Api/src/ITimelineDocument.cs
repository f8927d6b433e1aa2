/*
 * Tagged document contract holding a settable timeline view model, raising property changes and
 * announcing its disposal.
 */
using System;
using System.ComponentModel;
using MiveLia.Shell.Api.Document;

namespace MiveLia.Modules.Timeline.Api
{
    public interface ITimelineDocument : ITaggedDocument, INotifyPropertyChanged, IDisposable
    {
        ITimelineViewModel Timeline { get; set; }

        event EventHandler Disposed;
    }
}

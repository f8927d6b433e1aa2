/*
 * A tagged document that holds a replaceable session view model and raises Disposed.
 */
using MiveLia.Shell.Api.Document;
using System;

namespace MiveLia.Modules.ImageSession.Api
{
    public interface IImageSessionDocument : ITaggedDocument
    {
        IImageSessionViewModel ViewModel { get; set; }
        event EventHandler Disposed;
    }
}

/*
 * Connects the graph view's clipboard interface to the application's message dispatch. Copy and
 * cut requests become dispatched messages, and pasted text in the handler's own format becomes a
 * paste message that carries the XML and the drop position. Outgoing XML arrives through
 * OnClipboardDataAvailable and is raised to the view tagged with that same format.
 */
using System;
using System.Collections.Generic;
using Brirotra.GraphView.Api;
using IMessage = Drarelix.Viper.Core.Message;
using IPoint = Drarelix.Viper.Model.Point;

namespace MiveLia.Viper.ViewModels.Graph.Handlers;

public class ClipboardHandler : IClipbordHandler
{
    private Action<IMessage> dispatch;
    private const string Format = "ClipboardNodeXml";

    public ClipboardHandler(Action<IMessage> dispatch)
    {
        this.dispatch = dispatch;
    }

    public IEnumerable<string> SupportedFormats => new[] {Format};

    public void RequestClipboardData(RequestClipboardDataReason reason)
    {
        // Any other request reason dispatches nothing.
        if (reason == RequestClipboardDataReason.Copy)
            dispatch(new IMessage.CopySelectedGraphItems());
        else if (reason == RequestClipboardDataReason.Cut)
            dispatch(new IMessage.CutSelectedGraphItems());
    }

    public event Action<ClipboardData> ClipboardDataAvailable;

    public void Paste(ClipboardData data, Point position)
    {
        // Data in a foreign format is ignored, and so is non-string data in this format.
        if (data.Format != Format)
            return;

        if (data.Data is string xml)
        {
            // The view's Point is copied field by field into the model's point type.
            dispatch(new IMessage.PasteGraphItems(xml, new IPoint(position.X, position.Y)));
        }
    }

    public void OnClipboardDataAvailable(string xml)
    {
        ClipboardDataAvailable?.Invoke(new ClipboardData(Format, xml));
    }
}

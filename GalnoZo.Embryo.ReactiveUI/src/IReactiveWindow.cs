/*
 * Declares a window with content, show, hide and close operations, and a Closed event.
 */
using System;

namespace GalnoZo.Embryo.ReactiveUI;

public interface IReactiveWindow
{
    object Content { get; }

    void Show();

    void Hide();

    void Close();

    event EventHandler Closed;
}

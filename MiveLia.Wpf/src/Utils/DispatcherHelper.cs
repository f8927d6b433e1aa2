using System.Windows;
using System.Windows.Threading;

namespace MiveLia.Wpf.Utils;

/// <summary>
/// Runs code on the UI thread of the application.
/// </summary>
public static class DispatcherHelper
{
    /// <summary>
    /// The application's dispatcher, or the current thread's one when no application runs.
    /// </summary>
    public static Dispatcher Dispatcher => Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

    /// <summary>
    /// Runs the action at once when on the UI thread, otherwise waits for the UI thread to run it.
    /// </summary>
    public static void Invoke(Action action)
    {
        if (Dispatcher.CheckAccess())
            action();
        else
            Dispatcher.Invoke(action);
    }
}

using System.Configuration;
using System.Windows.Threading;

namespace MiveLia.Wpf.Utils;

/// <summary>
/// Saves application settings to disk a while after they change.
/// </summary>
public static class SettingsExtensions
{
    /// <summary>
    /// Each change restarts the delay, so a burst of changes is saved once, <paramref name="delay"/>
    /// (one second by default) after the last one.
    /// </summary>
    public static void AutoSaveChanges(this ApplicationSettingsBase settings, TimeSpan? delay = null)
    {
        var timer = new DispatcherTimer(DispatcherPriority.Background, DispatcherHelper.Dispatcher)
        {
            Interval = delay ?? TimeSpan.FromSeconds(1)
        };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            settings.Save();
        };
        settings.PropertyChanged += (_, _) =>
        {
            timer.Stop();
            timer.Start();
        };
    }
}

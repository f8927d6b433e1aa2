/*
 * Declares a two-value choice between absolute-time and elapsed display.
 */
namespace MiveLia.Modules.Timeline.ViewModels.Visualizers;

internal enum DisplayMode
{
    /// <summary>
    /// Value zero, so an unset DisplayMode defaults to this.
    /// </summary>
    AbsoluteTime,

    Elapsed
}

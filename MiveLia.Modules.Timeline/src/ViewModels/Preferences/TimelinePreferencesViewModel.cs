/*
 * Supplies the timeline's entry in the preferences panels, with a fixed title, a fixed key and an
 * icon loaded from an embedded image resource.
 */
using System.Windows.Media;
using MiveLia.Wpf.Utils;
using MiveLia.Shell.Api.Services;
using Prism.Mvvm;

namespace MiveLia.Modules.Timeline.ViewModels.Preferences;

public class TimelinePreferencesViewModel : BindableBase, IPreferencesPanel
{
    public string Title => "Timeline";
    public ImageSource Icon { get; }

    public string Key => "Timeline:General";

    public TimelinePreferencesViewModel()
    {
        // Icon is loaded once from the MiveLia.Wpf assembly resources.
        Icon = Images.FromResource("IconsExtra/Track_64x.png", "MiveLia.Wpf");
    }
}

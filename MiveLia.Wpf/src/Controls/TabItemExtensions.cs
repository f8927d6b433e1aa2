using System.Windows;

namespace MiveLia.Wpf.Controls;

/// <summary>
/// Estension methods for TabItems, allows us to use a different icon for the item (as opposed to the content preview icon), and change the header to use a
/// custom text.
/// </summary>
public static class TabItemExtensions
{
    /// <summary>
    /// Header icon shown instead of the content preview icon; AffectsRender redraws the item when
    /// it changes.
    /// </summary>
    public static readonly DependencyProperty Icon = DependencyProperty.RegisterAttached("Icon", typeof(UIElement),
        typeof(TabItemExtensions), new FrameworkPropertyMetadata(default(UIElement), FrameworkPropertyMetadataOptions.AffectsRender));

    public static UIElement GetIcon(DependencyObject dp)
    {
        return (UIElement)dp.GetValue(Icon);
    }

    public static void SetIcon(DependencyObject dp, UIElement value)
    {
        dp.SetValue(Icon, value);
    }

    /// <summary>
    /// Custom header text for the tab, null by default.
    /// </summary>
    public static readonly DependencyProperty HeaderText = DependencyProperty.RegisterAttached("HeaderText", typeof(string), typeof(TabItemExtensions),
        new FrameworkPropertyMetadata(default(string), FrameworkPropertyMetadataOptions.AffectsRender));

    public static string GetHeaderText(DependencyObject dp)
    {
        return (string)dp.GetValue(HeaderText);
    }

    public static void SetHeaderText(DependencyObject dp, string value)
    {
        dp.SetValue(HeaderText, value);
    }
}

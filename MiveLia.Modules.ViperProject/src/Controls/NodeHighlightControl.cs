/*
 * A lookless control drawn entirely by a default style keyed by its own type. It only carries a
 * corner radius, a notification message type that selects the kind of highlight, and an icon
 * margin for that template to bind to. Defaults are square corners, the Instruction type and a
 * zero margin.
 */
using Drarelix.Viper.Model;
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.ViperProject.Controls;

public class NodeHighlightControl : Control
{
    public static readonly DependencyProperty CornerRadiusProperty;
    public static readonly DependencyProperty HighlightTypeProperty;
    public static readonly DependencyProperty IconMarginProperty;

    static NodeHighlightControl()
    {
        CornerRadiusProperty = DependencyProperty.Register(
            nameof(CornerRadius), typeof(CornerRadius), typeof(NodeHighlightControl),
            new FrameworkPropertyMetadata(new CornerRadius()));
        HighlightTypeProperty = DependencyProperty.Register(
            nameof(HighlightType), typeof(NotificationMessageType), typeof(NodeHighlightControl),
            new FrameworkPropertyMetadata(NotificationMessageType.Instruction));
        IconMarginProperty = DependencyProperty.Register(
            nameof(IconMargin), typeof(Thickness), typeof(NodeHighlightControl),
            new FrameworkPropertyMetadata(new Thickness(0)));
        // Without this override the control would take the theme style of its base Control and
        // never find the template defined for this type.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(NodeHighlightControl), new FrameworkPropertyMetadata(typeof(NodeHighlightControl)));
    }

    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    public NotificationMessageType HighlightType
    {
        get => (NotificationMessageType)GetValue(HighlightTypeProperty);
        set => SetValue(HighlightTypeProperty, value);
    }

    public Thickness IconMargin
    {
        get => (Thickness)GetValue(IconMarginProperty);
        set => SetValue(IconMarginProperty, value);
    }
}

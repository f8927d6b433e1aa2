/*
 * A lookless control drawn by a default style keyed by its own type; its only setting is
 * CornerRadius, square by default, for that template to bind to.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.ViperProject.Controls;

public class SelectionBorderControl : Control
{
    public static readonly DependencyProperty CornerRadiusProperty;

    static SelectionBorderControl()
    {
        CornerRadiusProperty = DependencyProperty.Register(
            nameof(CornerRadius), typeof(CornerRadius), typeof(SelectionBorderControl), new FrameworkPropertyMetadata(new CornerRadius()));
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectionBorderControl), new FrameworkPropertyMetadata(typeof(SelectionBorderControl)));
    }

    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }
}

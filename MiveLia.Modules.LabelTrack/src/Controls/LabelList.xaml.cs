/*
 * A user control with two bindable dependency properties: an untyped item source and the selected
 * label. Pressing the mouse on a row tells that row's EditableLabel to select itself.
 */
using MiveLia.Modules.LabelTrack.ViewModels;
using MiveLia.Track.Repositories;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MiveLia.Modules.LabelTrack.Controls;

internal partial class LabelList : UserControl
{
    public object Items
    {
        get => GetValue(ItemsProperty);
        set => SetValue(ItemsProperty, value);
    }
    public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
        nameof(Items),
        typeof(object),
        typeof(LabelList));

    public ILabel SelectedItem
    {
        get => (ILabel)GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }
    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
       nameof(SelectedItem),
       typeof(ILabel),
       typeof(LabelList));

    public LabelList()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Only senders whose data context is an EditableLabel react; other elements are ignored.
    /// SelectedItem is not written here, so any change to it comes from what Select does or from
    /// bindings.
    /// </summary>
    private void RowMouseDown(object sender, MouseButtonEventArgs e)
    {

        if (sender is FrameworkElement ele)
        {
            if (ele.DataContext is EditableLabel l)
            {
                l.Select();
            }
        }
    }
}

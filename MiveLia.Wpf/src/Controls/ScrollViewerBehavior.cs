/*
 * Attached bool property that keeps a ScrollViewer pinned to its end: turning it on subscribes to
 * ScrollChanged and scrolls down, and turning it off unsubscribes. On any element other than a
 * ScrollViewer it has no effect.
 */
using System.Windows;
using System.Windows.Controls;


namespace MiveLia.Wpf.Controls;

/// <summary>
/// A behavior that adds the ability to have the output text always scroll
/// to the end of the content.
/// </summary>
public static class ScrollViewerBehavior
{
    #region Public static fields


    public static readonly DependencyProperty AutoScrollToEndProperty = 
        DependencyProperty.RegisterAttached("AutoScrollToEnd", typeof(bool), typeof(ScrollViewerBehavior), new UIPropertyMetadata(false, OnAutoScrollToEndChanged));

    #endregion

    #region Public static methods

    public static bool GetAutoScrollToEnd(DependencyObject obj)
    {
        return (bool)obj.GetValue(AutoScrollToEndProperty);
    }

    public static void SetAutoScrollToEnd(DependencyObject obj, bool value)
    {
        obj.SetValue(AutoScrollToEndProperty, value);
    }

    #endregion

    #region Private static methods

    private static void OnAutoScrollToEndChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not(ScrollViewer scrollViewer))
            return;

        // WPF runs this callback only when the value actually changes, so setting it true twice
        // never subscribes the handler twice.
        if ((bool)e.NewValue)
        {
            scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            scrollViewer.ScrollToBottom();
        }
        else
        {
            scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
        }
    }


    private static void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // Only a taller extent, such as appended output, triggers the jump; scrolling by the user
        // changes the offset but not the extent, so it is left alone.
        if (sender is (ScrollViewer scrollViewer) && (e.ExtentHeightChange > 0))
        {
            scrollViewer.ScrollToBottom();
        }
    }
    #endregion
}

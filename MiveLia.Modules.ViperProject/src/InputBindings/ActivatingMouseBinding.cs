/*
 * Overrides the metadata of the inherited Command property so that every command assignment runs
 * OnCommandPropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace MiveLia.Modules.ViperProject.InputBindings;

// Based on stackoverflow answer: https://stackoverflow.com/questions/5117872/wpf-how-do-i-disable-a-mouse-binding-as-a-result-of-my-view-model
//
// WARNING: It should still be checked inside the (View Model) command execute method. 
//
public class ActivatingMouseBinding : MouseBinding
{
    static ActivatingMouseBinding()
    {
        CommandProperty.OverrideMetadata(typeof(ActivatingMouseBinding),
            new FrameworkPropertyMetadata(null, OnCommandPropertyChanged));
    }

    /// <summary>
    /// Moves the CanExecuteChanged subscription from the previous command to the new one, so a
    /// replaced command stops notifying. A null value on either side fails the pattern test and is
    /// skipped.
    /// </summary>
    private static void OnCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is ICommand o)
        {
            o.CanExecuteChanged -= OnCanExecuteChanged;
        }

        if (e.NewValue is ICommand n)
        {
            n.CanExecuteChanged += OnCanExecuteChanged;
        }
    }

    private static void OnCanExecuteChanged(object? sender, EventArgs e) { }
}

/*
 * Lets a MenuItem run an ICommand set as an attached property and keeps its IsEnabled in step with
 * that command's CanExecute. Setting Command on a MenuItem hooks its Click and DataContextChanged
 * events and a per-item CommandManager.RequerySuggested handler, and clearing it unhooks them.
 * Every trigger ends in RefreshCanExecute, which queues a CanExecute check on the dispatcher.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.ViperProject.Behaviors;

public static class MenuItemEx
{
    /// <summary>
    /// The change callback wires events only for MenuItem targets, so on any other element the
    /// value is stored but has no effect.
    /// </summary>
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(MenuItemEx), new FrameworkPropertyMetadata(null, OnCommandChanged));

    public static readonly DependencyProperty CommandParameterProperty =
        DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(MenuItemEx), new FrameworkPropertyMetadata(null, OnCommandParameterChanged));

    /// <summary>
    /// A private per-item slot that holds the RequerySuggested delegate, so the exact instance that
    /// was subscribed can be removed later.
    /// </summary>
    private static readonly DependencyProperty RequeryHandlerProperty =
        DependencyProperty.RegisterAttached("RequeryHandler", typeof(System.EventHandler), typeof(MenuItemEx), new PropertyMetadata(null));

    public static ICommand GetCommand(DependencyObject d)
    {
        return (ICommand)d.GetValue(CommandProperty);
    }

    public static void SetCommand(DependencyObject d, ICommand value)
    {
        d.SetValue(CommandProperty, value);
    }

    public static object GetCommandParameter(DependencyObject d)
    {
        return d.GetValue(CommandParameterProperty);
    }

    public static void SetCommandParameter(DependencyObject d, object value)
    {
        d.SetValue(CommandParameterProperty, value);
    }

    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MenuItem menuItem)
        {
            // Handlers are added only when the command goes from null to a value and removed when it
            // goes back to null, so swapping one command for another does not add a second Click handler.
            if (e.OldValue is null && e.NewValue is ICommand)
            {
                menuItem.Click += OnMenuItemClicked;

                menuItem.DataContextChanged += OnMenuItemDataContextChanged;

                // This lambda captures this item. Keeping it in RequeryHandlerProperty lets the
                // removal branch find the same delegate, because a newly built lambda would not
                // match it.
                System.EventHandler requeryHandler = (_, _) => RefreshCanExecute(menuItem);
                menuItem.SetValue(RequeryHandlerProperty, requeryHandler);
                CommandManager.RequerySuggested += requeryHandler;
            }
            else if (e.OldValue is ICommand && e.NewValue is null)
            {
                menuItem.Click -= OnMenuItemClicked;
                menuItem.DataContextChanged -= OnMenuItemDataContextChanged;
                if (menuItem.GetValue(RequeryHandlerProperty) is System.EventHandler requeryHandler)
                {
                    CommandManager.RequerySuggested -= requeryHandler;
                    menuItem.ClearValue(RequeryHandlerProperty);
                }
            }

            // This runs after every change, including a swap between two commands, so the item
            // reflects the new command. When the command becomes null, the queued check finds no
            // command and leaves IsEnabled as it was.
            RefreshCanExecute(menuItem);
        }
    }

    private static void OnMenuItemDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is MenuItem menuItem)
        {
            RefreshCanExecute(menuItem);
        }
    }

    private static void OnCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MenuItem menuItem)
        {
            RefreshCanExecute(menuItem);
        }
    }

    private static void OnMenuItemClicked(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem menuItem)
        {
            var command = GetCommand(menuItem);
            if (command is not null)
            {
                var param = GetCommandParameter(menuItem);
                // CanExecute is checked again here because IsEnabled is set asynchronously and can
                // lag behind the command's current state.
                if (command.CanExecute(param))
                {
                    command.Execute(param);
                }
            }
        }
    }

    private static void RefreshCanExecute(MenuItem menuItem)
    {
        // BeginInvoke queues the work instead of running it now. The command and parameter are
        // read when the work runs, so after several quick changes the last queued check sees the
        // latest values.
        DispatcherHelper.Dispatcher.BeginInvoke(() =>
        {
            var command = GetCommand(menuItem);
            if (command is not null)
            {
                var param = GetCommandParameter(menuItem);
                menuItem.IsEnabled = command.CanExecute(param);
            }
        });
    }
}

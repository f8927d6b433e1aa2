/*
 * Attached properties that let a PasswordBox take part in data binding, because
 * PasswordBox.Password is not a dependency property. Setting BindPassword to true subscribes to
 * PasswordChanged, which copies each typed password into BoundPassword, where a binding can carry
 * it onward. A change to BoundPassword coming from the binding is written back into the box, with
 * the handler detached during that write so the two directions do not feed each other.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views;

// https://stackoverflow.comquestions/4518051/binding-the-passwordbox/36558899#36558899
internal static class PasswordBoxExtensions
{
    public static readonly DependencyProperty BoundPassword =
        DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxExtensions), new PropertyMetadata(null, OnBoundPasswordChanged));

    public static readonly DependencyProperty BindPassword =
        DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(PasswordBoxExtensions), new PropertyMetadata(false, OnBindPasswordChanged));

    private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // this is required so that updates from UpdateSourceTrigger=PropertyChanged wont ruin the
        // current position of the cursor in the password box.
        var box = d as PasswordBox;
        box!.PasswordChanged -= HandlePasswordChanged;

        var newPassword = (string)e.NewValue;

        if (box.Password != newPassword)
            box.Password = newPassword;

        box.PasswordChanged += HandlePasswordChanged;
    }

    private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
    {
        if (dp is not PasswordBox passwordBox)
        {
            return;
        }

        // The old value unsubscribes and the new value subscribes, so turning binding off detaches
        // the handler. The callback fires only on a real change, so the handler is never attached
        // twice.
        var wasBound = (bool)e.OldValue;
        var isBound = (bool)e.NewValue;

        if (wasBound)
        {
            passwordBox.PasswordChanged -= HandlePasswordChanged;
        }

        if (isBound)
        {
            passwordBox.PasswordChanged += HandlePasswordChanged;
        }
    }

    private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
    {
        PasswordBox passwordBox = (PasswordBox)sender;
        // Each keystroke pushes the whole current password into BoundPassword, which runs
        // OnBoundPasswordChanged; its equality check leaves the box untouched in that case.
        SetBoundPassword(passwordBox, passwordBox.Password);
    }

    public static void SetBindPassword(DependencyObject dp, bool value)
    {
        dp.SetValue(BindPassword, value);
    }

    public static bool GetBindPassword(DependencyObject dp)
    {
        return (bool)dp.GetValue(BindPassword);
    }

    public static string GetBoundPassword(DependencyObject dp)
    {
        return (string)dp.GetValue(BoundPassword);
    }

    public static void SetBoundPassword(DependencyObject dp, string value)
    {
        dp.SetValue(BoundPassword, value);
    }
}

/*
 * A Freezable that holds any object in its Data dependency property, so it can sit in resources,
 * receive a binding and hand that value to elements that cannot bind to it directly.
 */
using System.Windows;

namespace MiveLia.Modules.NatrixCloud.Views;

// https://docs.microsoft.com/en-us/dotnet/api/system.windows.freezable.clonecurrentvalue?redirectedfrom=MSDN&view=net-5.0#System_Windows_Freezable_CloneCurrentValue
internal class BindingProxy: Freezable
{
    /// <summary>
    /// Freezable requires this factory for cloning.
    /// </summary>
    protected override Freezable CreateInstanceCore() => new BindingProxy();
    
    public object Data
    {
        get { return GetValue(DataProperty); }
        set { SetValue(DataProperty, value); }
    }

    public static readonly DependencyProperty DataProperty = 
        DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
}

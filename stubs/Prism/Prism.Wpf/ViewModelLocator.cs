// Stand-in for Prism.Mvvm.ViewModelLocator (Prism.Wpf package).
using System.Windows;
using System.Windows.Markup;
using Prism.Ioc;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Dialogs")]

namespace Prism.Mvvm
{
    /// <summary>
    /// The AutoWireViewModel attached property: when true, the view's DataContext becomes a new
    /// instance of the view model registered for the view.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty =
            DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator),
                new PropertyMetadata(null, OnAutoWireViewModelChanged));

        public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool?)e.NewValue == true && d is FrameworkElement view)
                AutoWire(view);
        }

        /// <summary>
        /// Sets the DataContext of the view to its registered view model, created by the container.
        /// </summary>
        internal static void AutoWire(FrameworkElement view)
        {
            var viewModelType = ViewModelLocationProvider.GetViewModelType(view.GetType());
            if (viewModelType != null)
                view.DataContext = ContainerLocator.Container.Resolve(viewModelType);
        }
    }
}

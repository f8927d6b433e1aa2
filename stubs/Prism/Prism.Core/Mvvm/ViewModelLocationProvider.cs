// Stand-in for Prism.Mvvm.ViewModelLocationProvider (Prism.Core package): only the explicit
// view-to-view-model map that dialog and navigation registrations fill.
namespace Prism.Mvvm
{
    /// <summary>
    /// Maps view types to the view model types that are created for them.
    /// </summary>
    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<string, Type> _typeFactories = new Dictionary<string, Type>();

        public static void Register<TView, TViewModel>() => Register(typeof(TView).ToString(), typeof(TViewModel));

        public static void Register(string viewTypeName, Type viewModelType)
        {
            lock (_typeFactories)
                _typeFactories[viewTypeName] = viewModelType;
        }

        /// <summary>
        /// Gets the view model type registered for the view type, or null.
        /// </summary>
        public static Type GetViewModelType(Type viewType)
        {
            lock (_typeFactories)
                return _typeFactories.TryGetValue(viewType.ToString(), out var type) ? type : null;
        }
    }
}

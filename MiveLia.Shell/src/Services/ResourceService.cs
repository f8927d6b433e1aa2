using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using MiveLia.Shell.Api.Services;

namespace MiveLia.Shell.Services;

/// <summary>
/// Merges the modules' resource dictionaries into the application resources.
/// </summary>
internal class ResourceService : IResourceService
{
    /// <summary>
    /// The path is taken inside the named module assembly, or inside the calling assembly when no
    /// module is given, e.g. "/Resources/ImplicitTemplates.xaml".
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddResource(string path, string module = null)
    {
        module ??= Assembly.GetCallingAssembly().GetName().Name;
        var uri = new Uri($"pack://application:,,,/{module};component/{path.TrimStart('/')}", UriKind.Absolute);
        Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
    }

    public T FindResource<T>(object key) where T : class
    {
        return Application.Current.TryFindResource(key) as T;
    }
}

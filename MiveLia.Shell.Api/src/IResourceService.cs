namespace MiveLia.Shell.Api.Services;

/// <summary>
/// Contract for merging compiled resource dictionaries into application resources and looking
/// resources up by key.
/// </summary>
public interface IResourceService
{
    /// <summary>
    /// Adds a resource dictionary to the application resources.
    /// </summary>
    /// <param name="path">A path to a compiled resource dictionary.</param>
    /// <param name="module">The name of the module adding the dictionary.</param>
    void AddResource(string path, string module = null);

    /// <summary>
    /// Finds a resource.
    /// </summary>
    /// <typeparam name="T">Type of resource.</typeparam>
    /// <param name="key">Key used to locate the resource.</param>
    /// <returns>Instance of the resource type <typeparamref name="T"/>.</returns>
    T FindResource<T>(object key) where T : class;
}

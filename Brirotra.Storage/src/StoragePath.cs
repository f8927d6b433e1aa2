namespace Brirotra.Storage;

/// <summary>A path inside a storage file, '/'-separated; a path without a leading '/' is taken from the root.</summary>
public sealed class StoragePath : IEquatable<StoragePath>
{
    public static StoragePath Root { get; } = new("/");

    private readonly string _path;

    public StoragePath(string path)
    {
        _path = string.IsNullOrEmpty(path) ? "/" : path;
    }

    /// <summary>The last segment of the path, or "" for the root.</summary>
    public string Name => _path.TrimEnd('/').Split('/').Last();

    /// <summary>The path from the root, always with a leading '/'.</summary>
    public string FullPath => "/" + _path.Trim('/');

    public StoragePath Combine(string name)
    {
        return new StoragePath(_path.TrimEnd('/') + "/" + name.TrimStart('/'));
    }

    public override string ToString() => _path;

    public bool Equals(StoragePath other) => other is not null && FullPath == other.FullPath;

    public override bool Equals(object obj) => Equals(obj as StoragePath);

    public override int GetHashCode() => FullPath.GetHashCode();

    public static bool operator ==(StoragePath a, StoragePath b) => a is null ? b is null : a.Equals(b);

    public static bool operator !=(StoragePath a, StoragePath b) => !(a == b);
}

namespace QuaneniaSoftware.Internal;

/// <summary>
/// The header of a cached package file: the package path and the listing hash it was written for.
/// </summary>
internal abstract class CachedPackage
{
	public abstract string Path { get; set; }

	public abstract int GetOrder();

	/// <summary>
	/// The hash of the directory listing, stored as the order value of the header.
	/// </summary>
	public int GetListingHash()
	{
		return GetOrder();
	}
}

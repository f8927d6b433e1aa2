namespace QuaneniaSoftware.Internal;

/// <summary>
/// Python naming rules shared by the reflected definitions.
/// </summary>
internal static class NameRules
{
	/// <summary>
	/// A name is public unless it starts with an underscore.
	/// </summary>
	public static bool IsPublicName(string name)
	{
		return !string.IsNullOrEmpty(name) && (name[0] != '_');
	}
}

/// <summary>
/// Constants of Python source files.
/// </summary>
internal static class ApplicationConstants
{
	/// <summary>
	/// The extension of a Python source file.
	/// </summary>
	public const string PythonExtension = ".py";
}

/// <summary>
/// The string hash that a C# string switch uses to pick its case (32-bit FNV-1a).
/// </summary>
internal static class StringHasher
{
	public static uint ComputeStringHash(string text)
	{
		uint hash = 2166136261u;
		if (text != null)
		{
			foreach (char c in text)
				hash = (c ^ hash) * 16777619u;
		}
		return hash;
	}
}

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Stand-in for the assembly's encrypted string table. The table and its key are not part of
	/// this code base, so nothing is decoded: each call returns an opaque token naming the entry.
	/// </summary>
	internal static class TextCipher
	{
		/// <summary>
		/// Returns an opaque token for the entry at the specified offset; it is not the hidden text.
		/// </summary>
		public static string ReadResourceString(int offset)
		{
			return "#" + offset.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}

namespace QuaneniaSoftware.Products.SyntaxEditor.Addons.Python
{
	/// <summary>
	/// Gives the string resources of the add-on. The localized resource table is not part of this
	/// code base, so each string is the name of its <see cref="SRName"/>.
	/// </summary>
	public static class SR
	{
		/// <summary>
		/// Returns the string resource with the specified name.
		/// </summary>
		/// <param name="name">The <see cref="SRName"/> of the string.</param>
		/// <returns>The string resource.</returns>
		public static string GetString(SRName name)
		{
			return name.ToString();
		}
	}
}

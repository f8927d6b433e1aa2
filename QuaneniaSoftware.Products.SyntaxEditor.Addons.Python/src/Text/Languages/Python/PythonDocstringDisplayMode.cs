namespace QuaneniaSoftware.Text.Languages.Python {
	/// <summary>
	/// Identifies how the docstring will be surfaced by completion.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Docstring")]
	public enum PythonDocstringDisplayMode {

		/// <summary>
		/// Only displays the summary portion of the docstring.
		/// </summary>
		Summary,

		/// <summary>
		/// Displays the entire docstring, including all documentation and tags.
		/// </summary>
		All,
	}
}

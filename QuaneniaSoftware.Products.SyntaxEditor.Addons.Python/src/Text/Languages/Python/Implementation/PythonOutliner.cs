namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
	using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Outlining;

	/// <summary>
	/// Represents an <see cref="IOutliner"/> for Python source code.
	/// </summary>
	public class PythonOutliner : IOutliner
	{
		/// <summary>
		/// Gets the <see cref="IOutliningSource"/> for the specified source code.
		/// </summary>
		/// <param name="snapshot">The <see cref="Text.ITextSnapshot"/> for which to get an outlining source.</param>
		/// <returns>An <see cref="IOutliningSource"/> for the specified source code.</returns>
		public IOutliningSource GetOutliningSource(Text.ITextSnapshot snapshot)
		{
			if (snapshot != null)
			{
				var document = snapshot.Document as Text.ICodeDocument;
				if (document != null)
				{
					var pythonParseData = document.ParseData as IPythonParseData;
					if (pythonParseData != null)
					{
						// The regions are built against the snapshot that was parsed and then
						// moved to the requested snapshot, so the offsets match the current text.
						var outliningSource = new PythonOutliningSource(pythonParseData.Snapshot);
						outliningSource.AddNodesFromParseData(pythonParseData);
						outliningSource.TranslateTo(snapshot);
						return outliningSource;
					}
				}
			}
			// Returns null when there is no code document or no Python parse data yet.
			return null;
		}

		/// <summary>
		/// Gets the <see cref="AutomaticOutliningUpdateTrigger"/> associated with the <see cref="IOutliner"/>.
		/// </summary>
		public AutomaticOutliningUpdateTrigger UpdateTrigger
		{
			get
			{
				// Outlining is rebuilt when the parse data changes, because the regions come from
				// the parse.
				return AutomaticOutliningUpdateTrigger.ParseDataChanged;
			}
		}
	}
}

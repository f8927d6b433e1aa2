namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
	using QuaneniaSoftware.Internal;
	using QuaneniaSoftware.Text.Languages.Python.Reflection;

	/// <summary>
	/// Creates <see cref="IPythonContext"/> instances for offsets in Python documents.
	/// </summary>
	public class PythonContextFactory
	{
		/// <summary>
		/// Creates a context for the specified offset, tied to the project that the document's
		/// language provides as a service.
		/// </summary>
		/// <param name="snapshotOffset">The offset in a snapshot.</param>
		/// <param name="kind">What the context describes.</param>
		/// <returns>The <see cref="IPythonContext"/> for the offset.</returns>
		public IPythonContext CreateContext(TextSnapshotOffset snapshotOffset, PythonContextKind kind = PythonContextKind.SelfAndSiblings)
		{
			var context = new PythonContext(snapshotOffset, kind);
			context.Project = snapshotOffset.Snapshot?.Document?.Language?.GetService<IProject>();
			return context;
		}
	}
}

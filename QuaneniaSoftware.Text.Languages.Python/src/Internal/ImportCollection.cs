/*
 * Holds a module's import definitions in a synchronized list whose read-only state comes from a
 * flag set through SetReadOnly. FromItems copies a sequence into a new instance and then flags it
 * read-only. It returns the shared read-only Empty instance when the sequence is null or has no
 * items.
 */
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.Internal
{
	internal class ImportCollection : SimpleSynchronizedCollection<IImportDefinition>, IImportDefinitionCollection, IObservableCollection<IImportDefinition>, IList<IImportDefinition>, ICollection<IImportDefinition>, IEnumerable<IImportDefinition>, System.Collections.IEnumerable
	{
		public static readonly IImportDefinitionCollection Empty;

		private bool isReadOnly;

		public override bool IsReadOnly
		{
			get
			{
				return this.GetReadOnly();
			}
		}

		static ImportCollection()
		{
			ImportCollection collection = new ImportCollection();
			collection.SetReadOnly(true);
			ImportCollection.Empty = collection;
		}

		/// <summary>
		/// Null and empty input both return the same Empty object, so callers get no distinct
		/// instance per call in that case.
		/// </summary>
		internal static IImportDefinitionCollection FromItems(IEnumerable<IImportDefinition> imports)
		{
			if (imports != null && imports.Any<IImportDefinition>())
			{
				ImportCollection collection = new ImportCollection();
				foreach (IImportDefinition import in imports)
				{
					collection.Add(import);
				}
				collection.SetReadOnly(true);
				return collection;
			}
			return ImportCollection.Empty;
		}

		internal bool GetReadOnly()
		{
			return this.isReadOnly;
		}

		internal void SetReadOnly(bool value)
		{
			this.isReadOnly = value;
		}
	}
}

/*
 * Describes one import as a source plus an optional list of merged names. It renders itself as
 * text in one of two forms, depending on whether any merged names are present.
 */
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using System.Text;

namespace QuaneniaSoftware.Internal
{
	internal class ImportDefinition : IImportDefinition
	{
		internal IAliasedTextCollection mergedNames;

		internal IAliasedText source;

		/// <summary>
		/// Never returns null: an unset list is reported as the shared empty collection.
		/// </summary>
		public IAliasedTextCollection MergedNames
		{
			get
			{
				if (this.mergedNames == null)
				{
					return AliasedTextCollection.Empty;
				}
				return this.mergedNames;
			}
		}

		public IAliasedText Source
		{
			get
			{
				return this.source;
			}
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			// With merged names, the text is a prefix, the source, a second resource string, then
			// the names joined by a separator. Without merged names, it is a different prefix
			// followed by the source only.
			if (this.mergedNames != null && this.mergedNames.Count > 0)
			{
				stringBuilder.Append(ResourceCipher.ReadString(66624));
				stringBuilder.Append(this.Source);
				stringBuilder.Append(ResourceCipher.ReadString(66638));
				int num = 0;
				for (int i = 0; i < this.mergedNames.Count; i++)
				{
					// The separator goes before every name but the first, so names a and b give a,
					// separator, b.
					if (num > 0)
					{
						stringBuilder.Append(ResourceCipher.ReadString(66590));
					}
					stringBuilder.Append(this.mergedNames[i]);
					num++;
				}
			}
			else
			{
				stringBuilder.Append(ResourceCipher.ReadString(66658));
				stringBuilder.Append(this.Source);
			}
			return stringBuilder.ToString();
		}
	}
}

#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Internal {
	
	/// <summary>
	/// Represents a collection of <see cref="IFieldDefinition"/> objects.
	/// </summary>
	internal class FieldDefinitionCollection : SimpleSynchronizedCollection<IFieldDefinition>, IFieldDefinitionCollection {

		/// <summary>
		/// A read-only collection instance.
		/// </summary>
		public static readonly IFieldDefinitionCollection EmptyCollection;

		/// <summary>
		/// This is built lazily on first lookup and never rebuilt. Items added after the first
		/// keyed lookup are not seen through it.
		/// </summary>
		private IDictionary<string, IFieldDefinition> cachedNameDictionary;

		private bool isReadOnly;

		/// <summary>
		/// One shared read-only empty instance is handed out for every empty or null input.
		/// </summary>
		static FieldDefinitionCollection() {
			FieldDefinitionCollection collection = new FieldDefinitionCollection();
			collection.SetReadOnlyFlag(true);
			EmptyCollection = collection;
		}

		/// <summary>
		/// Creates an <see cref="IFieldDefinitionCollection"/> from the specified members.
		/// </summary>
		/// <param name="members">The members.</param>
		/// <returns>An <see cref="IFieldDefinitionCollection"/> from the specified members.</returns>
		internal static IFieldDefinitionCollection CreateFromItems(IEnumerable<IFieldDefinition> members) {
			// Null or empty input returns the shared empty instance, not a new collection.
			if ((members != null) && members.Any()) {
				FieldDefinitionCollection result = new FieldDefinitionCollection();
				foreach (IFieldDefinition member in members) result.Add(member);
				
				// The flag is set after the items are added, because Add on a read-only collection
				// would be refused.
				result.SetReadOnlyFlag(true);
				
				return result;
			}
			
			return EmptyCollection;
		}

		private IDictionary<string, IFieldDefinition> GetCachedNameDictionary() {
			IDictionary<string, IFieldDefinition> dictionary = cachedNameDictionary;
			if (dictionary == null) {
				dictionary = new Dictionary<string, IFieldDefinition>();
				foreach (IFieldDefinition item in this) {
					if (item.Name != null)
						dictionary[item.Name] = item;
				}
				cachedNameDictionary = dictionary;
			}

			return dictionary;
		}

		internal bool GetReadOnlyFlag() {
			return isReadOnly;
		}

		internal void SetReadOnlyFlag(bool value) {
			isReadOnly = value;
		}

		/// <summary>
		/// Gets a value indicating whether the collection is read-only.
		/// </summary>
		/// <value>
		/// <c>true</c> if the collection is read-only; otherwise, <c>false</c>.
		/// </value>
		public override bool IsReadOnly {
			get { return this.GetReadOnlyFlag(); }
		}

		/// <summary>
		/// Gets the item at the specified key.
		/// </summary>
		public IFieldDefinition this[string key] {
			get {
				if (key == null) throw new ArgumentNullException(nameof(key));
				IFieldDefinition item;
				if (this.GetCachedNameDictionary().TryGetValue(key, out item)) return item;
				// A missing key gives null rather than an exception; only a null key throws.
				return null;
			}
		}


	}
}

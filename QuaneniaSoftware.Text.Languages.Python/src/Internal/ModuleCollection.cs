/*
 * Holds module definitions in a synchronized list with lookup by module name. The name dictionary
 * is built from the current items on the first lookup and dropped whenever an item is added, so
 * the next lookup rebuilds it. FromItems fills a new instance and flags it read-only. For null or
 * empty input it returns the shared read-only Empty instance.
 */
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.Internal
{
	internal class ModuleCollection : SimpleSynchronizedCollection<IModuleDefinition>, IModuleDefinitionCollection, IObservableCollection<IModuleDefinition>, IList<IModuleDefinition>, ICollection<IModuleDefinition>, IEnumerable<IModuleDefinition>, System.Collections.IEnumerable
	{
		public static readonly IModuleDefinitionCollection Empty;

		private IDictionary<string, IModuleDefinition> modulesByName;

		private bool isReadOnly;

		public override bool IsReadOnly
		{
			get
			{
				return this.GetReadOnly();
			}
		}

		/// <summary>
		/// A null name throws, and an unknown name returns null.
		/// </summary>
		public IModuleDefinition this[string name]
		{
			get
			{
				IModuleDefinition result;
				if (name == null)
				{
					throw new ArgumentNullException(ResourceCipher.ReadString(3980));
				}
				if (this.GetModulesByName().TryGetValue(name, out result))
				{
					return result;
				}
				return null;
			}
		}

		static ModuleCollection()
		{
			ModuleCollection collection = new ModuleCollection();
			collection.SetReadOnly(true);
			ModuleCollection.Empty = collection;
		}

		internal static IModuleDefinitionCollection FromItems(IEnumerable<IModuleDefinition> modules)
		{
			if (modules != null && modules.Any<IModuleDefinition>())
			{
				ModuleCollection collection = new ModuleCollection();
				foreach (IModuleDefinition module in modules)
				{
					collection.Add(module);
				}
				collection.SetReadOnly(true);
				return collection;
			}
			return ModuleCollection.Empty;
		}

		/// <summary>
		/// Names are read through each module's IReflectionDefinition view. Modules with a null
		/// name are left out, and for a repeated name the module that comes later in the list wins.
		/// </summary>
		private IDictionary<string, IModuleDefinition> GetModulesByName()
		{
			IDictionary<string, IModuleDefinition> dictionary = this.modulesByName;
			if (dictionary == null)
			{
				dictionary = new Dictionary<string, IModuleDefinition>();
				foreach (IModuleDefinition module in this)
				{
					string moduleName = ((IReflectionDefinition)module).Name;
					if (moduleName != null)
					{
						dictionary[moduleName] = module;
					}
				}
				this.modulesByName = dictionary;
			}
			return dictionary;
		}

		/// <summary>
		/// Clearing the cache after the base handling means a module added after an earlier lookup
		/// is still found by the next lookup.
		/// </summary>
		protected override void OnItemAdded(int index, IModuleDefinition item)
		{
			base.OnItemAdded(index, item);
			this.modulesByName = null;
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

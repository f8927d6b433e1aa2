/*
 * Holds a module's function definitions in a synchronized list and adds lookup by function name
 * through a dictionary that is built from the items on the first lookup and then kept. The
 * read-only state that IsReadOnly reports comes from a flag set through SetReadOnly. FromItems
 * copies a sequence into a new instance and flags it read-only afterwards. For a null or empty
 * sequence it returns the single shared Empty instance instead.
 */
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.Internal
{
	internal class FunctionCollection : SimpleSynchronizedCollection<IFunctionDefinition>, IFunctionDefinitionCollection, IObservableCollection<IFunctionDefinition>, IList<IFunctionDefinition>, ICollection<IFunctionDefinition>, IEnumerable<IFunctionDefinition>, System.Collections.IEnumerable
	{
		/// <summary>
		/// Shared read-only instance with no items, created in the static constructor and handed
		/// out wherever there is nothing to hold.
		/// </summary>
		public static readonly IFunctionDefinitionCollection Empty;

		private IDictionary<string, IFunctionDefinition> functionsByName;

		private bool isReadOnly;

		public override bool IsReadOnly
		{
			get
			{
				return GetReadOnly();
			}
		}

		/// <summary>
		/// A null name throws, while a name no function carries returns null rather than throwing.
		/// </summary>
		public IFunctionDefinition this[string functionName]
		{
			get
			{
				IFunctionDefinition result;
				if (functionName == null)
				{
					throw new ArgumentNullException(ResourceCipher.ReadString(3980));
				}
				if (GetFunctionsByName().TryGetValue(functionName, out result))
				{
					return result;
				}
				return null;
			}
		}

		static FunctionCollection()
		{
			FunctionCollection collection = new FunctionCollection();
			collection.SetReadOnly(true);
			FunctionCollection.Empty = collection;
		}

		/// <summary>
		/// The flag is set only after every item is added, so the adds run while the collection
		/// still reports itself writable.
		/// </summary>
		internal static IFunctionDefinitionCollection FromItems(IEnumerable<IFunctionDefinition> functions)
		{
			if (functions != null && functions.Any<IFunctionDefinition>())
			{
				FunctionCollection collection = new FunctionCollection();
				foreach (IFunctionDefinition functionDefinitions in functions)
				{
					collection.Add(functionDefinitions);
				}
				collection.SetReadOnly(true);
				return collection;
			}
			return FunctionCollection.Empty;
		}

		/// <summary>
		/// Items with a null name are skipped, and when names repeat the later item wins, so for
		/// items named f, g, f the lookup of f returns the third item. Once built, the dictionary
		/// is never reset by this class.
		/// </summary>
		private IDictionary<string, IFunctionDefinition> GetFunctionsByName()
		{
			IDictionary<string, IFunctionDefinition> dictionary = this.functionsByName;
			if (dictionary == null)
			{
				dictionary = new Dictionary<string, IFunctionDefinition>();
				foreach (IFunctionDefinition function in this)
				{
					if (function.Name != null)
					{
						dictionary[function.Name] = function;
					}
				}
				this.functionsByName = dictionary;
			}
			return dictionary;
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

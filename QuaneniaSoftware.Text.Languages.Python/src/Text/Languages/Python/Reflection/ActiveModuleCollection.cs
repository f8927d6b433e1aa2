/*
 * Provides a process-wide package repository slot and the internal collections used for active
 * modules and import aliases. ActiveModuleCollection asks the project's resolver to load and
 * resolve a compilation unit, then adds the resulting module while holding the collection lock.
 * When a module with the same key is already stored, its OnItemAdding and OnItemAdded hooks
 * replace that module, passing its position between them in the existingIndex field. AliasedText
 * renders one imported name with an optional alias. AliasedTextCollection builds read-only lists
 * of these and returns one shared Empty instance for null or empty input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection
{
    /// <summary>
    /// Provides a static ambient entry points into the <see cref="IPackageRepository"/> in use.
    /// </summary>
    public static class AmbientPackageRepositoryProvider
    {
        /// <summary>
        /// A plain static field with no locking; whatever value was set last is what every caller
        /// reads.
        /// </summary>
        private static IPackageRepository repository;

        /// <summary>
        /// Gets the ambient entry points into the <see cref="IPackageRepository"/> in use.
        /// </summary>
        public static IPackageRepository Repository
        {
            get
            {
                return repository;
            }

            set
            {
                repository = value;
            }

        }
    }
}

namespace QuaneniaSoftware.Internal
{
    internal class ActiveModuleCollection : KeyedSynchronizedCollection<IModuleDefinition>, IActiveModuleCollection, IKeyedObservableCollection<IModuleDefinition>, IObservableCollection<IModuleDefinition>, IList<IModuleDefinition>, ICollection<IModuleDefinition>, IEnumerable<IModuleDefinition>, IEnumerable
    {
        /// <summary>
        /// Position of the module being replaced during an insertion, or -1 when there is none;
        /// OnItemAdding writes it and OnItemAdded consumes and resets it.
        /// </summary>
        private int existingIndex;

        private IProject project;

        public ActiveModuleCollection(IProject project)
        {
            existingIndex = -1;
            if (project == null)
                throw new ArgumentNullException("project");
            this.project = project;
        }

        /// <summary>
        /// Returns null without touching the collection when the project has no resolver or the
        /// resolver yields no module; otherwise returns the module it added.
        /// </summary>
        public IModuleDefinition Add(string key, CompilationUnit compilationUnit)
        {
            if ((object)compilationUnit == null)
                throw new ArgumentNullException("compilationUnit");
            if (project != null && project.Resolver != null)
            {
                IModuleDefinition module = project.Resolver.LoadAndResolveModule(key, compilationUnit, true);
                if (module != null)
                {
                    object syncRoot;
                    // Holding SyncRoot around Add keeps the insertion and the hook-driven removal
                    // of any older module together as one step for other users of that lock.
                    Monitor.Enter(syncRoot = ((ICollection)this).SyncRoot);
                    try
                    {
                        Add(module);
                    }
                    finally
                    {
                        Monitor.Exit(syncRoot);
                    }

                    return module;
                }

            }

            return null;
        }

        protected override void OnItemAdded(int index, IModuleDefinition item)
        {
            // Removes the older module with the same key if OnItemAdding found one; the Count
            // check skips the removal when that index is no longer within the collection.
            if (existingIndex != -1)
            {
                if (existingIndex < Count)
                    RemoveAt(existingIndex);
                // Reset so the next insertion starts with no pending replacement.
                existingIndex = -1;
            }

            base.OnItemAdded(index, item);
        }

        protected override void OnItemAdding(int index, IModuleDefinition item)
        {
            if (item != null)
            {
                // Inserting at or before the old entry pushes it one place to the right, so its
                // index is bumped. For example, with [a, b, c], inserting b2 at 0 gives [b2, a, b,
                // c] and the old b moves from 1 to 2; appending b2 at 3 leaves it at 1.
                existingIndex = IndexOf(item.Key);
                if (existingIndex != -1 && index <= existingIndex)
                    existingIndex++;
                base.OnItemAdding(index, item);
            }
            else
                throw new ArgumentNullException("item");
        }
    }
}

namespace QuaneniaSoftware.Internal
{
    internal class AliasedText : IAliasedText
    {
        public static readonly IAliasedText Default;

        private string alias;

        private string text;

        /// <summary>
        /// The alias is optional; ToString appends " as " and the alias only when the alias is
        /// non-empty, so text numpy with alias np renders as "numpy as np".
        /// </summary>
        public AliasedText(string text, string alias = null)
        {
            Text = text;
            Alias = alias;
        }

        public string Alias
        {
            get
            {
                return alias;
            }

            private set
            {
                alias = value;
            }

        }

        public string Text
        {
            get
            {
                return text;
            }

            private set
            {
                text = value;
            }

        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(Text);
            if (!string.IsNullOrEmpty(Alias))
            {
                builder.Append(" as ");
                builder.Append(Alias);
            }

            return builder.ToString();
        }

        static AliasedText()
        {
            // The shared default is the "*" wildcard with no alias.
            Default = new AliasedText("*");
        }
    }
}

namespace QuaneniaSoftware.Internal
{
    internal class AliasedTextCollection : SimpleSynchronizedCollection<IAliasedText>, IAliasedTextCollection, IObservableCollection<IAliasedText>, IList<IAliasedText>, ICollection<IAliasedText>, IEnumerable<IAliasedText>, IEnumerable
    {
        public static readonly IAliasedTextCollection Empty;

        private bool isReadOnly;

        /// <summary>
        /// Returns the shared Empty for null or empty input. Otherwise it copies the items into a
        /// new collection and marks it read-only only after all of them are added.
        /// </summary>
        internal static IAliasedTextCollection FromEnumerable(IEnumerable<IAliasedText> items)
        {
            if (items != null && items.Any())
            {
                AliasedTextCollection collection = new AliasedTextCollection();
                foreach (IAliasedText item in items)
                {
                    collection.Add(item);
                }

                collection.SetIsReadOnly(true);
                return collection;
            }

            return Empty;
        }

        internal bool GetIsReadOnly()
        {
            return isReadOnly;
        }

        internal void SetIsReadOnly(bool value)
        {
            isReadOnly = value;
        }

        public override bool IsReadOnly
        {
            get
            {
                return GetIsReadOnly();
            }

        }

        public AliasedTextCollection()
        {
        }

        /// <summary>
        /// Empty is created once and marked read-only, so every call to FromEnumerable with no
        /// items returns this same instance.
        /// </summary>
        static AliasedTextCollection()
        {
            AliasedTextCollection collection = new AliasedTextCollection();
            collection.SetIsReadOnly(true);
            Empty = collection;
        }
    }
}

namespace QuaneniaSoftware.Internal {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Languages.Python.Reflection;
	using QuaneniaSoftware.Text.Utility;
	
	//////////////////////////////////////////////////////////////////////////////////////////
	internal class FileModuleReference : IModuleReference, IReflectionDefinition {
		/// <summary>
		/// <para>Initializes a new instance of the <see cref="FileModuleReference"/> class.
		/// </para>
		/// </summary>
		/// <param name="path">The path to the module file.</param>
		public FileModuleReference(string path) {
			this.Path = path;
			// GetFileNameWithoutExtension can throw on a malformed path; the outer handler then
			// falls back to a fixed name and uses the whole path as the package path.
			try {
				this.Name = System.IO.Path.GetFileNameWithoutExtension(path);
				// The directory lookup has its own handler so a valid name is kept when only the
				// parent folder cannot be found; the package path then falls back to the full
				// path.
				try {
					this.PackagePath = System.IO.Path.GetDirectoryName(path);
				}
				catch (ArgumentException) {
					this.PackagePath = path;
				}
			}
			catch (ArgumentException) {
				this.Name = ResourceCipher.ReadString(67060);
				this.PackagePath = path;
			}
		}

		/// <summary>
		/// File modules are read from disk, so this is always false.
		/// </summary>
		public bool IsBuiltin { get { return false; } }

		public string Name { get; private set; }

		public string PackagePath { get; private set; }

		public string Path { get; private set; }

		public override string ToString() {
			var toStringBuilder = new System.Text.StringBuilder();
			toStringBuilder.Append(ResourceCipher.ReadString(67066));
			toStringBuilder.Append(this.Name);
			toStringBuilder.Append(ResourceCipher.ReadString(234));

			return toStringBuilder.ToString();
		}
	}
	
	//////////////////////////////////////////////////////////////////////////////////////////
	internal class PackageDefinition : PackageReference, IPackageDefinition, IKeyedObject, IPackageReference, IReflectionDefinition {
		internal IPackageReferenceCollection childPackages;
		internal IModuleDefinitionCollection modules;
		
		/// <summary>
		/// <para>Initializes a new instance of the <see cref="PackageDefinition"/> class.
		/// </para>
		/// </summary>
		/// <param name="path">The path to the package folder.</param>
		public PackageDefinition(string path) : base(path) {}

		/// <summary>
		/// Keyed by full path rather than name, since packages in different folders can share a
		/// name.
		/// </summary>
		string IKeyedObject.Key {
			get { return this.Path; }
		}
		
		public IPackageReferenceCollection ChildPackages {
			// A null field reads as the shared empty collection, so callers never see null here.
			get { return this.childPackages ?? PackageReferenceCollection.Empty; }
		}
		
		public IModuleDefinitionCollection Modules {
			// As with ChildPackages, a missing list reads as the shared empty collection.
			get { return this.modules ?? ModuleCollection.Empty; }
		}
		
		public override string ToString() {
			var toStringBuilder = new StringBuilder();
			toStringBuilder.Append(ResourceCipher.ReadString(67112));
			toStringBuilder.Append(this.Name);
			// The child package and module counts are added only when nonzero, so an empty package
			// shows just its name.
			if (this.ChildPackages.Count > 0) {
				toStringBuilder.Append(ResourceCipher.ReadString(66590));
				toStringBuilder.Append(this.ChildPackages.Count);
				toStringBuilder.Append(ResourceCipher.ReadString(67162));
			}
			if (this.Modules.Count > 0) {
				toStringBuilder.Append(ResourceCipher.ReadString(66590));
				toStringBuilder.Append(this.Modules.Count);
				toStringBuilder.Append(ResourceCipher.ReadString(67194));
			}
			toStringBuilder.Append(ResourceCipher.ReadString(234));

			return toStringBuilder.ToString();
		}
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	internal class ModuleInfo : CachedPackage {
		private int order;

		public override int GetOrder() {
			return this.order;
		}

		public void SetOrder(int value) {
			this.order = value;
		}

		public override string Path { get; set; }
	}

	/// <summary>
	/// Represents a Python package that has NOT been reflected.
	/// </summary>
	/// <remarks>See also: <see cref="PackageDefinition"/> to get the defintions.</remarks>
	internal class PackageReference : IPackageReference, IReflectionDefinition {
		/// <summary>
		/// <para>Initializes a new instance of the <see cref="PackageReference"/> class.</para>
		/// </summary>
		/// <param name="path">The path to the package folder.</param>
		public PackageReference(string path) {
			this.Path = path;
			try {
				// GetFileName keeps the last path segment, so for "lib/numpy" the name is "numpy";
				// a path ending in a separator gives an empty name.
				this.Name = System.IO.Path.GetFileName(path);
			}
			catch (ArgumentException) {
				this.Name = ResourceCipher.ReadString(67060);
			}
		}

		public string Name { get; private set; }

		public string Path { get; private set; }

		public override string ToString() {
			var toStringBuilder = new StringBuilder();
			toStringBuilder.Append(ResourceCipher.ReadString(67214));
			toStringBuilder.Append(this.Name);
			toStringBuilder.Append(ResourceCipher.ReadString(234));

			return toStringBuilder.ToString();
		}
	}

	//////////////////////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// Represents a synchronized collection of <see cref="IPackageReference"/> instances.
	/// </summary>
	internal class PackageReferenceCollection : SimpleSynchronizedCollection<IPackageReference>, IPackageReferenceCollection {
		public static readonly IPackageReferenceCollection Empty;

		private IDictionary<string?, IPackageReference> dictionaryCache;
		private bool isReadOnly;

		/// <summary>
		/// Empty is marked read-only so the instance shared by every caller cannot be changed.
		/// </summary>
		static PackageReferenceCollection() {
			var emptyCollection = new PackageReferenceCollection();
			emptyCollection.SetIsReadOnly(true);
			Empty = emptyCollection;
		}

		internal static IPackageReferenceCollection Create(IEnumerable<IPackageReference>? packageReferences) {
			// A null or empty source returns the shared Empty instance instead of a new
			// collection, so callers must not expect a distinct object.
			if ((packageReferences != null) && (packageReferences.Any())) {
				var result = new PackageReferenceCollection();
				foreach (var packageReference in packageReferences)
					result.Add(packageReference);
				// Read-only is set only after all items are added, so the fill loop runs while the
				// collection still accepts changes.
				result.SetIsReadOnly(true);
				return result;
			}
			return Empty;
		}

		/// <summary>
		/// Gets a cached dictionary for faster name lookups.
		/// </summary>
		/// <returns>
		/// A <see cref="IDictionary&lt;System.String, IPackageReference&gt;"/> instance.
		/// </returns>
		private IDictionary<string?, IPackageReference> GetDictionaryCache() {
			// The cache is built on first lookup and never rebuilt, so it is only accurate for
			// collections made read-only right after filling, as Create does; items added later
			// are not found by name.
			var cache = this.dictionaryCache;
			if (cache == null) {
				cache = new Dictionary<string?, IPackageReference>();
				// Items with a null name are skipped, and a later item with the same name replaces
				// an earlier one, so lookup returns the last match.
				foreach (var item in this) {
					if (item.Name != null)
						cache[item.Name] = item;
				}
				this.dictionaryCache = cache;
			}
			return cache;
		}

		internal bool GetIsReadOnly() {
			return this.isReadOnly;
		}

		internal void SetIsReadOnly(bool value) {
			this.isReadOnly = value;
		}

		public override bool IsReadOnly => this.GetIsReadOnly();

		/// <summary>
		/// Gets the <see cref="IPackageReference"/> having the specified <paramref name="name"/>.
		/// </summary>
		/// <value>
		/// An <see cref="IPackageReference"/> or a null reference (<b>Nothing</b> in Visual Basic) if no match was
		/// found.
		/// </value>
		/// <exception cref="ArgumentNullException">
		/// <para>name</para>
		/// </exception>
		public IPackageReference? this[string name] {
			get {
				if (name == null)
					throw new ArgumentNullException(nameof(name));
				if (this.GetDictionaryCache().TryGetValue(name, out var item))
					return item;
				return null;
			}
		}
	}
}

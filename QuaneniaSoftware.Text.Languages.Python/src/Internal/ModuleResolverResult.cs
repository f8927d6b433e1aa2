namespace QuaneniaSoftware.Internal;

using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using System;

/// <summary>
/// Represents the result of a string reference from a parser for a module.
/// </summary>
internal class ModuleResolverResult : ResolverResultBase, IModuleResolverResult {

	private string name;
	private bool filterByPublicNames;
	private bool isWithinImportStatement;
	private IModuleReference module;

	/// <summary>
	/// Initializes a new <see cref="ModuleResolverResult"/> instance.
	/// </summary>
	/// <param name="module">A mapping object that provides information about the referenced item.</param>
	/// <param name="name">The name of the reference result.</param>
	/// <param name="isWithinImportStatement">
	/// A value indicating whether the result is for a module declared within an import statement.
	/// </param>
	/// <param name="filterByPublicNames">
	/// A value indicating whether to filter public names based on various naming conventions.
	/// </param>
	/// <exception cref="ArgumentNullException">
	/// <para><paramref name="module"/> is <see langword="null"/>.</para>
	/// </exception>
	public ModuleResolverResult(IModuleReference module, string? name, bool isWithinImportStatement, bool filterByPublicNames) {
		// The module is required, because the name falls back to its name.
		this.Module = module ?? throw new ArgumentNullException(nameof(module));
		// A null name takes the module's own name. A given name keeps the alias used at the import
		// site.
		this.name = name ?? module.Name;
		this.IsWithinImportStatement = isWithinImportStatement;
		this.FilterByPublicNames = filterByPublicNames;
	}

	/// <summary>
	/// Returns a clone of the result.
	/// </summary>
	/// <param name="name">The new name to apply to the clone.</param>
	/// <returns>The cloned <see cref="IResolverResult"/>.</returns>
	public override IResolverResult Clone(string name) {
		// Both flags are carried over, so a renamed clone filters and behaves like the original.
		return new ModuleResolverResult(
			this.Module,
			name ?? this.Name,
			this.IsWithinImportStatement,
			this.FilterByPublicNames
		);
	}

	/// <summary>
	/// Gets a value indicating whether to filter public names based on various naming conventions.
	/// </summary>
	/// <value><see langword="true"/> to filter public names; otherwise, <see langword="false"/>.</value>
	public bool FilterByPublicNames {
		get { return this.filterByPublicNames; }
		private set { this.filterByPublicNames = value; }
	}

	/// <summary>
	/// Gets a value indicating whether the result is for a module declared within an import statement.
	/// </summary>
	/// <value><see langword="true"/> if the result is for a module declared within an import statement; otherwise, <see langword="false"/>.</value>
	public bool IsWithinImportStatement {
		get { return this.isWithinImportStatement; }
		private set { this.isWithinImportStatement = value; }
	}

	/// <summary>
	/// Gets the <see cref="ResolverResultKind"/> of the result.
	/// </summary>
	/// <value>The <see cref="ResolverResultKind"/> of the result.</value>
	public override ResolverResultKind Kind {
		get { return ResolverResultKind.Module; }
	}

	/// <summary>
	/// Gets the name of the referenced item.
	/// </summary>
	/// <value>The name of the referenced item.</value>
	public override string Name {
		get { return this.name; }
	}

	/// <summary>
	/// Gets the <see cref="IModuleReference"/> of the result.
	/// </summary>
	/// <value>The <see cref="IModuleReference"/> of the result.</value>
	public IModuleReference Module {
		get { return this.module; }
		private set { this.module = value; }
	}

	/// <summary>
	/// Returns a <see cref="string" /> that represents the current <see cref="Object" />.
	/// </summary>
	/// <returns>
	/// A <see cref="string" /> that represents the current <see cref="Object" />.
	/// </returns>
	public override string ToString() {
		return "Module:" + this.Name + ")";
	}

	/// <summary>
	/// Gets the <see cref="ITypeDefinition"/> that represents the type of result.
	/// </summary>
	/// <value>The <see cref="ITypeDefinition"/> that represents the type of result.</value>
	public override ITypeDefinition? Type {
		// A module has no type definition of its own, so this is always null.
		get { return null; }
	}

	/// <summary>
	/// Gets a value indicating whether the type is an instance of the specified type.
	/// </summary>
	/// <value>
	/// <see langword="true" /> if the type is an instance of the specified type; otherwise, <see langword="false" /> if the type itself is referenced.
	/// </value>
	public override bool TypeIsInstance {
		// This is fixed to true for modules, whatever the constructor was given.
		get { return true; }
	}

}

namespace QuaneniaSoftware.Internal;

using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using System;

/// <summary>
/// Represents the result of a string reference from a parser for a function parameter.
/// </summary>
internal class ParameterResolverResult : ResolverResultBase, IParameterResolverResult {

	private string name;
	private ITypeDefinition? type;
	private bool typeIsInstance;
	private IParameterDefinition parameter;

	/// <summary>
	/// Initializes a new <see cref="ParameterResolverResult"/>.
	/// </summary>
	/// <param name="parameter">The <see cref="IParameterDefinition"/> referenced by the result.</param>
	/// <param name="name">The name of the reference result.</param>
	/// <param name="type">The type that is referred to by the result.</param>
	/// <param name="typeIsInstance">
	/// A value indicating whether the type is an instance of the specified type; otherwise, <see langword="false" /> if the type itself is referenced.
	/// </param>
	/// <exception cref="ArgumentNullException">
	/// <para><paramref name="parameter"/> is <see langword="null"/>.</para>
	/// </exception>
	public ParameterResolverResult(IParameterDefinition parameter, string? name, ITypeDefinition? type, bool typeIsInstance) {
		// The parameter is required, because the name falls back to its name.
		this.Parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
		// A null name takes the parameter's own name.
		this.name = name ?? parameter.Name;
		this.type = type;
		this.typeIsInstance = typeIsInstance;
	}

	/// <summary>
	/// Returns a clone of the result.
	/// </summary>
	/// <param name="name">The new name to apply to the clone.</param>
	/// <returns>The cloned <see cref="IResolverResult"/>.</returns>
	public override IResolverResult Clone(string name) {
		// Only the name changes. The parameter, the type and the instance flag are shared with the
		// original.
		return new ParameterResolverResult(
			this.Parameter,
			name ?? this.Name,
			this.Type,
			this.TypeIsInstance
		);
	}

	/// <summary>
	/// Gets the <see cref="ResolverResultKind"/> of the result.
	/// </summary>
	/// <value>The <see cref="ResolverResultKind"/> of the result.</value>
	public override ResolverResultKind Kind {
		get { return ResolverResultKind.Parameter; }
	}

	/// <summary>
	/// Gets the name of the referenced item.
	/// </summary>
	/// <value>The name of the referenced item.</value>
	public override string Name {
		get { return this.name; }
	}

	/// <summary>
	/// Gets the <see cref="IParameterDefinition"/> of the result.
	/// </summary>
	/// <value>The <see cref="IParameterDefinition"/> of the result.</value>
	public IParameterDefinition Parameter {
		get { return this.parameter; }
		private set { this.parameter = value; }
	}

	/// <summary>
	/// Returns a <see cref="string" /> that represents the current <see cref="Object" />.
	/// </summary>
	/// <returns>
	/// A <see cref="string" /> that represents the current <see cref="Object" />.
	/// </returns>
	public override string ToString() {
		return "Parameter:" + this.Name + ")";
	}

	/// <summary>
	/// Gets the <see cref="ITypeDefinition"/> that represents the type of result.
	/// </summary>
	/// <value>The <see cref="ITypeDefinition"/> that represents the type of result.</value>
	public override ITypeDefinition? Type {
		// This may be null when no type could be inferred for the parameter.
		get { return this.type; }
	}

	/// <summary>
	/// Gets a value indicating whether the type is an instance of the specified type.
	/// </summary>
	/// <value>
	/// <see langword="true" /> if the type is an instance of the specified type; otherwise, <see langword="false" /> if the type itself is referenced.
	/// </value>
	public override bool TypeIsInstance {
		get { return this.typeIsInstance; }
	}

}

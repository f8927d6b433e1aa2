namespace QuaneniaSoftware.Internal;

using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using System;

/// <summary>
/// Represents the result of a string reference from a parser for a field of a type.
/// </summary>
internal class FieldResolverResult : ResolverResultBase, IFieldResolverResult {

	private string name;
	private ITypeDefinition? type;
	private bool typeIsInstance;

	/// <summary>
	/// Initializes a new <see cref="FieldResolverResult"/>.
	/// </summary>
	/// <param name="field">The <see cref="IFieldDefinition"/> referenced by the result.</param>
	/// <param name="name">The name of the reference result; <see langword="null"/> takes the field's name.</param>
	/// <param name="type">The type that is referred to by the result.</param>
	/// <param name="typeIsInstance">A value indicating whether the type is an instance of the specified type.</param>
	public FieldResolverResult(IFieldDefinition field, string? name, ITypeDefinition? type, bool typeIsInstance) {
		this.Field = field ?? throw new ArgumentNullException(nameof(field));
		this.name = name ?? field.Name;
		this.type = type;
		this.typeIsInstance = typeIsInstance;
	}

	/// <summary>
	/// Returns a clone of the result with the specified name.
	/// </summary>
	public override IResolverResult Clone(string name) {
		return new FieldResolverResult(this.Field, name ?? this.Name, this.Type, this.TypeIsInstance);
	}

	/// <summary>
	/// Gets the <see cref="IFieldDefinition"/> of the result.
	/// </summary>
	public IFieldDefinition Field { get; }

	/// <summary>
	/// Gets the <see cref="ResolverResultKind"/> of the result.
	/// </summary>
	public override ResolverResultKind Kind {
		get { return ResolverResultKind.Field; }
	}

	/// <summary>
	/// Gets the name of the referenced item.
	/// </summary>
	public override string Name {
		get { return this.name; }
	}

	/// <summary>
	/// Gets the <see cref="ITypeDefinition"/> that represents the type of result.
	/// </summary>
	public override ITypeDefinition? Type {
		get { return this.type; }
	}

	/// <summary>
	/// Gets a value indicating whether the type is an instance of the specified type.
	/// </summary>
	public override bool TypeIsInstance {
		get { return this.typeIsInstance; }
	}
}

namespace QuaneniaSoftware.Internal;

using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using System;
using System.Collections.Generic;

/// <summary>
/// Represents the result of a string reference from a parser for a function.
/// </summary>
internal class FunctionResolverResult : ResolverResultBase, IFunctionResolverResult {

	private string name;
	private ITypeDefinition? type;
	private bool typeIsInstance;
	private IFunctionDefinition function;
	private IList<Argument>? invocationArguments;
	private FunctionReferenceKind referenceKind;

	/// <summary>
	/// Initializes a new <see cref="FunctionResolverResult"/> instance.
	/// </summary>
	/// <param name="function">A mapping object that provides information about the referenced item.</param>
	/// <param name="name">The name of the reference result.</param>
	/// <param name="referenceKind">The kind of reference.</param>
	/// <param name="type">The type that is referred to by the result.</param>
	/// <param name="typeIsInstance">
	/// A value indicating whether the type is an instance of the specified type; otherwise, <see langword="false" /> if the type itself is referenced.
	/// </param>
	/// <param name="invocationArguments">The list of <see cref="Argument"/> nodes that describe how the function was invoked.</param>
	/// <exception cref="ArgumentNullException">
	/// <para><paramref name="function"/> is <see langword="null"/>.</para>
	/// </exception>
	public FunctionResolverResult(IFunctionDefinition function, string? name, FunctionReferenceKind referenceKind, ITypeDefinition? type, bool typeIsInstance, IList<Argument>? invocationArguments) {
		// The function is required. The name falls back to it, and the result refers to it.
		this.Function = function ?? throw new ArgumentNullException(nameof(function));
		// A null name takes the function's own name, so an alias is kept only when one is given.
		this.name = name ?? function.Name;
		this.ReferenceKind = referenceKind;
		this.type = type;
		this.typeIsInstance = typeIsInstance;
		// The list is stored as given. Later changes by the caller to the same list are visible
		// through this result.
		this.InvocationArguments = invocationArguments;
	}

	/// <summary>
	/// Returns a clone of the result.
	/// </summary>
	/// <param name="name">The new name to apply to the clone.</param>
	/// <returns>The cloned <see cref="IResolverResult"/>.</returns>
	public override IResolverResult Clone(string name) {
		// Only the name changes. The function, the type, the instance flag and the same argument
		// list are shared with the original.
		return new FunctionResolverResult(
			this.Function,
			name ?? this.Name,
			this.ReferenceKind,
			this.Type,
			this.TypeIsInstance,
			this.InvocationArguments
		);
	}

	/// <summary>
	/// Gets the <see cref="IFunctionDefinition"/> of the result.
	/// </summary>
	/// <value>The <see cref="IFunctionDefinition"/> of the result.</value>
	public IFunctionDefinition Function {
		get { return this.function; }
		private set { this.function = value; }
	}

	/// <summary>
	/// Gets the list of <see cref="Argument"/> nodes that describe how the function was invoked.
	/// </summary>
	/// <value>The list of <see cref="Argument"/> nodes that describe how the function was invoked.</value>
	public IList<Argument>? InvocationArguments {
		get { return this.invocationArguments; }
		private set { this.invocationArguments = value; }
	}

	/// <summary>
	/// Gets the <see cref="ResolverResultKind"/> of the result.
	/// </summary>
	/// <value>The <see cref="ResolverResultKind"/> of the result.</value>
	public override ResolverResultKind Kind {
		get { return ResolverResultKind.Function; }
	}

	/// <summary>
	/// Gets the name of the referenced item.
	/// </summary>
	/// <value>The name of the referenced item.</value>
	public override string Name {
		get { return this.name; }
	}

	/// <summary>
	/// Gets the <see cref="FunctionReferenceKind"/> of the function reference.
	/// </summary>
	/// <value>The <see cref="FunctionReferenceKind"/> of the function reference.</value>
	public FunctionReferenceKind ReferenceKind {
		get { return this.referenceKind; }
		private set { this.referenceKind = value; }
	}

	/// <summary>
	/// Returns a <see cref="string" /> that represents the current <see cref="Object" />.
	/// </summary>
	/// <returns>
	/// A <see cref="string" /> that represents the current <see cref="Object" />.
	/// </returns>
	public override string ToString() {
		// The text serves for display and debugging only and is not parsed anywhere shown.
		return "Function:" + this.Name + ")";
	}

	/// <summary>
	/// Gets the <see cref="ITypeDefinition"/> that represents the type of result.
	/// </summary>
	/// <value>The <see cref="ITypeDefinition"/> that represents the type of result.</value>
	public override ITypeDefinition? Type {
		// This may be null when no type is known for the reference.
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

namespace QuaneniaSoftware.Internal;

using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;

/// <summary>
/// Reads the type that an assert condition gives a name, as in <c>assert isinstance(name, Type)</c>.
/// </summary>
internal class ImplicitTypeResolver {

	private readonly PythonResolver resolver;
	private readonly Expression expression;
	private readonly string name;

	/// <summary>
	/// Initializes a new <see cref="ImplicitTypeResolver"/>.
	/// </summary>
	/// <param name="resolver">The resolver that infers the type expression.</param>
	/// <param name="expression">The condition of the assert statement.</param>
	/// <param name="name">The name whose type is read.</param>
	public ImplicitTypeResolver(PythonResolver resolver, Expression expression, string name) {
		this.resolver = resolver;
		this.expression = expression;
		this.name = name;
	}

	/// <summary>
	/// Returns the type result of the name, or <see langword="null"/> when the condition is not an
	/// <c>isinstance</c> test of the name or its type can't be inferred.
	/// </summary>
	public ITypeResolverResult Resolve(ResolverScope scope) {
		if (!(this.expression is InvocationExpression invocation) || (invocation.Arguments.Count != 2))
			return null;
		if (!(invocation.TargetExpression is SimpleName target) || (target.Text != "isinstance"))
			return null;
		if (!(invocation.Arguments[0]?.Expression is SimpleName subject) || (subject.Text != this.name))
			return null;
		ITypeDefinition type = this.resolver.InferExpressionType(scope, invocation.Arguments[1]?.Expression, false);
		return (type == null) ? null : new TypeResolverResult(type, this.name, true);
	}
}

/// <summary>
/// Wraps a value so that values compare by their own equality.
/// </summary>
internal readonly record struct ValueKey<T>(T Value);

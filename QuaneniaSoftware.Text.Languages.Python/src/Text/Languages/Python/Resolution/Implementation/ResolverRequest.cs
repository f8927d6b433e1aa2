using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Resolution.Implementation;


/// <summary>
/// Represents a request to resolve names.
/// </summary>
/// <remarks>This is an implementation-specific API and may change or be removed in future versions</remarks>
/// <threadsafety static="true" instance="false"/>
public class ResolverRequest : IResolverRequest
{
	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="ResolverRequest"/> class.
	/// </summary>
	/// <param name="expression">The expression.</param>
	public ResolverRequest(Expression expression)
	{
		// The expression is the only value required at construction; Context and SourceModulePath
		// stay null until set, and consumers must handle that.
		this.Expression = expression;
	}

	#endregion

	#region Properties

	/// <summary>
	/// Gets the source document's context.
	/// </summary>
	public IPythonContext Context { get; set; }

	/// <summary>
	/// Gets the expression being resolved.
	/// </summary>
	public Expression Expression { get; internal set; }

	/// <summary>
	/// Gets the source module path.
	/// </summary>
	public string SourceModulePath { get; set; }

	#endregion
}

using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;

namespace QuaneniaSoftware.Text.Languages.Python.Resolution {

	/// <summary>
	/// Identifies the kind of a resolver result.
	/// </summary>
	public enum ResolverResultKind {
		Field,
		Function,
		Module,
		Package,
		Parameter,
		Type,
		Variable,
	}

	/// <summary>
	/// Identifies how a function is referenced.
	/// </summary>
	public enum FunctionReferenceKind {
		FunctionReference,
		FunctionInvocation,
		MethodReference,
		MethodInvocation,
		Constructor,
	}

	/// <summary>
	/// Resolves expressions to the definitions they refer to.
	/// </summary>
	public interface IResolver {
		IModuleDefinition LoadAndResolveModule(string path, CompilationUnit compilationUnit, bool isEnabled);
		int MaximumImportRecursionLevel { get; set; }
		IProject Project { get; }
		IResolverResultSet Resolve(IResolverRequest request);
		Func<IReflectionDefinition, ITypeReference> UnknownReturnTypeReferenceCallback { get; set; }
	}

	/// <summary>
	/// A request to resolve an expression.
	/// </summary>
	public interface IResolverRequest {
		IPythonContext Context { get; }
		Expression Expression { get; }
		string SourceModulePath { get; }
	}

	/// <summary>
	/// One definition an expression resolved to.
	/// </summary>
	public interface IResolverResult {
		IResolverResult Clone(string newName);
		ResolverResultKind Kind { get; }
		string Name { get; }
		ITypeDefinition Type { get; }
		bool TypeIsInstance { get; }
	}

	/// <summary>A result that is a field of a type.</summary>
	public interface IFieldResolverResult : IResolverResult {
		IFieldDefinition Field { get; }
	}

	/// <summary>A result that is a function.</summary>
	public interface IFunctionResolverResult : IResolverResult {
		IFunctionDefinition Function { get; }
		IList<Argument> InvocationArguments { get; }
		FunctionReferenceKind ReferenceKind { get; }
	}

	/// <summary>A result that is a module.</summary>
	public interface IModuleResolverResult : IResolverResult {
		bool FilterByPublicNames { get; }
		bool IsWithinImportStatement { get; }
		IModuleReference Module { get; }
	}

	/// <summary>A result that is a package.</summary>
	public interface IPackageResolverResult : IResolverResult {
		bool FilterByPublicNames { get; }
		bool IsWithinImportStatement { get; }
		IPackageReference Package { get; }
	}

	/// <summary>A result that is a parameter.</summary>
	public interface IParameterResolverResult : IResolverResult {
		IParameterDefinition Parameter { get; }
	}

	/// <summary>A result that is a type.</summary>
	public interface ITypeResolverResult : IResolverResult {
	}

	/// <summary>A result that is a variable.</summary>
	public interface IVariableResolverResult : IResolverResult {
		IVariableDefinition Variable { get; }
	}

	/// <summary>A list of resolver results.</summary>
	public interface IResolverResultCollection : IList<IResolverResult> {
	}

	/// <summary>
	/// The results of a resolve.
	/// </summary>
	public interface IResolverResultSet {
		IResolverResultCollection Results { get; }
	}
}

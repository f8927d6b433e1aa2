using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection {

	/// <summary>
	/// Identifies the kind of container a directory is.
	/// </summary>
	public enum PackageKind {
		None,
		Directory,
		Package,
	}

	/// <summary>
	/// Marks an object that describes reflected Python code.
	/// </summary>
	public interface IReflectionDefinition {
		string Name { get; }
	}

	/// <summary>
	/// Provides a reference to a module.
	/// </summary>
	public interface IModuleReference : IReflectionDefinition {
		bool IsBuiltin { get; }
		string Name { get; }
		string PackagePath { get; }
		string Path { get; }
	}

	/// <summary>
	/// Describes a module and what it declares.
	/// </summary>
	public interface IModuleDefinition : IModuleReference, IKeyedObject {
		IEnumerable<string> ExternalPublicNameReferences { get; }
		DateTime? FileLastModifiedDateTime { get; set; }
		long? FileSize { get; set; }
		IFunctionDefinitionCollection Functions { get; }
		IImportDefinitionCollection Imports { get; }
		IEnumerable<string> PublicNames { get; }
		ITypeDefinitionCollection Types { get; }
		IVariableDefinitionCollection Variables { get; }
	}

	/// <summary>
	/// Provides a reference to a package.
	/// </summary>
	public interface IPackageReference : IReflectionDefinition {
		string Name { get; }
		string Path { get; }
	}

	/// <summary>
	/// Describes a package, its child packages and its modules.
	/// </summary>
	public interface IPackageDefinition : IPackageReference, IKeyedObject {
		IPackageReferenceCollection ChildPackages { get; }
		IModuleDefinitionCollection Modules { get; }
	}

	/// <summary>
	/// Provides a reference to a type.
	/// </summary>
	public interface ITypeReference : IReflectionDefinition {
		IModuleReference DeclaringModule { get; }
		string Name { get; }
	}

	/// <summary>
	/// Describes a type and its members.
	/// </summary>
	public interface ITypeDefinition : ITypeReference {
		ITypeReferenceCollection BaseTypes { get; }
		string Docstring { get; }
		IFieldDefinitionCollection Fields { get; }
		bool IsPublic { get; }
		IFunctionDefinitionCollection Methods { get; }
		ITypeDefinitionCollection NestedTypes { get; }
		TextRange TextRange { get; }
	}

	/// <summary>
	/// Describes a function or method.
	/// </summary>
	public interface IFunctionDefinition : IReflectionDefinition {
		IModuleReference DeclaringModule { get; }
		ITypeDefinition DeclaringType { get; }
		string Docstring { get; }
		bool IsClassMethod { get; }
		bool IsMethod { get; }
		bool IsPublic { get; }
		bool IsStaticMethod { get; }
		string Name { get; }
		IParameterDefinitionCollection Parameters { get; }
		ITypeDefinition ReturnType { get; }
		TextRange ReturnTypeExpressionTextRange { get; }
		TextRange TextRange { get; }
	}

	/// <summary>
	/// Describes a field of a type.
	/// </summary>
	public interface IFieldDefinition : IReflectionDefinition {
		IModuleReference DeclaringModule { get; }
		ITypeDefinition DeclaringType { get; }
		string Docstring { get; }
		bool IsPublic { get; }
		bool IsStatic { get; }
		string Name { get; }
		ITypeDefinition Type { get; }
		TextRange TypeExpressionTextRange { get; }
	}

	/// <summary>
	/// Describes a function parameter.
	/// </summary>
	public interface IParameterDefinition : IReflectionDefinition {
		bool IsDictionary { get; }
		bool IsOptional { get; }
		bool IsTuple { get; }
		string Name { get; }
		ITypeDefinition Type { get; }
		TextRange TypeExpressionTextRange { get; }
	}

	/// <summary>
	/// Describes a module-level variable.
	/// </summary>
	public interface IVariableDefinition : IReflectionDefinition {
		IModuleReference DeclaringModule { get; }
		string Docstring { get; }
		bool IsConstant { get; }
		bool IsPublic { get; }
		string Name { get; }
		ITypeDefinition Type { get; }
		TextRange TypeExpressionTextRange { get; }
	}

	/// <summary>
	/// A text with an optional alias, as in <c>import a as b</c>.
	/// </summary>
	public interface IAliasedText {
		string Alias { get; }
		string Text { get; }
	}

	/// <summary>
	/// Describes an import of a module.
	/// </summary>
	public interface IImportDefinition {
		IAliasedTextCollection MergedNames { get; }
		IAliasedText Source { get; }
	}

	/// <summary>A collection of <see cref="IAliasedText"/> objects.</summary>
	public interface IAliasedTextCollection : IObservableCollection<IAliasedText> {
	}

	/// <summary>A collection of <see cref="IImportDefinition"/> objects.</summary>
	public interface IImportDefinitionCollection : IObservableCollection<IImportDefinition> {
	}

	/// <summary>A collection of <see cref="IFieldDefinition"/> objects.</summary>
	public interface IFieldDefinitionCollection : IObservableCollection<IFieldDefinition> {
		IFieldDefinition this[string key] { get; }
	}

	/// <summary>A collection of <see cref="IFunctionDefinition"/> objects.</summary>
	public interface IFunctionDefinitionCollection : IObservableCollection<IFunctionDefinition> {
		IFunctionDefinition this[string functionName] { get; }
	}

	/// <summary>A collection of <see cref="IModuleDefinition"/> objects.</summary>
	public interface IModuleDefinitionCollection : IObservableCollection<IModuleDefinition> {
		IModuleDefinition this[string name] { get; }
	}

	/// <summary>A collection of <see cref="IPackageReference"/> objects.</summary>
	public interface IPackageReferenceCollection : IObservableCollection<IPackageReference> {
		IPackageReference this[string name] { get; }
	}

	/// <summary>A collection of <see cref="IParameterDefinition"/> objects.</summary>
	public interface IParameterDefinitionCollection : IObservableCollection<IParameterDefinition> {
		IParameterDefinition this[string name] { get; }
	}

	/// <summary>A collection of <see cref="ITypeDefinition"/> objects.</summary>
	public interface ITypeDefinitionCollection : IObservableCollection<ITypeDefinition> {
		ITypeDefinition this[string name] { get; }
	}

	/// <summary>A collection of <see cref="ITypeReference"/> objects.</summary>
	public interface ITypeReferenceCollection : IObservableCollection<ITypeReference> {
		ITypeReference this[string name] { get; }
	}

	/// <summary>A collection of <see cref="IVariableDefinition"/> objects.</summary>
	public interface IVariableDefinitionCollection : IObservableCollection<IVariableDefinition> {
		IVariableDefinition this[string name] { get; }
	}

	/// <summary>
	/// The modules of the open documents of a project, keyed by document.
	/// </summary>
	public interface IActiveModuleCollection : IKeyedObservableCollection<IModuleDefinition> {
		IModuleDefinition Add(string key, CompilationUnit compilationUnit);
	}

	/// <summary>
	/// A Python project: its search paths, active modules and resolver.
	/// </summary>
	public interface IProject {
		IActiveModuleCollection ActiveModules { get; }
		IResolver Resolver { get; }
		IList<string> SearchPaths { get; }
	}

	/// <summary>
	/// Gives package definitions for paths and keeps their cache up to date.
	/// </summary>
	public interface IPackageRepository {
		IPackageDefinition GetPackageDefinition(string path);
		void QueuePackageCacheUpdate(string path, bool isRootPath, bool recurse);
	}
}

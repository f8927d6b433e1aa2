using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.LLParser;

namespace QuaneniaSoftware.Text.Languages.Python {

	/// <summary>
	/// The results of a Python parse.
	/// </summary>
	public interface IPythonParseData : ILLParseData {
	}

	/// <summary>
	/// Provides the classification types of Python tokens.
	/// </summary>
	public interface IPythonClassificationTypeProvider {
		IClassificationType Comment { get; }
		IClassificationType Identifier { get; }
		IClassificationType Keyword { get; }
		IClassificationType Number { get; }
		IClassificationType Operator { get; }
		IClassificationType Punctuation { get; }
		IClassificationType PythonSystemIdentifier { get; }
		IClassificationType String { get; }
	}

	/// <summary>
	/// Identifies what a context describes around an offset.
	/// </summary>
	public enum PythonContextKind {
		SelfAndSiblings,
		LexicalScope,
		ContainingInvocation,
		FunctionArguments,
	}

	/// <summary>
	/// Identifies a place in Python code, such as a comment or an import name.
	/// </summary>
	public interface IPythonContextLocation {
		string Key { get; }
		bool IsAllowed(IResolverResult result);
	}

	/// <summary>
	/// The places in Python code that a context can be in.
	/// </summary>
	public static class PythonContextLocations {
		/// <summary>Inside a comment: nothing resolves there.</summary>
		public static readonly IPythonContextLocation Comment = new PythonContextLocation("Comment", null);

		/// <summary>Inside a string literal: nothing resolves there.</summary>
		public static readonly IPythonContextLocation LiteralString = new PythonContextLocation("LiteralString", null);

		/// <summary>A module name of an <c>import</c> statement: only packages and modules.</summary>
		public static readonly IPythonContextLocation ImportName = new PythonContextLocation("ImportName", ResolverResultKind.Package, ResolverResultKind.Module);

		/// <summary>The module name of a <c>from</c> import: only packages and modules.</summary>
		public static readonly IPythonContextLocation FromImportName = new PythonContextLocation("FromImportName", ResolverResultKind.Package, ResolverResultKind.Module);

		/// <summary>A name imported by a <c>from</c> import: anything the module holds.</summary>
		public static readonly IPythonContextLocation FromImportIdentifier = new PythonContextLocation("FromImportIdentifier", ResolverResultKind.Package, ResolverResultKind.Module, ResolverResultKind.Type, ResolverResultKind.Function, ResolverResultKind.Variable, ResolverResultKind.Field);

		private sealed class PythonContextLocation : IPythonContextLocation {
			private readonly ResolverResultKind[] allowedKinds;

			public PythonContextLocation(string key, params ResolverResultKind[] allowedKinds) {
				this.Key = key;
				this.allowedKinds = allowedKinds ?? new ResolverResultKind[0];
			}

			public string Key { get; }

			public bool IsAllowed(IResolverResult result) {
				return (result != null) && (System.Array.IndexOf(this.allowedKinds, result.Kind) >= 0);
			}

			public override string ToString() {
				return this.Key;
			}
		}
	}

	/// <summary>
	/// Describes an offset in a snapshot and the syntax around it.
	/// </summary>
	public interface IPythonContext {
		int? ArgumentIndex { get; }
		TextSnapshotOffset? ArgumentListSnapshotOffset { get; }
		TextSnapshotOffset? ArgumentSnapshotOffset { get; }
		IAstNode ContainingAstNode { get; }
		TextSnapshotRange? InitializationSnapshotRange { get; }
		PythonContextKind Kind { get; }
		IPythonContextLocation Location { get; }
		IProject Project { get; }
		TextSnapshotOffset SnapshotOffset { get; }
		Expression TargetExpression { get; }
		TextSnapshotOffset? TargetSnapshotOffset { get; }
		IResolverResultSet Resolve();
	}
}

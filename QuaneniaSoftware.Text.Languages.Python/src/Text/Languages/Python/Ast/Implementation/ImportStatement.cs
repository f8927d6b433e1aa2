#nullable enable
using QuaneniaSoftware.Text.Parsing;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// Represents an import statement.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class ImportStatement : Statement {

		private IList<BoundName>? moduleNames;

		/// <inheritdoc/>
		public override int Id => PythonAstNodeId.ImportStatement;

		/// <summary>
		/// Gets the collection of module names.
		/// </summary>
		public IList<BoundName> ModuleNames
			=> this.moduleNames ??= ((IList<BoundName>)new List<BoundName>());

		/// <summary>
		/// Gets whether this node contains <see cref="ModuleNames" />.
		/// </summary>
		public bool HasModuleNames => (this.moduleNames != null) && (this.moduleNames.Count > 0);

		/// <inheritdoc cref="AstNode.GetChildrenEnumerator()"/>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			var baseChildren = base.GetChildrenEnumerator();
			if (baseChildren != null) {
				while (baseChildren.MoveNext()) {
					yield return baseChildren.Current;
				}
			}
			if (this.moduleNames != null) {
				foreach (var node in this.moduleNames) {
					if (node != null) {
						yield return node;
					}
				}
			}
		}
	}
}

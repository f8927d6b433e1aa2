#nullable enable
using QuaneniaSoftware.Text.Parsing;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// Represents an invocation expression.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class InvocationExpression : Expression {

		private IList<Argument>? arguments;
		private Expression? targetExpression;

		/// <inheritdoc/>
		public override int Id => PythonAstNodeId.InvocationExpression;

		/// <summary>
		/// Gets the collection of arguments.
		/// </summary>
		public IList<Argument> Arguments
			=> this.arguments ??= ((IList<Argument>)new List<Argument>());

		/// <summary>
		/// Gets whether this node contains <see cref="Arguments" />.
		/// </summary>
		public bool HasArguments => (this.arguments != null) && (this.arguments.Count > 0);

		/// <summary>
		/// Gets or sets the target expression.
		/// </summary>
		public Expression? TargetExpression {
			get => this.targetExpression;
			set => this.targetExpression = value;
		}

		/// <inheritdoc cref="AstNode.GetChildrenEnumerator()"/>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			var baseChildren = base.GetChildrenEnumerator();
			if (baseChildren != null) {
				while (baseChildren.MoveNext()) {
					yield return baseChildren.Current;
				}
			}
			{
				var node = this.TargetExpression;
				if (node != null) {
					yield return node;
				}
			}
			if (this.arguments != null) {
				foreach (var node in this.arguments) {
					if (node != null) {
						yield return node;
					}
				}
			}
        }
	}
}

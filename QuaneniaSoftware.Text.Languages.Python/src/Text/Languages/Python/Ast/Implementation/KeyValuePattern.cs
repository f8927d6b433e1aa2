#nullable enable
using QuaneniaSoftware.Text.Parsing;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// Represents a key/value pattern.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class KeyValuePattern : Pattern {

		private Expression? keyExpression;
		private Pattern? valuePattern;

		/// <inheritdoc/>
		public override int Id => PythonAstNodeId.KeyValuePattern;

		/// <summary>
		/// Gets or sets the key expression.
		/// </summary>
		public Expression? KeyExpression {
			get => this.keyExpression;
			set => this.keyExpression = value;
		}

		/// <summary>
		/// Gets or sets the value pattern.
		/// </summary>
		public Pattern? ValuePattern {
			get => this.valuePattern;
			set => this.valuePattern = value;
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
				var node = this.KeyExpression;
				if (node != null) {
					yield return node;
				}
			}
			{
				var node = this.ValuePattern;
				if (node != null) {
					yield return node;
				}
			}
        }
	}
}

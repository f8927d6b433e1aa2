#nullable enable
using QuaneniaSoftware.Text.Parsing;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// Represents a keyword pattern.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class KeywordPattern : Pattern {

		private SimpleName? name;
		private Pattern? valuePattern;

		/// <inheritdoc/>
		public override int Id => PythonAstNodeId.KeywordPattern;

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		public SimpleName? Name {
			get => this.name;
			set => this.name = value;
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
				var node = this.Name;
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

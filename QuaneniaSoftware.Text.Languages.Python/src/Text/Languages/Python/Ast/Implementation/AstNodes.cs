using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Languages.Python.Ast;
#pragma warning disable 1591

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {

	/// <summary>Represents a Python function declaration.</summary>
	[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class FunctionDeclaration : DeclarationBase {

		private bool asyncFlag;
		private IList<Parameter> parameterList;
		private Expression returnAnnotationExpression;

		/// <summary>Gets the class in which this function is declared.</summary>
		public ClassDeclaration DeclaringClass {
			get {
				if ((this.Parent is BlockStatement parent) 
					&& (parent.Parent is { } parentParent) 
					&& (parentParent.Id == PythonAstNodeId.ClassDeclaration)) {
					return parent.Parent as ClassDeclaration;
				}

				return null;
			}
		}

		/// <summary>Gets a value indicating whether this function is a class method.</summary>
		public bool IsClassMethod {
			get {
				if (!this.HasDecorators) {
					return false;
				}

				foreach (var decoratorNode in this.Decorators) {
					if ((decoratorNode != null)
						&&((decoratorNode.Expression is SimpleName simpleName)
							&& (simpleName.Text == "classmethod"))) {
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>Gets a value indicating whether this function is a method of a class.</summary>
		public bool IsMethod => this.DeclaringClass != null;

		/// <summary>Gets a value indicating whether this function is a static method.</summary>
		public bool IsStaticMethod {
			get {
				if (this.HasDecorators) {
					foreach (var decoratorNode in this.Decorators) {
						if ((decoratorNode != null)
							&& (decoratorNode.Expression is SimpleName simpleName)
							&& (simpleName.Text == "staticmethod")) {
							return true;
						}
					}
				}

				return false;
			}
		}

	#region Base Property Overrides

		/// <summary>Gets the unique ID of the node type.</summary>
		public override int Id {
			get {
				return PythonAstNodeId.FunctionDeclaration;
			}
		}

	#endregion

	#region Properties

		/// <summary>Gets or sets a value indicating whether this is an asynchronous function.</summary>
		public bool IsAsync {
			get {
				return this.asyncFlag;
			}
			set {
				this.asyncFlag = value;
			}
		}

		/// <summary>Gets the parameters for the function.</summary>
		public IList<Parameter> Parameters {
			get {
				if (parameterList == null) {
					parameterList = new List<Parameter>();
				}
				return parameterList;
			}
		}

		/// <summary>Gets a value indicating whether the Parameters collection has been initialized and contains items.</summary>
		public bool HasParameters {
			get {
				return ((this.parameterList != null) && (this.parameterList.Count > 0));
			}
		}

		/// <summary>Gets the return annotation expression.</summary>
		public Expression ReturnAnnotationExpression {
			get {
				return this.returnAnnotationExpression;
			}
			set {
				this.returnAnnotationExpression = value;
			}
		}
		#endregion

	#region Base Method Overrides

		/// <summary>Returns an enumerator that provides all child nodes of this node.</summary>
		/// <returns>An enumerator for enumerating all child nodes of this node.</returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			var node = this;

			var baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null) {
				while (baseEnumerator.MoveNext()) {
					yield return baseEnumerator.Current;
				}
			}

			if (node.parameterList != null) {
				foreach (var childNode in node.parameterList) {
					if (childNode != null) {
						yield return childNode;
					}
				}
			}

			if (node.returnAnnotationExpression != null) {
				yield return node.returnAnnotationExpression;
			}
		}
	#endregion

	}

	/// <summary>Represents an argument to a function call.</summary>
	[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class Argument : AstNodeBase {

		private Expression expression;
		private ArgumentKind kind;
		private SimpleName name;

	#region Base Property Overrides

		/// <summary>Gets the unique ID of the node type.</summary>
		public override int Id {
			get {
				return PythonAstNodeId.Argument;
			}
		}

	#endregion

	#region Properties

		/// <summary>Gets or sets the expression.</summary>
		public Expression Expression {
			get {
				return this.expression;
			}
			set {
				this.expression = value;
			}
		}

		/// <summary>Gets or sets the kind of argument.</summary>
		public ArgumentKind Kind {
			get {
				return this.kind;
			}
			set {
				this.kind = value;
			}
		}

		/// <summary>Gets or sets the name.</summary>
		public SimpleName Name {
			get {
				return this.name;
			}
			set {
				this.name = value;
			}
		}
	#endregion

	#region Base Method Overrides

		/// <summary>Returns an enumerator that provides all child nodes of this node.</summary>
		/// <returns>An enumerator for enumerating all child nodes of this node.</returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			var node = this;

			var baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null) {
				while (baseEnumerator.MoveNext()) {
					yield return baseEnumerator.Current;
				}
			}

			if (node.name != null) {
				yield return node.name;
			}

			if (node.expression != null) {
				yield return node.expression;
			}
		}
	#endregion

	}

	/// <summary>Represents an assert statement.</summary>
	[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class AssertStatement : Statement {

		private Expression conditionExpression;
		private Expression messageExpression;

	#region Base Property Overrides

		/// <summary>Gets the unique ID of the node type.</summary>
		public override int Id {
			get {
				return PythonAstNodeId.AssertStatement;
			}
		}

	#endregion

	#region Properties

		/// <summary>Gets or sets the condition expression.</summary>
		public Expression ConditionExpression {
			get {
				return this.conditionExpression;
			}
			set {
				this.conditionExpression = value;
			}
		}

		/// <summary>Gets or sets the message expression.</summary>
		public Expression MessageExpression {
			get {
				return this.messageExpression;
			}
			set {
				this.messageExpression = value;
			}
		}
	#endregion

	#region Base Method Overrides

		/// <summary>Returns an enumerator that provides all child nodes of this node.</summary>
		/// <returns>An enumerator for enumerating all child nodes of this node.</returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			var node = this;

			var baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null) {
				while (baseEnumerator.MoveNext()) {
					yield return baseEnumerator.Current;
				}
			}

			if (node.conditionExpression != null) {
				yield return node.conditionExpression;
			}
			if (node.messageExpression != null) {
				yield return node.messageExpression;
			}
		}
	#endregion

	}

	/// <summary>Represents an assignment statement.</summary>
	[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class AssignmentStatement : Statement {

		private Expression leftExpression;
		private OperatorKind operator_;
		private Expression rightExpression;

	#region Base Property Overrides

		/// <summary>Gets the unique ID of the node type.</summary>
		public override int Id {
			get {
				return PythonAstNodeId.AssignmentStatement;
			}
		}

	#endregion

	#region Properties

		/// <summary>Gets or sets the left expression.</summary>
		public Expression LeftExpression {
			get {
				return this.leftExpression;
			}
			set {
				this.leftExpression = value;
			}
		}

		/// <summary>Gets or sets the operator.</summary>
		public OperatorKind Operator {
			get {
				return this.operator_;
			}
			set {
				this.operator_ = value;
			}
		}

		/// <summary>Gets or sets the right expression.</summary>
		public Expression RightExpression {
			get {
				return this.rightExpression;
			}
			set {
				this.rightExpression = value;
			}
		}
	#endregion

	#region Base Method Overrides

		/// <summary>Returns an enumerator that provides all child nodes of this node.</summary>
		/// <returns>An enumerator for enumerating all child nodes of this node.</returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			var node = this;

			var baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null) {
				while (baseEnumerator.MoveNext()) {
					yield return baseEnumerator.Current;
				}
			}

			if (node.leftExpression != null) {
				yield return node.leftExpression;
			}
			if (node.rightExpression != null) {
				yield return node.rightExpression;
			}
		}
	#endregion

	}

	/// <summary>Represents an attribute reference expression.</summary>
	[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class AttributeReferenceExpression : Expression {

		private SimpleName name;
		private Expression targetExpression;

	#region Base Property Overrides

		/// <summary>Gets the unique ID of the node type.</summary>
		public override int Id {
			get {
				return PythonAstNodeId.AttributeReferenceExpression;
			}
		}

	#endregion

	#region Properties

		/// <summary>Gets or sets the name.</summary>
		public SimpleName Name {
			get {
				return this.name;
			}
			set {
				this.name = value;
			}
		}

		/// <summary>Gets or sets the target expression.</summary>
		public Expression TargetExpression {
			get {
				return this.targetExpression;
			}
			set {
				this.targetExpression = value;
			}
		}
	#endregion

	#region Base Method Overrides

		/// <summary>Returns an enumerator that provides all child nodes of this node.</summary>
		/// <returns>An enumerator for enumerating all child nodes of this node.</returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			var node = this;

			var baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null) {
				while (baseEnumerator.MoveNext()) {
					yield return baseEnumerator.Current;
				}
			}

			if (node.targetExpression != null) {
				yield return node.targetExpression;
			}

			if (node.name != null) {
				yield return node.name;
			}
		}
	#endregion

	}
}

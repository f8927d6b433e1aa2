using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Parsing;
using System.Runtime.CompilerServices;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// Represents a colon-prefixed type annotation.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class TypeAnnotationExpression : Expression {
		private Expression childExpression;


		/// <summary>
		/// Gets the ID associated with this <see cref="IAstNode"/>.
		/// </summary>
		public override int Id { get { return PythonAstNodeId.TypeAnnotationExpression; } }

		/// <summary>
		/// Gets or sets the child <see cref="Expression"/>.
		/// </summary>
		public Expression ChildExpression {
			get { return this.childExpression; }
			set => this.childExpression = value;
		}

		/// <summary>
		/// Returns an enumerator of the children <see cref="IAstNode"/> instances.
		/// </summary>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			foreach (var child in base.GetChildrenEnumerator())
				yield return child;
			if (this.childExpression != null) yield return this.childExpression;
		}
	}

	/// <summary>
	/// Represents a unary operator on an expression.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class UnaryOperatorExpression : Expression {
		private Expression childExpression;
		private OperatorKind operator_;

		/// <summary>
		/// Gets the ID associated with this <see cref="IAstNode"/>.
		/// </summary>
		public override int Id { get { return PythonAstNodeId.UnaryOperatorExpression; } }

		/// <summary>
		/// Gets or sets the child <see cref="Expression"/>.
		/// </summary>
		public Expression ChildExpression {
			get { return this.childExpression; }
			set => this.childExpression = value;
		}

		/// <summary>
		/// Gets or sets the unary <see cref="OperatorKind"/>.
		/// </summary>
		public OperatorKind Operator {
			get { return this.operator_; }
			set => this.operator_ = value;
		}

		/// <summary>
		/// Returns an enumerator of the children <see cref="IAstNode"/> instances.
		/// </summary>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			foreach (var child in base.GetChildrenEnumerator())
				yield return child;
			if (this.childExpression != null) yield return this.childExpression;
		}
	}

	/// <summary>
	/// Represents a pattern comparison to an <see cref="Expression"/>.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class ValuePattern : Pattern {
		private Expression expression;

		/// <summary>
		/// Gets the ID associated with this <see cref="IAstNode"/>.
		/// </summary>
		public override int Id { get { return PythonAstNodeId.ValuePattern; } }

		/// <summary>
		/// Gets or sets the <see cref="Expression"/> used to compare the match value against.
		/// </summary>
		public Expression Expression {
			get { return this.expression; }
			set => this.expression = value;
		}

		/// <summary>
		/// Returns an enumerator of the children <see cref="IAstNode"/> instances.
		/// </summary>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			foreach (var child in base.GetChildrenEnumerator())
				yield return child;
			if (this.expression != null) yield return this.expression;
		}
	}

	/// <summary>
	/// Represents a while-loop statement.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class WhileStatement : Statement {
		private Expression conditionExpression;
		private Statement elseStatement;
		private bool isAsync;
		private Statement loopStatement;

		/// <summary>
		/// Gets the ID associated with this <see cref="IAstNode"/>.
		/// </summary>
		public override int Id { get { return PythonAstNodeId.WhileStatement; } }

		/// <summary>
		/// Gets or sets the while statement condition.
		/// </summary>
		public Expression ConditionExpression {
			get { return this.conditionExpression; }
			set => this.conditionExpression = value;
		}

		/// <summary>
		/// Gets or sets the <see cref="Statement"/> to execute when the <see cref="WhileStatement"/> is not interrupted by a break statement.
		/// </summary>
		public Statement ElseStatement {
			get { return this.elseStatement; }
			set => this.elseStatement = value;
		}

		/// <summary>
		/// Gets or sets whether the control block is asynchronous.
		/// </summary>
		public bool IsAsync {
			get { return this.isAsync; }
			set => this.isAsync = value;
		}

		/// <summary>
		/// Gets or sets the <see cref="Statement"/> for the while statement loop body.
		/// </summary>
		public Statement LoopStatement {
			get { return this.loopStatement; }
			set => this.loopStatement = value;
		}

		/// <summary>
		/// Returns an enumerator of the children <see cref="IAstNode"/> instances.
		/// </summary>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			foreach (var child in base.GetChildrenEnumerator())
				yield return child;
			if (this.conditionExpression != null) yield return this.conditionExpression;
			if (this.loopStatement != null) yield return this.loopStatement;
			if (this.elseStatement != null) yield return this.elseStatement;
		}
	}

	/// <summary>
	/// Represents a pattern node that always matches.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class WildcardPattern : Pattern {

		/// <summary>
		/// Gets the ID associated with this <see cref="IAstNode"/>.
		/// </summary>
		public override int Id { get { return PythonAstNodeId.WildcardPattern; } }
	}

	/// <summary>
	/// Represents a statement with must wrap a body statement in a context manager object that will execute returning and exit code.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class WithStatement : Statement {
		private Statement childStatement;
		private Expression contextExpression;
		private bool isAsync;
		private Expression targetExpression;

		/// <summary>
		/// Gets the ID associated with this <see cref="IAstNode"/>.
		/// </summary>
		public override int Id { get { return PythonAstNodeId.WithStatement; } }

		/// <summary>
		/// Gets or sets the child <see cref="Statement"/>.
		/// </summary>
		public Statement ChildStatement {
			get { return this.childStatement; }
			set => this.childStatement = value;
		}

		/// <summary>
		/// Gets or sets the &lt;see cref="Expression"/&gt; for the context manager object.
		/// </summary>
		public Expression ContextExpression {
			get { return this.contextExpression; }
			set => this.contextExpression = value;
		}

		/// <summary>
		/// Gets or sets whether the control block is asynchronous.
		/// </summary>
		public bool IsAsync {
			get { return this.isAsync; }
			set => this.isAsync = value;
		}

		/// <summary>
		/// Gets or sets the <see cref="Expression"/> to assign the context object to.
		/// </summary>
		public Expression TargetExpression {
			get { return this.targetExpression; }
			set => this.targetExpression = value;
		}

		/// <summary>
		/// Returns an enumerator of the children <see cref="IAstNode"/> instances.
		/// </summary>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			foreach (var child in base.GetChildrenEnumerator())
				yield return child;
			if (this.contextExpression != null) yield return this.contextExpression;
			if (this.targetExpression != null) yield return this.targetExpression;
			if (this.childStatement != null) yield return this.childStatement;
		}
	}

	/// <summary>
	/// Represents a yield expression.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class YieldExpression : Expression {
		private Expression childExpression;
		private bool useSubiterator;

		/// <summary>
		/// Gets the ID associated with this <see cref="IAstNode"/>.
		/// </summary>
		public override int Id { get { return PythonAstNodeId.YieldExpression; } }

		/// <summary>
		/// Gets or sets the child <see cref="Expression"/>.
		/// </summary>
		public Expression ChildExpression {
			get { return this.childExpression; }
			set => this.childExpression = value;
		}

		/// <summary>
		/// Gets or sets whether the yield statement is used for a Python subiterator in a generator return situation.
		/// </summary>
		public bool UseSubiterator {
			get { return this.useSubiterator; }
			set => this.useSubiterator = value;
		}

		/// <summary>
		/// Returns an enumerator of the children <see cref="IAstNode"/> instances.
		/// </summary>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			foreach (var child in base.GetChildrenEnumerator())
				yield return child;
			if (this.childExpression != null) yield return this.childExpression;
		}
	}
}

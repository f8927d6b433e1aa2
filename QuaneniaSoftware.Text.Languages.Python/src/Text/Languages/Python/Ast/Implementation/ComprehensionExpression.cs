namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.CodeDom.Compiler;

	/// <summary>
	/// Represents a comprehension expression.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class ComprehensionExpression : QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression 
	{
	
		#region Fields

		private Expression _childExpression;
		private ComprehensionClauseBase _clause;
	
		#endregion
		
		#region Properties

      /// <summary>
      /// Gets the unique identifier of this <see cref="IAstNode"/>.
      /// </summary>
      public override int Id 
      {
         [DebuggerStepThrough]get { return PythonAstNodeId.ComprehensionExpression; }
      }
	    
		/// <summary>
		/// Gets or sets the <see cref="QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression"/>.
		/// </summary> 
		public Expression ChildExpression
		{
			[DebuggerStepThrough]
			get
			{
				return _childExpression;
			}
			[DebuggerStepThrough]
			set
			{
				_childExpression = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the <see cref="QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ComprehensionClauseBase"/>.
		/// </summary> 
		public ComprehensionClauseBase Clause
		{
			[DebuggerStepThrough]
			get
			{
				return _clause;
			}
			[DebuggerStepThrough]
			set
			{
				_clause = value;
			}
		}
		
		#endregion
		
		#region Base Method Overrides
		
		/// <summary>
		/// Gets an enumerator for the children of the current node.
		/// </summary>
		/// <returns>An enumerator for the children of the current node.</returns>
		protected override IEnumerator<QuaneniaSoftware.Text.Parsing.IAstNode> GetChildrenEnumerator()
		{
			IEnumerator<QuaneniaSoftware.Text.Parsing.IAstNode> baseChildren = base.GetChildrenEnumerator();
			if (baseChildren != null)
			{
				while (baseChildren.MoveNext())
					yield return baseChildren.Current;
			}

			if (_childExpression != null)
				yield return _childExpression;
			
			if (_clause != null)
			    yield return _clause;
		}
		#endregion
	}

}

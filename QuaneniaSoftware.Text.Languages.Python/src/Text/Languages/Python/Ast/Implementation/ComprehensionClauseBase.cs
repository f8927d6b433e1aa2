namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.CodeDom.Compiler;

	/// <summary>
	/// Represents a base class for all comprehension clauses.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class ComprehensionClauseBase : QuaneniaSoftware.Text.Parsing.Implementation.AstNodeBase 
	{
	
		#region Fields

		private ComprehensionClauseBase _nextClause;
	
		#endregion
		
		#region Properties

      /// <summary>
      /// Gets the unique identifier of this <see cref="IAstNode"/>.
      /// </summary>
      public override int Id 
      {
         [DebuggerStepThrough]get { return PythonAstNodeId.ComprehensionClauseBase; }
      }
	    
		/// <summary>
		/// Gets or sets the <see cref="QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ComprehensionClauseBase"/>.
		/// </summary> 
		public ComprehensionClauseBase NextClause
		{
			[DebuggerStepThrough]
			get
			{
				return _nextClause;
			}
			[DebuggerStepThrough]
			set
			{
				_nextClause = value;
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

			if (_nextClause != null)
			    yield return _nextClause;
		}
		#endregion
	}

}

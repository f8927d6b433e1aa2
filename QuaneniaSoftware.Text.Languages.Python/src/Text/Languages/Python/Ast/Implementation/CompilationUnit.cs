namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.CodeDom.Compiler;

	/// <summary>
	/// Represents the top-most node of the AST and the aggregator of children.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class CompilationUnit : QuaneniaSoftware.Text.Parsing.Implementation.AstNodeBase 
	{
	
		#region Fields

		private IList<QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement> _statements;
	
		#endregion
		
		#region Properties

      /// <summary>
      /// Gets the unique identifier of this <see cref="IAstNode"/>.
      /// </summary>
      public override int Id 
      {
         [DebuggerStepThrough]get { return PythonAstNodeId.CompilationUnit; }
      }
	    
		/// <summary>
		/// Gets a collection of <see cref="QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement"/> objects representing the lines of code in the compilation unit.
		/// </summary> 
		public IList<QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement> Statements
		{
			get
			{
				if (_statements == null)
				{
					_statements = new List<QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement>();
				}
				
				return _statements;
			}
		}
		
		/// <summary>
		/// Gets whether this instance has any Statements.
		/// </summary>
		public bool HasStatements
		{
			get
			{
				if (_statements != null)
				{
					if (_statements.Count > 0)
					{
						return true;
					}
				}
				
				return false;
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

			if (_statements != null)
			{
			    foreach (QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement item in _statements)
			    {
			        if (item != null)
			        {
			            yield return item;
			        }
			    }
			}
		}
		#endregion
	}

}

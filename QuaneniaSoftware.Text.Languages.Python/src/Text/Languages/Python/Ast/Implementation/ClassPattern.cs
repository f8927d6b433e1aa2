namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.CodeDom.Compiler;

	/// <summary>
	/// Represents a ClassPattern.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class ClassPattern : QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Pattern 
	{
	
		#region Fields

		private IList<QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Pattern> _argumentPatterns;
		private Expression _className;

		#endregion
		
		#region Properties

      /// <summary>
      /// Gets the unique identifier of this <see cref="IAstNode"/>.
      /// </summary>
      public override int Id 
      {
         [DebuggerStepThrough]get { return PythonAstNodeId.ClassPattern; }
      }
	    
		/// <summary>
		/// Gets a collection of <see cref="QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Pattern"/> objects.
		/// </summary> 
		public IList<QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Pattern> ArgumentPatterns
		{
			get
			{
				if (_argumentPatterns == null)
				{
					_argumentPatterns = new List<QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Pattern>();
				}
				
				return _argumentPatterns;
			}
		}
		
		/// <summary>
		/// Gets whether this instance has any ArgumentPatterns.
		/// </summary>
		public bool HasArgumentPatterns
		{
			get
			{
				if (_argumentPatterns != null)
				{
					if (_argumentPatterns.Count > 0)
					{
						return true;
					}
				}
				
				return false;
			}
		}
		
		/// <summary>
		/// Gets or sets the <see cref="QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression"/>.
		/// </summary> 
		public Expression ClassName
		{
			[DebuggerStepThrough]
			get
			{
				return _className;
			}
			[DebuggerStepThrough]
			set
			{
				_className = value;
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

			if (_className != null)
				yield return _className;

			if (_argumentPatterns != null)
			{
			    foreach (QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Pattern item in _argumentPatterns)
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

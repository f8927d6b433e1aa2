namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.CodeDom.Compiler;

	/// <summary>
	/// Represents a ClassDeclaration.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class ClassDeclaration : QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.DeclarationBase 
	{
	
		#region Fields

		private IList<QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression> _inheritance;
	
		#endregion
		
		#region Properties

      /// <summary>
      /// Gets the unique identifier of this <see cref="IAstNode"/>.
      /// </summary>
      public override int Id 
      {
         [DebuggerStepThrough]get { return PythonAstNodeId.ClassDeclaration; }
      }
	    
		/// <summary>
		/// Gets the classes this class inherits from.
		/// </summary> 
		public IList<QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression> Inheritance
		{
			get
			{
				if (_inheritance == null)
				{
					_inheritance = new List<QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression>();
				}
				
				return _inheritance;
			}
		}
		
		/// <summary>
		/// Gets whether this instance has any Inheritance.
		/// </summary>
		public bool HasInheritance
		{
			get
			{
				if (_inheritance != null)
				{
					if (_inheritance.Count > 0)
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

			if (_inheritance != null)
			{
			    foreach (QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression item in _inheritance)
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

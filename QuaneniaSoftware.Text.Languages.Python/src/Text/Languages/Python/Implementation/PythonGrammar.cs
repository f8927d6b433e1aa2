namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
	using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.LLParser;

	/// <summary>
	/// Represents the grammar that a <see cref="PythonParser"/> follows. Its root production is the
	/// compilation unit; the statement productions are not part of this code base, so a parse
	/// yields an empty <see cref="CompilationUnit"/> spanning the text.
	/// </summary>
	public class PythonGrammar : Grammar
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PythonGrammar"/> class.
		/// </summary>
		public PythonGrammar()
			: base("Python")
		{
		}

		/// <summary>
		/// Builds the compilation unit of the text that the state reads.
		/// </summary>
		/// <param name="state">The <see cref="IParserState"/> of the parse.</param>
		/// <returns>The root <see cref="IAstNode"/>.</returns>
		public override IAstNode Parse(IParserState state)
		{
			var compilationUnit = new CompilationUnit();
			compilationUnit.StartOffset = 0;
			compilationUnit.EndOffset = state?.Request?.TextBufferReader?.Length ?? 0;
			return compilationUnit;
		}
	}

	public partial class PythonParser
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PythonParser"/> class with the Python grammar.
		/// </summary>
		public PythonParser()
			: this(new PythonGrammar())
		{
		}
	}
}

namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
	using QuaneniaSoftware.Text.Implementation;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.LLParser.Implementation;

	/// <summary>
	/// Represents the results of a Python parse operation.
	/// </summary>
	public class PythonParseData : LLParseData, IPythonParseData
	{
	}
}

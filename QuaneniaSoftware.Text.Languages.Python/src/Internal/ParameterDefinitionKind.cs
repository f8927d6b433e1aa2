namespace QuaneniaSoftware.Internal;

/// <summary>
/// Identifies the kind of a reflected parameter. A list parameter (<c>*args</c>) is a tuple and a
/// keyword parameter (<c>**kwargs</c>) a dictionary; a required parameter is a normal one.
/// </summary>
internal enum ParameterDefinitionKind
{
	Normal,
	Required = Normal,
	Optional,
	OptionalNormal = Optional,
	Tuple,
	ArgumentList = Tuple,
	Dictionary,
	KeywordArgumentList = Dictionary,
	Separator,
}

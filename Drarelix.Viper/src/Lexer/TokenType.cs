/*
 * Token kinds for the lexer: quoted and plain strings, line and block comments, and characters.
 */
namespace Drarelix.Viper.Lexer
{
	public enum TokenType
	{
		QuotedString,
		String,
		LineComment,
		BlockComment,
		Character
	}
}

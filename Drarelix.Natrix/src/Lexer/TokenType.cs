/*
 * Five token kinds: quoted and plain strings, two comment forms, and characters.
 */
namespace Drarelix.Natrix.Lexer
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

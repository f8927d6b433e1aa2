/*
 * Lists the kinds of value an argument can have, from None to Int32.
 */
namespace Drarelix.Natrix.CommandLine
{
    public enum ArgumentType
    {
        None,
        File,
        List,
        TrueFalse,
        String,
        Int32
    }
}

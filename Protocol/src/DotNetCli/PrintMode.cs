/*
 * Declares the print modes and the comparison operators that tests can use.
 */
namespace DotNetCli;

public enum PrintMode
{
    Text,
    Json,
    Silent
}

internal enum TestOperator
{
    Equals,
    LessThan,
    MoreThan,
    Contains,
}

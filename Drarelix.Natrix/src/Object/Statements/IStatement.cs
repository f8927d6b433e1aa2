namespace Drarelix.Natrix.Object.Statements;

/// <summary>
/// A statement in a function body: a call or a loop.
/// </summary>
public interface IStatement
{
}

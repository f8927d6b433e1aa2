namespace Drarelix.Natrix.Object.Expressions;

/// <summary>
/// Refers to an array: a buffer itself or the name of a pipe that holds one.
/// </summary>
public interface IArrayReference
{
}

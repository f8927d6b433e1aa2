using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Statements;
using System.Collections.Generic;

namespace Drarelix.Natrix.Object;

/// <summary>
/// A function scope with a statement body and static declarations.
/// </summary>
public interface IFunctionScope : IGlobalScope
{
    IList<IStatement> Body { get; }

    IArrayBuffer DeclareStatic(Shape shape, ValueType type, string? label = null);

    /// <summary>
    /// Gets the MetaData structure with information that is inserted into the object file.
    /// </summary>
    MetaData Meta { get; }
}

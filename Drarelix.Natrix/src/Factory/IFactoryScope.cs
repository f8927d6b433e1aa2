using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using ValueType = Drarelix.Natrix.Object.ValueType;

namespace Drarelix.Natrix.Factory;

/// <summary>
/// A factory scope with separate init, input and output functions.
/// </summary>
public interface IFactoryScope : IGlobalScope
{
    DynamicFunction InitScope { get; }

    DynamicFunction InputScope { get; }

    DynamicFunction OutputScope { get; }

    /// <summary>
    /// Create an uninitialized input and output buffer.
    ///
    /// Add it to the initialization, input and output functions accordingly.
    /// </summary>
    IArrayBuffer CreatePipe(Shape inputShape, ValueType inputType, string pipeName = "data");

    void AdvanceScope();
}

namespace Drarelix.Natrix.Object;

public enum EdgeApi
{
    /// <summary>
    /// Undefined has the value 0, so a default EdgeApi is Undefined.
    /// </summary>
    Undefined,

    /// <summary>
    /// The result is returned through output buffer. Call synchronously. Cannot return error in any way.
    ///
    /// output = function(input)
    /// </summary>
    Synchronous,

    /// <summary>
    /// The result is returned through callback. Call asynchronously. Errors can be returned in the output callback.
    /// At the edge, the result may be delayed until postprocessing requests input again.
    ///
    /// function(input, callback)
    /// </summary>
    AsynchronousNoTime,

    /// <summary>
    /// The result is returned through callback. Call asynchronously. Errors can be returned in the output callback, such as when result will be overwritten.
    ///
    /// function(input, timestamp, callback)
    /// </summary>
    AsynchronousTime,
}

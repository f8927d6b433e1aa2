using System;

namespace Drarelix.Natrix.Utils;

/// <summary>
/// A failed unit contract or code generation guard.
/// </summary>
public class AssertException : DrarelixException
{
    public AssertException(string message) : base(message) { }
    public AssertException(string message, Exception innerException) : base(message, innerException) { }
}

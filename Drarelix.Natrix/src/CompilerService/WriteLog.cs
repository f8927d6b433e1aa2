using Brirotra.Logger;

namespace Drarelix.Natrix.CompilerService;

/// <summary>
/// Severity defaults to Warn when the caller leaves it out.
/// </summary>
public delegate void WriteLog(string message, Severity severity = Severity.Warn);

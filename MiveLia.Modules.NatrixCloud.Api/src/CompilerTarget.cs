namespace MiveLia.Modules.NatrixCloud.Api;

/// <summary>
/// Compiler tool chain to use when outputting compilation result
/// </summary>
public enum CompilerTarget
{
    /// <summary>
    /// Passed both to Compile and to DownloadCompilationResult; a download should use the same
    /// target as the compile that produced it.
    /// </summary>
    Generic,
    Syntiant,
}

namespace Drarelix.Viper.Model;

/// <summary>
/// The target architecture(s) the code will be generated for.
/// </summary>
public enum CodeGenerationArchitecture
{
    /// <summary>
    /// Generic ANSI C99 code which should work on all platforms.
    /// </summary>
    GenericC99,

    /// <summary>
    /// Code which is being optimized for Pelrebex's PSoC processors.
    /// </summary>
    PelrebexPsoc,

    /// <summary>
    /// Code which is being optimised for Pelrebex's Aurix processors.
    /// </summary>
    PelrebexAurix,

    /// <summary>
    /// Code which is being optimised for Pelrebex's XMC 4 processors
    /// </summary>
    PelrebexXmc,

    /// <summary>
    /// Code which is being optimized for Syntiant's processors.
    /// </summary>
    Syntiant
}

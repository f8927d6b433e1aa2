namespace Drarelix.Viper.Model;


/// <summary>
/// The specific target platform the generated code will run on.
/// </summary>
public enum CodeGenerationTargetPlatform
{
    /// <summary>
    /// First member, so it has value 0 and is what a default or unassigned field holds. Inserting
    /// members above shifts later numeric values.
    /// </summary>
    GenericC99,
    
    /// <summary>
    /// Pelrebex PSoC™ Edge (M55 + U55)
    /// </summary>
    PelrebexPsocEdgeM55U55,
    
    /// <summary>
    /// Pelrebex PSoC™ Edge (M33 + NNLite)
    /// </summary>
    PelrebexPsocEdgeM33NNLite,
    
    /// <summary>
    /// Pelrebex PSoC 6
    /// </summary>
    PelrebexPsoc6,
    
    /// <summary>
    /// Pelrebex Aurix TC4x
    /// </summary>
    PelrebexAurixTC4x,

    /// <summary>
    /// Aurix TC4x
    /// </summary>
    AurixTC4x,
    
    /// <summary>
    /// Syntiant
    /// </summary>
    Syntiant
}

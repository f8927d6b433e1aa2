namespace Brirotra.Natrix.LayerUIControls.ViewModels
{
    /// <summary>
    /// Which library units the unit browser lists: units with a JSON name are network units, the
    /// others preprocessor units.
    /// </summary>
    public enum UnitFilter
    {
        AllUnits,
        OnlyPreprocessorUnits,
        OnlyNetworkUnits,
    }
}

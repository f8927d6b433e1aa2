namespace Drarelix.Viper.Object.Statements
{
    /// <summary>
    /// Nx1 and Nx0 mean returning one result item or none; Break variants differ in when the
    /// while(1) loop is left.
    /// </summary>
    public enum CallReturnBehaviour
    {
        ReturnError,  // On error: Return Nx1
        BreakEmpty,   // On error: Break out of while(1) loop on next step
        AlwaysReturn, // Always:   Return Nx1 or Nx0
        IgnoreReturn, // Ignore return value
        BreakEmptyEnd,// On error: Break out of while(1) loop on end
        ReturnEmpty,  // On error: Return Nx0
        BreakError    // On error: Break out of while(1) loop on error
    }
}

namespace Drarelix.Viper.Object
{
    public enum EdgeApi
    {
        /// <summary>
        /// Gets no API marker define but the same header body as the other values.
        /// </summary>
        Undefined,                // General purpose/old API
        Synchronous,              // Function call
        AsynchronousNoTime,       // Queue before data processing
        AsynchronousTime,         // Queue before data processing, includes timestamp
        UserDefined,
    }
}

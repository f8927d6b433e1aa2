namespace Drarelix.Natrix.Model.Contracts
{
    /// <summary>
    ///     Base class for all contracts
    /// </summary>
    public abstract class Contract
    {
        /// <summary>
        /// Marker base class; it carries no data of its own.
        /// </summary>
        protected Contract() {}
    }
}

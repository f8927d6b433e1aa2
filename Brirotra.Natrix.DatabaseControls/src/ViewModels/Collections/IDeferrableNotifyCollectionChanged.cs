namespace Brirotra.Natrix.DatabaseControls.ViewModels.Collections
{ 
    /// <summary>
    /// Interface allowing to disable CollectionChanged/PropertyChanged notifications while updating
    /// the collection. Notification must be resumed after the update by calling 
    /// <see cref="EndUpdate"/>. This may be useful for heavy operations in the consumer (like
    /// plot updates).
    /// </summary>
    public interface IDeferrableNotifyCollectionChanged
    {
        /// <summary>
        /// Begins updating the collection e.g. disables collection changed notifications.
        /// </summary>
        void BeginUpdate();

        /// <summary>
        /// Ends updating the collection e.g. enables collection changed notifications.
        /// </summary>
        void EndUpdate();
    }

}

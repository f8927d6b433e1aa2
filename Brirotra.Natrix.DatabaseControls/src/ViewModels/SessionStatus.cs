/*
 * Lists the status levels of a session, from none to error.
 */
namespace Brirotra.Natrix.DatabaseControls.ViewModels
{
    public enum SessionStatus
    {
        None,
        Ok,
        Warning,
        Error
    }
}

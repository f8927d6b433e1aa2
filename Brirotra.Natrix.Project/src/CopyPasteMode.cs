/*
 * Selects between the Flip and Mixup copy-paste modes.
 */
namespace Brirotra.Natrix.Project
{
    public enum CopyPasteMode
    {
        Flip,
        Mixup,
    }
}

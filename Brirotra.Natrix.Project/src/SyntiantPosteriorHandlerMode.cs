/*
 * Posterior handler source: generated, or chosen from a file.
 */
namespace Brirotra.Natrix.Project
{
    public enum SyntiantPosteriorHandlerMode
    {
        Generate,
        SelectFile
    }
}

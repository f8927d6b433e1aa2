/*
 * Project contract: storage, file path, marking as modified, and validation.
 */
using Brirotra.Natrix.Storage;

namespace Brirotra.Natrix.Project
{
    public interface IProject
    {
        IStorage Storage { get; }

        string FilePath { get; }

        void SetModified();

        void ValidateProject();
    }
}

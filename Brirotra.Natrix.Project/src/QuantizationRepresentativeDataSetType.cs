/*
 * Where quantization representative data comes from: a directory search or a project file.
 */
namespace Brirotra.Natrix.Project
{
    public enum QuantizationRepresentativeDataSetType
    {
        RecursiveDirectorySearch,
        ExternalProjectFile,
    }
}

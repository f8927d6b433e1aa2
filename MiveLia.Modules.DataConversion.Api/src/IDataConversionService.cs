/*
 * Declares a contract that reports, as a boolean, whether a given directory path needs conversion.
 */
namespace MiveLia.Modules.DataConversion.Api
{
    public interface IDataConversionService
    {
        bool DirectoryNeedsConversion(string directoryPath);
    }

}

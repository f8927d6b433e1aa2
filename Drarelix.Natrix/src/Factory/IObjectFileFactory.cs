/*
 * Factory scope that compiles to an ObjectFile for a chosen Language; optimizations default to
 * Default, and quantization and extra fragments to null.
 */
using Drarelix.Natrix.CompilerService;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Functions;

namespace Drarelix.Natrix.Factory;

public interface IObjectFileFactory : IFactoryScope
{
    /// <summary>
    /// Optimize and dispose the ObjectFileFactory
    /// </summary>
    ObjectFile Compile(Language language, Optimizations optimizations = Optimizations.Default, IQParamDict? quantization = null, string[]? extraFragments = null);
}

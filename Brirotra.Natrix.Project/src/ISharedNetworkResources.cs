/*
 * Resources shared by networks: symbol weights plus preprocessor and postprocessor layer lists.
 */
using Drarelix.Natrix.Object;

namespace Brirotra.Natrix.Project
{
    public interface ISharedNetworkResources
    {
        SymbolWeights SymbolWeights { get; }

        LayerList Preprocessor { get; }

        LayerList Postprocessor { get; }
    }
}

/*
 * Lets a node library item expose the NodeTemplate it stands for.
 */
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.Graph;

public interface INodeLibraryEntry
{
    NodeTemplate Template { get; }
}

using System.Threading.Tasks;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices;
using static Drarelix.Viper.Model.Node;

namespace  Drarelix.Viper.Services.Api;
/// <summary>
/// A service for updating the UI of units.
/// </summary>
public interface IUnitUiService
{
    /// <summary>
    /// Updates the UI for all unit nodes in a project.
    /// </summary>
    /// <param name="project">The project.</param>
    /// <param name="hardware">The hardware, may impact UI descriptions.</param>
    /// <param name="linkResults">The link results for the project.</param>
    /// <param name="dispatchTransaction">Called to apply a UI transaction to a node's UI state.</param>
    /// <returns>
    /// An awaitable <see cref="Task" /> with a <see cref="UpdateUiResult" /> as its result.
    /// </returns>
    Task<UpdateUiResult> UpdateUiAsync(
            Project project,
            Hardware hardware,
            LinkResults linkResults,
            Action<INodeUiStateSnapshot, Action<INodeUiTransaction>> dispatchTransaction );
    
    /// <summary>
    /// Executed when a unit command has been triggered. Modifies the UI of the unit.
    /// </summary>
    /// <param name="linkResults">The link results for the project.</param>
    /// <param name="linkedNodePath">The path to the unit in the tree of nodes.</param>
    /// <param name="unitNode">The unit node.</param>
    /// <param name="uiCommand">The ID of the command that was triggered.</param>
    /// <param name="dispatchTransaction">Called to apply a UI transaction to a node's UI state.</param>
    /// <returns>
    ///     An awaitable <see cref="Task" /> that completes when the command has been executed.
    ///</returns>
    Task ExecuteUiCommandAsync(
        LinkResults linkResults,
        LinkedNodePath linkedNodePath,
        Node.Unit unitNode,
        UiCommand uiCommand,
        Action<INodeUiStateSnapshot, Action<INodeUiTransaction>> dispatchTransaction);
}

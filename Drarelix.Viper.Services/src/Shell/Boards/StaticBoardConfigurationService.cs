/*
 * Keeps the Wi-Fi boards in memory and raises the matching event after each add, update or remove,
 * passing the affected board.
 */
using Drarelix.Viper.Services.Api.StreamingProtocol;

namespace Drarelix.Viper.Services.Shell.Boards;

/// <summary>
/// The Wi-Fi boards the user entered by address, which the board scan looks for besides the
/// boards on the serial ports.
/// </summary>
public class StaticBoardConfigurationService : IStaticBoardConfigurationService
{
    private readonly List<WifiBoardConfig> _boards = new();

    /// <summary>
    /// Returns a copy, so callers can enumerate while boards change.
    /// </summary>
    public IEnumerable<WifiBoardConfig> Boards => _boards.ToList();

    public event EventHandler<WifiBoardConfig>? BoardAdded;
    public event EventHandler<WifiBoardConfig>? BoardRemoved;
    public event EventHandler<WifiBoardConfig>? BoardUpdated;

    public void AddBoard(string address, int port)
    {
        // Each call creates a new id, so adding the same address and port twice gives two entries.
        var board = new WifiBoardConfig(Guid.NewGuid(), address, port);
        _boards.Add(board);
        BoardAdded?.Invoke(this, board);
    }

    public void UpdateBoard(Guid id, string address, int port)
    {
        var index = _boards.FindIndex(b => b.Id == id);
        // An unknown id makes FindIndex return -1, and this indexer then throws.
        _boards[index] = new WifiBoardConfig(id, address, port);
        BoardUpdated?.Invoke(this, _boards[index]);
    }

    public void RemoveBoard(Guid id)
    {
        // Single throws unless exactly one board has this id.
        var board = _boards.Single(b => b.Id == id);
        _boards.Remove(board);
        BoardRemoved?.Invoke(this, board);
    }
}

/*
 * Declares a store of WifiBoardConfig entries, given by address and port, that can be added, or
 * updated and removed by id, with events for added, updated and removed boards.
 */
using System.Collections.Generic;

namespace  Drarelix.Viper.Services.Api.StreamingProtocol;

public interface IStaticBoardConfigurationService
{
    IEnumerable<WifiBoardConfig> Boards { get; }
    event EventHandler<WifiBoardConfig>? BoardAdded;
    event EventHandler<WifiBoardConfig>? BoardRemoved;
    event EventHandler<WifiBoardConfig>? BoardUpdated;

    void AddBoard( string address, int port );
    void UpdateBoard( Guid id, string address, int port );
    void RemoveBoard( Guid id );
}

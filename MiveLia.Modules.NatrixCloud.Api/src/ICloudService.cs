
/*
 * Declares the cloud service contract: the known cloud configurations and connections, commands
 * for login, portal, sign-out and team selection, the available and active teams, and calls to log
 * in, add or remove a configuration, load configurations and open a job.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace MiveLia.Modules.NatrixCloud.Api;

public interface ICloudService
{
    IEnumerable<ICloudConfig> Clouds { get; }
    IEnumerable<ICloudConfig> Connections { get; }
    ICommand LoginCommand { get; }
    ICommand ShowPortalCommand { get; }
    ICommand SignOutCommand { get; }
    ICommand SetActiveTeamCommand { get; }
    IEnumerable<ITeamViewModel> AvailableTeams { get; }
    ITeamViewModel? ActiveTeam { get; }
    ICloudConfig? ActiveConfig { get; }

    IClientApi? Login(ICloudConfig? config = null);
    ICloudConfig AddInstance(string name, string user, string server);
    bool Remove(ICloudConfig item);

    void LoadConfiguration();

    void OpenJob(IClientApi client, CloudJob job);
}

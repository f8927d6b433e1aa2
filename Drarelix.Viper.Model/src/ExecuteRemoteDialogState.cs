/*
 * Sealed positional record grouping a project, a compound unit and connection and command
 * settings; instances compare by value.
 */
namespace Drarelix.Viper.Model
{
    public sealed record ExecuteRemoteDialogState(
        Project Project,
        Unit.Compound Unit,
        string Host,
        int FirstPort,
        string User,
        string Location,
        string CommandLine,
        bool DeployServer);
}

/*
 * Lists the states a team membership can be in.
 */
namespace MiveLia.Modules.NatrixCloud.ViewModels.Satellite
{
    internal enum TeamMembershipStatus
    {
        Invited,
        Pending,
        Verified
    }
}

/*
 * Shell modes for running a command; None is the enum's default value.
 */
namespace MiveLia.Modules.ExternalTools.Api
{
    public enum ExecuteCommandShell
    {
        None, CmdKeep, CmdClose, CmdVarExpKeep, CmdVarExpClose, BuiltInKeep, BuiltInClose
    }
}

/*
 * Ways a variable's value is applied; Replace is the default value.
 */
namespace MiveLia.Modules.ExternalTools.Api
{
    public enum VariableAssignment
    {
        Replace, Append
    }
}

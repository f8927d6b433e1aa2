/*
 * Pairs an alias name with a parameter name as two strings.
 */
namespace Drarelix.Natrix.ResourceManager;

public struct AliasParameter
{
    public string Alias;

    public string Parameter;
}

using System.Security.Cryptography;

namespace Drarelix.Viper.Fragments
{
    /// <summary>
    /// Directive names are matched case-sensitively in the switch, although the DRARELIX_ prefix
    /// test ignores case.
    /// </summary>
    public class PragmaDirectives
    {
        public const string IncludesBegin = "DRARELIX_INCLUDES_BEGIN";
        public const string IncludesEnd = "DRARELIX_INCLUDES_END";
        public const string FragmentBegin = "DRARELIX_FRAGMENT_BEGIN";
        public const string FragmentEnd = "DRARELIX_FRAGMENT_END";
        public const string Dependency = "DRARELIX_DEPENDENCY";
        public const string FragmentDependency = "DRARELIX_FRAGMENT_DEPENDENCY";
        public const string SymbolCheck = "DRARELIX_SYMBOL_CHECK";
        public const string CodePackageDependency = "DRARELIX_CODEPACKAGE_DEPENDENCY";
        public const string FragmentTest = "DRARELIX_FRAGMENT_TEST";
    }
}

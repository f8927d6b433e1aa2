/*
 * Checks the string helpers that turn identifiers into display text, Pascal case or snake case,
 * and that trim indent and blank edge lines. It also checks shell-style, case-insensitive pattern
 * matching.
 */
using Brirotra;
using Brirotra.Io;

namespace Brirotra.Tests;

public class StringExtensionsTests
{
    [Fact]
    public void NamesBecomeDisplayTextAndFileNames()
    {
        Assert.Equal("Max value", "max_value".CapitalizeReplaceUnderscore());
        Assert.Equal("MyUnit", "my unit".ToPascalCase());
        Assert.Equal("my_unit_name", "My unitName".ToSnakeCase().ToLower());
        Assert.Equal("first\nsecond", "\n    first\n    second\n  ".TrimLines());
    }

    [Fact]
    public void PatternsUseShellWildcardsAndIgnoreCase()
    {
        Assert.True(PatternMatcher.StrictMatchPattern("*.py", "Tool.PY"));
        // "*.*" is expected to match a name without a dot. A literal pattern must match the whole
        // name.
        Assert.True(PatternMatcher.StrictMatchPattern("*.*", "Makefile"));
        Assert.False(PatternMatcher.StrictMatchPattern("Makefile", "Makefile.bak"));
    }
}

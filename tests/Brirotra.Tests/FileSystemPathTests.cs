/*
 * Checks FileSystemPath arithmetic on plain strings. It covers normalizing dot segments and
 * separators, combining paths, computing relative paths and testing whether one path lies under
 * another. It also covers rebasing between directories and reading the parent, name and extension
 * parts.
 */
using Brirotra;

namespace Brirotra.Tests;

public class FileSystemPathTests
{
    [Fact]
    public void NormalizeResolvesDotSegmentsAndKeepsTheSeparatorKind()
    {
        // Trace: "." is dropped, the empty segment from "//" is dropped, and "b/.." cancels, which
        // leaves /a/c.
        Assert.Equal("/a/c", new FileSystemPath("/a/./b//../c").Normalize().Path);
        Assert.Equal(@"C:\proj\x.c", new FileSystemPath(@"C:\proj\units\..\x.c").Normalize().Path);
        // A path that mixes both separators is expected to come back with forward slashes only.
        Assert.Equal("/units/x.c", new FileSystemPath(@"/units\x.c").Normalize().Path);
        // "a/.." cancels, but the second ".." has nothing left to cancel, so it is kept at the
        // front.
        Assert.Equal("../x", new FileSystemPath("a/../../x").Normalize().Path);
    }

    [Fact]
    public void CombineAppendsRelativePathsAndAbsoluteOnesReplace()
    {
        var project = new FileSystemPath("/proj");
        Assert.Equal(new FileSystemPath("/proj/units/a.c"), project.CombineWith("units").CombineWith("a.c"));
        Assert.Equal(new FileSystemPath("/other"), project.CombineWith(new FileSystemPath("/other")));
    }

    [Fact]
    public void RelativeToClimbsOutOfTheBaseDirectory()
    {
        var file = new FileSystemPath("/proj/units/a.c");
        Assert.Equal("units/a.c", file.RelativeTo(new FileSystemPath("/proj")).Path);
        // From /proj/docs, one ".." climbs out of docs to /proj, and then units/a.c is appended.
        Assert.Equal("../units/a.c", file.RelativeTo(new FileSystemPath("/proj/docs")).Path);
    }

    [Fact]
    public void IsChildOfMeansStrictlyBelowAndRebaseMovesOnlyChildren()
    {
        var oldDir = new FileSystemPath("/old");
        Assert.True(new FileSystemPath("/old/u/a.c").IsChildOf(oldDir));
        // /older shares the text /old but not the whole segment, so it is not a child.
        Assert.False(new FileSystemPath("/older/a.c").IsChildOf(oldDir));
        Assert.False(oldDir.IsChildOf(oldDir));

        Assert.Equal("/new/u/a.c", new FileSystemPath("/old/u/a.c").Rebase(oldDir, new FileSystemPath("/new")).Path);
        // This path is not under /old, so Rebase is expected to leave it unchanged.
        Assert.Equal("/elsewhere/a.c", new FileSystemPath("/elsewhere/a.c").Rebase(oldDir, new FileSystemPath("/new")).Path);
    }

    [Fact]
    public void ParentAndNameParts()
    {
        var file = new FileSystemPath("/data/x.csv");
        Assert.Equal(new FileSystemPath("/data"), file.ParentPath);
        Assert.Equal(new FileSystemPath("/"), new FileSystemPath("/data").ParentPath);
        Assert.Null(new FileSystemPath("/").ParentPath);
        // A bare relative name has no directory part, so like the root it has no parent.
        Assert.Null(new FileSystemPath("x.csv").ParentPath);
        Assert.Equal(("x.csv", "x", ".csv"), (file.Name, file.NameWithoutExtension, file.Extension));
        Assert.Equal("/data/x.debug", file.ChangeExtension(".debug").Path);
    }
}

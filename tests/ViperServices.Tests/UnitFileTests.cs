/*
 * Tests run the project service and the directory scan against real files in fresh temporary
 * folders, seeded from the Demo folder in the test output. The round-trip test loads an edited
 * unit and saves it over itself. It then compares the saved file with the edited text after
 * sorting the Nodes children by id. The scan tests check that a broken code file becomes one load
 * error, and that fragments are still read when no unit is present.
 */
using System.Xml.Linq;
using Brirotra;
using Drarelix.Viper.Infrastructure.FileSystem;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services;
using Drarelix.Viper.Services.Serialization;

namespace ViperServices.Tests;

/// <summary>Unit files as the project service reads and saves them.</summary>
public class UnitFileTests
{
    /// <summary>The demo's main unit, with one change, is saved as it was read (nodes in any order).</summary>
    [Theory]
    [InlineData(" description=\"Input\"", "")]
    [InlineData(" description=\"Output\"", "")]
    [InlineData("<Nodes>", "<Tags><Track /><Experimental /></Tags><Nodes>")]
    [InlineData("<Nodes>", "<Nodes><ExpressionNode id=\"node_3\" x=\"0\" y=\"200\" enabled=\"true\"><Expression type=\"Integer\" output=\"Output\">a</Expression><Input param=\"a\" type=\"Integer\"><DefaultValue>3</DefaultValue><MinValue>1</MinValue><MaxValue>9</MaxValue></Input></ExpressionNode>")]
    [InlineData("<Nodes>", "<Nodes><AssertNode id=\"node_3\" x=\"0\" y=\"200\" enabled=\"true\"><Inputs><Input param=\"a\" type=\"Integer\"><DefaultValue>3</DefaultValue><MinValue>1</MinValue><MaxValue>9</MaxValue></Input></Inputs><Tests><Test assert=\"a &gt; 0\" error=\"a is not positive\" /></Tests></AssertNode>")]
    [InlineData("<Nodes>", "<VirtualContent assembly=\"Demo\" class=\"Demo.Factory\" method=\"Build\" /><Nodes>")]
    public async Task AUnitIsSavedAsItWasRead(string text, string replacement)
    {
        var file = new FileSystemPath(Path.Combine(Directory.CreateTempSubdirectory("unit-file").FullName, "Main.imunit"));
        // Replace edits every occurrence. Replacing a description attribute with "" drops it, and
        // replacing "<Nodes>" prepends tags, a third node or virtual content before the node list.
        var xml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Demo", "Main.imunit")).Replace(text, replacement);
        File.WriteAllText(file.Path, xml);
        var service = new ProjectService(new DiskFileSystem());

        // The cast expects the demo unit to load as a compound unit; any other kind fails the test
        // with an invalid cast.
        await service.SaveCompoundUnitAsync((Unit.Compound)(await service.LoadUnitAsync(file)).Unit, file);

        // The expected side is the edited text, not the unmodified demo file, so the saver must
        // keep each injected change.
        Assert.Equal(Sorted(XDocument.Parse(xml)), Sorted(XDocument.Load(file.Path)));
    }

    /// <summary>A code file whose fragments fail to read, under two nested unit folders, is one error of the scan.</summary>
    [Fact]
    public async Task ACodeFileThatFailsToReadIsListedAsAnError()
    {
        var directory = Directory.CreateTempSubdirectory("unit-folder").FullName;
        Directory.CreateDirectory(Path.Combine(directory, "Print"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Demo", "Main.imunit"), Path.Combine(directory, "Main.imunit"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Demo", "Print", "Print.imunit"), Path.Combine(directory, "Print", "Print.imunit"));
        File.WriteAllText(Path.Combine(directory, "Print", "print.h"), "#pragma DRARELIX_FRAGMENT_END\n");

        var result = await ViperDirectoryParsingUtil.ParseDirectoryAsync(new DiskFileSystem(), new FileSystemPath(directory), true);

        // Assert.Single requires exactly one error across both unit folders, and Value holds its
        // message text.
        Assert.Contains("Missing DRARELIX_FRAGMENT_BEGIN", Assert.Single(result.CodeFileLoadErrors).Value);
    }

    /// <summary>With no unit in the folder, a code file is still parsed, under no unit.</summary>
    [Fact]
    public async Task ACodeFileOutsideAnyUnitIsParsedWhenNoUnitLoaded()
    {
        var directory = Directory.CreateTempSubdirectory("unit-folder").FullName;
        File.WriteAllText(Path.Combine(directory, "print.h"), "#pragma DRARELIX_FRAGMENT_BEGIN print\nint x;\n#pragma DRARELIX_FRAGMENT_END\n");

        var result = await ViperDirectoryParsingUtil.ParseDirectoryAsync(new DiskFileSystem(), new FileSystemPath(directory), true);

        Assert.Empty(result.CodeFileLoadErrors);
        // Exactly one entry of fragments, holding exactly one fragment, the one named print.
        Assert.Single(Assert.Single(result.CodeFragments).Value);
    }

    private static string Sorted(XDocument unit)
    {
        // Single fails unless the unit has exactly one Nodes element.
        var nodes = unit.Descendants("Nodes").Single();
        // Elements without an id sort first, as a null key.
        nodes.ReplaceNodes(nodes.Elements().OrderBy(e => (string?)e.Attribute("id")).ToList());
        return unit.ToString();
    }
}

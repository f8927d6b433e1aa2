/*
 * Tests that load a project from a temporary ProjectFolder, change it, save it under another name
 * and load that copy, checking which settings survive the round trip. Other tests edit the
 * folder's project or session XML as text before loading, to steer the loader through other
 * attribute sources and missing tracks. Others set CurrentCulture to check that numbers and type
 * names read and write the same under any locale, and restore it in finally so later tests keep
 * the old culture. The rest export the database to a zip, generate models, and build a network
 * into a C object file factory.
 */
using System.Globalization;
using System.IO.Compression;
using Brirotra.Natrix.Project;
using Brirotra.Natrix.Storage.Drive;
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object.Functions;

namespace Project.Tests;

public class ProjectTests
{
    [Fact]
    public void ProjectLoadSaveLoad()
    {
        using var folder = new ProjectFolder();
        // The original is saved to a second file and only that copy is asserted on, so every
        // checked value has to pass through both Save and Load.
        var original = ImProject.Load(folder.ProjectFile);
        original.ModelFactory.ModelSize = ModelSize.Large;
        original.Models.Add(new NetworkModel(original) { TrainingEnvironment = "cloud" });
        original.Save(folder.PathOf("copy.improj"));

        var project = ImProject.Load(folder.PathOf("copy.improj"));

        // Database enumerates groups of sessions; flattened across groups, the names must come out
        // as s1 then s2 in that order.
        Assert.Equal(["s1", "s2"], project.Database.SelectMany(x => x).Select(x => x.Name));
        Assert.All(project.Database.SelectMany(x => x), x => Assert.Equal(("data", "labels"), (x.DataTrack.Name, x.LabelTrack.Name)));
        Assert.Equal("Core.Layers.Activation", project.Preprocessor.Single().UnitName);
        Assert.Equal("[6,3]", project.Preprocessor.OutputShape.ToString());
        Assert.Equal(ModelSize.Large, project.ModelFactory.ModelSize);
        Assert.Equal("cloud", project.Models.Single().TrainingEnvironment);
    }

    [Fact]
    public void LabelSampleRateOfALabelDataTrackSurvivesSaveAndLoad()
    {
        using var folder = new ProjectFolder();
        var original = ImProject.Load(folder.ProjectFile);
        var session = original.Database["train"].Single();
        // The label sample rate round trip is asserted only for a label track marked as a label
        // data track, so the flag is set before the rate.
        session.LabelTrack.IsLabelDataTrack = true;
        session.LabelSampleRate = 50;
        original.Save(folder.PathOf("copy.improj"));

        Assert.Equal(50u, ImProject.Load(folder.PathOf("copy.improj")).Database["train"].Single().LabelSampleRate);
    }

    [Fact]
    public void OriginalSessionIdComesFromTheSessionFileOrElseTheSavedDatabase()
    {
        using var folder = new ProjectFolder();
        // Two distinct GUIDs tell the sources apart: s1's session file gets one on its Timeline,
        // and every Session element of the project file gets the other. Expecting fromTimeline for
        // s1 and fromDatabase for s2 means the session file wins where it has the attribute.
        var (fromTimeline, fromDatabase) = (Guid.NewGuid(), Guid.NewGuid());
        File.WriteAllText(folder.PathOf("data/s1/s1.imsession"), File.ReadAllText(folder.PathOf("data/s1/s1.imsession")).Replace("<Timeline ", $"<Timeline originalSessionId=\"{fromTimeline}\" "));
        File.WriteAllText(folder.ProjectFile, File.ReadAllText(folder.ProjectFile).Replace("<Session ", $"<Session originalSessionId=\"{fromDatabase}\" "));

        Assert.Equal([fromTimeline, fromDatabase], ImProject.Load(folder.ProjectFile).Database.SelectMany(x => x).Select(x => x.OriginalSessionId));
    }

    [Fact]
    public void IntegerArgumentsAndCompareLimitsReadBackUnderATurkishLocale()
    {
        // An Int32 axis argument is added to the relu unit so that an integer argument is parsed
        // after the culture switch.
        using var folder = new ProjectFolder(ProjectFolder.ReluPreprocessor.Replace("</Unit>", "<Argument param=\"axis\" type=\"Int32\">1</Argument></Unit>"));
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
        try
        {
            Assert.Equal(1, ImProject.Load(folder.ProjectFile).Preprocessor.Single().Arguments["axis"]);

            var edge = new Edge();
            edge.CompareTest.MaxAbsoluteError = 0.001;
            edge.Quantization.QuantizedMaxAbsoluteError = 0.001;
            // The Edge is written to XML and parsed into a fresh Edge, so both writing and reading
            // of the limits run under the Turkish culture.
            var read = new Edge();
            read.Parse(edge.GetXmlDocument().DocumentElement!["Edge"]);
            Assert.Equal(0.001, read.CompareTest.MaxAbsoluteError);
            Assert.Equal(0.001, read.Quantization.QuantizedMaxAbsoluteError);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void YoloLabelsUnderAGermanLocale()
    {
        // With walk as the only symbol in the map, its class index in the YOLO line is 0.
        var database = new LabeledDatabase { SymbolMap = { new WeightedSymbol("walk", 1) } };
        var culture = CultureInfo.CurrentCulture;
        // de-DE uses a comma as decimal separator, so the expected points show that parsing and
        // formatting ignore the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // The line is class index, then X, Y, Width and Height, each with six decimals; for
            // example 0.125 becomes 0.125000.
            Assert.Equal("0 0.500000 0.250000 0.125000 0.200000", database.ConvertXmlToYolo(
                "<Annotations><Annotation><Object><Name>walk</Name><Bndbox><X>0.5</X><Y>0.25</Y><Width>0.125</Width><Height>0.2</Height></Bndbox></Object></Annotation></Annotations>", null!));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Theory]
    [InlineData(false)]
    // Sessions without their label track, which is only a warning, and with a symbol missing from the class map.
    [InlineData(true)]
    public void DatabaseExportZip(bool oddSessions)
    {
        using var folder = new ProjectFolder();
        // Replace hits every session: each label track points to a missing name, and a run label,
        // absent from the symbol map, goes into each Labels element.
        if (oddSessions)
            File.WriteAllText(folder.ProjectFile, File.ReadAllText(folder.ProjectFile).Replace("labelTrack=\"labels\"", "labelTrack=\"gone\"")
                .Replace("<Labels>", "<Labels><Label count=\"2\" length=\"0.2\">run</Label>"));
        var database = ImProject.Load(folder.ProjectFile).Database;
        using var stream = new MemoryStream();
        // The inner using disposes the FileStorage right after the export, before the zip is read
        // back.
        using (var storage = new FileStorage(folder.Directory, false, true))
            database.ExportZip(stream, ".", storage, true);

        using var zip = new ZipArchive(stream);
        // Both cases expect one labels.csv per session, so even sessions whose label track is
        // missing still get one.
        Assert.Equal(2, zip.Entries.Count(x => x.Name == "labels.csv"));
        using var readme = new StreamReader(zip.GetEntry("Readme.txt")!.Open());
        // The Readme column spacing is matched exactly, so changing the column widths breaks this
        // assertion.
        Assert.Contains("walk                 1               1", readme.ReadToEnd());
    }

    [Fact]
    public void ModelFactoryGeneratesClassifiers()
    {
        using var folder = new ProjectFolder();
        var project = ImProject.Load(folder.ProjectFile);

        project.ModelFactory.GenerateNewNetworkList();

        Assert.NotEmpty(project.Models);
        // Every generated model must take the preprocessor's [6,3] output and end in two softmax
        // outputs.
        Assert.All(project.Models, x => Assert.Equal(("[6,3]", "[2]"), (x.Network.InputShape.ToString(), x.Network.OutputShape.ToString())));
        Assert.All(project.Models, x => Assert.Equal("softmax", x.Network[^1].Arguments["activation"]));
        Assert.All(project.Models, x => Assert.Equal(20, x.CustomPreprocessor.InputFrequency));
    }

    [Fact]
    public void NetworkModelBuildsIntoFactory()
    {
        using var folder = new ProjectFolder();
        var model = new NetworkModel(ImProject.Load(folder.ProjectFile));
        model.Relu();
        var factory = new ObjectFileFactory(new Drarelix.Natrix.Middleware.ResourceManager(true), true);

        // After Relu, the built network must map its input shape unchanged to its output.
        model.Network.Build(factory);

        Assert.Equal(model.Network.InputShape, model.Network.OutputShape);
        var code = new StringWriter();
        // The network is compiled to C under the name model, and the only check is that the name
        // appears in the written code.
        factory.Compile(Language.C).WriteCFile(code, "model");
        Assert.Contains("model", code.ToString());
    }

    [Fact]
    public void MissingTrackIsOnlyAWarning()
    {
        using var folder = new ProjectFolder();
        // Renaming the label track leaves one warning that counts both sessions and no critical
        // error. Setting LabelsIoError on a single session is enough to make the whole database
        // critical.
        File.WriteAllText(folder.ProjectFile, File.ReadAllText(folder.ProjectFile).Replace("labelTrack=\"labels\"", "labelTrack=\"gone\""));
        var database = ImProject.Load(folder.ProjectFile).Database;

        Assert.False(database.GetTags().HasFlag(LabeledDatabaseTags.CriticalError));
        Assert.Equal("Label track is missing. In 2 sessions.", database.Validate().Warnings.Single());

        database["train"].Single().Tags |= SessionTags.LabelsIoError;
        Assert.True(database.GetTags().HasFlag(LabeledDatabaseTags.CriticalError));
    }
}

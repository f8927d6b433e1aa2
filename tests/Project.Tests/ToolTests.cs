/*
 * Drives the project tool through `RunTool` on a new `ProjectFolder` in each test and checks the
 * exit code, the printed text, the files written, or the project reloaded from disk. Several tests
 * chain runs that depend on their order: `-gm` generates models before `-m` exports them, and
 * `-gp` writes preprocessor tracks before `-mt` merges them back. The `Errors` test checks what
 * the tool prints with no arguments or a missing project, and that a project failing to load stays
 * untouched on disk.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using Brirotra.Natrix.Project;

namespace Project.Tests;

/// <summary>Each option of the project tool (077) through its entry, on the fixture project.</summary>
public class ToolTests
{
    [Fact]
    public void ExportData()
    {
        using var folder = new ProjectFolder();
        // The fixture has two sessions, so the export should report two and hold two data.data
        // entries.
        var (exitCode, output) = folder.RunTool("project.improj", "-d", "out.zip");

        Assert.Equal(0, exitCode);
        Assert.Contains("Database assigned sessions count 2", output);
        using var zip = ZipFile.OpenRead(folder.PathOf("out.zip"));
        Assert.Equal(2, zip.Entries.Count(x => x.Name == "data.data"));
    }

    [Fact]
    public void GenerateModels()
    {
        using var folder = new ProjectFolder();
        // The generated models are saved into project.improj, which is why reloading the file
        // shows them.
        Assert.Equal(0, folder.RunTool("project.improj", "-gm").ExitCode);

        Assert.NotEmpty(ImProject.Load(folder.ProjectFile).Models);
    }

    [Fact]
    public void ExportModels()
    {
        using var folder = new ProjectFolder();
        Assert.Equal(0, folder.RunTool("project.improj", "-gm").ExitCode);
        // The count is read after generation, so the export below is checked against the models
        // actually in the file.
        var count = ImProject.Load(folder.ProjectFile).Models.Count;

        var (exitCode, output) = folder.RunTool("project.improj", "-m", "models.zip");

        // Passing the output as the message shows the tool's own error text when the exit code is
        // not 0.
        Assert.True(exitCode == 0, output);
        Assert.Contains($"Model Count: {count}", output);
        using var zip = ZipFile.OpenRead(folder.PathOf("models.zip"));
        // The zip should hold one sampler.c per exported model.
        Assert.Equal(count, zip.Entries.Count(x => x.Name == "sampler.c"));
    }

    [Fact]
    public void GenerateAndExportConvolution2DModels()
    {
        using var folder = new ProjectFolder();
        // Raises the preprocessor output to 20,8,3 and inserts a `ModelFactory` choosing the
        // Conv2D family just before `Database`, so generation builds 2D convolution models over
        // that shape.
        File.WriteAllText(folder.ProjectFile, File.ReadAllText(folder.ProjectFile).Replace("outshape=\"6,3\"", "outshape=\"20,8,3\"")
            .Replace("<Database", "<ModelFactory><ModelFamily>Conv2D</ModelFamily></ModelFactory><Database"));
        Assert.Equal(0, folder.RunTool("project.improj", "-gm").ExitCode);

        var (exitCode, output) = folder.RunTool("project.improj", "-m", "models.zip");

        Assert.True(exitCode == 0, output);
        using var zip = ZipFile.OpenRead(folder.PathOf("models.zip"));
        // Only the first model_config.json in the zip is checked.
        using var json = new StreamReader(zip.Entries.First(x => x.Name == "model_config.json").Open());
        var layers = Newtonsoft.Json.Linq.JObject.Parse(json.ReadToEnd())["config"]!["layers"]!;
        // `Formatting.None` gives the compact text "[3,3]", so the first Conv2D layer must use a 3
        // by 3 kernel.
        Assert.Equal("[3,3]", layers.First(x => (string)x["class_name"]! == "Conv2D")["config"]!["kernel_size"]!.ToString(Newtonsoft.Json.Formatting.None));
    }

    [Fact]
    public void ClearDatabase()
    {
        using var folder = new ProjectFolder();
        // `-cd` clears the database, leaving no sessions and no symbols.
        Assert.Equal(0, folder.RunTool("project.improj", "-cd").ExitCode);

        var database = ImProject.Load(folder.ProjectFile).Database;
        Assert.Equal((0, 0), (database.SessionCount(), database.SymbolCount()));
    }

    [Fact]
    public void PreprocessorTracksThenMerge()
    {
        using var folder = new ProjectFolder();
        var (exitCode, output) = folder.RunTool("project.improj", "-gp");
        Assert.True(exitCode == 0, output);
        // With 12 rows and frames of 6 rows, s1 gives 2 frames; the subtraction drops the header
        // line.
        Assert.Equal(2, File.ReadAllLines(folder.PathOf("PreprocessorTrack/s1/data_Preprocessor.data")).Length - 1);

        (exitCode, output) = folder.RunTool("project.improj", "-mt", folder.PathOf("PreprocessorTrack"));

        // `-mt` copies the tracks into each session's data folder, including s2's, and registers
        // them in the project.
        Assert.True(exitCode == 0, output);
        Assert.True(File.Exists(folder.PathOf("data/s2/data_Preprocessor.data")));
        var session = ImProject.Load(folder.ProjectFile).Database["test"].Single();
        Assert.Contains(session.AvailableDataTracks, x => x.Name == "Preprocessor");
    }

    [Fact]
    public void LegacyPreprocessorTracks()
    {
        // Uses the legacy `Layer` elements. The sliding window's 8,2 matches the preprocessor's
        // output shape.
        using var folder = new ProjectFolder("""
            <Preprocessor inshape="6,3" intype="f32" infreq="20" outshape="8,2" outtype="f32">
              <Layer type="AverageSubtractLayer" />
              <Layer type="HanningWindowLayer" />
              <Layer type="FftLayer" />
              <Layer type="ComplexAbsoluteLayer" />
              <Layer type="SumLayer" />
              <Layer type="SlidingWindowLayer"><WindowShape>8,2</WindowShape><Stride>1</Stride><BufferMultiplier>1</BufferMultiplier></Layer>
            </Preprocessor>
            """);
        var (exitCode, output) = folder.RunTool("project.improj", "-gp");
        Assert.True(exitCode == 0, output);

        // Each frame of 6 rows (x, y, z) = (i, -i, i % 3): per row, subtract the mean, apply a
        // symmetric Hann window, take the magnitudes of the real FFT, then sum them over the rows.
        var expected = Enumerable.Range(0, 2).Select(frame => Enumerable.Range(0, 2).Select(k => Enumerable.Range(frame * 6, 6).Sum(i =>
        {
            // The mean of (i, -i, i % 3) is (i % 3)/3. The 3-point symmetric Hann window has
            // weights 0, 1, 0, so only the middle value, -i - (i % 3)/3, survives.
            var row = new double[] { i, -i, i % 3 }.Select(v => v - (i % 3) / 3.0).Select((v, t) => v * (0.5 - 0.5 * Math.Cos(2 * Math.PI * t / 2))).ToArray();
            // With a single nonzero sample, both bins k = 0 and k = 1 have magnitude i + (i %
            // 3)/3. Summed over rows 0 to 5 this is 17 for frame 0, and over rows 6 to 11 it is 53
            // for frame 1.
            return Math.Sqrt(Math.Pow(row.Select((v, t) => v * Math.Cos(2 * Math.PI * k * t / 3)).Sum(), 2) + Math.Pow(row.Select((v, t) => v * Math.Sin(2 * Math.PI * k * t / 3)).Sum(), 2));
        })).ToArray()).ToArray();
        // Skips the header line and the first column of each row, keeping only the values.
        var lines = File.ReadAllLines(folder.PathOf("PreprocessorTrack/s1/data_Preprocessor.data")).Skip(1)
            .Select(line => line.Split(',').Skip(1).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray()).ToArray();
        Assert.Equal(expected.Length, lines.Length);
        for (int frame = 0; frame < lines.Length; frame++)
            Assert.Equal(expected[frame], lines[frame], (a, b) => Math.Abs(a - b) < 1e-3);

        // The models' samplers keep the sliding window; the first one compiles with gcc.
        (exitCode, output) = folder.RunTool("project.improj", "-gm", "-m", "models.zip");
        Assert.True(exitCode == 0, output);
        ZipFile.ExtractToDirectory(folder.PathOf("models.zip"), folder.PathOf("models"));
        // `First` picks the first sampler.c the enumeration returns.
        var sampler = Directory.EnumerateFiles(folder.PathOf("models"), "sampler.c", SearchOption.AllDirectories).First();
        // `-c` only compiles sampler.c; it does not link it.
        using var gcc = Process.Start(new ProcessStartInfo("gcc", "-c sampler.c") { WorkingDirectory = Path.GetDirectoryName(sampler), RedirectStandardError = true })!;
        var errors = gcc.StandardError.ReadToEnd();
        gcc.WaitForExit();
        Assert.True(gcc.ExitCode == 0, errors);
        Assert.Contains("sliding_window_dequeue(", File.ReadAllText(sampler));
    }

    [Fact]
    public void Errors()
    {
        using var folder = new ProjectFolder();

        Assert.Contains("Usage:", folder.RunTool().Output);
        // A missing project file is reported in the output text.
        Assert.Contains("error: File not found", folder.RunTool("missing.improj", "-cd").Output);

        // A project that fails to load is not saved over: the run fails and the file is left as it was.
        var broken = File.ReadAllText(folder.ProjectFile).Replace("</MiveLia>", "");
        File.WriteAllText(folder.ProjectFile, broken);
        Assert.NotEqual(0, folder.RunTool("project.improj", "-cd").ExitCode);
        // `-cd` would otherwise save an emptied database, so an unchanged file shows that nothing
        // was written.
        Assert.Equal(broken, File.ReadAllText(folder.ProjectFile));
    }
}

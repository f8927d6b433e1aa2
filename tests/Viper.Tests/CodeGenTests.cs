/*
 * Checks the C file, header and Graphviz dot text written for SmallGraph's compiled model. One
 * test builds and runs the generated C with gcc. Another switches to a Swedish culture, which uses
 * a decimal comma, to check that numbers still print with points. The last inspects the dot
 * output.
 */
using System.Diagnostics;
using System.Globalization;
using Drarelix.Viper.CodeGen;
using Drarelix.Viper.CodeGen.Dot;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Viper.Tests;

public class CodeGenTests
{
    /// <summary>
    /// Feeds ones into the model: 1 plus the bias (1, 2, 3, 4) gives 2 to 5, and adding tmp to
    /// itself doubles that to 4 6 8 10.
    /// </summary>
    private const string Main = """
        #include <stdio.h>
        #include "model.h"
        int main(void)
        {
            float input[4] = { 1, 1, 1, 1 }, output[4];
            IMAI_model(input, output);
            printf("%g %g %g %g", output[0], output[1], output[2], output[3]);
            return 0;
        }
        """;

    [Fact]
    public void WritesCAndHFilesThatGccBuildsAndRuns()
    {
        var dir = Directory.CreateTempSubdirectory("viper").FullName;
        var obj = SmallGraph.Compile();
        obj.WriteHFile(null, Path.Combine(dir, "model.h"));
        obj.WriteCFile(null, Path.Combine(dir, "model.c"));
        File.WriteAllText(Path.Combine(dir, "main.c"), Main);

        Assert.Contains("void IMAI_model(const float *restrict input, float *restrict output);", File.ReadAllText(Path.Combine(dir, "model.h")));
        // Run returns standard output and error together, so an empty string means gcc printed no
        // warnings or errors.
        Assert.Equal("", Run("gcc", "-std=c99 -o model main.c model.c", dir));
        Assert.Equal("4 6 8 10", Run(Path.Combine(dir, "model"), "", dir));
    }

    [Fact]
    public void WritesDecimalPointsUnderACommaLocale()
    {
        var obj = SmallGraph.Compile();
        // Single requires the bias to be the only tensor in the read-only segment.
        var bias = (Tensor)obj.MemoryMap.Keys.Single(x => x.Segment == MemorySegment.ReadOnly);
        bias.Attributes |= TensorAttributes.PreferDecimalRepresentation;
        // Setting element 0 to 1.5 needs a fraction, which a comma locale would print as 1,5.
        bias.InitValues!.SetValue(1.5f, 0);
        ((ITensor)obj.Functions.Single().Parameters[0].Assignment!).Scale = 0.5;
        var (c, h) = (new StringWriter(), new StringWriter());
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
        try
        {
            obj.WriteCFile(null, c);
            obj.WriteHFile(null, h);
        }
        finally
        {
            // Restored in finally so a failed write cannot leave the changed culture behind for
            // later code on this thread.
            CultureInfo.CurrentCulture = culture;
        }

        Assert.Contains("1.5, 2, 3, 4", c.ToString());
        Assert.Contains("scale: 0.5,", c.ToString());
        Assert.Contains("#define IMAI_INPUT_SCALE 0.5", h.ToString());
    }

    [Fact]
    public void WritesDotFile()
    {
        var text = new StringWriter();
        using (var writer = new DotWriter(text, SmallGraph.Compile()))
        {
            writer.WriteDotFile();
        }

        var dot = text.ToString();
        Assert.StartsWith("digraph G {", dot);
        Assert.Contains("subgraph clustermodel {", dot);
        // Split pieces minus one counts the add nodes, one for each of SmallGraph's two calls.
        Assert.Equal(2, dot.Split("[label=\"add\"; shape=box").Length - 1);
        // The input is four float32 values, which is 16 bytes.
        Assert.Contains("[label=\"input\\n16 bytes\"", dot);
        Assert.EndsWith("}" + Environment.NewLine, dot);
    }

    private static string Run(string file, string args, string dir)
    {
        using var process = Process.Start(new ProcessStartInfo(file, args)
        {
            WorkingDirectory = dir,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        })!;
        // Output and error text are joined so that either one shows up in the assertion.
        var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        process.WaitForExit();
        return output;
    }
}

/*
 * Checks that MetawareModelReader.LoadMetawareModelCached picks up a rewritten toolchain bin file.
 * It builds a temp tree under SynopsysMetaWare/mw_net/target beside the net.onnx path, holding the
 * quantization and resource JSON, and reads the "size" entry twice using a context linked from an
 * empty compound unit.
 */
using Drarelix.Units.Metaware.MetawareModel;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Build;

namespace ViperServices.Tests;

public class MetawareModelReaderTests
{
    [Fact]
    public void ABinFileTheToolchainWritesAgainIsReadAgain()
    {
        var directory = Directory.CreateTempSubdirectory("metaware").FullName;
        var target = Path.Combine(directory, "SynopsysMetaWare", "mw_net", "target");
        Directory.CreateDirectory(Path.Combine(target, "distribute"));
        File.WriteAllText(Path.Combine(target, "quantization.json"), """{"blobs": [{"shape": [1, 3]}, {"shape": [1, 2]}]}""");
        File.WriteAllText(Path.Combine(target, "distribute", "graph_resource_information.json"), """{"expected_vbuffer_size": 64}""");
        var bin = Path.Combine(target, "nn_bin_net.bin");
        var context = new LinkedUnit(new LinkedGraph(null, null, new LinkerOptions()),
            new Unit.Compound(new UnitId("main"), UnitInfo.Empty, NodeCollection.Empty, ConnectionCollection.Empty), null, null, [], null);
        try
        {
            // The first read is expected to report the bin's byte count, here 4.
            File.WriteAllBytes(bin, new byte[4]);
            Assert.Equal(4, MetawareModelReader.LoadMetawareModelCached(Path.Combine(directory, "net.onnx"), context)["size"]);

            File.WriteAllBytes(bin, new byte[8]);
            // The write time moves a minute ahead so the rewritten file differs in time as well as
            // in length, even if both writes fall within one timestamp tick. The second read must
            // then report 8.
            File.SetLastWriteTimeUtc(bin, DateTime.UtcNow.AddMinutes(1));
            Assert.Equal(8, MetawareModelReader.LoadMetawareModelCached(Path.Combine(directory, "net.onnx"), context)["size"]);
        }
        finally
        {
            // The tree is deleted recursively whether or not the asserts pass.
            Directory.Delete(directory, true);
        }
    }
}

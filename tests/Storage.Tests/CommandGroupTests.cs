/*
 * Tests that drive the storage CLI through CliRunner's Run and Shell, each on its own file in the
 * runner's temporary folder. Afterwards they open the HDF5 file read-only through Entry to check
 * what the commands left there. Each Run is a separate invocation, so state carries from one step
 * to the next only through the file on disk. Input files such as CSV, NPY, WAV and session XML are
 * written next to it first. Wav builds the WAV files byte by byte, so sample width, format and
 * edge values can be chosen exactly.
 */
using System.Text;
using Brirotra.Storage;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Interactive;
using Brirotra.Storage.Cli.Utilities;
using Brirotra.Storage.Hdf5;
using Spectre.Console;

namespace Storage.Tests;

/// <summary>One run per command group of the CLI, checked against what the HDF5 file then holds.</summary>
public class CommandGroupTests : CliRunner
{
    /// <summary>
    /// Opens the file read-only for a single lookup and closes it again before the next Run; the
    /// assertions rely on a null result for a path that does not exist.
    /// </summary>
    private async Task<StorageEntry> Entry(string h5, string path)
    {
        await using var storage = await Hdf5Storage.OpenAsync(h5, EntryOpenMode.Read);
        return await storage.TryGetAsync(new StoragePath(path));
    }

    [Fact]
    public async Task StorageCommands_CreateMoveCopyAndRemoveEntries()
    {
        var h5 = File("s.h5");
        // The first mkdir also creates the parent /a, which is why rm /a is needed later;
        // repeating the same path with -p still exits 0.
        Assert.Equal(0, (await Run(h5, "mkdir", "/a/b")).Code);
        Assert.Equal(0, (await Run(h5, "mkdir", "-p", "/a/b")).Code);
        Assert.Equal(0, (await Run(h5, "mv", "/a/b", "/c")).Code);
        Assert.Equal(0, (await Run(h5, "cp", "/c", "/d")).Code);
        Assert.Equal(0, (await Run(h5, "rm", "/a")).Code);
        var (code, output) = await Run(h5, "tree");

        Assert.Equal(0, code);
        // After mv, cp and rm, only /c and /d remain, so tree counts two entries, both
        // directories.
        Assert.Contains("2 entries (2 directories", output);
        Assert.Null(await Entry(h5, "/a"));
        Assert.Equal(EntryType.Directory, (await Entry(h5, "/d")).Type);
    }

    [Fact]
    public async Task TensorCommands_AppendCsvReshapeAndExport()
    {
        var h5 = File("t.h5");
        // Each CSV line holds the six values of one 2 by 3 record, so the file appends two
        // records.
        System.IO.File.WriteAllText(File("in.csv"), "1,2,3,4,5,6\n7,8,9,10,11,12\n");
        Assert.Equal(0, (await Run(h5, "create-tensor", "/x", "2,3", "int32")).Code);
        Assert.Equal(0, (await Run(h5, "append", "/x", File("in.csv"))).Code);
        // Swapping the axes turns each 2x3 record into 3x2: the rows 1,2,3 and 4,5,6 become 1,4 /
        // 2,5 / 3,6, which export flat as 1,4,2,5,3,6, and the shape then reads [3, 2].
        Assert.Equal(0, (await Run(h5, "transpose", "/x", "1,0")).Code);
        Assert.Equal(0, (await Run(h5, "export-csv", "/x", File("out.csv"))).Code);

        Assert.Equal(["1,4,2,5,3,6", "7,10,8,11,9,12"], System.IO.File.ReadAllLines(File("out.csv")));
        Assert.Equal("[3, 2]", (await Entry(h5, "/x")).TensorShape.ToString());
    }

    [Fact]
    public async Task ImportExport_WavRoundTripKeepsPcm()
    {
        var h5 = File("w.h5");
        // 64 bytes of 16-bit stereo make 64 / 2 bytes / 2 channels = 16 samples, which is the
        // count in the import message and in the tensor.
        byte[] pcm = Enumerable.Range(0, 64).Select(i => (byte)(i * 3)).ToArray();
        System.IO.File.WriteAllBytes(File("in.wav"), Wav(pcm, channels: 2, rate: 8000));
        var (code, output) = await Run(h5, "import-wav", File("in.wav"), "/audio");
        Assert.Equal(0, code);
        Assert.Contains("Imported 16 samples", output);
        Assert.Equal(0, (await Run(h5, "export-wav", "/audio", File("out.wav"))).Code);

        // Only the last pcm.Length bytes are compared, so the header the exporter writes may
        // differ from the one Wav built.
        Assert.Equal(pcm, System.IO.File.ReadAllBytes(File("out.wav"))[^pcm.Length..]);
        Assert.Equal(16, (await Entry(h5, "/audio")).TensorCount);
    }

    [Theory]
    [InlineData("d16", 16)]
    [InlineData("d32", 32)]
    public async Task ImportExport_WavRoundTripOfDFormatsTakesOffTheBias(string type, short bits)
    {
        var h5 = File("d.h5");
        // As 16-bit little-endian, these bytes are -32768, -1, 1 and 32767; as 32-bit, they are
        // two samples. The export must give back exactly these bytes, so the d-type offset added
        // on import has to be taken off again.
        byte[] pcm = [0x00, 0x80, 0xFF, 0xFF, 0x01, 0x00, 0xFF, 0x7F];
        System.IO.File.WriteAllBytes(File("in.wav"), Wav(pcm, channels: 1, rate: 100, bits));
        Assert.Equal(0, (await Run(h5, "import-wav", File("in.wav"), "/d", "-q", type, "--scale", "1", "--offset", "0")).Code);
        Assert.Equal(0, (await Run(h5, "export-wav", "/d", File("out.wav"))).Code);

        Assert.Equal(pcm, System.IO.File.ReadAllBytes(File("out.wav"))[^pcm.Length..]);
    }

    [Fact]
    public async Task ImportWav_Reads24BitPcm()
    {
        var h5 = File("p.h5");
        // As 24-bit little-endian, 000080 is -8388608, FFFF7F is 8388607 and 010000 is 1, the
        // extremes of the range and the smallest positive value.
        System.IO.File.WriteAllBytes(File("in.wav"), Wav([0x00, 0x00, 0x80, 0xFF, 0xFF, 0x7F, 0x01, 0x00, 0x00], channels: 1, rate: 100, bits: 24));
        Assert.Equal(0, (await Run(h5, "import-wav", File("in.wav"), "/p")).Code);
        Assert.Equal(0, (await Run(h5, "export-csv", "/p", File("p.csv"))).Code);

        Assert.Equal(["-8388608", "8388607", "1"], System.IO.File.ReadAllLines(File("p.csv")));
    }

    [Fact]
    public async Task ImportWav_Reads64BitFloat()
    {
        var h5 = File("f.h5");
        // Format 3 at 64 bits marks IEEE doubles; BitConverter supplies the bytes of 0.5 and -0.25
        // in the machine's byte order.
        System.IO.File.WriteAllBytes(File("in.wav"), Wav([.. BitConverter.GetBytes(0.5), .. BitConverter.GetBytes(-0.25)], channels: 1, rate: 100, bits: 64, format: 3));
        Assert.Equal(0, (await Run(h5, "import-wav", File("in.wav"), "/f")).Code);
        Assert.Equal(0, (await Run(h5, "export-csv", "/f", File("f.csv"))).Code);

        Assert.Equal(["0.5", "-0.25"], System.IO.File.ReadAllLines(File("f.csv")));
    }

    /// <summary>
    /// Each row gives signed little-endian PCM and the values expected in the target type. For
    /// 16-bit 0080FF7F0001 the samples are -32768, 32767 and 256. q7 keeps the top byte (-128, 127,
    /// 1), and q31 shifts left by 16, so 32767 becomes 2147418112. The d types add half their
    /// range, so d8 turns 256 into 1 + 128 = 129, and d32 adds 2147483648 to the q31 values.
    /// </summary>
    [Theory]
    [InlineData(16, "0080FF7F0001", "q7", "-128,127,1")]
    [InlineData(16, "0080FF7F0001", "d8", "0,255,129")]
    [InlineData(16, "0080FF7F0001", "q31", "-2147483648,2147418112,16777216")]
    [InlineData(16, "0080FF7F0001", "d32", "0,4294901760,2164260864")]
    [InlineData(8, "00FF81", "q15", "-32768,32512,256")]
    [InlineData(24, "000080FFFF7F000001", "d16", "0,65535,33024")]
    [InlineData(32, "00000080FFFFFF7F00000001", "q7", "-128,127,1")]
    public async Task ImportWav_ScalesPcmToATypeOfAnotherWidth(short bits, string pcm, string type, string values)
    {
        var h5 = File("s.h5");
        System.IO.File.WriteAllBytes(File("in.wav"), Wav(Convert.FromHexString(pcm), channels: 1, rate: 100, bits));
        // The same parameters are passed for every row, so the expected values depend only on the
        // source width and the target type.
        string[] parameters = type[0] == 'q' ? ["--shifted", "7"] : ["--scale", "1", "--offset", "0"];
        Assert.Equal(0, (await Run([h5, "import-wav", File("in.wav"), "/s", "-q", type, .. parameters])).Code);
        Assert.Equal(0, (await Run(h5, "export-csv", "/s", File("s.csv"))).Code);

        Assert.Equal(values.Split(','), System.IO.File.ReadAllLines(File("s.csv")));
    }

    [Fact]
    public async Task MetadataCommands_SetGetRemoveAndClear()
    {
        var h5 = File("m.h5");
        await Run(h5, "mkdir", "/d");
        Assert.Equal(0, (await Run(h5, "meta-set", "/d", "rate", "42", "--type", "int")).Code);
        Assert.Equal(0, (await Run(h5, "meta-set", "/d", "who", "me")).Code);
        // The float written with a comma, 1,5, is refused with exit code 1, so gain is never
        // stored and only who remains once rate is removed.
        Assert.Equal(1, (await Run(h5, "meta-set", "/d", "gain", "1,5", "--type", "float")).Code);
        Assert.Contains("42", (await Run(h5, "meta-get", "/d", "rate")).Output);
        Assert.Equal(0, (await Run(h5, "meta-rm", "/d", "rate")).Code);
        Assert.Equal(["who"], (await Entry(h5, "/d")).Metadata.Keys);
        Assert.Equal(0, (await Run(h5, "meta-clear", "/d")).Code);

        Assert.Empty((await Entry(h5, "/d")).Metadata);
    }

    [Fact]
    public async Task BlobCommands_ImportAndExportKeepBytes()
    {
        var h5 = File("b.h5");
        System.IO.File.WriteAllText(File("note.txt"), "hello blob");
        // Gzip compression on import must not change the bytes exported back.
        Assert.Equal(0, (await Run(h5, "import-blob", File("note.txt"), "/note", "-c", "gzip")).Code);
        Assert.Equal(0, (await Run(h5, "export-blob", "/note", File("back.txt"))).Code);

        Assert.Equal("hello blob", System.IO.File.ReadAllText(File("back.txt")));
        Assert.Equal(ContentType.Text, (await Entry(h5, "/note")).ContentType);
    }

    [Fact]
    public async Task SessionImport_MakesTensorsOfCsvWavAndLabelTracks()
    {
        var h5 = File("i.h5");
        System.IO.File.WriteAllText(File("acc.data"), "Time (seconds),x,y\n0,1,2\n0.1,3,4\n");
        System.IO.File.WriteAllBytes(File("mic.wav"), Wav(new byte[8], channels: 1, rate: 100));
        System.IO.File.WriteAllText(File("act.label"), "Time (seconds),Length (seconds),Label (string)\n0,1,walk\n1,1,run\n");
        System.IO.File.WriteAllText(File("rec.imsession"), """
            <MiveLia version="1"><Timeline id="t"><Tracks>
              <Track name="acc" id="1" type="DataCsv" frequency="10"><PayloadFile>acc.data</PayloadFile></Track>
              <Track name="mic" id="2" type="AudioWav"><PayloadFile>mic.wav</PayloadFile></Track>
              <Track name="act" id="3" type="LabelCsv" timecoded="TimestampBeginDuration"><PayloadFile>act.label</PayloadFile></Track>
            </Tracks></Timeline></MiveLia>
            """);

        // Each track becomes an entry under /rec, named after the session file. Expected: two CSV
        // rows give two tensors, 8 bytes of 16-bit mono give four samples, and the time-coded
        // labels have the sorted set run, walk.
        Assert.Equal(0, (await Run(h5, "import-session", File("rec.imsession"))).Code);

        Assert.Equal(2, (await Entry(h5, "/rec/acc")).TensorCount);
        Assert.Equal(4, (await Entry(h5, "/rec/mic")).TensorCount);
        var labels = await Entry(h5, "/rec/act");
        Assert.True(labels.TensorIsTimeCoded);
        Assert.Equal(["run", "walk"], labels.TensorShape[0].Labels);
    }

    [Fact]
    public async Task SessionImport_MakesTensorsOfNpyAndBlobsOfOtherTracks()
    {
        var h5 = File("n.h5");
        // Three rows of two floats make three tensors of shape [2]. The mp4 track is not read as
        // data, but its bytes must come back unchanged through export-blob.
        DataFileHelper.SaveNpy(File("feat.npy"), new[] { new[] { 0.5f, 1 }, [2, 3], [4, 5.5f] });
        System.IO.File.WriteAllText(File("cam.mp4"), "not really a video");
        System.IO.File.WriteAllText(File("rec.imsession"), """
            <MiveLia version="1"><Timeline id="t"><Tracks>
              <Track name="cam" id="1" type="VideoMp4"><PayloadFile>cam.mp4</PayloadFile></Track>
              <Track name="feat" id="2" type="DataNpy" frequency="4"><PayloadFile>feat.npy</PayloadFile></Track>
            </Tracks></Timeline></MiveLia>
            """);

        Assert.Equal(0, (await Run(h5, "import-session", File("rec.imsession"))).Code);

        var feat = await Entry(h5, "/rec/feat");
        Assert.Equal((3, "[2]"), (feat.TensorCount, feat.TensorShape.ToString()));
        Assert.Equal(0, (await Run(h5, "export-blob", "/rec/cam", File("back.mp4"))).Code);
        Assert.Equal("not really a video", System.IO.File.ReadAllText(File("back.mp4")));
    }

    [Fact]
    public async Task SessionImport_TakesBracketsInFileAndTrackNames()
    {
        var h5 = File("k.h5");
        System.IO.File.WriteAllText(File("acc.data"), "Time (seconds),x\n0,1\n");
        System.IO.File.WriteAllText(File("rec[1].imsession"), """
            <MiveLia version="1"><Timeline id="t"><Tracks>
              <Track name="acc[x]" id="1" type="DataCsv" frequency="10"><PayloadFile>acc.data</PayloadFile></Track>
            </Tracks></Timeline></MiveLia>
            """);

        // Square brackets in the session file name and in the track name must survive literally
        // into the stored path /rec[1]/acc[x].
        Assert.Equal(0, (await Run(h5, "import-session", File("rec[1].imsession"))).Code);

        Assert.Equal(1, (await Entry(h5, "/rec[1]/acc[x]")).TensorCount);
    }

    [Fact]
    public async Task Shell_ShowsAFileAndAPathWithBrackets()
    {
        var prompt = new Prompt(new CommandContext { CurrentPath = new StoragePath("/x[1]") }).Build();

        // Markup.Remove strips Spectre.Console markup, so the assertion needs /x[1] to come
        // through as text rather than be read as a style tag.
        Assert.Equal("brirotra:/x[1]> ", Markup.Remove(prompt));
        Assert.Equal(0, (await Shell(File("d[1].h5"), "exit")).Code);
    }

    [Fact]
    public async Task QuantizedTypes_CreateAndImportQ15AndImportWavAsD16()
    {
        var h5 = File("q.h5");
        // Two short rows give two Q15 tensors. The stereo WAV holds -32768, -1, 0 and 32767; with
        // offset 32768 these export as 0, 32767, 32768 and 65535, two per line.
        DataFileHelper.SaveNpy(File("in.npy"), new[] { new short[] { 1, -2, 3 }, [4, 5, -6] });
        System.IO.File.WriteAllBytes(File("in.wav"), Wav([0x00, 0x80, 0xFF, 0xFF, 0x00, 0x00, 0xFF, 0x7F], channels: 2, rate: 100));

        Assert.Equal(0, (await Run(h5, "create-tensor", "/q", "3", "q15", "--shifted", "2")).Code);
        Assert.Equal(0, (await Run(h5, "import-npy", File("in.npy"), "/n", "--type", "q15", "--shifted", "2")).Code);
        Assert.Equal(0, (await Run(h5, "import-wav", File("in.wav"), "/d", "-q", "d16", "--scale", "1", "--offset", "32768")).Code);
        Assert.Equal(0, (await Run(h5, "export-csv", "/d", File("d.csv"))).Code);

        Assert.Equal(ImValueType.Q15, (await Entry(h5, "/q")).TensorType);
        Assert.Equal((2, ImValueType.Q15), ((await Entry(h5, "/n")).TensorCount, (await Entry(h5, "/n")).TensorType));
        Assert.Equal(["0,32767", "32768,65535"], System.IO.File.ReadAllLines(File("d.csv")));
    }

    [Fact]
    public async Task OpenCommand_ReadOnlyRefusesChangesAndCreateKeepsAnExistingFile()
    {
        var (first, second) = (File("a.h5"), File("b.h5"));
        // /keep is created first so the later open --create can be shown not to wipe an existing
        // file.
        await Run(second, "mkdir", "/keep");

        // One shell session: while b.h5 is open read-only, mkdir /made must change nothing.
        // Reopening it with --create keeps /keep and lets /more be written.
        await Shell(first, $"open {second} -r", "mkdir /made", $"open {second} --create", "mkdir /more", "exit");

        Assert.Null(await Entry(second, "/made"));
        Assert.NotNull(await Entry(second, "/keep"));
        Assert.NotNull(await Entry(second, "/more"));
    }

    [Fact]
    public async Task SchemaCommands_ValidateFailsForAMissingTrack()
    {
        var h5 = File("v.h5");
        await Run(h5, "mkdir", "/rec");
        await Run(h5, "create-tensor", "/rec/x", "3", "float32");
        Assert.Equal(0, (await Run(h5, "schema-init")).Code);
        Assert.Equal(0, (await Run(h5, "validate-schema")).Code);
        // Validation passes right after schema-init. Requiring an extra track of shape 4
        // afterwards makes the same check fail with code 1 and name /rec/extra.
        Assert.Equal(0, (await Run(h5, "schema-set", "extra", "--shape", "4", "--type", "float32")).Code);

        var (code, output) = await Run(h5, "validate-schema");

        Assert.Equal(1, code);
        Assert.Contains("/rec/extra: missing", output);
    }

    [Fact]
    public async Task SystemCommands_VersionAndSize()
    {
        var h5 = File("y.h5");
        Assert.Contains("Version:", (await Run(h5, "version")).Output);
        var (code, output) = await Run(h5, "size");

        Assert.Equal(0, code);
        Assert.Contains("Size:", output);
    }

    [Theory]
    [InlineData("x.h5", "bogus", "Unknown command")]
    [InlineData("", "ls", "File path required")]
    [InlineData("x.h5", "create-tensor", "Invalid shape format")]
    public async Task Errors_EndWithExitCodeOne(string file, string command, string message)
    {
        // create-tensor gets the non-numeric shape 2,x; for the empty-file case an empty string is
        // passed as the path instead of a temp path.
        string[] args = command == "create-tensor" ? [File(file), command, "/t", "2,x", "float32"] : [file == "" ? "" : File(file), command];

        var (code, output) = await Run(args);

        Assert.Equal(1, code);
        Assert.Contains(message, output);
    }

    /// <summary>A PCM WAV file (16-bit unless bits says otherwise; format 3 is IEEE float) of the given sample bytes.</summary>
    private static byte[] Wav(byte[] pcm, short channels, int rate, short bits = 16, short format = 1)
    {
        var stream = new MemoryStream();
        var w = new BinaryWriter(stream, Encoding.ASCII);
        // Strings go through ToCharArray so that BinaryWriter writes the bare ASCII tags without a
        // length prefix. The RIFF size 36 + data length counts WAVE, the 24-byte fmt chunk and the
        // 8-byte data header.
        w.Write("RIFF".ToCharArray()); w.Write(36 + pcm.Length); w.Write("WAVEfmt ".ToCharArray());
        // The fmt chunk is 16 bytes. Byte rate and block align follow from the format: 16-bit
        // stereo at 8000 Hz gives 8000 * 2 * 16 / 8 = 32000 bytes per second and a block align of
        // 4.
        w.Write(16); w.Write(format); w.Write(channels); w.Write(rate); w.Write(rate * channels * bits / 8);
        w.Write((short)(channels * bits / 8)); w.Write(bits); w.Write("data".ToCharArray()); w.Write(pcm.Length); w.Write(pcm);
        return stream.ToArray();
    }
}

/*
 * Reads labelled sessions from CSV text and checks the confusion matrix built from them. The
 * checks cover the class list, per-cell score and time, accuracy, per-class counts, and the split
 * of the Session field. It also checks that a saved file loads back, and that a Start value that
 * does not parse is refused.
 */
using System.Linq;
using Brirotra.ConfusionMatrix;

namespace Brirotra.Tests;

public class ConfusionMatrixTests
{
    private const string Csv =
        "Predicted,Actual,Start,Duration,Score,Session\n" +
        "yes,yes,0,1,1,s1:first\n" +
        "yes,yes,1,1,1,s1:first\n" +
        "no,yes,2,1,1,s2:second\n" +
        "no,no,3,2,1,s2:second\n" +
        ",no,5,1,1,s2:second\n";

    [Fact]
    public void MatrixFromLabelledSessionsCsv()
    {
        var sessions = ConfusionCsvFile.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Csv))).ToList();
        var matrix = new Brirotra.ConfusionMatrix.ConfusionMatrix(sessions);

        // The row with an empty Predicted field is expected to add the epsilon class, which is
        // listed ahead of "no" and "yes".
        Assert.Equal(new[] { ConfusionMatrix.ConfusionMatrix.EpsilonLabel, "no", "yes" }, matrix.Classes.Select(c => c.Class));
        Assert.Equal(2, matrix["yes", "yes"].Score);
        Assert.Equal(2, matrix["no", "no"].TotalTime);
        // Three of the five rows agree: two yes/yes and one no/no. Every score is 1, so 3/5
        // matches counting rows or summing scores. Weighing by duration (1,1,1,2,1) would give 4/6
        // instead.
        Assert.Equal(3.0 / 5, matrix.Accuracy, 6);
        var yes = matrix.Classes.Single(c => c.Class == "yes");
        Assert.Equal((2.0, 1.0, 0.0), (yes.TruePositive, yes.FalseNegative, yes.FalsePositive));
        // The Session field "s2:second" is split at the colon into the id "s2" and the name
        // "second".
        Assert.Equal("s2", sessions[2].SessionId);
        Assert.Equal("second", sessions[2].SessionName);
    }

    [Fact]
    public void SavedFileLoadsBack()
    {
        var stream = new MemoryStream();
        ConfusionCsvFile.Save(stream, [new ConfusionSession("yes", "no", 1, 0.5, 2)]);

        var session = ConfusionCsvFile.Load(new MemoryStream(stream.ToArray())).Single();

        Assert.Equal(("yes", "no", 0.5, 2.0), (session.PredictedSymbol, session.ActualSymbol, session.Start, session.Duration));
    }

    [Fact]
    public void UnparsableStartIsRefused()
    {
        var bad = "Predicted,Actual,Start,Duration,Score,Session\nyes,yes,x,1,1,s\n";
        // ToList sits inside the lambda, so the rows are read there whether Load itself parses or
        // the parsing waits for enumeration.
        Assert.Throws<FormatException>(() => ConfusionCsvFile.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(bad))).ToList());
    }
}

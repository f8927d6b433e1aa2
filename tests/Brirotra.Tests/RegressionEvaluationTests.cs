/*
 * Builds a RegressionEvaluation from two file results and checks that both are kept. It also
 * checks that a file name is split at the colon into SessionId and SessionName, with no SessionId
 * when there is no colon.
 */
using Brirotra.RegressionEvaluation;

namespace Brirotra.Tests;

public class RegressionEvaluationTests
{
    [Fact]
    public void EvaluationKeepsPerSessionResults()
    {
        var files = new List<RegressionFileEvaluation>
        {
            new("s1:walk", 0.9, 0.1, 0.02, Math.Sqrt(0.02)),
            new("nocolon", 0.5, 0.3, 0.1, Math.Sqrt(0.1)),
        };
        var evaluation = new Brirotra.RegressionEvaluation.RegressionEvaluation("model", 0.8, 0.2, 0.06, Math.Sqrt(0.06), files, new[] { 1.0 }, new[] { 0.5 });

        Assert.Equal(2, evaluation.RegressionFileEvaluations.Count);
        Assert.Equal(("s1", "walk"), (files[0].SessionId, files[0].SessionName));
        Assert.Null(files[1].SessionId);
    }
}

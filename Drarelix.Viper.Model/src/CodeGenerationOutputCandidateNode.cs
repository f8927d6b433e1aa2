namespace Drarelix.Viper.Model;

/// <param name="OutputNodeId">Output node ID.</param>
/// <param name="Available">Flag determining whether the node is <b>available</b> as the output of a code generation step. Output selection queries with filter <see cref="CandidateFilter.AllAvailable"/> return only records that meet that criterion.</param>
public sealed record CodeGenerationOutputCandidateNode(
	NodeId OutputNodeId,
	bool Available
);

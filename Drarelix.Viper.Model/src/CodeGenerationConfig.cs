using System.Collections.Generic;

namespace Drarelix.Viper.Model;

/// <summary>
/// Configuration for code generation steps (compile-code and generate-api/runner).
/// </summary>
/// <param name="GenerateDot">Write `{modelname}.c.dot` or `intermediate_results.c.dot`.</param>
public abstract record CodeGenerationConfig(bool GenerateDot)
{
	/// <summary>
	/// Configuration for the generate-api step.
	/// </summary>
	/// <param name="TargetPlatform">Target platform for code generation.</param>
	/// <param name="EnableTimestampTracking">Enable tracking of last execution times of all nodes for debugging.</param>
	/// <param name="CPrefix">String that will be inlined at the beginning of each C source file generated.</param>
	/// <param name="UseCmsis">Whether to use CMSIS to accelerate the compute-heavy parts of certain operators.</param>
	/// <param name="GenerateDot">Write `{modelname}.c.dot` or `intermediate_results.c.dot`.</param>
	/// <param name="TfLiteApi">Which TensorFlow Lite API to use (if running TFLite inferencing).</param>
	/// <param name="ForceFloat32">Force the generated code to display output tensors of model as float32 tensors in API.</param>
	/// <param name="Notes">Note entries to append to api.h C file.</param>
	/// <param name="MetaWareOptions">Options for MetaWare (EmbARC) compilation (only used for target x86 and actual HW target platforms).</param>
	/// <param name="MlCoreToolsOptions">Options for ML Core Tools compilation (only used for target x86 and actual HW target platforms).</param>
	/// <param name="LegacyCodegen">Flag indicating that legacy codegen should be used instead of the new codegen method</param>
	public sealed record Api(
		CodeGenerationTargetPlatform TargetPlatform,
		bool EnableTimestampTracking,
		string? CPrefix,
		bool UseCmsis,
		bool GenerateDot,
		TfLiteApi TfLiteApi,
		bool ForceFloat32,
		IEnumerable<string>? Notes,
		MetaWareOptions? MetaWareOptions,
		MlCoretoolsOptions? MlCoreToolsOptions,
		bool LegacyCodegen = false
	) : CodeGenerationConfig(GenerateDot);

	/// <summary>
	/// Configuration for the generate-runner step.
	/// </summary>
	/// <param name="IpcConfig">Inter Process Communication configuration.</param>
	/// <param name="UseCmsis">Whether to use CMSIS to accelerate the compute-heavy parts of certain operators.</param>
	/// <param name="GenerateDot">Write `{modelname}.c.dot` or `intermediate_results.c.dot`.</param>
	/// <param name="Profile">Graph UX execution profile collected during preprocessing.</param>
	public sealed record Runner(
		IpcConfig? IpcConfig,
		bool UseCmsis,
		bool GenerateDot,
		GraphUxExecutionProfile Profile
	) : CodeGenerationConfig(GenerateDot);

	/// <summary>
	/// Configuration for the project preprocessing pass.
	/// </summary>
	/// <param name="IpcConfig">Inter Process Communication configuration.</param>
	/// <param name="GenerateDot">Write `{modelname}.c.dot` or `intermediate_results.c.dot`.</param>
	public sealed record PreProcessing(
		IpcConfig? IpcConfig,
		bool GenerateDot
	) : CodeGenerationConfig(GenerateDot);
}

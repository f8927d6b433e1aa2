/*
 * Defines the user-editable code generation settings and the default values the dialog starts
 * from.
 */
namespace Drarelix.Viper.Model;

using System;

public sealed record CodeGenerationParams(
	NodeId? InputNodeId,
	NodeId? OutputNodeId,
	CodeGenerationTargetPlatform TargetPlatform,
	string OutputFileName,
	string RelativeOutputDirectory,
	string CPrefix,
	bool EnableTimestampTracking,
	bool UseCmsis,
	TfLiteApi TfLiteApi,
	MetaWareOptions MetaWareOptions,
	MlCoretoolsOptions MlCoretoolsOptions
)
{
	/// <summary>
	/// No input or output node is chosen, so CanGenerate stays false until both are set. The empty
	/// OutputFileName fails GetOutputFileNameErrors, while "IMAI_" passes every GetCPrefixErrors
	/// check.
	/// </summary>
	public static readonly CodeGenerationParams Default =
		new
		(
			InputNodeId: null,
			OutputNodeId: null,
			TargetPlatform: CodeGenerationTargetPlatform.GenericC99,
			OutputFileName: String.Empty,
			RelativeOutputDirectory: "CodeGen",
			CPrefix: "IMAI_",
			EnableTimestampTracking: false,
			UseCmsis: true,
			TfLiteApi: TfLiteApi.ModusToolbox_ML_Middleware_V3,
			MetaWareOptions: new(
				String.Empty,
				Clusters: 50,
				SampleCount: 1000,
				BatchSize: 256,
				VBufferSize: 128000,
				ReGenerateData: false
			),
			MlCoretoolsOptions: MlCoretoolsOptions.Default
		);
}

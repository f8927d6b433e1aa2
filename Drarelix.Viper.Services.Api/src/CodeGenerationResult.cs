/*
 * Immutable record that bundles generated code files, the packages they reference and the graph
 * execution context.
 */
using System.Collections.Immutable;
using Drarelix.Viper.Model;
namespace Drarelix.Viper.Services.Api;

public record CodeGenerationResult(IImmutableList<CodeFile> CodeFiles, IImmutableList<CodePackage> ReferencedPackages, GraphExecutionContext GraphExecutionContext);

/*
 * Gathers the Viper service interfaces into one set of get-only properties. A consumer takes a
 * single dependency and reaches each service through its property; the interface declares no
 * methods and no setters.
 */
using Drarelix.Viper.Services.Api;
using Drarelix.Viper.Services.Api.StreamingProtocol;

namespace MiveLia.Viper.App;

/// <summary>
/// The services the application's command handler and controllers work through.
/// </summary>
public interface IApplicationServices
{
    ICCompilationService CCompilationService { get; }

    IClipboardSerializationService ClipboardSerializationService { get; }

    ICodeGenerationService CodeGenerationService { get; }

    IProjectService ProjectService { get; }

    IRemoteDeploymentService RemoteDeploymentService { get; }

    IUnitLibraryService UnitLibraryService { get; }

    IUnitUiService UnitUiService { get; }

    IValidationService ValidationService { get; }

    IBoardService BoardService { get; }

    IImageSessionService ImageSessionService { get; }
}

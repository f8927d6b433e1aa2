/*
 * Builds the concrete service set once and exposes each instance through the IApplicationServices
 * getters, so every consumer shares the same objects. The file system and process factory go to
 * the services that touch disk or start processes. The path resolvers and the compilation output
 * directory go to the compilation, code generation and unit library services.
 */
using System;
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using Drarelix.Viper.Infrastructure.Api.Process;
using Drarelix.Viper.Services;
using Drarelix.Viper.Services.Api;
using Drarelix.Viper.Services.Api.StreamingProtocol;
using Drarelix.Viper.Services.Shell;
using Drarelix.Viper.Services.Shell.Boards;
using Brirotra;

namespace MiveLia.Viper.App;

public class ApplicationServices : IApplicationServices
{
    public ApplicationServices(
        IFileSystem fileSystem,
        IProcessFactory processFactory,
        Func<string, FileSystemPath> resolveBuiltInLibraryPath,
        Func<string, FileSystemPath> resolveBuiltInPackagePath,
        Func<FileSystemPath> getCygwinBinPath,
        FileSystemPath compilationOutputDirectory)
    {
        CCompilationService = new CCompilationService(fileSystem, processFactory, getCygwinBinPath, compilationOutputDirectory);
        ClipboardSerializationService = new ClipboardSerializationService();
        // BoardService must be created before the code generation and validation services, because
        // both receive this same instance; moving this line later would hand them null.
        BoardService = new BoardService();
        ImageSessionService = new ImageSessionService(fileSystem);
        CodeGenerationService = new CodeGenerationService(fileSystem, BoardService, resolveBuiltInPackagePath);
        ProjectService = new ProjectService(fileSystem);
        RemoteDeploymentService = new RemoteDeploymentService(fileSystem, processFactory);
        UnitLibraryService = new UnitLibraryService(fileSystem, resolveBuiltInLibraryPath);
        UnitUiService = new UnitUiService();
        ValidationService = new ValidationService(BoardService);
    }

    public ICCompilationService CCompilationService { get; }

    public IClipboardSerializationService ClipboardSerializationService { get; }

    public ICodeGenerationService CodeGenerationService { get; }

    public IProjectService ProjectService { get; }

    public IRemoteDeploymentService RemoteDeploymentService { get; }

    public IUnitLibraryService UnitLibraryService { get; }

    public IUnitUiService UnitUiService { get; }

    public IValidationService ValidationService { get; }

    public IBoardService BoardService { get; }

    public IImageSessionService ImageSessionService { get; }
}

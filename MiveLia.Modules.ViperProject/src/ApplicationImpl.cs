/*
 * Builds the Viper application object and the dialog windows it can open. A chain of three
 * constructors creates one disk file system and hands that same instance to both the process
 * factory and ApplicationServices. Cygwin lookup is passed as a delegate, so its folder probing
 * runs each time the delegate is invoked. The compilation output directory is computed once,
 * during construction.
 */
using Prism.Ioc;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Brirotra;
using static MiveLia.Modules.ExternalTools.Api.Services;
using Drarelix.Viper.Model;
using MiveLia.Modules.ViperProject.Properties;
using MiveLia.Wpf.Utils;
using GalnoZo.Embryo.ReactiveUI;
using GalnoZo.Embryo.WPF;
using MiveLia.Track;
using MiveLia.Viper.App;
using MiveLia.Modules.ExternalTools.Api;

namespace MiveLia.Modules.ViperProject
{
    public class ViperApplication : ApplicationBase
    {
        /// <summary>
        /// Only the resource service is injected. The scheduler is created over the dispatcher
        /// exposed by DispatcherHelper, and the templates come from the given resource service.
        /// </summary>
        public ViperApplication(
            MiveLia.Shell.Api.Services.IResourceService resourceService)
            : this(
                new UiScheduler(MiveLia.Wpf.Utils.DispatcherHelper.Dispatcher),
                new DataTemplateProvider(resourceService),
                new global::Drarelix.Viper.Infrastructure.FileSystem.DiskFileSystem())
        {
        }

        /// <summary>
        /// Lets the file system built by the public constructor be reused. The same instance goes
        /// to the new ProcessFactory here and on to ApplicationServices in the next constructor.
        /// </summary>
        private ViperApplication(
            System.Reactive.Concurrency.IScheduler scheduler,
            IDataTemplateProvider dataTemplateProvider,
            Drarelix.Viper.Infrastructure.Api.FileSystem.IFileSystem fileSystem)
            : this(
                scheduler,
                dataTemplateProvider,
                fileSystem,
                new global::Drarelix.Viper.Infrastructure.Process.ProcessFactory(
                    fileSystem,
                    GetCygwinBinPath))
        {
        }

        /// <summary>
        /// The action factory is a lambda, so stored settings are read only when the base invokes
        /// it. The path resolvers are passed as method groups, while GetCompilationOutputDirectory
        /// is evaluated immediately.
        /// </summary>
        private ViperApplication(
            System.Reactive.Concurrency.IScheduler scheduler,
            IDataTemplateProvider dataTemplateProvider,
            Drarelix.Viper.Infrastructure.Api.FileSystem.IFileSystem fileSystem,
            Drarelix.Viper.Infrastructure.Api.Process.IProcessFactory processFactory)
            : base(
                // ActionFactory
                () => Drarelix.Viper.Core.Reducer.Init(LoadUserSettings()),

                // Services
                new ApplicationServices(
                    fileSystem,
                    processFactory,
                    ResolveIntrinsicPath,
                    ResolveCodePackagePath,
                    GetCygwinBinPath,
                    GetCompilationOutputDirectory()),

                // ReactiveHost
                new ReactiveViewModelHost(scheduler, false),

                // WindowFactory
                new ViperWindowFactory(dataTemplateProvider),

                // Scheduling
                scheduler)
        {
            this.FileSystem = fileSystem;
            this.ProcessFactory = processFactory;
        }

        public Drarelix.Viper.Infrastructure.Api.FileSystem.IFileSystem FileSystem { get; }

        public Drarelix.Viper.Infrastructure.Api.Process.IProcessFactory ProcessFactory { get; }

        /// <summary>
        /// Only the exact, case-sensitive string "HardwareSimilarity" selects that profile. Any
        /// other value, including empty or null, maps to Performance.
        /// </summary>
        private static UserSettings LoadUserSettings()
        {
            return new UserSettings(
                ViperProject.Properties.Settings.Default.ShowConnectionValues,
                ViperProject.Properties.Settings.Default.ExecuteRemoteDialog_Host,
                ViperProject.Properties.Settings.Default.ExecuteRemoteDialog_Port,
                ViperProject.Properties.Settings.Default.ExecuteRemoteDialog_User,
                ViperProject.Properties.Settings.Default.ExecuteRemoteDialog_Location,
                ViperProject.Properties.Settings.Default.ExecuteRemoteDialog_Command,
                ViperProject.Properties.Settings.Default.ExecuteRemoteDialog_DoDeploy,
                ViperProject.Properties.Settings.Default.GraphUxExecutionProfile == "HardwareSimilarity"
                    ? GraphUxExecutionProfile.HardwareSimilarity
                    : GraphUxExecutionProfile.Performance
            );
        }

        /// <summary>
        /// Resolves a name to a DLL beside the executing assembly. For example, name "Codec" with
        /// the assembly in C:\App gives C:\App\Codec.dll, because GetFullPath normalizes the
        /// forward slash.
        /// </summary>
        private static FileSystemPath ResolveIntrinsicPath(string name)
        {
            return new FileSystemPath(Path.GetFullPath(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/" + name + ".dll"));
        }

        /// <summary>
        /// Same scheme, under CodePacks. Name "Codec" yields C:\App\CodePacks\Codec\Package.impack,
        /// and the file's existence is not checked.
        /// </summary>
        private static FileSystemPath ResolveCodePackagePath(string name)
        {
            return new FileSystemPath(Path.GetFullPath(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/CodePacks/" + name + "/Package.impack"));
        }

        /// <summary>
        /// Returns the first folder that exists from a fixed list. The list is checked in this
        /// order: the STUDIO_CYG_BIN variable, then cygwin\bin under the base directory, then the
        /// local app data folder, then C:\cygwin64\bin, then C:\cygwin\bin. Reordering the checks
        /// changes which installation wins.
        /// </summary>
        private static FileSystemPath GetCygwinBinPath()
        {
            // Try the env variable.
            var cygPath = ExternalToolsService.Variables.SingleOrDefault((var) => var.Name == "STUDIO_CYG_BIN")?.Value;

            // If the variable is absent, cygPath is null and Directory.Exists returns false, so
            // the lookup falls through. SingleOrDefault throws if the variable is defined twice.
            if (!Directory.Exists(cygPath))
            {
                // Try with usual relative path
                cygPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"cygwin\bin");
            }

            if (!Directory.Exists(cygPath))
            {
                // Try with local appdata
                cygPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Programs\MiveLia\cygwin\bin");
            }

            if (!Directory.Exists(cygPath))
            {
                // Try the default location.
                cygPath = @"C:\cygwin64\bin";
            }

            if (!Directory.Exists(cygPath))
            {
                // Try the default location.
                cygPath = @"C:\cygwin\bin";
            }

            if (!Directory.Exists(cygPath))
            {
                // Whoever invokes the delegate gets this exception at that call, not at
                // construction.
                throw new DirectoryNotFoundException("Unable to find cygwin directory");
            }

            return new FileSystemPath(cygPath);
        }

        /// <summary>
        /// Only builds the path; nothing here creates the folder.
        /// </summary>
        private static FileSystemPath GetCompilationOutputDirectory()
        {
            return new FileSystemPath(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                @"Programs\MiveLia",
                "mivelia_temp"
            ));
        }
    }

    /// <summary>
    /// Each registration ties a window key and a view name to a method that builds a fresh dialog.
    /// </summary>
    public class ViperWindowFactory : ReactiveWindowFactory
    {
        public ViperWindowFactory(IDataTemplateProvider dataTemplateProvider)
            : base(dataTemplateProvider)
        {
            this.RegisterWindow<ReactiveDialogWindow>("ExecuteRemoteDialog", "ExecuteRemoteDialogView", CreateExecuteRemoteDialog);
            this.RegisterWindow<ReactiveDialogWindow>("CodeGenerationDialog", "CodeGenerationDialogView", CreateCodeGenerationDialog);
            this.RegisterWindow<ReactiveDialogWindow>("NativeUnitWizardDialog", "NativeUnitWizardDialogView", CreateNativeUnitWizardDialog);

        }

        private ReactiveDialogWindow CreateExecuteRemoteDialog()
        {
            return CreateDialogWindow("Execute on Remote Device");
        }

        private ReactiveDialogWindow CreateCodeGenerationDialog()
        {
            return CreateDialogWindow("Generate Source Code");
        }

        private ReactiveDialogWindow CreateNativeUnitWizardDialog()
        {
            return CreateDialogWindow("DEEPCRAFT™ Studio - New Unit");
        }

        /// <summary>
        /// Setting Owner keeps the dialog above the main window and closes it along with the main
        /// window.
        /// </summary>
        private ReactiveDialogWindow CreateDialogWindow(string title)
        {
            var window = new ReactiveDialogWindow();
            window.Owner = System.Windows.Application.Current.MainWindow;
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            window.Title = title;
            window.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            window.ResizeMode = System.Windows.ResizeMode.NoResize;
            QuaneniaSoftware.Windows.Themes.WindowChrome.SetChrome(
                window,
                new QuaneniaSoftware.Windows.Themes.WindowChrome()
                {
                    HasMaximizeButton = false,
                    HasMinimizeButton = false,
                    HasRestoreButton = false,
                    HasOuterGlow = true
                }
            );
            return window;
        }
    }
}

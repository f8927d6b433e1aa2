/*
 * Loads one project file and runs a chosen set of operations on it, each switched on by a
 * command-line option. Main lets ParseArgs fill the option fields. Run then opens a file storage
 * rooted at the project's directory, loads the project through it, and passes that storage and
 * project to every step in a fixed order. A step returns at once unless its option was given, and
 * steps that change the project save it back to the same file. An exception escaping any step is
 * printed and becomes exit code -1.
 */
using System.Diagnostics;
using Brirotra.Io;
using Brirotra.Natrix.DatabaseControls.Model;
using Brirotra.Natrix.DatabaseControls.Services;
using Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs;
using Brirotra.Natrix.Project;
using Drarelix.Natrix.ProjectCommandTool;
using Brirotra.Natrix.Storage;
using Brirotra.Natrix.Storage.Drive;
using MiveLia.Modules.NatrixProject.Helpers;

// Exit code -1 indicates tool error, this should cause an build error

namespace Brirotra.Natrix.ProjectCommandTool;

/// <summary>
/// The option fields are set only by ParseArgs, so Run relies on ParseArgs having returned null
/// first.
/// </summary>
internal class Program
{
    private readonly CommandArguments _args;
    private string _projectFile;
    private bool _generateModelList;
    private bool _clearDatabase;
    private string? _exportDatabaseZipFile;
    private string? _exportModelZipFile;
    private bool _generatePreprocessorTracks;
    private string? _mergeSourcePath;

    /// <summary>
    /// The collection initializer calls CommandArguments.Add for each entry: the leading string
    /// becomes help text, and each four-part entry registers one option, which the help lists in
    /// this order.
    /// </summary>
    private Program()
    {
        _args = new()
        {
            "Command line tool for drarelix project files (improj)\nFirst argument should always be the improj file.",
            { "-h", "--help", ArgumentType.None, "Display this information." },
            { "-d", "--export-data",ArgumentType.Path, "Export training blob zip file" },
            { "-m", "--export-model" ,ArgumentType.Path, "Export training blob zip file"},
            { "-gm", "--generate-models", ArgumentType.None, "Generate model list using AutoML" },
            { "-cd", "--clear-database", ArgumentType.None, "Clear project database" },
            { "-gp", "--generate-preprocessor-tracks", ArgumentType.None, "Generate preprocessor tracks" },
            { "-mt", "--merge-tracks", ArgumentType.Path, "Merge tracks" },
        };
    }

    private static int Main(string[] args)
    {
        var program = new Program();
        // A non-null result means help was shown or parsing stopped, and the program exits with
        // that code before any project is loaded.
        var exitCode = program.ParseArgs();
        if (exitCode.HasValue)
        {
            return exitCode.GetValueOrDefault();
        }

        try
        {
            program.Run();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("Error: " + ex.Message + ex.StackTrace);
            return -1;
        }

        return 0;
    }

    private void Run()
    {
        using var storage = new FileStorage(Path.GetDirectoryName(_projectFile), false, true);
        // LoadFile reports parse failures on the console and rethrows them, so the steps below
        // never run against an unloaded project.
        var project = LoadFile(_projectFile, storage);

        // The order matters: models are generated before they are exported, so the export holds
        // the new list. The database is exported before it is cleared, so giving both options
        // writes the old data and then empties it.
        GenerateModelList(storage, project);
        ExportModels(storage, project);
        ExportDatabase(storage, project);
        ClearDatabase(storage, project);
        GeneratePreprocessorTracks(storage, project);
        MergeTracks(storage, project);
    }

    private void ClearDatabase(FileStorage storage, ImProject project)
    {
        if (!_clearDatabase)
        {
            return;
        }

        Console.WriteLine("Clearing project database.");
        project.Database.SymbolMap.Clear();

        // Each dataset is emptied in place rather than removed from the database.
        foreach (var dataset in project.Database)
        {
            dataset.Clear();
        }

        project.Save(_projectFile);
    }

    private void GenerateModelList(FileStorage storage, ImProject project)
    {
        if (!_generateModelList)
        {
            return;
        }

        project.Models.Clear();
        project.ModelFactory.GenerateNewNetworkList();
        project.Save(_projectFile);
    }

    private void ExportDatabase(FileStorage storage, ImProject project)
    {
        var database = project.Database;
        if (_exportDatabaseZipFile != null)
        {
            Console.WriteLine("Writes " + _exportDatabaseZipFile);
            using var file = File.Create(_exportDatabaseZipFile);
            database.ExportZip(file, ".", storage, true);
        }

        // The session count is printed even when no export is requested; unassigned datasets are
        // left out of it, as they are of the export.
        var sessions = database.Where(x => x.SymbolContract != SymbolContract.Unassigned).SelectMany(x => x).ToArray();
        Console.WriteLine($"Database assigned sessions count {sessions.Length}");
    }

    private void ExportModels(FileStorage storage, ImProject project)
    {
        if (_exportModelZipFile != null)
        {
            Console.WriteLine("Writes " + _exportModelZipFile);
            using (var file = new FileStream(_exportModelZipFile, FileMode.Create))
            {
                project.Export(file, ".", storage, null);
            }

            Console.WriteLine($"Model Count: {project.Models.Count}");
        }
    }

    private void GeneratePreprocessorTracks(FileStorage storage, ImProject project)
    {
        if (!_generatePreprocessorTracks)
        {
            return;
        }

        var sourceSessionFiles = new List<SessionFiles>();

        foreach (var dataset in project.Database)
        {
            // Datasets are skipped here by the name "unassigned", whereas ExportDatabase filters
            // on SymbolContract; each kept session contributes its data and session file paths.
            if (dataset.Name != "unassigned")
            {
                sourceSessionFiles.AddRange(dataset
                    .Select(x => new SessionFiles { DataFilePath = x.DataFilePath, SessionFilePath = x.SessionFilePath })
                    .ToList());
            }
        }

        // The storage is rooted at the project's directory, so the project file sits at its root
        // under its bare file name.
        var preprocessorProject = new PreprocessorProject
        {
            Storage = storage,
            FilePath = "/" + Path.GetFileName(_projectFile),
            LayerListInput = project.Preprocessor,
            ResourceManager = new Drarelix.Natrix.Middleware.ResourceManager(true),
            SourceSessionFiles = sourceSessionFiles,
        };

        // The trims below work on a copy, so project.Preprocessor, which is also passed as
        // LayerListInput, keeps all its layers.
        var layers = project.Preprocessor.ToList();

        // Remove a trailing window layer
        if (layers.Count > 0 && IsWindow(layers[^1]))
        {
            layers.RemoveAt(layers.Count - 1);
        }

        // Remove a window layer followed by a reshape layer
        if (layers.Count > 1 && IsWindow(layers[^2]) && layers[^1].UnitName == "Core.Math.Reshape")
        {
            // Each trim runs at most once, in this order: [A, SlidingWindow] becomes [A] by the
            // first, [A, ContextualWindow, Reshape] becomes [A] by the second, and [A,
            // SlidingWindow, SlidingWindow] loses only its last layer.
            layers.RemoveRange(layers.Count - 2, 2);
        }

        Console.WriteLine($"Build preprocessor tracks");

        // ThrowIfFilesExist never returns normally, so whenever the helper calls it the run fails
        // with exit code -1; RunCommand executes the commands the helper passes to it.
        PreprocessorTracksHelper.BuildPreprocessorTracks(
            preprocessorProject,
            layers,
            false,
            DataFileFormat.Zip,
            "Preprocessor",
            "PreprocessorTrack",
            ThrowIfFilesExist,
            RunCommand
        );
    }

    private static bool ThrowIfFilesExist()
    {
        throw new Exception("Some files in output directory already exist");
    }

    private static bool IsWindow(Layer layer)
    {
        return layer.UnitName == "Core.Queues.SlidingWindow" || layer.UnitName == "Core.Packages.ContextualWindow";
    }

    private void MergeTracks(FileStorage storage, ImProject project)
    {
        if (_mergeSourcePath == null)
        {
            return;
        }

        var service = new SessionImportService();
        var databaseSessions = new List<DatabaseSession>();
        foreach (var dataset in project.Database)
        {
            if (dataset.Name != "unassigned")
            {
                // Each session is identified by its id and by its file path, prefixed with "./"
                // and passed through PathEx.Normalize.
                databaseSessions.AddRange(dataset.Select(x => new DatabaseSession(x.SessionId, PathEx.Normalize("./" + x.SessionFilePath))).ToList());
            }
        }

        Console.WriteLine($"Scan project");
        // The merge path is already absolute and is cut by character count to the part after the
        // storage root, so it must start with RootDirectory. With a root of /proj and a path of
        // /proj/rec the directory is /rec, and a path shorter than the root throws.
        var directory = _mergeSourcePath[storage.RootDirectory.Length..];

        var result = service.MergeScanDirectory(storage, DataDirectoryStructure.Nested, directory, databaseSessions);

        Console.WriteLine($"Merge tracks");
        // The error callback rethrows, so any import error passed to it stops the import and ends
        // the run with -1.
        service.DoImport(storage, DataDirectoryStructure.Nested, result.RowsLoading, ThrowException);
    }

    private static bool ThrowException(Exception e, string _)
    {
        throw e;
    }

    /// <summary>
    /// Runs the command through a Cygwin login bash inside mintty (on Windows; elsewhere through
    /// /bin/bash); the mintty command is wrapped in single quotes, so a command containing a single
    /// quote breaks the quoting.
    /// </summary>
    private static void RunCommand(string workingDirectory, string command, bool _)
    {
        var info = new ProcessStartInfo();
        try
        {
            info.FileName = @"C:\cygwin64\bin\mintty.exe";
            info.Arguments = $"--dir \"{workingDirectory}\" -h never -d -e '{@"C:\cygwin64\bin"}\\bash' --login -c '{command}'";
            if (!OperatingSystem.IsWindows())
            {
                // Off Windows there is no Cygwin terminal: /bin/bash runs the command itself.
                info.FileName = "/bin/bash";
                // Arguments is emptied because ProcessStartInfo refuses to start with both
                // Arguments and ArgumentList set; ArgumentList hands the command to bash as one
                // argument.
                info.Arguments = string.Empty;
                info.ArgumentList.Add("-c");
                info.ArgumentList.Add(command);
            }
            info.CreateNoWindow = true;
            info.UseShellExecute = false;
            info.WorkingDirectory = workingDirectory;

            var process = new Process { StartInfo = info };
            process.Start();
            if (process == null)
            {
                throw new Exception();
            }

            // Waits at most 72 × 60 × 1000 = 4,320,000 ms, that is 72 minutes, and then returns
            // without reading whether the command finished or what its exit code was.
            process.WaitForExit(72 * 60 * 1000);
            process.Close();
            process.Dispose();
        }
        catch (Exception e)
        {
            // Any failure becomes a plain Exception naming the command line tried; off Windows,
            // Arguments is empty here, so only /bin/bash is shown.
            throw new Exception($"Failed to run command {info.FileName} {info.Arguments}.\n{e.Message}");
        }
    }

    public static ImProject LoadFile(string filePath, FileStorage storage)
    {
        var project = new ImProject();
        try
        {
            using var istream = storage.OpenRead(Path.GetFileName(filePath));
            var document = new System.Xml.XmlDocument();
            document.Load(istream);

            // Validate
            var root = document.DocumentElement ?? throw new FileFormatException("Root element is missing.");
            // The XPath is absolute, so only a document whose root element is MiveLia
            // passes.
            var imElem = root.SelectSingleNode("/MiveLia") ?? throw new FileFormatException("Root element is not <MiveLia>.");

            project.Parse((System.Xml.XmlElement)imElem, Path.GetDirectoryName(filePath));
        }
        catch (Exception e)
        {
            // The message goes to standard output, and the exception is rethrown unchanged so Main
            // prints it again and returns -1.
            Console.WriteLine("Failed to load " + filePath + ". " + e.Message);
            throw;
        }

        return project;
    }

    private int? ParseArgs()
    {
        if (!_args.Parse())
        {
            return 0;
        }

        // FileList only holds files that exist, so this requires exactly one existing file; none
        // or several show the help, as does --help.
        if (_args.ContainsKey("--help") || _args.FileList.Count != 1)
        {
            PrintHeader();
            _args.PrintHelp();
            return 0;
        }

        _projectFile = Path.GetFullPath(_args.FileList[0]);
        // An option not given yields its null default, so "is true" gives false and "as string"
        // gives null, which the steps treat as off.
        _generateModelList = _args["--generate-models"] is true;
        _clearDatabase = _args["--clear-database"] is true;
        _exportDatabaseZipFile = _args["--export-data"] as string;
        _exportModelZipFile = _args["--export-model"] as string;
        _generatePreprocessorTracks = _args["--generate-preprocessor-tracks"] is true;
        _mergeSourcePath = _args["--merge-tracks"] as string;

        return null;
    }

    private static void PrintHeader()
    {
        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        var info = FileVersionInfo.GetVersionInfo(assembly.Location);

        Console.WriteLine($"{info.ProductName} {assembly.GetName().Version} {info.SpecialBuild}\n{info.LegalCopyright}");
        Console.WriteLine("");
    }
}

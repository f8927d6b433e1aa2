/*
 * Defines the template-browser service contract and the project-template data it exchanges. A
 * ProjectTemplate cannot be changed after construction. It carries display data, package URIs with
 * their byte sizes, and an optional Create delegate that builds a project from a directory and a
 * name. Omitted constructor arguments leave the sizes at zero and the URIs and delegate null.
 * Implementations publish new projects through ProjectCreated, which hands listeners the project
 * file path inside StarterProjectCreatedEventArgs.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media;

namespace MiveLia.Modules.TemplateBrowser.Api;

public interface ITemplateBrowserService
{
    System.Collections.ObjectModel.ObservableCollection<FileTemplate> FileTemplates { get; }

    void AddBuiltInTemplate(ProjectTemplate template);
    Task<ProjectTemplate[]> FetchTemplates();

    System.Windows.Input.ICommand ShowNewFileDialogCommand { get; }
    System.Windows.Input.ICommand ShowNewProjectDialogCommand { get; }

    event EventHandler<StarterProjectCreatedEventArgs> ProjectCreated;

    void RaiseProjectCreated(string projectFilePath);
}

public class StarterProjectCreatedEventArgs : EventArgs
{
    public string Path { get; }

    public StarterProjectCreatedEventArgs(string path)
    {
        Path = path;
    }
}


public class ProjectTemplate
{
    public string Name { get; }

    public ImageSource Icon { get; }

    public string Description { get; }

    public string DisplayPath { get; }

    public string[] LicenseTags { get; }

    public string DefaultProjectName { get; }

    public long ProjectPackageSize { get; }

    public long DataPackageSize { get; }

    public string ProjectPackageUri { get; }
    public string ProjectPackageNoDataUri { get; }
    public CreateProjectDelegate Create { get; }

    /// <summary>
    /// Case-sensitive ordinal substring test: a DisplayPath such as "Samples/Graph UX/Basic" yields
    /// true, "graph ux" yields false, and a null DisplayPath throws.
    /// </summary>
    public bool IsViperTemplate => DisplayPath.Contains("Graph UX");

    public ProjectTemplate(
        string name, ImageSource icon, string displayPath, string description,
        string[] licenseTags, string defaultProjectName, long projectPackageSize = 0, long dataPackageSize = 0,
        string projectPackageUri = null, string projectPackageNoDataUri = null, CreateProjectDelegate create = null
    )
    {
        Name = name;
        Icon = icon;
        Description = description;
        LicenseTags = licenseTags;
        DisplayPath = displayPath;
        DefaultProjectName = defaultProjectName;
        ProjectPackageSize = projectPackageSize;
        DataPackageSize = dataPackageSize;
        ProjectPackageUri = projectPackageUri;
        ProjectPackageNoDataUri = projectPackageNoDataUri;
        Create = create;
    }
}

/// <summary>
/// Receives the destination directory and the project name as separate arguments rather than one
/// combined path.
/// </summary>
public delegate void CreateProjectDelegate(string directory, string projectName);

public delegate void FileTemplateCreateItem(string path);

/*
 * Supplies the template browser's data and commands. Project templates are read from an XML
 * document named after the entry assembly's version, then merged with templates added in code and
 * handed to the new-project dialog. Two commands open the new-file and new-project dialogs, each
 * passing an optional directory. The folder node classes give the dialogs a tree of templates
 * grouped by display path. RaiseProjectCreated lets the dialog notify subscribers once a project
 * exists.
 */
using Brirotra.Xml;
using MiveLia.Modules.TemplateBrowser.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml;

namespace MiveLia.Modules.TemplateBrowser.Services
{
    /// <summary>
    /// Tree node for file templates grouped under a folder name. It starts expanded, and only
    /// IsExpanded raises change notification, while Children and Templates are plain lists that
    /// send no change events.
    /// </summary>
    internal class FileTemplateFolderNode : BindableBase
    {
        private bool _isExpanded;

        public string Name { get; }

        public List<FileTemplateFolderNode> Children { get; }
        public List<FileTemplate> Templates { get; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value); }
        }

        public FileTemplateFolderNode(string name)
        {
            Name = name;
            IsExpanded = true;
            Children = new List<FileTemplateFolderNode>();
            Templates = new List<FileTemplate>();
        }
    }

    /// <summary>
    /// Same shape as the file node, for project templates; the new-project dialog builds a fresh
    /// tree of these on each search, so list changes need no notification.
    /// </summary>
    internal class ProjectFolderNode : BindableBase
    {
        private bool _isExpanded;

        public string Name { get; }

        public List<ProjectFolderNode> Children { get; }
        public List<ProjectTemplate> Templates { get; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value); }
        }

        public ProjectFolderNode(string name)
        {
            Name = name;
            IsExpanded = true;
            Children = new List<ProjectFolderNode>();
            Templates = new List<ProjectTemplate>();
        }
    }


    internal class TemplateBrowserService : BindableBase, ITemplateBrowserService
    {
        private ISystemDialogService _dialogService;

        public string TemplatesMetaUrl { get; set; }

        public ICommand ShowNewFileDialogCommand { get; }
        public ICommand ShowNewProjectDialogCommand { get; }
        public ObservableCollection<FileTemplate> FileTemplates { get; }

        public event EventHandler<StarterProjectCreatedEventArgs> ProjectCreated;

        // A setting, pointing at this machine by default (was the vendor's server).
        static string _dataUrl => Properties.Settings.Default.TemplatesDataUrl;
        /// <summary>
        /// Templates added through AddBuiltInTemplate; every FetchTemplates result ends with them,
        /// after the fetched ones and in the order they were added.
        /// </summary>
        private readonly List<ProjectTemplate> _builtInProjectTemplates;

        /// <summary>
        /// Derives TemplatesMetaUrl from the entry assembly's version. With no entry assembly, or a
        /// version string of fewer than three parts, it returns early, leaving TemplatesMetaUrl and
        /// both commands unassigned.
        /// </summary>
        public TemplateBrowserService(ISystemDialogService dialogService)
        {
            _dialogService = dialogService;
            FileTemplates = new ObservableCollection<FileTemplate>();
            _builtInProjectTemplates = new List<ProjectTemplate>();
            var entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly == null)
            {
                return;
            }
            var simpleVersion = entryAssembly.GetName().Version.ToString();
            var tokens = simpleVersion.Split('.');
            if (tokens.Length < 3)
            {
                return;
            }
            if (tokens.Length > 3 && tokens[3] == "65534")
            {
                simpleVersion = $"{tokens[0]}.{tokens[1]}.{tokens[2]}.{tokens[3]}";
            }
            else
            {
                simpleVersion = $"{tokens[0]}.{tokens[1]}.{tokens[2]}";
            }
            TemplatesMetaUrl = _dataUrl + $"/project-templates-{simpleVersion}.xml";

            ShowNewFileDialogCommand = new DelegateCommand<object>(ShowNewFileDialog);
            ShowNewProjectDialogCommand = new DelegateCommand<object>(ShowNewProjectDialog);
        }

        public void AddBuiltInTemplate(ProjectTemplate template)
        {
            _builtInProjectTemplates.Add(template);
        }

        /// <summary>
        /// Loads the template XML by URL scheme, builds one ProjectTemplate per Template element
        /// and appends the built-in templates. Download, parse and scheme errors all reach the
        /// caller as exceptions.
        /// </summary>
        public async Task<ProjectTemplate[]> FetchTemplates()
        {
            // The project meta describes all projects that can be created
            var xmlDoc = new XmlDocument();
            // Only https, this machine's http and resource URLs are accepted; anything else throws, which the dialog
            // reports as a fetch failure.
            if (TemplatesMetaUrl.StartsWith("https://") || TemplatesMetaUrl.StartsWith("http://localhost"))
            {
                using (var client = new WebClient())
                {
                    var content = await client.DownloadStringTaskAsync(TemplatesMetaUrl);
                    xmlDoc.LoadXml(content);
                }
            } else if (TemplatesMetaUrl.StartsWith("resource://"))
            {
                var assembly = Assembly.GetExecutingAssembly();

                // resource://Templates/project-templates.xml -> MiveLia.Modules.TemplateBrowser.Templates.project-templates.xml
                var name = TemplatesMetaUrl.Replace("resource://", "MiveLia.Modules.TemplateBrowser.").Replace("/", ".");
                // Use mockdata anyway
                name = "MiveLia.Modules.TemplateBrowser.MockData.project-templates-4.xml";
                using (var stream = assembly.GetManifestResourceStream(name))
                using (var reader = new StreamReader(stream))
                {
                    string result = reader.ReadToEnd();
                    xmlDoc.LoadXml(result);
                }
            }
            else
            {
                throw new Exception("Invalid TemplatesMetaUrl");
            }
            // Template elements are collected at any depth under the root in document order, which
            // sets the order of the returned array.
            var xmlTemplates = xmlDoc.DocumentElement.GetElementsByTagName("Template");
            var templates = new List<ProjectTemplate>();
            foreach (XmlElement i in xmlTemplates)
            {
                var displayName = i.GetStringValue("DisplayName");
                // Every template gets the same project icon; the XML supplies no image.
                var image = Images.FromResource("IconsExtra/Project_64x.png", "MiveLia.Wpf");
                var description = i.GetStringValue("Description");
                var displayPath = i.GetStringValue("DisplayPath");
                var viperTags = i.GetStringValue("LicenseTags");
                var defaultProjectName = i.GetStringValue("Dialog/DefaultProjectName");
                var packageSize = i.GetInt64Attribute("size", "Dialog/Package");
                var noDataPackageSize = i.GetInt64Attribute("size", "Dialog/PackageNoData");
                var packageUrl = i.GetStringAttribute("url", "Dialog/Package");
                var noDataPackageUrl = i.GetStringAttribute("url", "Dialog/PackageNoData");
                // Tags are lower-cased and split on spaces, tabs and commas, dropping empties:
                // "Audio, Vision" becomes audio and vision, and a missing value gives an empty
                // array.
                var viperTagsArray = viperTags?.ToLower().Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
                // The data part's size is the full package size minus the no-data package size, or
                // 0 when the no-data size is not positive: sizes 500 and 120 give 380.
                var viperTemplate = new ProjectTemplate(displayName, image, displayPath, description, viperTagsArray, defaultProjectName, packageSize, 
                    noDataPackageSize > 0 ? packageSize - noDataPackageSize : 0,
                    packageUrl, noDataPackageUrl, null);


                templates.Add(viperTemplate);
            }

            return templates.Concat(_builtInProjectTemplates).ToArray();
        }

        /// <summary>
        /// Called by the new-project dialog for templates marked IsViperTemplate after their
        /// package is unpacked, with the path of the project file.
        /// </summary>
        public void RaiseProjectCreated(string projectFilePath)
        {
            ProjectCreated?.Invoke(this, new StarterProjectCreatedEventArgs(projectFilePath));
        }

        /// <summary>
        /// A string argument becomes the Directory parameter, which the dialog uses as its starting
        /// location; any other argument is ignored and the dialog falls back to the workspace
        /// directory.
        /// </summary>
        private void ShowNewProjectDialog(object arg)
        {
            var dialogParameters = new DialogParameters();
            if (arg is string s)
            {
                dialogParameters.Add("Directory", s);
            }
            _dialogService.ShowDialog("MiveLia/Modules/TemplateBrowser/Dialogs/NewProjectDialog", dialogParameters, null);
        }

        /// <summary>
        /// Same as the project dialog, for the new-file dialog.
        /// </summary>
        private void ShowNewFileDialog(object arg)
        {
            var dialogParameters = new DialogParameters();
            if (arg is string s)
            {
                dialogParameters.Add("Directory", s);
            }
            _dialogService.ShowDialog("MiveLia/Modules/TemplateBrowser/Dialogs/NewFileDialog", dialogParameters, null);
        }
    }
}

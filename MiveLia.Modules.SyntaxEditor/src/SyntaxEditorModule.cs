/*
 * Sets up the syntax editor inside a Prism-based shell. Prism calls RegisterTypes before
 * OnInitialized, so the singleton registered there is already in place when RegisterEditor adds
 * each Language to the static SyntaxEditorService. OnInitialized builds one editor per language,
 * maps file extensions to those editors in the solution explorer, and hooks theme and workspace
 * changes. It also creates the tool windows, binds Ctrl+Shift+F and adds the new-file templates. A
 * workspace change replaces the ambient package and assembly repositories, and OnExit tears down
 * the shared parse dispatcher and prunes the assembly cache.
 */
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Languages.CSharp.Implementation;
using QuaneniaSoftware.Text.Languages.DotNet;
using QuaneniaSoftware.Text.Languages.DotNet.Reflection;
using QuaneniaSoftware.Text.Languages.DotNet.Reflection.Implementation;
using QuaneniaSoftware.Text.Languages.JavaScript.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation;
using QuaneniaSoftware.Text.Languages.Xml;
using QuaneniaSoftware.Text.Languages.Xml.Implementation;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using QuaneniaSoftware.Windows.Themes;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Modules.SyntaxEditor.Api;
using MiveLia.Modules.SyntaxEditor.Common;
using MiveLia.Modules.SyntaxEditor.Properties;
using MiveLia.Modules.SyntaxEditor.ViewModels;
using MiveLia.Modules.SyntaxEditor.ViewModels.Preferences;
using MiveLia.Modules.SyntaxEditor.Views;
using MiveLia.Modules.SyntaxEditor.Views.Preferences;
using MiveLia.Modules.TemplateBrowser.Api;
using MiveLia.Shell.Api.Helpers;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Commands;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using static MiveLia.Modules.SolutionExplorer.Api.Services;
using static MiveLia.Modules.SyntaxEditor.Api.Services;

namespace MiveLia.Modules.SyntaxEditor
{
	/// <summary>
	/// The module is registered with Prism under this name.
	/// </summary>
	[Module(ModuleName = "SyntaxEditorModule")]
	public class SyntaxEditorModule : IModule
	{
		public void OnInitialized(IContainerProvider containerProvider)
		{
			// Copies settings saved by an earlier build forward, then clears the flag and saves,
			// so the upgrade runs only on the first start that needs it.
			if (global::MiveLia.Modules.SyntaxEditor.Properties.Settings.Default.UpgradeRequired)
			{
				global::MiveLia.Modules.SyntaxEditor.Properties.Settings.Default.Upgrade();
				global::MiveLia.Modules.SyntaxEditor.Properties.Settings.Default.UpgradeRequired = false;
				global::MiveLia.Modules.SyntaxEditor.Properties.Settings.Default.Save();
			}
			containerProvider.Resolve<IResourceService>().AddResource("/Resources/ImplicitTemplates.xaml", null);
			containerProvider.Resolve<IPreferencesService>().Register<EditorPreferencesView, EditorPreferencesViewModel>();
			// Installs the process-wide parse dispatcher used by the languages; OnExit clears and
			// disposes it.
			AmbientParseRequestDispatcherProvider.Dispatcher = new ThreadedParseRequestDispatcher();
			RegisterLanguagesAndFileExtensions();
			SolutionExplorerService.WorkspaceChanged += explorer_WorkspaceChanged;
			ThemeManager.CurrentThemeChanged += delegate
			{
				SyntaxEditorHelper.UpdateHighlightingStyleRegistryForThemeChange();
				SyntaxEditorHelper.UpdateImageSetForThemeChange();
			};
			SyntaxEditorHelper.UpdateHighlightingStyleRegistryForThemeChange();
			SyntaxEditorHelper.UpdateImageSetForThemeChange();
			IDocumentService documentService = containerProvider.Resolve<IDocumentService>();
			// Creates the three tool windows at start-up; the command from
			// ShowFindAndReplaceWindow asks for the Find and Replace tool through the same
			// GetOrCreateTool call.
			documentService.GetOrCreateTool<FindAndReplaceViewModel>();
			documentService.GetOrCreateTool<FindResultsViewModel>();
			documentService.GetOrCreateTool<ErrorListViewModel>();
			// Needs Application.Current.MainWindow to exist at this point, because the shortcut is
			// attached to that window's input bindings.
			Application.Current.MainWindow.InputBindings.Add(new KeyBinding(ShowFindAndReplaceWindow(), Key.F, ModifierKeys.Control | ModifierKeys.Shift));
			RegisterFileTemplates();
			// Setup settings auto-save once every second
			Properties.Settings.Default.AutoSaveChanges(TimeSpan.FromSeconds(1));
		}
		/// <summary>
		/// The command both opens and activates the tool, so it comes to the front even if it was
		/// already open.
		/// </summary>
		private static ICommand ShowFindAndReplaceWindow()
		{
			return new DelegateCommand(() =>
			{
				DockingItemBase tool = MiveLia.Shell.Api.Services.Services.DocumentService.GetOrCreateTool<FindAndReplaceViewModel>();
				tool.IsOpen = true;
				tool.IsActive = true;
			});
		}
		/// <summary>
		/// Each template's Create writes the file and then opens it in the solution explorer. The
		/// class name comes from the file name with spaces turned into underscores, so "My
		/// Class.py" yields "class My_Class:".
		/// </summary>
		private void RegisterFileTemplates()
		{
			var templateService = ContainerLocator.Container.Resolve<ITemplateBrowserService>();
			var explorerService = ContainerLocator.Container.Resolve<ISolutionExplorerService>();
			templateService.FileTemplates.Add(new FileTemplate
			{
				DisplayPath = "/Code Files",
				Name = "Python Class",
				Description = "Python file with a class declaration",
				DefaultFileName = "MyClass.py",
				Icon = "IconsVS/PYFile.png".FromResource(),
				Create = (path) =>
				{
					// Starts with a comment stamped with the creation time in UTC and uses tab
					// indentation, with a body of just "pass".
					File.WriteAllText(path, $"# File Created: {DateTime.UtcNow}\n\n" +
						$"class {Path.GetFileNameWithoutExtension(path).Replace(' ', '_')}:\n" +
						$"\tdef __init__(self):\n" +
						$"\t\tpass");
					explorerService.OpenFile(path);
				}
			});
			templateService.FileTemplates.Add(new FileTemplate
			{
				DisplayPath = "/Code Files",
				Name = "C# Class",
				Description = "C# file with a class declaration",
				DefaultFileName = "MyClass.cs",
				Icon = "IconsVS/CSFile.png".FromResource(),
				Create = (path) =>
				{
					// The doubled braces in the interpolated strings produce literal braces, and
					// the namespace is always MyApplication.
					File.WriteAllText(path,
						$"using System;\n" +
						$"using System.Collections.Generic;\n" +
						$"using System.Linq;\n" +
						$"using System.Text;\n" +
						$"using System.Threading.Tasks;\n" +
						$"\n" +
						$"namespace MyApplication\n" +
						$"{{\n" +
						$"    internal class {Path.GetFileNameWithoutExtension(path).Replace(' ', '_')}\n" +
						$"    {{\n" +
						$"    }}\n" +
						$"}}");
					explorerService.OpenFile(path);
				}
			});
		}

		/// <summary>
		/// Each RegisterEditor call returns the editor configuration that the following
		/// AssignFileExtension calls bind to, so several extensions can share one editor.
		/// </summary>
		private void RegisterLanguagesAndFileExtensions()
		{
			IEditorConfiguration plainTextEditor = RegisterEditor(CommonEditors.TextEditorId, "Plain Text Editor", "IconsVS/TextFile.png", SyntaxLanguage.PlainText);
			AssignFileExtension(".txt", "Text File", "IconsVS/TextFile.png", plainTextEditor);
			AssignFileExtension(".log", "Log File", "IconsVS/Log.png", plainTextEditor);
			AssignFileExtension(".csv", "CSV File", "IconsVS/TextFile.png", plainTextEditor);
			AssignFileExtension(".data", "Brirotra Data", "IconsVS/TSSourceFile.png", plainTextEditor);
			AssignFileExtension(".label", "Brirotra Labels", "IconsVS/TSSourceFile.png", plainTextEditor);
			AssignFileExtension("Makefile", "Makefile", "IconsVS/MakeFile.png", plainTextEditor);

			// The string form loads the language definition from a .langdef resource by this name.
			IEditorConfiguration cEditor = RegisterEditor(CommonEditors.CEditorId, "Syntax Editor (C)", "IconsVS/CFile.png", "C.langdef");
			AssignFileExtension(".c", "C Source", "IconsVS/CSFile.png", cEditor);
			AssignFileExtension(".h", "C Header", "IconsVS/CPPHeaderFile.png", cEditor);

			IEditorConfiguration cppEditor = RegisterEditor(CommonEditors.CppEditorId, "Syntax Editor (C++)", "IconsVS/CppFile.png", "Cpp.langdef");
			AssignFileExtension(".cpp", "C++ Source", "IconsVS/CPPFile.png", cppEditor);
			AssignFileExtension(".cc", "C++ Source", "IconsVS/CPPFile.png", cppEditor);
			AssignFileExtension(".hpp", "C++ Header", "IconsVS/CPPHeaderFile.png", cppEditor);
			AssignFileExtension(".hh", "C++ Header", "IconsVS/CPPHeaderFile.png", cppEditor);

			IEditorConfiguration mdEditor = RegisterEditor(CommonEditors.MarkdownEditorId, "Syntax Editor (Markdown)", "IconsVS/MarkdownFile.png", "Markdown.langdef");
			AssignFileExtension(".md", "Markdown Document", "IconsVS/MarkdownFile.png", mdEditor);

			// The id is given as a GUID string, and RegisterEditor parses it with Guid.Parse,
			// which throws FormatException if the text is malformed.
			IEditorConfiguration msilEditor = RegisterEditor("{19232BEB-6D19-4D70-8953-9975AEE71BDB}", "Syntax Editor (MSIL)", "IconsVS/ASMFile.png", "Msil.langdef");
			AssignFileExtension(".il", "Microsoft Intermediate", "IconsVS/ASMFile.png", msilEditor);

			IEditorConfiguration powerShellEditor = RegisterEditor("{49CF3C59-3F00-49F6-84A3-F3C768876D71}", "Syntax Editor (PowerShell Script)", "IconsVS/PowershellFile.png", "PowerShell.langdef");
			AssignFileExtension(".ps1", "PowerShell Script", "IconsVS/PowershellFile.png", powerShellEditor);

			// JSON, XML, C# and Python use language objects built in code instead of .langdef
			// resources.
			JsonSyntaxLanguage jsonLanguage = new JsonSyntaxLanguage();
			IEditorConfiguration jsonEditor = RegisterEditor(CommonEditors.JsonEditorId, "JSON Editor", "IconsVS/JSONScript.png", jsonLanguage);
			AssignFileExtension(".json", "JSON File", "IconsVS/JSONScript.png", jsonEditor);

			var xmlLanguage = new XmlSyntaxLanguage();
			// The schema resolver is attached before the language is handed to the editor
			// registration.
			xmlLanguage.RegisterXmlSchemaResolver(new XmlSchemaResolver());
			IEditorConfiguration xmlEditor = RegisterEditor(CommonEditors.XmlEditorId, "Syntax Editor (XML)", "IconsVS/XmlFile.png", xmlLanguage);
			AssignFileExtension(".xml", "XML File", "IconsVS/XmlFile.png", xmlEditor);
			AssignFileExtension(".xsd", "XML Schema File", "IconsVS/XmlFile.png", xmlEditor);
			AssignFileExtension(".xslt", "XML Transform", "IconsVS/XmlFile.png", xmlEditor);
			AssignFileExtension(".xsl", "XML Style Sheet", "IconsVS/XmlFile.png", xmlEditor);

			CSharpSyntaxLanguage csLanguage = new CSharpSyntaxLanguage();
			// Gives the C# language a project with framework references so it has types to
			// resolve.
			CSharpProjectAssembly project = new CSharpProjectAssembly("Sample");
			// Only assemblies already loaded at this moment are seen, and only those whose full
			// name starts with System or mscorlib (ignoring case) are added as references.
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
				if (assembly.FullName.StartsWith("System", StringComparison.OrdinalIgnoreCase) || assembly.FullName.StartsWith("mscorlib", StringComparison.OrdinalIgnoreCase))
					project.AssemblyReferences.Add(assembly);
			csLanguage.RegisterProjectAssembly(project);
			IEditorConfiguration csEditor = RegisterEditor(CommonEditors.CSharpEditorId, "Syntax Editor (C#)", "IconsVS/CSFile.png", csLanguage);
			AssignFileExtension(".cs", "C# Source", "IconsVS/CSFile.png", csEditor);

			PythonSyntaxLanguage pyLanguage = new PythonSyntaxLanguage();
			IEditorConfiguration pyEditor = RegisterEditor(CommonEditors.PythonEditorId, "Syntax Editor (Python)", "IconsVS/PYFile.png", pyLanguage);
			AssignFileExtension(".py", "Python Script", "IconsVS/PYFile.png", pyEditor);
		}

		/// <summary>
		/// Resolves the icon from the module's resources and maps the extension to the given editor
		/// in the solution explorer.
		/// </summary>
		private void AssignFileExtension(string extension, string name, string iconName, IEditorConfiguration editor)
		{
			var explorer = SolutionExplorerService;
			var icon = iconName.FromResource();
			explorer.SetFileAssociation(extension, name, icon, editor);
		}

		/// <summary>
		/// Each time a workspace opens, both ambient repositories are replaced with file-based ones
		/// rooted at the new workspace path.
		/// </summary>
		void explorer_WorkspaceChanged(object sender, OpenWorkspaceEventArgs e)
		{
			AmbientPackageRepositoryProvider.Repository = new FileBasedPackageRepository(e.WorkspacePath);
			AmbientAssemblyRepositoryProvider.Repository = new FileBasedAssemblyRepository(e.WorkspacePath);
		}

		/// <summary>
		/// Clears the ambient dispatcher before disposing it so that later lookups get null rather
		/// than a disposed dispatcher. The assembly cache is pruned only when a repository is set,
		/// which in this code happens after a workspace change.
		/// </summary>
		protected void OnExit()
		{
			IParseRequestDispatcher parseRequestDispatcher = AmbientParseRequestDispatcherProvider.Dispatcher;
			if (parseRequestDispatcher != null)
			{
				AmbientParseRequestDispatcherProvider.Dispatcher = null;
				parseRequestDispatcher.Dispose();
			}
			IAssemblyRepository assemblyRepository = AmbientAssemblyRepositoryProvider.Repository;
			if (assemblyRepository != null)
				assemblyRepository.PruneCache();
		}

		/// <summary>
		/// The four overloads accept the id as either a string or a Guid, and the language as
		/// either a resource name or an ISyntaxLanguage. All of them end in the
		/// Guid/ISyntaxLanguage overload.
		/// </summary>
		private IEditorConfiguration RegisterEditor(string id, string name, string iconName, string languageResource)
		{
			return RegisterEditor(Guid.Parse(id), name, iconName, SyntaxEditorHelper.LoadLanguageDefinitionFromResourceStream(languageResource));
		}

		private IEditorConfiguration RegisterEditor(string id, string name, string iconName, ISyntaxLanguage syntax)
		{
			return RegisterEditor(Guid.Parse(id), name, iconName, syntax);
		}

		private IEditorConfiguration RegisterEditor(Guid id, string name, string iconName, string languageResource)
		{
			return RegisterEditor(id, name, iconName, SyntaxEditorHelper.LoadLanguageDefinitionFromResourceStream(languageResource));
		}

		/// <summary>
		/// Adds the Language to the editor service's list, then registers SyntaxDocumentViewModel
		/// as the document type with the Language passed as its single argument in the object
		/// array.
		/// </summary>
		private IEditorConfiguration RegisterEditor(Guid id, string name, string iconName, ISyntaxLanguage syntax)
		{
			var svc = SyntaxEditorService;
			var icon = iconName.FromResource();
			var lang = new Language(name, icon, syntax);
			svc.Languages.Add(lang);
			IEditorConfiguration @return = SolutionExplorerService.RegisterEditor(id, name, typeof(SyntaxDocumentViewModel), new object[] { lang });
			return @return;
		}

		/// <summary>
		/// Supplies the singleton behind the static SyntaxEditorService accessor used by
		/// RegisterEditor and the error list.
		/// </summary>
		public void RegisterTypes(IContainerRegistry container)
		{
			container.RegisterSingleton<ISyntaxEditorService, Services.SyntaxEditorService>();
		}
	}
}

/*
 * Describes the syntax editor's page in the preferences dialog, giving it a fixed title and lookup
 * key and an icon loaded once from a resource image at construction.
 */
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Mvvm;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace MiveLia.Modules.SyntaxEditor.ViewModels.Preferences
{
    public class EditorPreferencesViewModel : BindableBase, IPreferencesPanel
    {
        /// <summary>
        /// Shown as the panel's caption; the same for every instance.
        /// </summary>
        public string Title => "Syntax Editor";
        public ImageSource Icon { get; }

        public string Key => "SyntaxEditor:Timeline";

        public EditorPreferencesViewModel()
        {
            Icon = Images.FromResource("Images/EditorPreferences_64x.png", null);
        }
    }
}

/*
 * Provides the bottom-docked error list tool and keeps its title in step with the editor service's
 * error collection, showing the error count when there is at least one.
 */
using System.Collections;
using System.Collections.Specialized;
using MiveLia.Modules.SyntaxEditor.Api;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Helpers;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.SyntaxEditor.ViewModels
{
    public class ErrorListViewModel : ToolBase
    {
        public ErrorListViewModel(ISyntaxEditorService service)
        {
            DefaultDockSide = ToolDockSide.Bottom;
            Icon = Images.FromResource("IconsVS/BuildErrorList.png", "MiveLia.Wpf");
            State = ToolState.Docked;
            Title = "Error List";

            service.Errors.CollectionChanged += ErrorsCollectionChanged;
        }

        /// <summary>
        /// Reads the count from the sender, not the service, so a sender that is not an IList gets
        /// the plain title. For example, three errors give "Error List (3)" and clearing them
        /// restores "Error List".
        /// </summary>
        private void ErrorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is IList errors && errors.Count > 0)
                Title = $"Error List ({errors.Count})";
            else
                Title = "Error List";
        }
    }
}

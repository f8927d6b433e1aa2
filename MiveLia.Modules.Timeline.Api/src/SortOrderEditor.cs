using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;

namespace MiveLia.Modules.Timeline.Api
{
    public class SortOrderEditor : PropertyEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SortOrderEditor"/> class.
        /// </summary>
        public SortOrderEditor()
        {
            // Resource key of the value template; renaming it breaks the lookup unless the
            // resource is renamed too.
            this.ValueTemplateKey = "SortOrderEditorTemplate";
        }
    }
}

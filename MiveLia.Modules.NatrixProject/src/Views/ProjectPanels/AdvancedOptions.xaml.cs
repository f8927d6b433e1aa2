/*
 * Code-behind for the advanced options panel; construction only loads its markup.
 */
namespace MiveLia.Modules.NatrixProject.Views.ProjectPanels
{
    public partial class AdvancedOptions
    {
        public AdvancedOptions()
        {
            InitializeComponent();
        }
    }
}

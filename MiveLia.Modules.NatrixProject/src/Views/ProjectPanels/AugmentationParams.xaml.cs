/*
 * Code-behind for the augmentation parameters panel; construction only loads its markup.
 */
namespace MiveLia.Modules.NatrixProject.Views.ProjectPanels
{
    public partial class AugmentationParams
    {
        public AugmentationParams()
        {
            InitializeComponent();
        }
    }
}

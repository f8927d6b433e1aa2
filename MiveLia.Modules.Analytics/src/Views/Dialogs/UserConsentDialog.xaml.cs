/*
 * Code-behind for the consent dialog view; it only loads its XAML and holds no logic of its own.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.Analytics.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for UserConsentDialog.xaml
    /// </summary>
    public partial class UserConsentDialog : UserControl
    {
        public UserConsentDialog()
        {
            InitializeComponent();
        }
    }
}

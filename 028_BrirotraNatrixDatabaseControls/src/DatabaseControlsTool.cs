using Brirotra.Natrix.DatabaseControls.Controls.EditablePieChart;
using Brirotra.Natrix.DatabaseControls.ViewModels;
using System.Runtime.CompilerServices;

namespace Brirotra.Natrix.DatabaseControls
{
    public static class DatabaseControlsTool
    {
        private static bool _isRegistered;
    }
}

using System.Windows.Controls;

namespace TempManage.WpfControls
{
    /// <summary>
    /// Busy overlay that covers the window while a long task runs; shown and hidden through Visibility.
    /// </summary>
    public partial class LoadingControl : UserControl
    {
        public LoadingControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * Dialog that asks whether to show temperature or humidity; after it closes with OK, unit holds 1
 * if humidity is checked and 0 otherwise.
 */
using System.Windows;

namespace TempManage
{
    /// <summary>
    /// SelectTempRHWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectTempRHWindow : Window
    {
        public int unit;

        public SelectTempRHWindow()
        {
            InitializeComponent();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Defaults to 0, so any state other than humidity being checked counts as temperature.
            unit = 0;
            if (rbtnHumidity.IsChecked == true)
                unit = 1;

            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}

/*
 * Dialog that pairs up to five series names with colour pickers and returns the chosen colours as
 * strings. The caller passes the names and current colours, then reads colors after ShowDialog
 * returns true. Both arrays must have at least five entries, and a null colour array falls back to
 * a built-in default palette.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TempManage
{
    /// <summary>
    /// SelectMultColorWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectMultColorWindow : Window
    {
        public string[] names = null;
        public string[] colors = null;

        public SelectMultColorWindow(string[] name, string[] color)
        {
            InitializeComponent();
            names = name;
            // A null or empty name is shown as N/A, which is how unused slots appear.
            labN1.Content = string.IsNullOrEmpty(names[0]) ? "N/A" : name[0];
            labN2.Content = string.IsNullOrEmpty(names[1]) ? "N/A" : name[1];
            labN3.Content = string.IsNullOrEmpty(names[2]) ? "N/A" : name[2];
            labN4.Content = string.IsNullOrEmpty(names[3]) ? "N/A" : name[3];
            labN5.Content = string.IsNullOrEmpty(names[4]) ? "N/A" : name[4];

            colors = color;
            if (colors == null)
                colors = new string[] { "#000000", "#0000FF", "#9932CC", "#DAA520", "#008000" };
            // Each colour string is parsed by ColorConverter, so it must be in a form that
            // converter accepts, such as #RRGGBB.
            colorN1.SelectedColor = (Color)ColorConverter.ConvertFromString(colors[0]);
            colorN2.SelectedColor = (Color)ColorConverter.ConvertFromString(colors[1]);
            colorN3.SelectedColor = (Color)ColorConverter.ConvertFromString(colors[2]);
            colorN4.SelectedColor = (Color)ColorConverter.ConvertFromString(colors[3]);
            colorN5.SelectedColor = (Color)ColorConverter.ConvertFromString(colors[4]);
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Color.ToString yields #AARRGGBB, so colours returned from here carry an alpha byte;
            // for example, blue becomes #FF0000FF.
            colors = new string[] { colorN1.SelectedColor.ToString(), 
                                    colorN2.SelectedColor.ToString(), 
                                    colorN3.SelectedColor.ToString(), 
                                    colorN4.SelectedColor.ToString(),
                                    colorN5.SelectedColor.ToString() };
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


    }
}

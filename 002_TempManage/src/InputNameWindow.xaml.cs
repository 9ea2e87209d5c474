/*
 * Asks for a name and closes with a true result only when the trimmed text is non-empty; the
 * caller reads OutputName afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TempManage
{
    /// <summary>
    /// InputNameWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InputNameWindow : Window
    {
        /// <summary>
        /// Set on every submit click, even when blank, so it can hold an empty string after a
        /// cancel.
        /// </summary>
        public string OutputName;
        public InputNameWindow()
        {
            InitializeComponent();
        }
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OutputName = txtName.Text.Trim();
                if (!string.IsNullOrEmpty(OutputName))
                    this.DialogResult = true;
            }
            catch (Exception ex)
            {
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}

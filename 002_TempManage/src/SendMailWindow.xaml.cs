/*
 * Dialog that collects a recipient address, subject, body text and whether to attach a PDF and a
 * CSV. The caller reads the public fields after ShowDialog returns true.
 */
using System;
using System.Windows;

namespace TempManage
{
    /// <summary>
    /// SendMailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SendMailWindow : Window
    {
        public string ReceiveEmail;
        public string Subject;
        public bool PDF;
        public bool CSV;
        public string MsgContent;

        public SendMailWindow()
        {
            InitializeComponent();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Text fields are trimmed, and unchecked or indeterminate boxes read as false. An
            // exception leaves the dialog open with DialogResult unset.
            try
            {
                ReceiveEmail = txtReceiveEmail.Text.Trim();
                Subject = txtSubject.Text.Trim();
                PDF = ccbPDF.IsChecked == true;
                CSV = ccbCSV.IsChecked == true;
                MsgContent = txtContent.Text.Trim();

                DialogResult = true;
            }
            catch (Exception)
            {

            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

    }
}

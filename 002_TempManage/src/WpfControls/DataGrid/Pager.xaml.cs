using System.Windows;
using System.Windows.Controls;

namespace TempManage.WpfControls.DataGrid
{
    /// <summary>
    /// Page navigation under a data grid: shows the current and total page and raises an event
    /// for each of its four buttons; the owner changes the page.
    /// </summary>
    public partial class Pager : UserControl
    {
        public event RoutedEventHandler FirstPage;
        public event RoutedEventHandler PreviousPage;
        public event RoutedEventHandler NextPage;
        public event RoutedEventHandler LastPage;

        public Pager()
        {
            InitializeComponent();
        }

        public string CurrentPage
        {
            get { return txtCurrentPage.Text; }
            set { txtCurrentPage.Text = value; }
        }

        public string TotalPage
        {
            get { return txtTotalPage.Text; }
            set { txtTotalPage.Text = value; }
        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            if (FirstPage != null) FirstPage(this, e);
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (PreviousPage != null) PreviousPage(this, e);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (NextPage != null) NextPage(this, e);
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            if (LastPage != null) LastPage(this, e);
        }
    }
}

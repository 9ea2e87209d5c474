// Stand-in for Xceed.Wpf.Toolkit.DateTimePicker (Xceed Extended WPF Toolkit, not served):
// a plain WPF text box holding the date and time as text.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        Custom
    }

    public class DateTimePicker : TextBox
    {
        public DateTimeFormat Format { get; set; }

        public string FormatString { get; set; }
    }
}

// Stand-in for Xceed.Wpf.Toolkit.ColorPicker (Xceed Extended WPF Toolkit, not served):
// a plain WPF text box in which the colour is typed as #AARRGGBB or a colour name.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorPicker : TextBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color?), typeof(ColorPicker),
            new PropertyMetadata(null, (d, e) => ((ColorPicker)d).Text = Convert.ToString(e.NewValue)));

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            try
            {
                SelectedColor = (Color)ColorConverter.ConvertFromString(Text);
            }
            catch (FormatException)
            {
            }
        }
    }
}

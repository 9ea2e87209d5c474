/*
 * Shows several reports on one combined temperature/humidity chart and lets the user recolour the
 * series. The constructor stores the engine, reports and display unit, then builds the chart. The
 * colour button opens the colour dialog and writes the chosen colours into the engine's shared
 * setting object. It then saves that whole setting to an XML file in the current directory and
 * rebuilds the chart.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace TempManage
{
    /// <summary>
    /// MultReport.xaml 的交互逻辑
    /// </summary>
    public partial class MultReport : Window
    {
        public TempManage.Engine.AppServer _AppServer { get; set; }
        public List<TempManage.Model.Report> _Reports { get; set; }
        public int _ShowUnit { get; set; }

        public XmlSerializer SettingXmlConvert = new XmlSerializer(typeof(TempManage.Model.Setting));

        public MultReport(TempManage.Engine.AppServer appServer, List<TempManage.Model.Report> reports, int showUnit)
        {
            InitializeComponent();

            _AppServer = appServer;
            _Reports = reports;
            _ShowUnit = showUnit;

            // Chart显示
            WpfControls.Chart.MultTempRH chart = new WpfControls.Chart.MultTempRH();
            chart.FontStyle = System.Windows.FontStyles.Normal;
            gdChart.Children.Clear();
            gdChart.Children.Add(chart);
            chart.CreateChart(_AppServer, _Reports, _ShowUnit);

        }

        /// <summary>
        /// Discards the old chart control and builds a new one from the same engine, reports and
        /// unit; it is called after the colours change.
        /// </summary>
        public void Refresh()
        {
            // Chart显示
            WpfControls.Chart.MultTempRH chart = new WpfControls.Chart.MultTempRH();
            chart.FontStyle = System.Windows.FontStyles.Normal;
            gdChart.Children.Clear();
            gdChart.Children.Add(chart);
            chart.CreateChart(_AppServer, _Reports, _ShowUnit);
        }

        private void btnChangeColor_Click(object sender, RoutedEventArgs e)
        {
            // Five slots match the five colour pickers in the dialog; slots beyond the report
            // count stay null, and the dialog shows them as N/A.
            string[] names = new string[5];
            for (int i = 0; i < _Reports.Count; i++)
                names[i] = _Reports[i].DeviceID + "-" + _Reports[i].SerialID;

            SelectMultColorWindow win = new SelectMultColorWindow(names, _AppServer.AppSetting.MultChartColor);
            if (win.ShowDialog() == true)
            {
                _AppServer.AppSetting.MultChartColor = win.colors;

                // 设置参数保存到xml文件
                string SettingXmlPath = Directory.GetCurrentDirectory() + "\\" + typeof(TempManage.Model.Setting).Name + ".xml";
                using (StreamWriter sw = new StreamWriter(SettingXmlPath, false))
                {
                    SettingXmlConvert.Serialize(sw, _AppServer.AppSetting);
                    sw.Close();
                }

                Refresh();
            }
        }
    }
}

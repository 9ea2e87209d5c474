/*
 * Draws up to five temperature or humidity curves in one OxyPlot chart, one line series per
 * report, for comparing several recorders. CreateChart does all the work: it finds the overall
 * time span for the subtitle, builds a date axis and one value axis, makes five coloured series,
 * fills one per report, then publishes the model. The XAML binds to Model through DataContext, so
 * the chart only changes when CreateChart assigns Model and raises PropertyChanged. Any exception
 * inside is logged and the previous chart stays on screen.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TempManage.Engine;
using TempManage.Model;
using TempManage.Utils;

namespace TempManage.WpfControls.Chart
{
    /// <summary>
    /// MultTempRH.xaml 的交互逻辑
    /// </summary>
    public partial class MultTempRH : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Set by each successful CreateChart and kept after it returns.
        /// </summary>
        private AppServer _AppServer { get; set; }
        private List<Report> _Reports { get; set; }
        /// <summary>
        /// Null until the first CreateChart call that gets past its input checks; the setter raises
        /// no event by itself, so CreateChart raises PropertyChanged.
        /// </summary>
        public PlotModel Model { get; private set; }
        /// <summary>
        /// 0:温度
        /// 1:湿度
        /// </summary>
        public int ShowUnit = 0;//0：温度,1:湿度

        public MultTempRH()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control, which is how the view finds
            // Model.
            this.DataContext = this;
        }

        public void CreateChart(AppServer appServer, List<Report> reports, int showUnit)
        {
            try
            {
                // Returning here leaves ShowUnit, the stored reports and the current chart
                // unchanged.
                if (appServer == null) return;
                if (reports == null || reports.Count == 0) return;
                this.ShowUnit = showUnit;

                this._AppServer = appServer;
                this._Reports = reports;

                #region 计算范围
                // Takes the earliest BeginTime and the latest EndTime over all reports, e.g.
                // reports spanning 100–200 and 50–300 give 50 and 300; 0 means nothing has been
                // taken yet.
                long beginTime = 0, endTime = 0;//统计数据实际的开始，结束时间
                foreach (var report in this._Reports)
                {
                    if (beginTime == 0 || report.BeginTime < beginTime) beginTime = report.BeginTime;
                    if (endTime == 0 || report.EndTime > endTime) endTime = report.EndTime;
                }
                #endregion

                #region 创建图表
                var model = new PlotModel();
                model.Title = "";
                // The subtitle shows the combined span of all reports, not only the ones that get
                // plotted.
                model.Subtitle = _AppServer.GetDateTime(beginTime) + " - " + _AppServer.GetDateTime(endTime);
                model.LegendPlacement = LegendPlacement.Outside;
                model.LegendPosition = LegendPosition.TopRight;
                model.LegendOrientation = LegendOrientation.Horizontal;


                var xAxis = new DateTimeAxis();
                // The newline puts the date and the time on two lines under each tick.
                xAxis.StringFormat = "yyyy/MM/dd \n  HH:mm:ss";
                xAxis.MajorGridlineStyle = LineStyle.Dash;
                xAxis.IsPanEnabled = true;
                xAxis.IsZoomEnabled = true;

                var tempAxis = new LinearAxis();
                tempAxis.Key = "Temp";
                // The unit comes from the first report and labels the axis for every series.
                tempAxis.Title = TempManage.Properties.Resources.l_075 + "(" + this._Reports[0].GetTemperatureUnit() + ")";
                if (this.ShowUnit == 1) tempAxis.Title = TempManage.Properties.Resources.l_076 + "(%)";
                tempAxis.AxisTitleDistance = 2;
                tempAxis.MajorGridlineStyle = LineStyle.Dash;
                tempAxis.IsPanEnabled = true;
                tempAxis.IsZoomEnabled = true;

                model.Axes.Add(xAxis);
                model.Axes.Add(tempAxis);

                var series1 = new LineSeries();
                series1.Title = "N/A";
                // MultChartColor needs at least five entries; a shorter list throws here, the
                // catch logs it and the old chart stays.
                series1.Color = OxyColor.Parse(this._AppServer.AppSetting.MultChartColor[0]);
                // All five series are always added; those without a report keep the title "N/A"
                // and have no points.
                model.Series.Add(series1);

                var series2 = new LineSeries();
                series2.Title = "N/A";
                series2.Color = OxyColor.Parse(this._AppServer.AppSetting.MultChartColor[1]);
                model.Series.Add(series2);

                var series3 = new LineSeries();
                series3.Title = "N/A";
                series3.Color = OxyColor.Parse(this._AppServer.AppSetting.MultChartColor[2]);
                model.Series.Add(series3);

                var series4 = new LineSeries();
                series4.Title = "N/A";
                series4.Color = OxyColor.Parse(this._AppServer.AppSetting.MultChartColor[3]);
                model.Series.Add(series4);

                var series5 = new LineSeries();
                series5.Title = "N/A";
                series5.Color = OxyColor.Parse(this._AppServer.AppSetting.MultChartColor[4]);
                model.Series.Add(series5);

                // Only the first five reports are plotted; any further report still counts toward
                // the subtitle span.
                if (this._Reports.Count > 0)
                {
                    Report report = this._Reports[0];
                    series1.Title = report.DeviceID + "-" + report.SerialID;
                    // In OxyPlot's tracker format {0} is the series title, {2} the X value, {3}
                    // the Y axis title and {4} the Y value, shown with one decimal, e.g. 23.46 as
                    // 23.5.
                    if (this.ShowUnit == 0) series1.TrackerFormatString = "{2}\n{3}{0}: {4:0.0}" + report.GetTemperatureUnit();
                    else series1.TrackerFormatString = "{2}\n{3}{0}: {4:0.0}%";
                    var list = new List<DataPoint>();
                    for (int i = 0; i < report.Datas.Count; i++)
                    {
                        TerminalData data = report.Datas[i];
                        // A stored value of exactly -1000 becomes NaN, which OxyPlot skips, so
                        // that sample is not drawn; other temperatures go through the report's own
                        // conversion, while humidity is plotted as stored.
                        if (this.ShowUnit == 0) list.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature != -1000 ? report.GetTemperature(data.Temperature) : double.NaN));
                        else list.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Humidity != -1000 ? data.Humidity : double.NaN));
                    }
                    series1.ItemsSource = list;
                }

                // Same filling as for the first report, on the second series with the second
                // colour.
                if (this._Reports.Count > 1)
                {
                    Report report = this._Reports[1];
                    series2.Title = report.DeviceID + "-" + report.SerialID;
                    if (this.ShowUnit == 0) series2.TrackerFormatString = "{2}\n{3}{0}: {4:0.0}" + report.GetTemperatureUnit();
                    else series2.TrackerFormatString = "{2}\n{3}{0}: {4:0.0}%";
                    var list = new List<DataPoint>();
                    for (int i = 0; i < report.Datas.Count; i++)
                    {
                        TerminalData data = report.Datas[i];
                        if (this.ShowUnit == 0) list.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature != -1000 ? report.GetTemperature(data.Temperature) : double.NaN));
                        else list.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Humidity != -1000 ? data.Humidity : double.NaN));
                    }
                    series2.ItemsSource = list;
                }

                // Same filling as for the first report, on the third series.
                if (this._Reports.Count > 2)
                {
                    Report report = this._Reports[2];
                    series3.Title = report.DeviceID + "-" + report.SerialID;
                    if (this.ShowUnit == 0) series3.TrackerFormatString = "{2}\n{3}{0}: {4:0.0}" + report.GetTemperatureUnit();
                    else series3.TrackerFormatString = "{2}\n{3}{0}: {4:0.0}%";
                    var list = new List<DataPoint>();
                    for (int i = 0; i < report.Datas.Count; i++)
                    {
                        TerminalData data = report.Datas[i];
                        if (this.ShowUnit == 0) list.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature != -1000 ? report.GetTemperature(data.Temperature) : double.NaN));
                        else list.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Humidity != -1000 ? data.Humidity : double.NaN));
                    }
                    series3.ItemsSource = list;
                }

                // Same filling as for the first report, on the fourth series.
                if (this._Reports.Count > 3)
                {
                    Report report = this._Reports[3];
                    series4.Title = report.DeviceID + "-" + report.SerialID;
                    if (this.ShowUnit == 0) series4.TrackerFormatString = "{2}\n{3}{0}: {4:0.0}" + report.GetTemperatureUnit();
                    else series4.TrackerFormatString = "{2}\n{3}{0}: {4:0.0}%";
                    var list = new List<DataPoint>();
                    for (int i = 0; i < report.Datas.Count; i++)
                    {
                        TerminalData data = report.Datas[i];
                        if (this.ShowUnit == 0) list.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature != -1000 ? report.GetTemperature(data.Temperature) : double.NaN));
                        else list.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Humidity != -1000 ? data.Humidity : double.NaN));
                    }
                    series4.ItemsSource = list;
                }

                // Same filling as for the fifth and last series; a sixth report gets no series.
                if (this._Reports.Count > 4)
                {
                    Report report = this._Reports[4];
                    series5.Title = report.DeviceID + "-" + report.SerialID;
                    if (this.ShowUnit == 0) series5.TrackerFormatString = "{2}\n{3}{0}: {4:0.0}" + report.GetTemperatureUnit();
                    else series5.TrackerFormatString = "{2}\n{3}{0}: {4:0.0}%";
                    var list = new List<DataPoint>();
                    for (int i = 0; i < report.Datas.Count; i++)
                    {
                        TerminalData data = report.Datas[i];
                        if (this.ShowUnit == 0) list.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature != -1000 ? report.GetTemperature(data.Temperature) : double.NaN));
                        else list.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Humidity != -1000 ? data.Humidity : double.NaN));
                    }
                    series5.ItemsSource = list;
                }

                // Model is only replaced once the new chart is fully built, so a failure above
                // never shows a half-built chart.
                this.Model = model;
                // Tells the bound view that Model has changed.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Model)));
                // Passing true makes OxyPlot read the series' ItemsSource lists again before
                // drawing.
                model.InvalidatePlot(true);
                #endregion
            }
            catch (Exception ex)
            {
                // Errors are only logged; the caller gets no sign that the chart was not updated.
                LogHelper.WriteLog(LogFile.Error, "MultTempRH CreateChart => " + ex.StackTrace + ex.Message);
            }
        }

    }
}

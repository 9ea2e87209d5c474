/*
 * Builds an OxyPlot chart of a report's temperature and humidity readings and exposes it through
 * the bindable Model property. CreateChart is the entry point: it stores the server and report,
 * creates a time axis with a left temperature axis and a right humidity axis keyed "Temp" and
 * "RH", and fills the two line series from the report's data records. It then adds horizontal
 * limit lines and up to six vertical mark lines, pads the temperature axis around the report's
 * extremes and limits, assigns Model and raises PropertyChanged so the view redraws. Throughout,
 * -1000 is treated as "no value".
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace TempManage.WpfControls.Chart
{
    /// <summary>
    /// TempRH.xaml 的交互逻辑
    /// </summary>
    public partial class TempRH : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Set by CreateChart to the server and report last charted; the server formats the
        /// subtitle times.
        /// </summary>
        public Engine.AppServer _AppServer;
        public Model.Report _Report;

        public TempRH()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control, so they can reach Model and react
            // to its PropertyChanged notification.
            this.DataContext = this;
        }

        /// <summary>
        /// set or get the PlotModel
        /// </summary>
        public PlotModel Model { get; private set; }

        /// <summary>
        /// Returns without changes when either argument is null. Model is assigned only after every
        /// step succeeds, so an exception is logged and leaves the previous chart in place.
        /// </summary>
        public void CreateChart(Engine.AppServer appServer, Model.Report report)
        {
            try
            {
                if (appServer == null) return;
                if (report == null) return;


                _AppServer = appServer;
                _Report = report;

                //PlotModel
                PlotModel ploatModel = new PlotModel();


                //Title
                ploatModel.Title = _Report.DeviceID + "-" + _Report.SerialID;
                // Subtitle shows the report's begin and end times as formatted by the app server.
                ploatModel.Subtitle = _AppServer.GetDateTime(_Report.BeginTime)
                    + " - " + _AppServer.GetDateTime(_Report.EndTime);

                //Legend
                ploatModel.LegendPlacement = LegendPlacement.Outside;
                ploatModel.LegendPosition = LegendPosition.TopRight;
                ploatModel.LegendOrientation = LegendOrientation.Horizontal;

                //X axis define
                DateTimeAxis dateTimeAxis = new DateTimeAxis();
                dateTimeAxis.StringFormat = "yyyy/MM/dd \n  HH:mm:ss";
                dateTimeAxis.MajorGridlineStyle = LineStyle.Dash;
                dateTimeAxis.IsPanEnabled = true;
                dateTimeAxis.IsZoomEnabled = true;

                //Y axis define
                LinearAxis tempAxis = new LinearAxis();
                // Series and annotations attach to this axis through YAxisKey "Temp", so the key
                // and every reference to it must change together.
                tempAxis.Key = "Temp";
                tempAxis.Title = Properties.Resources.l_075 +"(" + _Report.GetTemperatureUnit() + ")";
                tempAxis.AxisTitleDistance = 2;
                tempAxis.MajorGridlineStyle = LineStyle.Dash;
                tempAxis.IsPanEnabled = true;
                tempAxis.IsZoomEnabled = true;

                //Y axis define
                LinearAxis RHAxis = new LinearAxis();
                // Humidity axis on the right, matched by YAxisKey "RH"; its range is left to
                // OxyPlot's automatic scaling.
                RHAxis.Key = "RH";
                RHAxis.Title = Properties.Resources.l_076 +"(%)";
                RHAxis.Position = AxisPosition.Right;
                RHAxis.MajorGridlineStyle = LineStyle.Dash;
                RHAxis.IsPanEnabled = true;
                RHAxis.IsZoomEnabled = true;

                //add Axis
                ploatModel.Axes.Add(dateTimeAxis);
                ploatModel.Axes.Add(tempAxis);
                ploatModel.Axes.Add(RHAxis);

                //temperature Series
                LineSeries tempSeries = new LineSeries();
                tempSeries.YAxisKey = "Temp";
                tempSeries.Title = Properties.Resources.l_075;
                // In the tracker text {2} is the time and {4:0.0} the value to one decimal,
                // followed by the report's temperature unit.
                tempSeries.TrackerFormatString = "{2}\n{0}: {4:0.0}" + _Report.GetTemperatureUnit();
                tempSeries.Color = OxyColor.FromRgb(0, 0, 0);
                ploatModel.Series.Add(tempSeries);

                //RH Series
                LineSeries rhSeries = new LineSeries();
                rhSeries.Title = Properties.Resources.l_076;
                rhSeries.YAxisKey = "RH";
                rhSeries.TrackerFormatString = "{2}\n{0}: {4:0.0}%";
                rhSeries.Color = OxyColor.FromRgb(0, 0, 255);
                ploatModel.Series.Add(rhSeries);

                //Mark
                LineSeries markSeries = new LineSeries();
                // No ItemsSource is ever set on this series, so it adds only a legend entry in the
                // green used by the mark lines.
                markSeries.Title = Properties.Resources.l_219;
                markSeries.Color = OxyColor.FromRgb(0, 128, 0);
                ploatModel.Series.Add(markSeries);


                // Collects, in record order, the times of records whose Mark is 1; these drive the
                // numbered vertical lines further down.
                List<DateTime> dts = new List<DateTime>();

                //if there are measurement data
                if (_Report.Datas.Count > 0)
                {
                    // Points are built in separate lists and attached only when records exist, so
                    // with no records both series stay empty.
                    List<DataPoint> pointTemp = new List<DataPoint>();
                    List<DataPoint> pointRH = new List<DataPoint>();

                    for (int i = 0; i < _Report.Datas.Count; i++)
                    {
                        // A temperature of -1000 is dropped from the series so the line joins its
                        // neighbours, while a humidity of -1000 becomes a NaN point that OxyPlot
                        // leaves as a gap. Record times are millisecond counts turned into
                        // DateTime by DateTimeUtil.GetDateTime.
                        TempManage.Model.TerminalData td = _Report.Datas[i];

                        //if no data , will not display
                        if (td.Temperature != -1000)
                            pointTemp.Add(DateTimeAxis.CreateDataPoint(Utils.DateTimeUtil.GetDateTime(td.CreateTime), _Report.GetTemperature(td.Temperature)));

                        //if no data , will not display
                        pointRH.Add(DateTimeAxis.CreateDataPoint(Utils.DateTimeUtil.GetDateTime(td.CreateTime),
                            ((td.Humidity != -1000) ? td.Humidity : double.NaN)));

                        //mark
                        if (td.Mark == 1)
                            dts.Add(Utils.DateTimeUtil.GetDateTime(td.CreateTime));

                    }

                    tempSeries.ItemsSource = pointTemp;
                    rhSeries.ItemsSource = pointRH;
                }

                //LT
                if (_Report.LT != -1000)
                {
                    // Low temperature limit drawn as a blue dashed horizontal line on the
                    // temperature axis, at the value returned by GetTemperature.
                    LineAnnotation lineLT = new LineAnnotation();
                    lineLT.Text = Properties.Resources.l_062 + "L1 : " + _Report.GetStringTemperature(_Report.LT);
                    lineLT.YAxisKey = "Temp";
                    lineLT.Y = _Report.GetTemperature(_Report.LT);
                    lineLT.Type = LineAnnotationType.Horizontal;
                    lineLT.Color = OxyColor.FromRgb(0, 0, 255);
                    lineLT.LineStyle = LineStyle.Dash;
                    // 360 applies to any language other than en-US and ja; the overrides below
                    // still take effect after Add because they change the same annotation object.
                    lineLT.TextMargin = 360;
                    ploatModel.Annotations.Add(lineLT);

                    if (Engine.AppServer.AppLanguage == "en-US") lineLT.TextMargin = 330;
                    else if (Engine.AppServer.AppLanguage == "ja") lineLT.TextMargin = 300;

                }

                //HT
                if (_Report.HT != -1000)
                {
                    // High temperature limit, mirroring the LT line in red with the same
                    // language-based text margins.
                    LineAnnotation lineHT = new LineAnnotation();
                    lineHT.Text = Properties.Resources.l_063 + "H1 : " + _Report.GetStringTemperature(_Report.HT);
                    lineHT.YAxisKey = "Temp";
                    lineHT.Y = _Report.GetTemperature(_Report.HT);
                    lineHT.Type = LineAnnotationType.Horizontal;
                    lineHT.Color = OxyColor.FromRgb(255, 0, 0);
                    lineHT.LineStyle = LineStyle.Dash;
                    lineHT.TextMargin = 360;
                    ploatModel.Annotations.Add(lineHT);

                    if (Engine.AppServer.AppLanguage == "en-US") lineHT.TextMargin = 330;
                    else if (Engine.AppServer.AppLanguage == "ja") lineHT.TextMargin = 300;
                }

                //LH
                if (_Report.LH != -1000)
                {
                    // For TempU08 devices LH is a second low temperature limit labelled L2 on the
                    // temperature axis; for other device types it is a humidity limit shown as a
                    // percentage on the RH axis.
                    LineAnnotation lineLH = new LineAnnotation();
                    if (_Report.DType == TempManage.Model.DeviceType.TempU08)
                    {
                        lineLH.Text = Properties.Resources.l_062 + "L2 : " + _Report.GetStringTemperature(_Report.LH);
                        lineLH.YAxisKey = "Temp";
                    }
                    else
                    {
                        lineLH.Text = Properties.Resources.l_064 + " : " + _Report.LH.ToString() + "%";
                        lineLH.YAxisKey = "RH";
                    }

                    // Y is LH as stored, placed on whichever axis was chosen above; text sits
                    // below the line.
                    lineLH.Y = _Report.LH;
                    lineLH.Type = LineAnnotationType.Horizontal;
                    lineLH.Color = OxyColor.FromRgb(0, 0, 255);
                    lineLH.LineStyle = LineStyle.Dash;
                    lineLH.TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom;
                    ploatModel.Annotations.Add(lineLH);

                }

                //HH
                if (_Report.HH != -1000)
                {
                    // Same device-type split as LH: a second high temperature limit H2 for
                    // TempU08, otherwise a humidity limit on the RH axis.
                    LineAnnotation lineHH = new LineAnnotation();
                    if (_Report.DType == TempManage.Model.DeviceType.TempU08)
                    {
                        lineHH.Text = Properties.Resources.l_063 + "H2 : " + _Report.GetStringTemperature(_Report.HH);
                        lineHH.YAxisKey = "Temp";
                    }
                    else
                    {
                        lineHH.Text = Properties.Resources.l_065 + " : " + _Report.HH.ToString() + "%";
                        lineHH.YAxisKey = "RH";
                    }

                    lineHH.Y = _Report.HH;
                    lineHH.Type = LineAnnotationType.Horizontal;
                    lineHH.Color = OxyColor.FromRgb(255, 0, 0);
                    lineHH.LineStyle = LineStyle.Dash;
                    lineHH.TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom;
                    ploatModel.Annotations.Add(lineHH);

                }

                // Each of the first six marked times gets a green vertical line labelled 1 to 6,
                // one block per index; a seventh or later mark gets no line.
                if (dts.Count > 0)
                {
                    LineAnnotation lineMark0 = new LineAnnotation();
                    lineMark0.X = DateTimeAxis.ToDouble(dts[0]);
                    lineMark0.YAxisKey = "Temp";
                    lineMark0.Text = "1";
                    lineMark0.Type = LineAnnotationType.Vertical;
                    lineMark0.Color = OxyColor.FromRgb(0, 128, 0);
                    lineMark0.TextOrientation = AnnotationTextOrientation.Horizontal;
                    lineMark0.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    lineMark0.StrokeThickness = 3;
                    lineMark0.LineStyle = LineStyle.Solid;
                    ploatModel.Annotations.Add(lineMark0);
                }

                if (dts.Count > 1)
                {
                    LineAnnotation lineMark1 = new LineAnnotation();
                    lineMark1.X = DateTimeAxis.ToDouble(dts[1]);
                    lineMark1.YAxisKey = "Temp";
                    lineMark1.Text = "2";
                    lineMark1.Type = LineAnnotationType.Vertical;
                    lineMark1.Color = OxyColor.FromRgb(0, 128, 0);
                    lineMark1.TextOrientation = AnnotationTextOrientation.Horizontal;
                    lineMark1.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    lineMark1.StrokeThickness = 3;
                    lineMark1.LineStyle = LineStyle.Solid;
                    ploatModel.Annotations.Add(lineMark1);
                }


                if (dts.Count > 2)
                {
                    LineAnnotation lineMark2 = new LineAnnotation();
                    lineMark2.X = DateTimeAxis.ToDouble(dts[2]);
                    lineMark2.YAxisKey = "Temp";
                    lineMark2.Text = "3";
                    lineMark2.Type = LineAnnotationType.Vertical;
                    lineMark2.Color = OxyColor.FromRgb(0, 128, 0);
                    lineMark2.TextOrientation = AnnotationTextOrientation.Horizontal;
                    lineMark2.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    lineMark2.StrokeThickness = 3;
                    lineMark2.LineStyle = LineStyle.Solid;
                    ploatModel.Annotations.Add(lineMark2);
                }

                if (dts.Count > 3)
                {
                    LineAnnotation lineMark3 = new LineAnnotation();
                    lineMark3.X = DateTimeAxis.ToDouble(dts[3]);
                    lineMark3.YAxisKey = "Temp";
                    lineMark3.Text = "4";
                    lineMark3.Type = LineAnnotationType.Vertical;
                    lineMark3.Color = OxyColor.FromRgb(0, 128, 0);
                    lineMark3.TextOrientation = AnnotationTextOrientation.Horizontal;
                    lineMark3.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    lineMark3.StrokeThickness = 3;
                    lineMark3.LineStyle = LineStyle.Solid;
                    ploatModel.Annotations.Add(lineMark3);
                }

                if (dts.Count > 4)
                {
                    LineAnnotation lineMark4 = new LineAnnotation();
                    lineMark4.X = DateTimeAxis.ToDouble(dts[4]);
                    lineMark4.YAxisKey = "Temp";
                    lineMark4.Text = "5";
                    lineMark4.Type = LineAnnotationType.Vertical;
                    lineMark4.Color = OxyColor.FromRgb(0, 128, 0);
                    lineMark4.TextOrientation = AnnotationTextOrientation.Horizontal;
                    lineMark4.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    lineMark4.StrokeThickness = 3;
                    lineMark4.LineStyle = LineStyle.Solid;
                    ploatModel.Annotations.Add(lineMark4);
                }

                if (dts.Count > 5)
                {
                    LineAnnotation lineMark5 = new LineAnnotation();
                    lineMark5.X = DateTimeAxis.ToDouble(dts[5]);
                    lineMark5.YAxisKey = "Temp";
                    lineMark5.Text = "6";
                    lineMark5.Type = LineAnnotationType.Vertical;
                    lineMark5.Color = OxyColor.FromRgb(0, 128, 0);
                    lineMark5.TextOrientation = AnnotationTextOrientation.Horizontal;
                    lineMark5.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    lineMark5.StrokeThickness = 3;
                    lineMark5.LineStyle = LineStyle.Solid;
                    ploatModel.Annotations.Add(lineMark5);
                }

                // The lower bound is the smallest of T_Min, H_Min, LH and LT, skipping -1000
                // entries apart from T_Min. E.g. T_Min 20, H_Min 40, LT 2 and LH -1000 give 2.
                double Minimum = _Report.T_Min;
                if (_Report.H_Min != -1000)
                {
                    if (_Report.H_Min < Minimum) Minimum = _Report.H_Min;
                }

                if (_Report.LH != -1000)
                {
                    if (_Report.LH < Minimum) Minimum = _Report.LH;
                }

                if (_Report.LT != -1000)
                {
                    if (_Report.LT < Minimum) Minimum = _Report.LT;
                }

                // Minimum stays -1000 only when T_Min is -1000 and nothing lower was found; it
                // becomes NaN so the range step below uses the fixed fallback.
                if (Minimum == -1000)
                    Minimum = double.NaN;

                // Upper bound is chosen the same way from T_Max, H_Max, HH and HT; e.g. T_Max 30,
                // H_Max 60 and HT 8 give 60.
                double Maximum = _Report.T_Max;
                if (_Report.H_Max != -1000)
                {
                    if (_Report.H_Max > Maximum) Maximum = _Report.H_Max;
                }

                if (_Report.HH != -1000)
                {
                    if (_Report.HH > Maximum) Maximum = _Report.HH;
                }

                if (_Report.HT != -1000)
                {
                    if (_Report.HT > Maximum) Maximum = _Report.HT;
                }

                if (Maximum == -1000)
                    Maximum = double.NaN;

                if (!double.IsNaN(Maximum) && !double.IsNaN(Minimum))
                {
                    // With the example bounds 2 and 60, gap is 58 and 20% padding is 11.6, so the
                    // temperature axis runs from -9.6 to 71.6. When gap is 0 the axis keeps
                    // automatic scaling.
                    double gap = Math.Abs(Maximum - Minimum);

                    if (gap > 0)
                    {
                        tempAxis.Minimum = (float)Minimum - (float)(gap * 0.2);
                        tempAxis.Maximum = (float)Maximum + (float)(gap * 0.2);
                    }
                   
                }
                else
                {
                    // Used when either bound is NaN.
                    tempAxis.Minimum = -70;
                    tempAxis.Maximum = 170;
                }

                // Publishing the finished model last means the view never sees a half-built chart.
                this.Model = ploatModel;
                // Tells the bound view that Model has changed.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Model)));
            }
            catch (Exception e)
            {
                // The log entry holds the stack trace followed by the message; nothing is
                // rethrown.
                Utils.LogHelper.WriteLog(Utils.LogFile.Error, "TempRH CreateChart => " + e.StackTrace + e.Message);
            }
        }
    }
}

/*
 * Renders a report's temperature and humidity readings as a 700×460 PNG chart and returns the
 * file's path. GeneratePngChart checks its arguments and stores them on the instance. It then
 * builds an OxyPlot model with a time axis, a left temperature axis and a right humidity axis,
 * plots both series, and adds dashed horizontal alarm-limit lines and up to six numbered vertical
 * mark lines. It fits the left axis range and exports to Temp\chart.png under the current
 * directory. Throughout, a value of -1000 is treated as "not set", and any exception is logged and
 * turned into a null result.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using TempManage.Utils;
using TempManage.Model;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace TempManage.Engine.Report
{
    /// <summary>
    /// Each GeneratePngChart call overwrites the public fields, so they describe only the most
    /// recent chart.
    /// </summary>
    public class PngChartUtil
    {
        public AppServer _AppServer;
        public TempManage.Model.Report _Report;
        public Setting _Setting = null;
        public String TemperatureUnit = "°C";
        /// <summary>
        /// Assigned only after a successful export, so a failed call leaves the previous path in
        /// place.
        /// </summary>
        public string outFilePath = null;
        /// <summary>
        /// A Setting is required; passing null throws at construction rather than later.
        /// </summary>
        public PngChartUtil(Setting setting)
        {
            if (setting == null)
            {
                throw new Exception("Setting is not null");
            }
            _Setting = setting;
        }
        /// <summary>
        /// Returns the full PNG path, or null on any failure, including null arguments, because
        /// those throws happen inside the try and are caught below.
        /// </summary>
        public string GeneratePngChart(AppServer appServer, TempManage.Model.Report report)
        {
            try
            {
                if (appServer == null)
                {
                    throw new Exception("appServer is null");
                }
                if (report == null)
                {
                    throw new Exception("report is null");
                }

                _AppServer = appServer;

                _Report = report;
                // Writes the row count back onto the report (0 when Datas is null), so the report
                // carries it after the call.
                _Report.DataCount = (_Report.Datas == null ? 0 : _Report.Datas.Count);
                // The Temp folder under the current working directory is created on demand; the
                // file name is fixed, so each call overwrites the previous chart.
                if (!System.IO.Directory.Exists(System.IO.Directory.GetCurrentDirectory() + "\\Temp\\"))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Directory.GetCurrentDirectory() + "\\Temp\\");
                }
                string sOutFilePath = System.IO.Directory.GetCurrentDirectory() + "\\Temp\\" + "chart.png";

                // Legend sits outside the plot area in the top-right corner, with entries laid out
                // in a row.
                PlotModel plotModel = new PlotModel();
                //凡例情報
                plotModel.LegendPlacement = LegendPlacement.Outside;
                plotModel.LegendPosition = LegendPosition.TopRight;
                plotModel.LegendOrientation = LegendOrientation.Horizontal;

                var timeAxis = new DateTimeAxis
                {
                    StringFormat = "yyyy/MM/dd \n  HH:mm:ss",
                    MajorGridlineStyle = LineStyle.Dash,
                    IsPanEnabled = true,
                    IsZoomEnabled = true
                };

                //縦軸（左）
                var yAxisLeft = new LinearAxis
                {
                    Key = "Temp",
                    Title = TempManage.Properties.Resources.l_075 + "(" + _Report.GetTemperatureUnit() + ")",
                    AxisTitleDistance = 2,
                    MajorGridlineStyle = LineStyle.Dash,
                    IsPanEnabled = true,
                    IsZoomEnabled = true
                };

                //縦軸（右）
                var yAxisRight = new LinearAxis
                {
                    Key = "RH",
                    Title = TempManage.Properties.Resources.l_076 + "(%)",
                    Position = AxisPosition.Right,
                    MajorGridlineStyle = LineStyle.Dash,
                    IsPanEnabled = true,
                    IsZoomEnabled = true,
                };

                // Series and annotations bind to the vertical axes by the Key values "Temp" and
                // "RH", so any YAxisKey below must match these keys exactly.
                plotModel.Axes.Add(timeAxis);
                plotModel.Axes.Add(yAxisLeft);
                plotModel.Axes.Add(yAxisRight);


                //温度
                var TempLineSeries = new LineSeries();
                TempLineSeries.YAxisKey = "Temp";
                TempLineSeries.Title = TempManage.Properties.Resources.l_075;
                // In the tracker text, {2} is the X (time) value, {0} the series title and {4} the
                // Y value shown with at most one decimal, followed by the report's temperature
                // unit.
                TempLineSeries.TrackerFormatString = "{2}\n" + "{0}: {4:0.#}" + _Report.GetTemperatureUnit();
                TempLineSeries.Color = OxyColor.FromRgb(0, 0, 0);
                plotModel.Series.Add(TempLineSeries);// Series属性追加


                //湿度
                var HumidityLineSeries = new LineSeries();
                HumidityLineSeries.Title = TempManage.Properties.Resources.l_076;
                HumidityLineSeries.YAxisKey = "RH";
                HumidityLineSeries.TrackerFormatString = "{2}\n" + "{0}: {4:0.#}%";//ツールチップフォーマット
                HumidityLineSeries.Color = OxyColor.FromRgb(0, 0, 255);
                plotModel.Series.Add(HumidityLineSeries);// Series属性追加

                //Mark
                var MarkLineSeries = new LineSeries();
                MarkLineSeries.Title = TempManage.Properties.Resources.l_219;
                MarkLineSeries.Color = OxyColor.FromRgb(0, 128, 0);
                plotModel.Series.Add(MarkLineSeries);// Series属性追加
                List<DateTime> markTimes = new List<DateTime>();

                //データフィールド追加
                if (_Report.Datas != null && _Report.Datas.Count > 0)
                {
                    List<DataPoint> points = new List<DataPoint>();
                    List<DataPoint> Humiditypoints = new List<DataPoint>();
                    for (int r = 0; r < _Report.Datas.Count; r++)
                    {
                        TempManage.Model.TerminalData data = _Report.Datas[r];
                        // Missing temperatures (-1000) are skipped entirely, so the line joins the
                        // neighbouring readings, whereas missing humidity becomes NaN, which
                        // OxyPlot treats as a break in the line.
                        if (data.Temperature != -1000)
                        {
                            // The raw reading is passed through the report's GetTemperature before
                            // plotting, the same conversion applied to the LT and HT lines.
                            points.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), _Report.GetTemperature(data.Temperature)));
                        }
                        Humiditypoints.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), (data.Humidity != -1000 ? data.Humidity : double.NaN)));
                        // Only rows flagged with Mark == 1 are collected, in row order; later code
                        // draws lines for the first six.
                        if (data.Mark == 1)
                        {
                            markTimes.Add(DateTimeUtil.GetDateTime(data.CreateTime));
                        }
                    }
                    // ItemsSource is set only when rows exist; with no data both series stay empty
                    // and only axes, limits and legend are drawn.
                    TempLineSeries.ItemsSource = points;
                    HumidityLineSeries.ItemsSource = Humiditypoints;
                }

                // The low-temperature limit line is placed at the converted value and labelled
                // with the report's formatted string for it.
                if (_Report.LT != -1000)
                {
                    //水平線追加 低温警報 
                    var LTline = new LineAnnotation() { Text = TempManage.Properties.Resources.l_062 + "L1 : " + _Report.GetStringTemperature(_Report.LT), YAxisKey = "Temp", Y = _Report.GetTemperature(_Report.LT), Type = LineAnnotationType.Horizontal, Color = OxyColor.FromRgb(0, 0, 255), LineStyle = LineStyle.Dash, TextMargin = 490 };
                    plotModel.Annotations.Add(LTline);
                    // The label offset starts at 490 and is reduced to 440 for en-US or 410 for
                    // ja; any other language keeps 490.
                    if (AppServer.AppLanguage == "en-US")
                    {
                        LTline.TextMargin = 440;
                    }
                    else if (AppServer.AppLanguage == "ja")
                    {
                        LTline.TextMargin = 410;
                    }
                }


                // Same as the low-temperature line but for the high limit, drawn in red with the
                // same per-language label offsets.
                if (_Report.HT != -1000)
                {
                    //水平線追加 高温警報 
                    var HTline = new LineAnnotation() { Text = TempManage.Properties.Resources.l_063 + "H1 : " + _Report.GetStringTemperature(_Report.HT), YAxisKey = "Temp", Y = _Report.GetTemperature(_Report.HT), Type = LineAnnotationType.Horizontal, Color = OxyColor.FromRgb(255, 0, 0), LineStyle = LineStyle.Dash, TextMargin = 490 };
                    plotModel.Annotations.Add(HTline);
                    if (AppServer.AppLanguage == "en-US")
                    {
                        HTline.TextMargin = 440;
                    }
                    else if (AppServer.AppLanguage == "ja")
                    {
                        HTline.TextMargin = 410;
                    }
                }

                if (_Report.LH != -1000)
                {
                    var LHline = new LineAnnotation();
                    // For TempU08 devices LH is a second low-temperature limit (L2) on the
                    // temperature axis; for other devices it is a humidity limit on the RH axis
                    // with a percent label.
                    if (_Report.DType == DeviceType.TempU08)
                    {
                        LHline.Text = TempManage.Properties.Resources.l_062 + "L2 : " + _Report.GetStringTemperature(_Report.LH);
                        LHline.YAxisKey = "Temp";
                    }
                    else
                    {
                        LHline.Text = TempManage.Properties.Resources.l_064 + " : " + _Report.LH.ToString() + "%";
                        LHline.YAxisKey = "RH";
                    }
                    // Y is the stored LH value as is, without the GetTemperature conversion used
                    // for LT and HT.
                    LHline.Y = _Report.LH;
                    LHline.Type = LineAnnotationType.Horizontal; //低温警報2 
                    LHline.Color = OxyColor.FromRgb(0, 0, 255);
                    LHline.LineStyle = LineStyle.Dash;
                    // Label is drawn below the line so it does not collide with labels placed
                    // above.
                    LHline.TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom;

                    plotModel.Annotations.Add(LHline);
                }

                if (_Report.HH != -1000)
                {
                    var HHline = new LineAnnotation();
                    // Mirrors the LH branch: H2 temperature limit for TempU08 devices, otherwise a
                    // humidity upper limit on the RH axis.
                    if (_Report.DType == DeviceType.TempU08)
                    {
                        HHline.Text = TempManage.Properties.Resources.l_063 + "H2 : " + _Report.GetStringTemperature(_Report.HH);
                        HHline.YAxisKey = "Temp";
                    }
                    else
                    {
                        HHline.Text = TempManage.Properties.Resources.l_065 + " : " + _Report.HH.ToString() + "%";
                        HHline.YAxisKey = "RH";
                    }
                    HHline.Y = _Report.HH;
                    HHline.Type = LineAnnotationType.Horizontal; //高温警報2
                    HHline.Color = OxyColor.FromRgb(255, 0, 0);
                    HHline.LineStyle = LineStyle.Dash;
                    HHline.TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom;
                    plotModel.Annotations.Add(HHline);
                }

                // Each mark gets a thick green vertical line labelled with its order number 1 to
                // 6; a seventh or later mark is collected but not drawn.
                if (markTimes.Count > 0)
                {
                    plotModel.Annotations.Add(new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[0]), YAxisKey = "Temp", Text = "1", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3.0, LineStyle = LineStyle.Solid });
                }
                if (markTimes.Count > 1)
                {
                    plotModel.Annotations.Add(new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[1]), YAxisKey = "Temp", Text = "2", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3.0, LineStyle = LineStyle.Solid });
                }
                if (markTimes.Count > 2)
                {
                    plotModel.Annotations.Add(new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[2]), YAxisKey = "Temp", Text = "3", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3.0, LineStyle = LineStyle.Solid });
                }
                if (markTimes.Count > 3)
                {
                    plotModel.Annotations.Add(new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[3]), YAxisKey = "Temp", Text = "4", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3.0, LineStyle = LineStyle.Solid });
                }
                if (markTimes.Count > 4)
                {
                    plotModel.Annotations.Add(new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[4]), YAxisKey = "Temp", Text = "5", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3.0, LineStyle = LineStyle.Solid });
                }
                if (markTimes.Count > 5)
                {
                    plotModel.Annotations.Add(new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[5]), YAxisKey = "Temp", Text = "6", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3.0, LineStyle = LineStyle.Solid });
                }

                // Left-axis range starts from T_Min and is lowered by H_Min, LH or LT when they
                // are set; the maximum is raised the same way. Example: T_Min 20, H_Min 35, LT 10
                // gives min 10; T_Max 30, H_Max 60, HT 40 gives max 60.
                double minValue = _Report.T_Min;
                if (_Report.H_Min != -1000 && _Report.H_Min < minValue)
                {
                    minValue = _Report.H_Min;
                }
                if (_Report.LH != -1000 && _Report.LH < minValue)
                {
                    minValue = _Report.LH;
                }
                if (_Report.LT != -1000 && _Report.LT < minValue)
                {
                    minValue = _Report.LT;
                }
                // A result still at -1000 means no usable lower bound and is turned into NaN,
                // which selects the fixed fallback range below.
                if (minValue == -1000) minValue = double.NaN;
                double maxValue = _Report.T_Max;
                if (_Report.H_Max != -1000 && _Report.H_Max > maxValue)
                {
                    maxValue = _Report.H_Max;
                }
                if (_Report.HH != -1000 && _Report.HH > maxValue)
                {
                    maxValue = _Report.HH;
                }
                if (_Report.HT != -1000 && _Report.HT > maxValue)
                {
                    maxValue = _Report.HT;
                }
                if (maxValue == -1000) maxValue = double.NaN;

                // Continuing the example, gap is 50, so 20% padding of 10 gives an axis from 0 to
                // 70. When min equals max the gap is 0 and the axis keeps OxyPlot's automatic
                // range.
                if (!double.IsNaN(maxValue) && !double.IsNaN(minValue))
                {
                    double gap = Math.Abs(maxValue - minValue);
                    if (gap > 0)
                    {
                        yAxisLeft.Minimum = (float)minValue - (float)(gap * 0.2);
                        yAxisLeft.Maximum = (float)maxValue + (float)(gap * 0.2);
                    }
                }
                else
                {
                    // Used when either bound is missing, which happens whenever T_Min or T_Max is
                    // -1000 and no other value beats it.
                    yAxisLeft.Minimum = -70;
                    yAxisLeft.Maximum = 170;
                }

                //データをPNGファイルに保存する  
                OxyPlot.Wpf.PngExporter pngExporter = new OxyPlot.Wpf.PngExporter { Width = 700, Height = 460, Background = OxyColors.White };
                // Writes the rendered chart to the path, replacing any existing chart.png.
                OxyPlot.Wpf.ExporterExtensions.ExportToFile(pngExporter, plotModel, sOutFilePath);

                outFilePath = sOutFilePath;
                return sOutFilePath;
            }
            catch (Exception ex)
            {
                // The failure is recorded in the error log with stack trace and message; callers
                // only see a null return.
                LogHelper.WriteLog(LogFile.Error, "PngChartUtil GeneratePngChart => " + ex.StackTrace + ex.Message);
                return null;
            }
        }
    } 
}

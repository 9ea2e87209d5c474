/*
 * Turns one logger report of temperature and humidity readings into a multi-page PDF file and can
 * send that file to a printer. GeneratePDF stores the app server and report on the instance and
 * splits the readings into page slices of 480 (96 rows by 5 columns). It then has
 * GeneratePDF_Summary fill the first-page form template and GeneratePDF_Data fill one data
 * template per slice, calling DrawingTable for each column of readings. The in-memory pages are
 * joined with PdfCopy into a uniquely named file under OutPut, and its path is kept for Printer.
 * The helpers read the fields GeneratePDF has just set, so they only make sense inside that call;
 * the builders log failures and return null rather than throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TempManage.Model;
using System.IO;

namespace TempManage.Engine.Report
{
    /// <summary>
    /// Instances hold state: GeneratePDF fills the public fields (app server, report, logo and
    /// chart paths, unit text, page count, per-page slices, output path), and the private builders
    /// read those fields instead of taking parameters, so overlapping calls on one instance would
    /// share them. Pdf_Row_Size and Pdf_Column_Size are static and writable, so changing them
    /// changes the page slicing for every instance. Pdf_PageCount counts the summary page as well
    /// as the data pages.
    /// </summary>
    public class PdfUtil

    {
        /// <summary>
        /// 每页的行数
        /// </summary>
        public static int Pdf_Row_Size = 96;
        /// <summary>
        /// 每行的数据个数
        /// </summary>
        public static int Pdf_Column_Size = 5;

        #region 变量
        //app
        public AppServer _AppServer;
        //data
        public Model.Report _Report;
        //pdf header logo
        public String PdfLogo;
        //pdf temp humi Chart
        public String PdfChart;
        //pdf settings
        public Setting _Setting = null;
        //报告数据显示的温度单位
        public string TemperatureUnit = "°C";
        //pdf分页数
        public int Pdf_PageCount = 1;
        //用于打印的温湿度数据
        public List<TerminalData>[] TerminalDatas = null;
        //输出的文件路径
        public String outFilePath = null;
        #endregion

        #region 构造器
        /// <summary>
        /// The Setting passed here later decides whether data pages are built and whether the
        /// summary's page index reads 1/N or 1/1. A null setting is rejected at once, so
        /// GeneratePDF never has to check it.
        /// </summary>
        public PdfUtil(Setting setting)
        {
            if (setting == null)
                throw new Exception("Setting is not null");
            _Setting = setting;
        }
        #endregion

        #region 生成PDF
        /// <summary>
        /// 生成PDF
        /// </summary>
        /// <param name="report"></param>
        public String GeneratePDF(AppServer appServer,
                                 Model.Report report,
                                 String pdfChart)
        {
            // Declared outside the try so the catch block can close and delete a partly written
            // output file. It stays null when the failure comes before the file is opened, and
            // then nothing is deleted.
            FileStream fout = null;
            try
            {
                // These argument checks throw into the catch block below like any other error, so
                // a caller gets a null return and a log entry, never an exception.
                if (appServer == null)
                    throw new Exception("appServer is null");
                if (report == null)
                    throw new Exception("report is null");
                // Stored on the instance because GeneratePDF_Summary, GeneratePDF_Data and
                // DrawingTable read the server and report from these fields rather than from
                // parameters.
                _AppServer = appServer;
                _Report = report;
                // The logo comes from the Resources folder under the current working directory.
                // The configured file name is used when it is set and that file exists; otherwise
                // the path falls back to logo.png in the same folder. The fallback is not checked
                // here, but the summary page tests File.Exists before drawing it.
                if (!String.IsNullOrEmpty(_AppServer.AppSetting.Logo) &&
                    File.Exists(Directory.GetCurrentDirectory()
                    + "\\Resources\\" + _AppServer.AppSetting.Logo))
                    this.PdfLogo = Directory.GetCurrentDirectory()
                    + "\\Resources\\" + _AppServer.AppSetting.Logo;
                else
                    this.PdfLogo = Directory.GetCurrentDirectory()
                    + "\\Resources\\logo.png";
                // The chart path is only taken when the file exists. Otherwise PdfChart keeps
                // whatever value it already had, which is null on a fresh instance, and the
                // summary then skips the chart.
                if (File.Exists(pdfChart))
                    this.PdfChart = pdfChart;
                // DataCount is written back onto the report so the point count on the summary and
                // every alarm loop use the same figure. A null Datas list counts as zero, which
                // also leaves TerminalDatas unset below.
                report.DataCount = report.Datas == null ? 0 : report.Datas.Count;
                //如果存在数据大于0
                if (report.DataCount > 0)
                {
                    // The page count includes the summary page: the data pages are the readings
                    // divided by 480, rounded up, and one is added. For example, 1000 readings
                    // give 1000 / 480 = 2 with remainder 40, so 2 + 2 = 4 pages (the summary plus
                    // three data pages). Exactly 960 readings give 2 + 1 = 3 pages.
                    Pdf_PageCount = report.DataCount % (Pdf_Row_Size * Pdf_Column_Size) > 0 ? report.DataCount / (Pdf_Row_Size * Pdf_Column_Size) + 2 :
                                   report.DataCount / (Pdf_Row_Size * Pdf_Column_Size) + 1;
                    // One slice per data page, so the array length is the page count less the
                    // summary page. GeneratePDF_Data sizes its stream array the same way and reads
                    // this array by page.
                    this.TerminalDatas = new List<TerminalData>[this.Pdf_PageCount - 1];
                    for (int i = 0; i < this.TerminalDatas.Length; i++)
                    {
                        // Slice i starts at reading 480 * i. With 1000 readings the slices begin
                        // at 0, 480 and 960.
                        int begin = Pdf_Row_Size * Pdf_Column_Size * i;
                        // Each slice takes 480 readings, or whatever remains for the last page:
                        // for 1000 readings the third slice has 1000 - 960 = 40. Capping at the
                        // remainder keeps GetRange inside the list.
                        int count = report.DataCount - begin > Pdf_Row_Size * Pdf_Column_Size ? Pdf_Row_Size * Pdf_Column_Size : report.DataCount - begin;
                        // GetRange gives each page its own list, so a page's readings can be
                        // walked without offsets into Report.Datas.
                        this.TerminalDatas[i] = this._Report.Datas.GetRange(begin, count);
                    }
                }
                //报告数据显示的温度单位
                this.TemperatureUnit = this._Report.GetTemperatureUnit();
                // The unit comes from the report. For any language other than zh-CN, the
                // single-character Celsius and Fahrenheit signs are swapped for a degree sign plus
                // a letter, so ℃ becomes °C and ℉ becomes °F. In the shown code this text is used
                // only in the column headers of the data pages.
                if (AppServer.AppLanguage != "zh-CN")
                {
                    this.TemperatureUnit = this.TemperatureUnit.Replace("℃", "°C").Replace("℉", "°F");
                }
                // The summary runs first because it may set Report.Status, and it uses
                // Pdf_PageCount for its "1/N" index.
                MemoryStream summaryPdf = GeneratePDF_Summary();
                // Stays null when the data list is disabled, and then only the summary is copied
                // into the output.
                MemoryStream[] ds = null;
                // Data pages are built only when the list is enabled. With no readings
                // TerminalDatas stays null and Pdf_PageCount keeps its last value. A report whose
                // data pages fail is not written.
                if (this._Setting.IsShowDataList)
                    ds = GeneratePDF_Data();
                if (this._Setting.IsShowDataList && ds == null)
                    throw new Exception("data pages failed");
                //输出的文件名称
                String opFileName = this._Report.DeviceID
                                + "-" + this._Report.SerialID
                                + "-" + Guid.NewGuid().ToString("N");

                //输出的报告路径
                string opFilePath =
                    Directory.GetCurrentDirectory()
                    + "\\OutPut\\"
                    + opFileName
                    + ".pdf";
                //创建一个文件流对象
                fout =
                    new FileStream(opFilePath, FileMode.Create);
                //创建一个文档报告对象
                iTextSharp.text.Document document =
                    new iTextSharp.text.Document();
                //re:创建一个文档报告copier对象
                iTextSharp.text.pdf.PdfCopy pdfCopier =
                    new iTextSharp.text.pdf.PdfCopy(document, fout);
                //打开文档报告对象
                document.Open();
                //创建一个pdfReader对象
                iTextSharp.text.pdf.PdfReader pdfReader =
                                    new iTextSharp.text.pdf.PdfReader(summaryPdf.ToArray());
                //re:新建一页
                document.NewPage();
                 //re:往文档加入一个pdfReader对象
                pdfCopier.AddDocument(pdfReader);
                // A null summary stream would already have made ToArray throw above and sent
                // control to the catch block, so reaching this point means page 1 is in the
                // document.
                if (ds != null)
                {
                    // PdfCopy appends each source document's pages as they are. The summary goes
                    // in first and then each data page stream in array order, so the page order in
                    // the file matches the 2/N, 3/N indexes stamped on the pages.
                    for (int i = 0; i < ds.Length; i++)
                    {
                        // ToArray returns the whole buffer whatever the stream's current position,
                        // so each reader sees the complete stamped page.
                        pdfReader =
                                 new iTextSharp.text.pdf.PdfReader(ds[i].ToArray());
                        document.NewPage();
                        pdfCopier.AddDocument(pdfReader);

                    }
                }

                //释放文档报告对象的资源
                document.Close();

                // The file name is DeviceID-SerialID followed by a new GUID in its 32-digit N
                // form, so repeated reports for one device get separate files even though
                // FileMode.Create would replace a file with the same name. The path is kept on the
                // instance so Printer can load the same file, and it is only assigned once the
                // document has been closed.
                this.outFilePath = opFilePath;
                return opFilePath;
            }
            catch (Exception e)
            {
                // The stack trace and message go to the error log, and the exception is not
                // rethrown.
                Utils.LogHelper.WriteLog(Utils.LogFile.Error, "PdfUtil GeneratePDF => " + e.StackTrace + e.Message);
                // The unfinished output file is closed and removed.
                if (fout != null) { fout.Dispose(); File.Delete(fout.Name); }
                // Null is the failure signal for callers. outFilePath is not touched on this path,
                // so it still holds the last successful report, if there was one.
                return null;
            }
        }

        /// <summary>
        /// 前处理首页的数据
        /// </summary>
        private MemoryStream GeneratePDF_Summary()
        {
            // Fills the summary form template in memory and returns the stamped bytes, or null
            // after logging if anything throws. Apart from filling fields it sets Report.Status to
            // 1 whenever an alarm row trips, and that status then picks the alarm icon and the
            // overall alarm text. Values are formatted inline: a StartDelay of 90 s shows as 1.5
            // plus the l_041 label, FirmwareVersion 123 as 1.23, TotalTime is read as
            // milliseconds, and a humidity of -1000 shows as --.
            try
            {

                //将pdfform.pdf中的内容写到stamp.pdf。    
                string m_infilename = Directory.GetCurrentDirectory()
                    + "\\Resources\\Pdf\\template_summary.pdf";
                // The template file follows the static AppServer.AppLanguage: zh-CN and ja each
                // have their own template, and any other value uses the default one. SimHei is
                // added as a substitution font only for those two languages; all others rely on
                // the fonts defined in the template fields.
                if (AppServer.AppLanguage == "zh-CN")
                    m_infilename = Directory.GetCurrentDirectory()
                                   + "\\Resources\\Pdf\\template_summary_zh_CN.pdf";
                else if (AppServer.AppLanguage == "ja")
                    m_infilename = Directory.GetCurrentDirectory()
                                   + "\\Resources\\Pdf\\template_summary_ja_JP.pdf";
                //stamp是在内存生成    
                MemoryStream stamp_File_memorystream = new MemoryStream();

                //创建序列化的文件    
                iTextSharp.text.pdf.PdfReader pdfReader = new iTextSharp.text.pdf.PdfReader(m_infilename);
                //填充器：提供将域添加到文档或更改现有PDF表单的方法，包含常见的表单操作。    
                iTextSharp.text.pdf.PdfStamper stamp = new iTextSharp.text.pdf.PdfStamper(pdfReader, stamp_File_memorystream);
                //查询器：返回域占有的区域大小及在PDF文档中的位置。提供更改域值的方法。    
                iTextSharp.text.pdf.AcroFields formFields = stamp.AcroFields;
                //设置字体
                iTextSharp.text.pdf.BaseFont bf =
                    iTextSharp.text.pdf.BaseFont.CreateFont(Directory.GetCurrentDirectory()
                    + "\\Resources\\Fonts\\simhei.ttf",
                    iTextSharp.text.pdf.BaseFont.IDENTITY_H,
                    iTextSharp.text.pdf.BaseFont.NOT_EMBEDDED);
                //查询器中添加新的字体BaseFont      
                if (AppServer.AppLanguage == "zh-CN" || AppServer.AppLanguage == "ja")
                    formFields.AddSubstitutionFont(bf);
                #region 添加图片
                // The logo is drawn on the page's over-content at the first widget of its
                // placeholder field, anchored at the lower-left corner of that widget's box.
                if (this.PdfLogo != null && File.Exists(this.PdfLogo))
                {
                    // GetFieldPositions can return several widgets for one field name, and only
                    // the first is used. The page number and rectangle come from that same entry,
                    // so the image lands on the page that holds the field.
                    int pageNo = formFields.GetFieldPositions("ImageLogo_af_image")[0].page;
                    iTextSharp.text.Rectangle rectangle =
                        formFields.GetFieldPositions("ImageLogo_af_image")[0].position;
                    float x = rectangle.Left;
                    float y = rectangle.Bottom;
                    iTextSharp.text.Image image =
                        iTextSharp.text.Image.GetInstance(this.PdfLogo);
                    iTextSharp.text.pdf.PdfContentByte over =
                        stamp.GetOverContent(pageNo);
                    // ScaleToFit keeps the image's proportions, so the image may end up narrower
                    // or shorter than the box. Because it is anchored at the bottom-left, any
                    // spare space is left on the right or at the top.
                    image.ScaleToFit(rectangle.Width, rectangle.Height);
                    image.SetAbsolutePosition(x, y);
                    over.AddImage(image);
                }
                // The chart is placed the same way as the logo, into the ImageChart placeholder.
                // Without a chart file the placeholder is left as the template draws it.
                if (this.PdfChart != null && File.Exists(this.PdfChart))
                {
                    int pageNo = formFields.GetFieldPositions("ImageChart_af_image")[0].page;
                    iTextSharp.text.Rectangle rectangle =
                        formFields.GetFieldPositions("ImageChart_af_image")[0].position;
                    float x = rectangle.Left;
                    float y = rectangle.Bottom;
                    iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(this.PdfChart);
                    iTextSharp.text.pdf.PdfContentByte over = stamp.GetOverContent(pageNo);
                    image.ScaleToFit(rectangle.Width, rectangle.Height);
                    image.SetAbsolutePosition(x, y);
                    over.AddImage(image);
                }
                #endregion
                //输入需要的数据
                formFields.SetField("txtDeviceID", this._Report.DeviceID);
                //App Version
                formFields.SetField("txtAppVersion", "App(Windows):v" + AppServer.GetAppVersion());
                //Report Time
                formFields.SetField("txtCreateTime",
                    _AppServer.GetDateTime(this._Report.CreateTime));
                //Note
                formFields.SetField("txtNote",
                    string.Format(Properties.Resources.l_223,
                    DateTime.Now.ToString("%z"), _AppServer.GetDateTimeFormat().ToUpper()));
                //Device Type
                formFields.SetField("txtDeviceType",
                    _AppServer.GetDeviceType(this._Report.DType));
                //Device Id
                formFields.SetField("txtDeviceID2", this._Report.DeviceID);
                //Start Delay
                formFields.SetField("txtStartDelay",
                    TimeSpan.FromSeconds(this._Report.StartDelay).TotalMinutes.ToString()
                    + " " + Properties.Resources.l_041);
                //Description
                formFields.SetField("txtDescription",
                    this._Report.Description);
                //Firmware Version
                formFields.SetField("txtFirmwareVersion",
                    this._Report.FirmwareVersion
                    .ToString().Substring(0, 1) + "."
                    + this._Report.FirmwareVersion
                    .ToString().Substring(1));
                //Log Interval
                formFields.SetField("txtLogInterval",
                    TimeSpan.FromSeconds(this._Report.LogInterval)
                    .TotalSeconds.ToString() + " " + Properties.Resources.l_042);
                //First Point...
                formFields.SetField("txtFirstPoint",
                    _AppServer.GetDateTime(
                    this._Report.BeginTime));
                //Stop time...
                formFields.SetField("txtStopTime",
                    _AppServer.GetDateTime(
                    this._Report.EndTime));
                //Number of Points
                formFields.SetField("txtNumberOfPoints",
                    this._Report.DataCount.ToString());
                //Time of journey(Full Dates)
                formFields.SetField("txtTripLength",
                    (_AppServer.GetTimeSpan(TimeSpan.FromMilliseconds(this._Report.TotalTime))));
                //Stop Mode
                String stopModeString = Properties.Resources.l_153;
                // StopMode codes 1, 2, 4, 5 and 10 each select their own resource string. Any
                // other code, including 0 and 3, keeps the default l_153.
                if (this._Report.StopMode == 1)
                {
                    stopModeString = Properties.Resources.l_154;
                }
                else if (this._Report.StopMode == 2)
                {
                    stopModeString = Properties.Resources.l_155;
                }
                else if (this._Report.StopMode == 4)
                {
                    stopModeString = Properties.Resources.l_156;
                }
                else if (this._Report.StopMode == 5)
                {
                    stopModeString = Properties.Resources.l_305;
                }
                else if (this._Report.StopMode == 10)
                {
                    stopModeString = Properties.Resources.l_306;
                }
                // The max, min and average lines below each join the report-formatted temperature
                // with a humidity percentage, where -1000 stands for no humidity and prints as --.
                // The MKT line carries temperature only.
                formFields.SetField("txtStopMode", stopModeString);
                //Maximum Temp. 
                formFields.SetField("txtMax", this._Report.GetStringTemperature(this._Report.T_Max)
                    + "(Temp)/" + (this._Report.H_Max == -1000 ? "--" : this._Report.H_Max.ToString())
                    + "%RH(Humidity)");
                //Minimum Temp.
                formFields.SetField("txtMin", this._Report.GetStringTemperature(this._Report.T_Min)
                    + "(Temp)/" + (this._Report.H_Min == -1000 ? "--" : this._Report.H_Min.ToString())
                    + "%RH(Humidity)");
                //Average Temp.
                formFields.SetField("txtAverage", this._Report.GetStringTemperature(this._Report.T_Average)
                    + "(Temp)/" + (this._Report.H_Average == -1000 ? "--" : this._Report.H_Average.ToString())
                    + "%RH(Humidity)");
                //MKT Temp.
                formFields.SetField("txtMKT"
                    , this._Report.GetStringTemperature(this._Report.MKT));
                //Start Mode
                String startModeString = Properties.Resources.l_151;
                // StartMode 1 and 2 have their own labels, and every other value falls back to
                // l_151.
                if (this._Report.StartMode == 1)
                {
                    startModeString = Properties.Resources.l_152;
                }
                else if (this._Report.StartMode == 2)
                {
                    startModeString = Properties.Resources.l_304;
                }
                formFields.SetField("txtStartMode", startModeString);
                //获取mark点列表
                List<TerminalData> markList = this._Report.GetMarkList();
                // Up to six marked readings fill txtMark1 to txtMark6 in list order, each as
                // index, time, temperature and humidity. Marks after the sixth are not shown, and
                // when there are none only txtMark1 is set, to N/A.
                if (markList != null && markList.Count > 0)
                {
                    formFields.SetField("txtMark1", "1." + _AppServer.GetDateTime(markList[0].CreateTime) + " " +
                                                                            this._Report.GetStringTemperature(markList[0].Temperature) + " " +
                                                                            (markList[0].Humidity == -1000 ? "--" : markList[0].Humidity.ToString()) +
                                                                            "%RH");
                    // Each further field is filled only when the list is long enough, so with
                    // three marks txtMark4 to txtMark6 keep whatever the template holds.
                    if (markList.Count > 1)
                    {
                        formFields.SetField("txtMark2", "2." + _AppServer.GetDateTime(markList[1].CreateTime) + " " +
                                                                            this._Report.GetStringTemperature(markList[1].Temperature) + " " +
                                                                            (markList[1].Humidity == -1000 ? "--" : markList[1].Humidity.ToString()) +
                                                                            "%RH");
                    }
                    if (markList.Count > 2)
                    {
                        formFields.SetField("txtMark3", "3." + _AppServer.GetDateTime(markList[2].CreateTime) + " " +
                                                                            this._Report.GetStringTemperature(markList[2].Temperature) + " " +
                                                                            (markList[2].Humidity == -1000 ? "--" : markList[2].Humidity.ToString()) +
                                                                            "%RH");
                    }
                    if (markList.Count > 3)
                    {
                        formFields.SetField("txtMark4", "4." + _AppServer.GetDateTime(markList[3].CreateTime) + " " +
                                                                            this._Report.GetStringTemperature(markList[3].Temperature) + " " +
                                                                            (markList[3].Humidity == -1000 ? "--" : markList[3].Humidity.ToString()) +
                                                                            "%RH");
                    }
                    if (markList.Count > 4)
                    {
                        formFields.SetField("txtMark5", "5." + _AppServer.GetDateTime(markList[4].CreateTime) + " " +
                                                                            this._Report.GetStringTemperature(markList[4].Temperature) + " " +
                                                                            (markList[4].Humidity == -1000 ? "--" : markList[4].Humidity.ToString()) +
                                                                            "%RH");
                    }
                    if (markList.Count > 5)
                    {
                        formFields.SetField("txtMark6", "6." + _AppServer.GetDateTime(markList[5].CreateTime) + " " +
                                                                            this._Report.GetStringTemperature(markList[5].Temperature) + " " +
                                                                            (markList[5].Humidity == -1000 ? "--" : markList[5].Humidity.ToString()) +
                                                                            "%RH");
                    }
                }
                else
                {
                    formFields.SetField("txtMark1", "N/A");
                }
                //Alarm section record
                // Each device type maps its limits to different alarm rows: here HT/LT/HH/LH fill
                // rows 1 to 4, TempU04 uses rows 2 and 3 for temperature only, and other devices
                // put HH in row 1 as H2.
                if (this._Report.DType == DeviceType.TempU03)
                {
                    // TempU03 rows ignore both the delay and the alarm type. Every reading past
                    // the limit counts, and a single such reading is enough to mark the report as
                    // alarmed. The delay is still shown in its cell, followed by "--".
                    if (this._Report.HT != -1000)
                    {
                        formFields.SetField("txtAlarmCondition1",
                            this._Report.GetStringTemperature(this._Report.HT)
                            + " " + Properties.Resources.l_224);
                        formFields.SetField("txtAlarmDelay1",
                            _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.HT_DelayTime)) +
                             "  --");
                        //时间点初始化为0
                        formFields.SetField("txtAlarmFirstPointTime1", "00/00/00 00:00:00");
                        // overLimitCount counts readings, not separate runs. The reading that
                        // moves it off 0 replaces the zero placeholder time with its own
                        // timestamp, so the first-point field shows the earliest offending
                        // reading.
                        int overLimitCount = 0;
                        for (int i = 0; i < this._Report.DataCount; i++)
                        {
                            TerminalData td = this._Report.Datas[i];
                            // A temperature of -1000 marks a reading without a value, and such
                            // readings are skipped so they can never count as being above or below
                            // a limit.
                            if (td.Temperature != -1000)
                            {
                                if (td.Temperature > this._Report.HT)
                                {
                                    if (overLimitCount == 0)
                                        formFields.SetField("txtAlarmFirstPointTime1", _AppServer.GetDateTime(td.CreateTime));
                                    ++overLimitCount;
                                }
                            }
                        }
                        // The count becomes a duration of LogInterval * (count - 1) seconds. For
                        // example, 5 readings over the limit at a 60 s interval give 240 s, one
                        // reading gives 0 s, and no readings also give 0 s through the second
                        // branch.
                        formFields.SetField("txtAlarmTimeOfViolations1",
                            overLimitCount > 0 ? _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.LogInterval * (overLimitCount - 1)))
                            : _AppServer.GetTimeSpan(TimeSpan.FromSeconds(0)));
                        formFields.SetField("txtAlarmNoOfViolations1", overLimitCount.ToString());
                        // On a violation the alarm text goes to the field with the doubled digit
                        // (txtAlarmStatus11) and Report.Status becomes 1; otherwise OK goes to
                        // txtAlarmStatus1. Status is never set back to 0 in this method, so a
                        // report that arrives with Status 1 stays alarmed.
                        if (overLimitCount > 0)
                        {
                            this._Report.Status = 1;
                            formFields.SetField("txtAlarmStatus11", Properties.Resources.l_226);
                        }
                        else
                            formFields.SetField("txtAlarmStatus1", "OK");
                    }
                    else
                        formFields.SetField("txtAlarmCondition1", "N/A");
                    // Row 2 repeats the same counting for readings below LT, with LT_DelayTime
                    // shown only as text.
                    if (this._Report.LT != -1000)
                    {
                        formFields.SetField("txtAlarmCondition2",
                            this._Report.GetStringTemperature(this._Report.LT)
                            + " " + Properties.Resources.l_225);
                        formFields.SetField("txtAlarmDelay2",
                             _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.LT_DelayTime)) +
                             "  --");
                        //时间点初始化为0
                        formFields.SetField("txtAlarmFirstPointTime2", "00/00/00 00:00:00");
                        int overLimitCount = 0;
                        for (int i = 0; i < this._Report.DataCount; i++)
                        {
                            TerminalData td = this._Report.Datas[i];
                            if (td.Temperature != -1000)
                            {
                                if (td.Temperature < this._Report.LT)
                                {
                                    if (overLimitCount == 0)
                                        formFields.SetField("txtAlarmFirstPointTime2", _AppServer.GetDateTime(td.CreateTime));
                                    ++overLimitCount;
                                }
                            }
                        }
                        formFields.SetField("txtAlarmTimeOfViolations2",
                            overLimitCount > 0 ? _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.LogInterval * (overLimitCount - 1)))
                            : _AppServer.GetTimeSpan(TimeSpan.FromSeconds(0)));
                        formFields.SetField("txtAlarmNoOfViolations2", overLimitCount.ToString());
                        if (overLimitCount > 0)
                        {
                            this._Report.Status = 1;
                            formFields.SetField("txtAlarmStatus22", Properties.Resources.l_226);
                        }
                        else
                            formFields.SetField("txtAlarmStatus2", "OK");
                    }
                    else
                        formFields.SetField("txtAlarmCondition2", "N/A");
                    // On TempU03, rows 3 and 4 test humidity rather than temperature. HH is shown
                    // as a plain percentage and compared with td.Humidity, and readings whose
                    // humidity is -1000 are skipped.
                    if (this._Report.HH != -1000)
                    {
                        formFields.SetField("txtAlarmCondition3",
                            this._Report.HH.ToString() + "% " + Properties.Resources.l_224);
                        formFields.SetField("txtAlarmDelay3",
                            _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.HH_DelayTime)) +
                             "  --");
                        //时间点初始化为0
                        formFields.SetField("txtAlarmFirstPointTime3", "00/00/00 00:00:00");
                        int overLimitCount = 0;
                        for (int i = 0; i < this._Report.DataCount; i++)
                        {
                            TerminalData td = this._Report.Datas[i];
                            // The -1000 humidity check matches the temperature rows: readings
                            // without a humidity value never count toward the HH total.
                            if (td.Humidity != -1000)
                            {
                                if (td.Humidity > this._Report.HH)
                                {
                                    if (overLimitCount == 0)
                                        formFields.SetField("txtAlarmFirstPointTime3", _AppServer.GetDateTime(td.CreateTime));
                                    ++overLimitCount;
                                }
                            }
                        }
                        formFields.SetField("txtAlarmTimeOfViolations3",
                            overLimitCount > 0 ? _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.LogInterval * (overLimitCount - 1)))
                            : _AppServer.GetTimeSpan(TimeSpan.FromSeconds(0)));
                        formFields.SetField("txtAlarmNoOfViolations3", overLimitCount.ToString());
                        if (overLimitCount > 0)
                        {
                            this._Report.Status = 1;
                            formFields.SetField("txtAlarmStatus33", Properties.Resources.l_226);
                        }
                        else
                            formFields.SetField("txtAlarmStatus3", "OK");
                    }
                    else
                        formFields.SetField("txtAlarmCondition3", "N/A");
                    // Row 4 mirrors row 3, counting readings whose humidity is below LH.
                    if (this._Report.LH != -1000)
                    {
                        formFields.SetField("txtAlarmCondition4",
                            this._Report.LH.ToString() + "% " + Properties.Resources.l_225);
                        formFields.SetField("txtAlarmDelay4",
                            _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.LH_DelayTime)) +
                             "  --");
                        //时间点初始化为0
                        formFields.SetField("txtAlarmFirstPointTime4", "00/00/00 00:00:00");
                        int overLimitCount = 0;
                        for (int i = 0; i < this._Report.DataCount; i++)
                        {
                            TerminalData td = this._Report.Datas[i];
                            if (td.Humidity != -1000)
                            {
                                if (td.Humidity < this._Report.LH)
                                {
                                    if (overLimitCount == 0)
                                        formFields.SetField("txtAlarmFirstPointTime4", _AppServer.GetDateTime(td.CreateTime));
                                    ++overLimitCount;
                                }
                            }
                        }
                        formFields.SetField("txtAlarmTimeOfViolations4",
                            overLimitCount > 0 ? _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.LogInterval * (overLimitCount - 1)))
                            : _AppServer.GetTimeSpan(TimeSpan.FromSeconds(0)));
                        formFields.SetField("txtAlarmNoOfViolations4", overLimitCount.ToString());
                        if (overLimitCount > 0)
                        {
                            this._Report.Status = 1;
                            formFields.SetField("txtAlarmStatus44", Properties.Resources.l_226);
                        }
                        else
                            formFields.SetField("txtAlarmStatus4", "OK");
                    }
                    else
                        formFields.SetField("txtAlarmCondition4", "N/A");
                }
                else if (this._Report.DType == DeviceType.TempU04)
                {
                    // TempU04 uses the same any-reading counting as TempU03, but only for
                    // temperature; rows 1 and 4 are not filled in this branch. The H1 and L1
                    // prefixes are also used on the N/A text when a limit is unset.
                    if (this._Report.HT != -1000)
                    {
                        formFields.SetField("txtAlarmCondition2",
                            "H1:" + this._Report.GetStringTemperature(this._Report.HT)
                            + " " + Properties.Resources.l_224);
                        formFields.SetField("txtAlarmDelay2",
                            _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.HT_DelayTime)) +
                             "  --");
                        //时间点初始化为0
                        formFields.SetField("txtAlarmFirstPointTime2", "00/00/00 00:00:00");
                        int overLimitCount = 0;
                        for (int i = 0; i < this._Report.DataCount; i++)
                        {
                            TerminalData td = this._Report.Datas[i];
                            if (td.Temperature != -1000)
                            {
                                if (td.Temperature > this._Report.HT)
                                {
                                    if (overLimitCount == 0)
                                        formFields.SetField("txtAlarmFirstPointTime2", _AppServer.GetDateTime(td.CreateTime));
                                    ++overLimitCount;
                                }
                            }
                        }
                        formFields.SetField("txtAlarmTimeOfViolations2",
                            overLimitCount > 0 ? _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.LogInterval * (overLimitCount - 1)))
                            : _AppServer.GetTimeSpan(TimeSpan.FromSeconds(0)));
                        formFields.SetField("txtAlarmNoOfViolations2", overLimitCount.ToString());
                        if (overLimitCount > 0)
                        {
                            this._Report.Status = 1;
                            formFields.SetField("txtAlarmStatus22", Properties.Resources.l_226);
                        }
                        else
                            formFields.SetField("txtAlarmStatus2", "OK");
                    }
                    else
                        formFields.SetField("txtAlarmCondition2", "H1:N/A");
                    // L1 is the below-limit counterpart of H1, comparing each temperature with LT.
                    if (this._Report.LT != -1000)
                    {
                        formFields.SetField("txtAlarmCondition3",
                            "L1:" + this._Report.GetStringTemperature(this._Report.LT)
                            + " " + Properties.Resources.l_225);
                        formFields.SetField("txtAlarmDelay3",
                            _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.LT_DelayTime)) +
                             "  --");
                        //时间点初始化为0
                        formFields.SetField("txtAlarmFirstPointTime3", "00/00/00 00:00:00");
                        int overLimitCount = 0;
                        for (int i = 0; i < this._Report.DataCount; i++)
                        {
                            TerminalData td = this._Report.Datas[i];
                            if (td.Temperature != -1000)
                            {
                                if (td.Temperature < this._Report.LT)
                                {
                                    if (overLimitCount == 0)
                                        formFields.SetField("txtAlarmFirstPointTime3", _AppServer.GetDateTime(td.CreateTime));
                                    ++overLimitCount;
                                }
                            }
                        }
                        formFields.SetField("txtAlarmTimeOfViolations3",
                            overLimitCount > 0 ? _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.LogInterval * (overLimitCount - 1)))
                            : _AppServer.GetTimeSpan(TimeSpan.FromSeconds(0)));
                        formFields.SetField("txtAlarmNoOfViolations3", overLimitCount.ToString());
                        if (overLimitCount > 0)
                        {
                            this._Report.Status = 1;
                            formFields.SetField("txtAlarmStatus33", Properties.Resources.l_226);
                        }
                        else
                            formFields.SetField("txtAlarmStatus3", "OK");
                    }
                    else
                        formFields.SetField("txtAlarmCondition3", "L1:N/A");
                }
                else
                {
                    // Every other device type applies its delay. A row alarms only once the
                    // out-of-limit time reaches the configured delay, counted either over one
                    // continuous run or over all readings, as chosen by the row's AlarmType.
                    if (this._Report.HT != -1000)
                    {
                        formFields.SetField("txtAlarmCondition2",
                            "H1:" + this._Report.GetStringTemperature(this._Report.HT)
                            + " " + Properties.Resources.l_224);
                        // The delay cell names the counting rule used below: AlarmType 1 adds
                        // l_286, and any other value adds l_285.
                        formFields.SetField("txtAlarmDelay2",
                            _AppServer.GetTimeSpan(
                                TimeSpan.FromSeconds(this._Report.HT_DelayTime)) + " " +
                                (this._Report.HT_AlarmType == 1 ? Properties.Resources.l_286
                                : Properties.Resources.l_285));
                        //时间点初始化为0
                        formFields.SetField("txtAlarmFirstPointTime2", "00/00/00 00:00:00");
                        // tdList holds the readings of the current out-of-limit run. Any in-limit
                        // reading clears it, while readings of -1000 neither extend nor break the
                        // run.
                        List<TerminalData> tdList = new List<TerminalData>();
                        int overLimitCount = 0;
                        int excursionCount = 0;
                        // Once set, the first-point time stays fixed at the reading where the
                        // delay was first met; later readings only add to overLimitCount and excursionCount.
                        bool alarmTriggered = false;
                        for (int i = 0; i < this._Report.DataCount; i++)
                        {

                            TerminalData td = this._Report.Datas[i];
                            if (td.Temperature != -1000)
                            {
                                if (td.Temperature > this._Report.HT)
                                {
                                    overLimitCount++;
                                    // A run starts when the list is empty, so excursionCount counts separate
                                    // out-of-limit runs, not readings. That run count is what
                                    // fills the number of violations for these devices.
                                    if (tdList.Count == 0)
                                        excursionCount++;
                                    tdList.Add(td);
                                    // After the alarm has fired, the delay test is skipped, but
                                    // later readings still add to the counts and runs.
                                    if (!alarmTriggered)
                                    {
                                        //计算报警连续算法
                                        if (this._Report.HT_AlarmType == 0)
                                        {
                                            // AlarmType 0 needs one continuous run: the run length
                                            // times LogInterval must reach HT_DelayTime. For
                                            // example, with a 60 s interval and a 300 s delay,
                                            // five consecutive readings above HT fire the alarm,
                                            // but four, then a normal reading, then four more
                                            // never do.
                                            if (tdList.Count * this._Report.LogInterval >= this._Report.HT_DelayTime)
                                            {
                                                alarmTriggered = true;
                                                formFields.SetField("txtAlarmFirstPointTime2", _AppServer.GetDateTime(td.CreateTime));
                                            }
                                        }
                                        else
                                        {
                                            // Any other AlarmType adds up all readings above HT so
                                            // far, whether or not they are in one run. With the
                                            // same 60 s and 300 s, four readings, a break and one
                                            // more fire the alarm on that fifth reading. A delay
                                            // of 0 fires on the first reading above HT under
                                            // either rule.
                                            if (overLimitCount * this._Report.LogInterval >= this._Report.HT_DelayTime)
                                            {
                                                alarmTriggered = true;
                                                formFields.SetField("txtAlarmFirstPointTime2", _AppServer.GetDateTime(td.CreateTime));
                                            }
                                        }
                                    }

                                }
                                else
                                    tdList.Clear();
                            }
                        }
                        // The time of violations is still derived from every reading above the
                        // limit, LogInterval * (overLimitCount - 1), not from the length of any
                        // single run.
                        formFields.SetField("txtAlarmTimeOfViolations2",
                            overLimitCount > 0 ? _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.LogInterval * (overLimitCount - 1)))
                            : _AppServer.GetTimeSpan(TimeSpan.FromSeconds(0)));
                        formFields.SetField("txtAlarmNoOfViolations2", excursionCount.ToString());
                        // Unlike the TempU03 and TempU04 rows, Status is raised here only when the
                        // delay rule fired. Readings above HT that never meet the delay are still
                        // counted and timed, but the row shows OK.
                        if (alarmTriggered)
                        {
                            this._Report.Status = 1;
                            formFields.SetField("txtAlarmStatus22", Properties.Resources.l_226);
                        }
                        else
                            formFields.SetField("txtAlarmStatus2", "OK");
                    }
                    else
                        formFields.SetField("txtAlarmCondition2", "H1:N/A");
                    // L1 applies the same run and delay logic to readings below LT, using
                    // LT_AlarmType and LT_DelayTime.
                    if (this._Report.LT != -1000)
                    {
                        formFields.SetField("txtAlarmCondition3",
                            "L1:" + this._Report.GetStringTemperature(this._Report.LT)
                            + " " + Properties.Resources.l_225);
                        formFields.SetField("txtAlarmDelay3",
                            _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.LT_DelayTime)) +
                             " " + (this._Report.LT_AlarmType == 1 ? Properties.Resources.l_286
                             : Properties.Resources.l_285));
                        //时间点初始化为0
                        formFields.SetField("txtAlarmFirstPointTime3", "00/00/00 00:00:00");
                        // Each row has its own run list and counters, so runs above one limit
                        // never mix with runs below another.
                        List<TerminalData> tdList = new List<TerminalData>();
                        int overLimitCount = 0;
                        int excursionCount = 0;
                        bool alarmTriggered = false;
                        for (int i = 0; i < this._Report.DataCount; i++)
                        {
                            TerminalData td = this._Report.Datas[i];
                            if (td.Temperature != -1000)
                            {
                                if (td.Temperature < this._Report.LT)
                                {
                                    overLimitCount++;
                                    if (tdList.Count == 0)
                                        excursionCount++;
                                    tdList.Add(td);
                                    if (!alarmTriggered)
                                    {
                                        //计算报警连续算法
                                        if (this._Report.LT_AlarmType == 0)
                                        {
                                            if (tdList.Count * this._Report.LogInterval >= this._Report.LT_DelayTime)
                                            {
                                                alarmTriggered = true;
                                                formFields.SetField("txtAlarmFirstPointTime3", _AppServer.GetDateTime(td.CreateTime));
                                            }
                                        }
                                        else
                                        {
                                            if (overLimitCount * this._Report.LogInterval >= this._Report.LT_DelayTime)
                                            {
                                                alarmTriggered = true;
                                                formFields.SetField("txtAlarmFirstPointTime3", _AppServer.GetDateTime(td.CreateTime));
                                            }
                                        }
                                    }
                                }
                                else
                                    tdList.Clear();
                            }
                        }
                        formFields.SetField("txtAlarmTimeOfViolations3",
                            overLimitCount > 0 ? _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.LogInterval * (overLimitCount - 1)))
                            : _AppServer.GetTimeSpan(TimeSpan.FromSeconds(0)));
                        formFields.SetField("txtAlarmNoOfViolations3", excursionCount.ToString());
                        if (alarmTriggered)
                        {
                            this._Report.Status = 1;
                            formFields.SetField("txtAlarmStatus33", Properties.Resources.l_226);
                        }
                        else
                            formFields.SetField("txtAlarmStatus3", "OK");
                    }
                    else
                        formFields.SetField("txtAlarmCondition3", "L1:N/A");
                    // For these devices HH and LH act as a second pair of temperature limits. H2
                    // is formatted with GetStringTemperature, written to row 1, and compared with
                    // td.Temperature rather than humidity.
                    if (this._Report.HH != -1000)
                    {
                        formFields.SetField("txtAlarmCondition1",
                            "H2:" + this._Report.GetStringTemperature(this._Report.HH)
                            + " " + Properties.Resources.l_224);
                        formFields.SetField("txtAlarmDelay1",
                            _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.HH_DelayTime)) + " " +
                             (this._Report.HH_AlarmType == 1 ? Properties.Resources.l_286
                             : Properties.Resources.l_285));
                        //时间点初始化为0
                        formFields.SetField("txtAlarmFirstPointTime1", "00/00/00 00:00:00");
                        List<TerminalData> tdList = new List<TerminalData>();
                        int overLimitCount = 0;
                        int excursionCount = 0;
                        bool alarmTriggered = false;
                        for (int i = 0; i < this._Report.DataCount; i++)
                        {
                            TerminalData td = this._Report.Datas[i];
                            if (td.Temperature != -1000)
                            {
                                // H2 follows the H1 algorithm exactly, with HH_AlarmType and
                                // HH_DelayTime in place of the HT settings.
                                if (td.Temperature > this._Report.HH)
                                {
                                    overLimitCount++;
                                    if (tdList.Count == 0)
                                        excursionCount++;
                                    tdList.Add(td);
                                    if (!alarmTriggered)
                                    {
                                        //计算报警连续算法
                                        if (this._Report.HH_AlarmType == 0)
                                        {
                                            if (tdList.Count * this._Report.LogInterval >= this._Report.HH_DelayTime)
                                            {
                                                alarmTriggered = true;
                                                formFields.SetField("txtAlarmFirstPointTime1", _AppServer.GetDateTime(td.CreateTime));
                                            }
                                        }
                                        else
                                        {
                                            if (overLimitCount * this._Report.LogInterval >= this._Report.HH_DelayTime)
                                            {
                                                alarmTriggered = true;
                                                formFields.SetField("txtAlarmFirstPointTime1", _AppServer.GetDateTime(td.CreateTime));
                                            }
                                        }
                                    }
                                }
                                else
                                    tdList.Clear();
                            }
                        }
                        formFields.SetField("txtAlarmTimeOfViolations1",
                            overLimitCount > 0 ? _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.LogInterval * (overLimitCount - 1)))
                            : _AppServer.GetTimeSpan(TimeSpan.FromSeconds(0)));
                        formFields.SetField("txtAlarmNoOfViolations1", excursionCount.ToString());
                        if (alarmTriggered)
                        {
                            this._Report.Status = 1;
                            formFields.SetField("txtAlarmStatus11", Properties.Resources.l_226);
                        }
                        else
                            formFields.SetField("txtAlarmStatus1", "OK");
                    }
                    else
                        formFields.SetField("txtAlarmCondition1", "H2:N/A");
                    // L2 goes to row 4 and, like H2, compares temperatures, here against LH, with
                    // its own alarm type and delay.
                    if (this._Report.LH != -1000)
                    {
                        formFields.SetField("txtAlarmCondition4",
                            "L2:" + this._Report.GetStringTemperature(this._Report.LH)
                            + " " + Properties.Resources.l_225);
                        formFields.SetField("txtAlarmDelay4",
                             _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.LH_DelayTime)) + " " +
                             (this._Report.LH_AlarmType == 1 ? Properties.Resources.l_286
                             : Properties.Resources.l_285));
                        //时间点初始化为0
                        formFields.SetField("txtAlarmFirstPointTime4", "00/00/00 00:00:00");
                        List<TerminalData> tdList = new List<TerminalData>();
                        int overLimitCount = 0;
                        int excursionCount = 0;
                        bool alarmTriggered = false;
                        for (int i = 0; i < this._Report.DataCount; i++)
                        {
                            TerminalData td = this._Report.Datas[i];
                            if (td.Temperature != -1000)
                            {
                                // A reading below LH starts or extends the L2 run, and any other
                                // reading with a value clears it.
                                if (td.Temperature < this._Report.LH)
                                {
                                    overLimitCount++;
                                    if (tdList.Count == 0)
                                        excursionCount++;
                                    tdList.Add(td);
                                    if (!alarmTriggered)
                                    {
                                        //计算报警连续算法
                                        if (this._Report.LH_AlarmType == 0)
                                        {
                                            if (tdList.Count * this._Report.LogInterval >= this._Report.LH_DelayTime)
                                            {
                                                alarmTriggered = true;
                                                formFields.SetField("txtAlarmFirstPointTime4", _AppServer.GetDateTime(td.CreateTime));
                                            }
                                        }
                                        else
                                        {
                                            if (overLimitCount * this._Report.LogInterval >= this._Report.LH_DelayTime)
                                            {
                                                alarmTriggered = true;
                                                formFields.SetField("txtAlarmFirstPointTime4", _AppServer.GetDateTime(td.CreateTime));
                                            }
                                        }
                                    }
                                }
                                else
                                    tdList.Clear();
                            }
                        }
                        formFields.SetField("txtAlarmTimeOfViolations4",
                            overLimitCount > 0 ? _AppServer.GetTimeSpan(TimeSpan.FromSeconds(this._Report.LogInterval * (overLimitCount - 1)))
                            : _AppServer.GetTimeSpan(TimeSpan.FromSeconds(0)));
                        formFields.SetField("txtAlarmNoOfViolations4", excursionCount.ToString());
                        if (alarmTriggered)
                        {
                            this._Report.Status = 1;
                            formFields.SetField("txtAlarmStatus44", Properties.Resources.l_226);
                        }
                        else
                            formFields.SetField("txtAlarmStatus4", "OK");
                    }
                    else
                        formFields.SetField("txtAlarmCondition4", "L2:N/A");
                }
                #region 添加图片
                // The status icon depends on Report.Status after all rows have been evaluated:
                // v.png normally, and x.png when any row set Status to 1 here or it was already 1
                // on entry.
                String alarmImagePath =
                            Directory.GetCurrentDirectory()
                          + "\\Resources\\v.png";
                if (this._Report.Status == 1)
                    alarmImagePath =
                            Directory.GetCurrentDirectory()
                            + "\\Resources\\x.png";
                // The icon is drawn only if the file exists, in the same way and at the same
                // anchor point as the logo.
                if (alarmImagePath != null && File.Exists(alarmImagePath))
                {
                    int pageNo =
                        formFields.GetFieldPositions("ImageAlarm_af_image")[0].page;
                    iTextSharp.text.Rectangle rectangle =
                        formFields.GetFieldPositions("ImageAlarm_af_image")[0].position;
                    float x = rectangle.Left;
                    float y = rectangle.Bottom;
                    iTextSharp.text.Image image =
                        iTextSharp.text.Image.GetInstance(alarmImagePath);
                    iTextSharp.text.pdf.PdfContentByte over =
                        stamp.GetOverContent(pageNo);
                    image.ScaleToFit(rectangle.Width, rectangle.Height);
                    image.SetAbsolutePosition(x, y);
                    over.AddImage(image);
                }
                #endregion
                // The overall alarm text uses the same Status test as the icon, so the two always
                // agree.
                formFields.SetField("txtAlarm",
                    this._Report.Status == 1 ? Properties.Resources.l_226 :
                    Properties.Resources.l_179);
                formFields.SetField("txtWebUrl",
                    _AppServer.AppSetting.WebUrl);

                //设置页码
                if (this._Setting.IsShowDataList)
                    formFields.SetField("txtPageIndex", "1/" + Pdf_PageCount);
                else
                    formFields.SetField("txtPageIndex", "1/1");
                //false为可编辑，true为只读    
                stamp.FormFlattening = true;
                //关闭stamp流    
                stamp.Close();
                // The stamped bytes are complete once stamp.Close has run. GeneratePDF copies them
                // into the final document ahead of any data pages.
                return stamp_File_memorystream;
            }
            catch (Exception e)
            {
                Utils.LogHelper.WriteLog(Utils.LogFile.Error, "PdfUtil GeneratePDF_Summary => " + e.StackTrace + e.Message);
                // A null here makes GeneratePDF fail as soon as it reads the summary bytes, so no
                // report file is produced without its first page.
                return null;
            }
        }
        /// <summary>
        /// 生成数据页
        /// </summary>
        private MemoryStream[] GeneratePDF_Data()
        {
            try
            {
                // Page numbers start at 2 because page 1 is always the summary, so pageIndex - 2
                // is the index into TerminalDatas for the page being built.
                int pageIndex = 2;
                // One stream per data page. With Pdf_PageCount 1 the array is empty and the loop
                // is skipped, which returns an empty, non-null array and adds no pages.
                MemoryStream[] memorystreams = new MemoryStream[this.Pdf_PageCount - 1];
                for (int j = 0; j < memorystreams.Length; j++)
                {
                    //将pdfform.pdf中的内容写到stamp.pdf。    
                    string infilename = Directory.GetCurrentDirectory()
                        + "\\Resources\\Pdf\\template_data.pdf";
                    // The template is chosen for each page by the same language rule as the
                    // summary, and each page gets a fresh reader and stamper over its own stream.
                    if (AppServer.AppLanguage == "zh-CN")
                        infilename = Directory.GetCurrentDirectory()
                                       + "\\Resources\\Pdf\\template_data_zh_CN.pdf";
                    else if (AppServer.AppLanguage == "ja")
                        infilename = Directory.GetCurrentDirectory()
                                       + "\\Resources\\Pdf\\template_data_ja_JP.pdf";

                    //stamp是在内存生成    
                    memorystreams[j] = new MemoryStream();
                    //创建序列化的文件    
                    iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(infilename);


                    //填充器：提供将域添加到文档或更改现有PDF表单的方法，包含常见的表单操作。    
                    iTextSharp.text.pdf.PdfStamper stamp = new iTextSharp.text.pdf.PdfStamper(reader, memorystreams[j]);
                    //查询器：返回域占有的区域大小及在PDF文档中的位置。提供更改域值的方法。    
                    iTextSharp.text.pdf.AcroFields formFields = stamp.AcroFields;

                    //设置字体
                    iTextSharp.text.pdf.BaseFont bf =
                             iTextSharp.text.pdf.BaseFont.CreateFont(Directory.GetCurrentDirectory()
                             + "\\Resources\\Fonts\\simhei.ttf",
                             iTextSharp.text.pdf.BaseFont.IDENTITY_H,
                             iTextSharp.text.pdf.BaseFont.NOT_EMBEDDED);

                    //查询器中添加新的字体BaseFont，支持多语言
                    if (AppServer.AppLanguage == "zh-CN" || AppServer.AppLanguage == "ja")
                        formFields.AddSubstitutionFont(bf);
                    #region 添加图片
                    // The logo is stamped onto every data page at the first widget of the
                    // template's logo field, scaled and anchored as on the summary.
                    if (this.PdfLogo != null)
                    {
                        int pageNo = formFields.GetFieldPositions("ImageLogo_af_image")[0].page;
                        iTextSharp.text.Rectangle rectangle =
                            formFields.GetFieldPositions("ImageLogo_af_image")[0].position;
                        float x = rectangle.Left;
                        float y = rectangle.Bottom;
                        iTextSharp.text.Image image =
                            iTextSharp.text.Image.GetInstance(this.PdfLogo);
                        iTextSharp.text.pdf.PdfContentByte over =
                            stamp.GetOverContent(pageNo);
                        image.ScaleToFit(rectangle.Width, rectangle.Height);
                        image.SetAbsolutePosition(x, y);
                        over.AddImage(image);
                    }
                    #endregion
                    //输入需要的数据
                    formFields.SetField("txtWebUrl2",
                        _AppServer.AppSetting.WebUrl);
                    //设置页码
                    formFields.SetField("txtPageIndex2", pageIndex + "/" + Pdf_PageCount);
                    //设置单位
                    formFields.SetField("txtT1", "  " + this.TemperatureUnit + "   %RH");
                    // Each of the five column fields gets the same unit heading, because the row
                    // texts drawn below leave the unit out.
                    formFields.SetField("txtT2", "  " + this.TemperatureUnit + "   %RH");
                    formFields.SetField("txtT3", "  " + this.TemperatureUnit + "   %RH");
                    formFields.SetField("txtT4", "  " + this.TemperatureUnit + "   %RH");
                    formFields.SetField("txtT5", "  " + this.TemperatureUnit + "   %RH");
                    //创建表格数据
                    List<TerminalData> dataList = this.TerminalDatas[pageIndex - 2];
                    // The number of columns is the page's readings divided by 96, rounded up: 480
                    // readings fill all five, 100 use two (96 and 4), and 40 use one. Column
                    // fields past that count stay empty.
                    int columnCount = dataList.Count / Pdf_Row_Size;
                    if (dataList.Count % Pdf_Row_Size > 0)
                        columnCount++;
                    for (int i = 0; i < columnCount; i++)
                    {
                        // Column fields are named txtList1, txtList2 and so on, so the template
                        // needs one such field for every column a full page can use.
                        string key = "txtList" + (i + 1);
                        this.DrawingTable(stamp, formFields, key,
                            dataList.GetRange(Pdf_Row_Size * i,
                                      dataList.Count - Pdf_Row_Size * i >
                                          Pdf_Row_Size ?
                                          Pdf_Row_Size :
                                          dataList.Count - Pdf_Row_Size * i));
                    }
                    //设置只读
                    stamp.FormFlattening = true;
                    //关闭stamp流    
                    stamp.Close();
                    // Advanced after each page so the next page shows the next number and reads
                    // the next slice.
                    pageIndex++;
                }
                // Streams are returned in page order, which GeneratePDF keeps when appending them.
                return memorystreams;
            }
            catch (Exception e)
            {
                Utils.LogHelper.WriteLog(Utils.LogFile.Error, "PdfUtil GeneratePDF_Data => " + e.StackTrace + e.Message);
                // One null covers every data page, not just the one that failed, so a partial data
                // section is never returned.
                return null;
            }
        }
        /// <summary>
        /// 使用表格排版数据到pdf文档中
        /// </summary>
        /// <param name="stamp"></param>
        /// <param name="form"></param>
        /// <param name="key"></param>
        private void DrawingTable(
                     iTextSharp.text.pdf.PdfStamper stamp,
                     iTextSharp.text.pdf.AcroFields form,
                     String key,
                     List<TerminalData> dataList)
        {
            try
            {
                // The readings are drawn straight onto the page's over-content in the field's box
                // as a one-column table, with one row per reading, starting at the box's top-left
                // corner.
                int pageNo = form.GetFieldPositions(key)[0].page;
                iTextSharp.text.pdf.PdfContentByte over = stamp.GetOverContent(pageNo);
                //获取field的位置
                iTextSharp.text.Rectangle rectangle = form.GetFieldPositions(key)[0].position;
                //使用table
                iTextSharp.text.pdf.PdfPTable table = new iTextSharp.text.pdf.PdfPTable(1);
                //设置宽度
                //设置绝对宽度
                table.SetTotalWidth(new float[] { rectangle.Width });
                // Locking the width makes the table use the absolute width set above, equal to the
                // field's width, which WriteSelectedRows needs in order to lay out rows on a fixed
                // canvas.
                table.LockedWidth = true;
                //整个表格一起处理
                table.KeepTogether = true;
                //允许多页传递
                table.SplitLate = true;
                //允许拆分
                table.SplitRows = true;
                //bf中的字体装换为iTextSharp.text.font
                iTextSharp.text.pdf.BaseFont baseFont = iTextSharp.text.pdf.BaseFont.CreateFont(Directory.GetCurrentDirectory()
                             + "\\Resources\\Fonts\\simhei.ttf",
                             iTextSharp.text.pdf.BaseFont.IDENTITY_H,
                             iTextSharp.text.pdf.BaseFont.NOT_EMBEDDED);
                // Four 6-point fonts share one base font and differ only in colour: black for
                // normal rows, red above a limit, blue below a limit, and green for marked
                // readings.
                iTextSharp.text.Font blackFont =
                    new iTextSharp.text.Font(
                        baseFont, 6f, iTextSharp.text.Font.NORMAL,
                                      iTextSharp.text.BaseColor.BLACK);
                iTextSharp.text.Font redFont =
                    new iTextSharp.text.Font(
                        baseFont, 6f, iTextSharp.text.Font.NORMAL,
                                      iTextSharp.text.BaseColor.RED);
                iTextSharp.text.Font blueFont =
                   new iTextSharp.text.Font(
                        baseFont, 6f, iTextSharp.text.Font.NORMAL,
                                     iTextSharp.text.BaseColor.BLUE);
                iTextSharp.text.Font greenFont =
                  new iTextSharp.text.Font(
                        baseFont, 6f, iTextSharp.text.Font.NORMAL,
                                    new iTextSharp.text.BaseColor(4, 120, 4));

                for (int j = 0; j < dataList.Count; j++)
                {
                    TerminalData td = dataList[j];
                    // Row text is the reading time, the temperature and the humidity, separated by
                    // spaces.
                    String rowText = _AppServer.GetDateTime(td.CreateTime) + " ";
                    // The report's own unit string is removed from the formatted temperature
                    // because the column heading shows the unit. This uses GetTemperatureUnit
                    // directly, not the converted TemperatureUnit field.
                    rowText += _Report.GetStringTemperature(td.Temperature)
                                    .Replace(this._Report.GetTemperatureUnit(), "") + "  ";
                    // A humidity of -1000 prints as --, matching the summary page.
                    rowText += (td.Humidity == -1000 ? "--" : td.Humidity.ToString());
                    iTextSharp.text.Paragraph paragraph = null;

                    // Marked readings are always green and skip the limit checks, so their Alarm
                    // value is not changed here.
                    if (td.Mark == 1)
                        paragraph = new iTextSharp.text.Paragraph(rowText,
                                     greenFont);
                    else
                    {
                        // Records whether any lower limit was crossed, which later picks blue
                        // instead of red.
                        bool isBelowLowLimit = false;
                        // The limit checks follow the device rules of the summary: TempU03 tests
                        // temperature against HT and LT and humidity against HH and LH, TempU04
                        // tests only HT and LT, and other devices test temperature against all
                        // four. A limit of -1000 is skipped, and no delay is applied, so one
                        // reading past a limit is enough to colour it.
                        if (_Report.DType == DeviceType.TempU03)
                        {
                            if (td.Temperature != -1000)
                            {
                                if (_Report.HT != -1000 && td.Temperature > _Report.HT)
                                    td.Alarm = 1;
                                if (_Report.LT != -1000 && td.Temperature < _Report.LT)
                                {
                                    td.Alarm = 1;
                                    isBelowLowLimit = true;
                                }
                            }
                            if (td.Humidity != -1000)
                            {
                                if (_Report.HH != -1000 && td.Humidity > _Report.HH)
                                    td.Alarm = 1;
                                if (_Report.LH != -1000 && td.Humidity < _Report.LH)
                                {
                                    td.Alarm = 1;
                                    isBelowLowLimit = true;
                                }
                            }
                        }
                        else if (_Report.DType == DeviceType.TempU04)
                        {
                            if (td.Temperature != -1000)
                            {
                                if (_Report.HT != -1000 && td.Temperature > _Report.HT)
                                    td.Alarm = 1;
                                if (_Report.LT != -1000 && td.Temperature < _Report.LT)
                                {
                                    td.Alarm = 1;
                                    isBelowLowLimit = true;
                                }
                            }
                        }
                        else
                        {
                            // Here HH and LH are compared with the temperature, as on the
                            // summary's H2 and L2 rows for these devices.
                            if (td.Temperature != -1000)
                            {
                                if (_Report.HT != -1000 && td.Temperature > _Report.HT)
                                    td.Alarm = 1;
                                if (_Report.LT != -1000 && td.Temperature < _Report.LT)
                                {
                                    td.Alarm = 1;
                                    isBelowLowLimit = true;
                                }
                                if (_Report.HH != -1000 && td.Temperature > _Report.HH)
                                    td.Alarm = 1;
                                if (_Report.LH != -1000 && td.Temperature < _Report.LH)
                                {
                                    td.Alarm = 1;
                                    isBelowLowLimit = true;
                                }
                            }
                        }
                        // Alarm is only ever set to 1 in this method, so a reading that already
                        // had Alarm 1 is coloured red even when it is within every limit now.
                        if (td.Alarm == 1)
                        {
                            // Below a lower limit is blue, above an upper limit red; if both trip,
                            // blue wins because isBelowLowLimit is checked first.
                            if (isBelowLowLimit)
                                paragraph = new iTextSharp.text.Paragraph(rowText,
                                    blueFont);
                            else
                                paragraph = new iTextSharp.text.Paragraph(rowText,
                                    redFont);
                        }
                        else
                            paragraph = new iTextSharp.text.Paragraph(rowText,
                                    blackFont);
                    }
                    // Each reading becomes one borderless cell in the single-column table, so
                    // every reading takes its own row.
                    iTextSharp.text.pdf.PdfPCell cell =
                              new iTextSharp.text.pdf.PdfPCell(paragraph);
                    //无边框
                    cell.BorderWidth = 0;
                    //垂直居中
                    cell.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_CENTER;
                    //水平居左
                    cell.HorizontalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_LEFT;
                    // Leading is 0 plus 0.5 times the font size, which gives 3 points for the
                    // 6-point font and keeps consecutive rows close together.
                    cell.SetLeading(0, 0.5f);
                    //增加一个新的表格
                    table.AddCell(cell);
                }

                // Row range 0 to -1 means every row. The rows are written from the box's top-left
                // corner downward onto the over-content.
                table.WriteSelectedRows(0, -1, rectangle.Left, rectangle.Top, over);
            }
            catch (Exception e)
            {
                // Logged, then passed on, so the data pages fail rather than miss a column.
                Utils.LogHelper.WriteLog(Utils.LogFile.Error, "PdfUtil DrawingTable => " + e.StackTrace + e.Message);
                throw;
            }
        }

        /// <summary>
        /// 打印表格首页数据
        /// </summary>
        /// <param name="stamp"></param>
        /// <param name="form"></param>
        /// <param name="text"></param>
        public void SetTextFont(iTextSharp.text.pdf.PdfStamper stamp,
                                iTextSharp.text.pdf.AcroFields form,
                                iTextSharp.text.Font font,
                                String textName, String text)
        {
            // Draws text inside a named field's box in the given font by running ColumnText on
            // that page's over-content. If any step throws, the text is set as the field's value
            // instead.
            try
            {
                //设置文本
                int pageNo = form.GetFieldPositions(textName)[0].page;
                iTextSharp.text.Rectangle rectangle = form.GetFieldPositions(textName)[0].position;
                float left = rectangle.Left;
                float right = rectangle.Right;
                float top = rectangle.Top;
                float bottom = rectangle.Bottom;
                iTextSharp.text.pdf.PdfContentByte over = stamp.GetOverContent(pageNo);

                iTextSharp.text.pdf.ColumnText ct = new iTextSharp.text.pdf.ColumnText(over);
                // The Rectangle constructor takes the lower-left corner and then the upper-right
                // one, hence the order left, bottom, right, top.
                ct.SetSimpleColumn(new iTextSharp.text.Rectangle(left, bottom, right, top));

                ct.AddElement(new iTextSharp.text.Paragraph(text, font));
                ct.Go();
            }
            catch (Exception)
            {
                // The fallback writes the text as the field's value, so the template's field font
                // applies instead of the font argument.
                form.SetField(textName, text);
            }
        }
        #endregion
        #region 打印相关
        /// <summary>
        /// 打印报告
        /// </summary>
        public void Printer()
        {
            try
            {
                // Prints only after a successful GeneratePDF has set outFilePath. The file is read
                // again from disk rather than from memory.
                if (!String.IsNullOrEmpty(outFilePath))
                {
                    // The using block disposes the loaded document even when Print throws.
                    using (Spire.Pdf.PdfDocument d =
                        new Spire.Pdf.PdfDocument())
                    {
                        d.LoadFromFile(outFilePath);
                        // Print uses the library's default print settings, since none are set
                        // here.
                        d.Print();
                    }
                }
            }
            catch (Exception e)
            {
                // Print failures are logged and then dropped, so a caller gets no signal that
                // nothing was printed.
                Utils.LogHelper.WriteLog(Utils.LogFile.Error, "PdfUtil Printer => " + e.StackTrace + e.Message);
            }
        }
        #endregion
    }
}

// TempManage output jobs. Each test stores a recording through DataService as the
// download does, runs the engine calls that the MainWindow handler makes, and reads back what
// they produced. The SMTP and HTTP servers are small local fakes on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Newtonsoft.Json;
using TempManage.Engine;
using TempManage.Engine.Report;
using TempManage.Model;
using TempManage.Utils;
using Xunit;
using AppSetting = TempManage.Model.Setting;
using Report = TempManage.Model.Report;
using ReportSetting = TempManage.Engine.Report.Setting;

namespace Tests.TempManage
{
    /// <summary>The program's folder for these tests, made afresh: Resources\ (templates, font,
    /// images) copied from the build output; OutPut\, Temp\, DB\ and Logs\ as App.OnStartup
    /// makes them.</summary>
    public sealed class OutputHome : IDisposable
    {
        /// <summary>
        /// xUnit makes one OutputHome for the whole class, so every test shares this folder and its
        /// database; that is why Make gives each recording a new device ID.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "tm-out-" + Guid.NewGuid().ToString("N"));
        private readonly string home = Directory.GetCurrentDirectory();

        public OutputHome()
        {
            // CodeBase is a URI, and LocalPath turns it into the build output folder's path.
            string bin = Path.GetDirectoryName(new Uri(typeof(OutputHome).Assembly.CodeBase).LocalPath);
            foreach (string file in Directory.GetFiles(Path.Combine(bin, "Resources"), "*", SearchOption.AllDirectories))
            {
                // The path relative to the build folder keeps its leading separator, so appending
                // it to Dir mirrors the tree; the folder is made first because File.Copy does not
                // make folders.
                Directory.CreateDirectory(Path.GetDirectoryName(Dir + file.Substring(bin.Length)));
                File.Copy(file, Dir + file.Substring(bin.Length));
            }
            foreach (string folder in new[] { "OutPut", "Temp", "DB", "Logs" })
                Directory.CreateDirectory(Path.Combine(Dir, folder));
        }

        public void Dispose()
        {
            // The current directory is moved out of Dir first, since every test sets it to Dir; a
            // delete that still fails is ignored.
            Directory.SetCurrentDirectory(home);
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh AppServer while the
    /// folder stays shared.
    /// </summary>
    public class OutputTests : IClassFixture<OutputHome>
    {
        /// <summary>
        /// Output files are decoded as Shift_JIS before they are compared.
        /// </summary>
        static readonly Encoding ShiftJis = Encoding.GetEncoding("shift_jis");
        /// <summary>
        /// Labels are looked up in the program's own resources, so the assertions follow whatever
        /// text those entries hold for the current UI culture.
        /// </summary>
        static readonly ResourceManager Text = new ResourceManager("TempManage.Properties.Resources", typeof(AppServer).Assembly);
        /// <summary>
        /// The first reading's time; readings follow a minute apart, so outputs show 03:04:00,
        /// 03:05:00 and so on.
        /// </summary>
        static readonly long T0 = DateTimeUtil.GetTimestamp(new DateTime(2026, 1, 2, 3, 4, 0));
        readonly AppServer _App = new AppServer { AppSetting = new AppSetting() };

        public OutputTests(OutputHome home)
        {
            // Relative paths such as OutPut\ and DB\ now resolve under the shared folder.
            Directory.SetCurrentDirectory(home.Dir);
            // Unset, so the database and logs resolve under it as at a start there.
            SQLiteHelper.FilePath = "";
            LogHelper.LogPath = "";
            // AppLanguage is static, so each test sets it again.
            AppServer.AppLanguage = "ja";
        }

        // A recording as DeviceService hands it on: the config's limits copied into a Report, one
        // reading a minute (humidity 40, 41, ...; the second reading marked), then Generate.
        static Report Make(DeviceType type, AlarmSetting first, AlarmSetting second, params double[] temps)
        {
            // "O6" plus six random hex digits makes a new device for each call, so its first
            // stored recording gets SerialID 000001 and GetLastReport finds just that one.
            var config = new DeviceConfig(new Device { ID = "O6" + Guid.NewGuid().ToString("N").Substring(0, 6), DType = type, FirmwareVersion = 321 }) { Interval = 60 };
            config.TemperatureAlarmList.Add(first);
            // With second null the list holds one setting, which the CSV prints as H2:N/A.
            if (second != null) config.TemperatureAlarmList.Add(second);
            var report = new Report(config);
            // Reading i has humidity 40 + (i mod 50), or -1000 on a TempU08, and only reading 1 is
            // marked.
            report.Generate(temps.Select((t, i) => new TerminalData { Temperature = t, Humidity = type == DeviceType.TempU08 ? -1000 : 40 + i % 50, Mark = i == 1 ? 1 : 0, CreateTime = T0 + i * 60000L }).ToList());
            return report;
        }

        // Stored as AppServer.GetReport() stores a download, then opened as "Details" opens it.
        Report Store(Report report)
        {
            // The report is written as a new row with its readings, then loaded back by ID, so the
            // tests check what the database returns.
            new DataService(report).CreateReport();
            return _App.GetReport(DataService.GetLastReport(report.DeviceID).ID);
        }

        /// <summary>
        /// This enables only the high limit; the type and delay go to the last two arguments, which
        /// the delay test sets to 0 or 1 and 180.
        /// </summary>
        static AlarmSetting High(double h, int type = 0, long delay = 0) => new AlarmSetting(false, 0, true, h, 0, 0, type, delay);

        /// <summary>
        /// Splitting on CRLF or LF keeps a trailing empty entry when the file ends with a line
        /// break.
        /// </summary>
        static string[] Lines(string path) => ShiftJis.GetString(File.ReadAllBytes(path)).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

        /// <summary>
        /// Single throws unless exactly one line starts with the prefix.
        /// </summary>
        static string Line(string[] lines, string prefix) => lines.Single(l => l.StartsWith(prefix));

        [Fact]
        public void Csv_And_Txt_List_Summary_Alarms_And_Every_Reading()
        {
            // With limits 0 to 30, 31 is above the high limit and -5 below the low one.
            Report report = Store(Make(DeviceType.TempU03, new AlarmSetting(true, 0, true, 30, 0, 0, 0, 0), null, 20.5, 31, -5));

            string csv = new CsvUtil(new ReportSetting()).GenerateCSV(_App, report, false);
            string txt = new CsvUtil(new ReportSetting()).GenerateCSV(_App, report, true);

            // The name is the device ID, SerialID 000001 and a 32-digit hex Guid under OutPut.
            Assert.Matches(@"OutPut\\" + report.DeviceID + "-000001-[0-9a-f]{32}\\.csv$", csv);
            Assert.EndsWith(".txt", txt);
            string[] lines = Lines(csv);
            // The true flag changes only the extension; both files must hold the same lines.
            Assert.Equal(lines, Lines(txt));
            Assert.Contains("ID:   " + report.DeviceID, lines);
            // The only reading above 30 is the second one, 31 at 03:05:00, so the count field is
            // 1.
            Assert.Equal(new[] { "H1:" + Text.GetString("l_224") + " 30.0℃", "00:00:00", " 2026/01/02 03:05:00", "00:00:00", "1", Text.GetString("l_226") }, Line(lines, "H1:").Split(','));
            Assert.EndsWith(",1," + Text.GetString("l_226"), Line(lines, "L1:"));
            Assert.Equal("H2:N/A", Line(lines, "H2:"));
            // Alarm entries are numbered; entry 1 is the 31.0 reading, whose humidity is 40 + 1 =
            // 41.
            Assert.StartsWith("1.2026/01/02 03:05:00 31.0℃ 41%RH", lines.Single(l => l.StartsWith("1.")));
            // The readings table starts after the last line made of five fields of 30 asterisks.
            int head = Array.LastIndexOf(lines, string.Join(",", Enumerable.Repeat(new string('*', 30), 5)));
            // Temperatures are padded to five characters, as in " 20.5", and the file ends with a
            // line break, which gives the final "".
            Assert.Equal(new[] { "2026/01/02,03:04:00, 20.5,40", "2026/01/02,03:05:00, 31.0,41", "2026/01/02,03:06:00, -5.0,42", "" }, lines.Skip(head + 1).Take(4));
        }

        [Fact]
        public void Chart_Png_Is_Written_To_Temp_At_The_Export_Size()
        {
            Report report = Store(Make(DeviceType.TempU03, High(30), null, 20, 25, 31));

            string png = new PngChartUtil(new ReportSetting()).GeneratePngChart(_App, report);

            // The chart always goes to the fixed name chart.png under Temp.
            Assert.EndsWith(@"\Temp\chart.png", png);
            byte[] b = File.ReadAllBytes(png);
            // Code page 28591 (ISO-8859-1) maps each byte to one character, so the signature's
            // 0x89 byte is kept.
            Assert.Equal("\x89PNG", Encoding.GetEncoding(28591).GetString(b, 0, 4));
            // A PNG's IHDR chunk holds the width in big-endian bytes 16 to 19 and the height in
            // bytes 20 to 23, here 700 by 460.
            Assert.Equal(700, b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19]);
            Assert.Equal(460, b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]);
        }

        // Inflates every Flate stream of a PDF: flattened form fields keep their text as strings.
        static string PdfStreams(string raw, byte[] pdf)
        {
            var text = new StringBuilder();
            // The lookbehind skips the "stream" inside "endstream", so each match is the keyword
            // that opens a stream.
            foreach (Match m in Regex.Matches(raw, @"(?<!end)stream\r?\n"))
            {
                // Because raw was decoded one character per byte, its indexes are byte offsets
                // into pdf; the extra 2 skip the zlib header, which DeflateStream does not read.
                int start = m.Index + m.Length + 2, end = raw.IndexOf("endstream", start);
                try
                {
                    using (var z = new DeflateStream(new MemoryStream(pdf, start, end - start), CompressionMode.Decompress))
                        text.Append(new StreamReader(z, Encoding.GetEncoding(28591)).ReadToEnd());
                }
                catch (Exception) { }
            }
            return text.ToString();
        }

        [Fact]
        public void Pdf_Fills_The_Summary_And_One_Data_Page_Per_480_Readings()
        {
            // Readings 20 + (i mod 15) go up to 34; four in each 15 (31 to 34) are above 30, so 33
            // full cycles give 132 and the last five (20 to 24) add none.
            Report report = Store(Make(DeviceType.TempU03, High(30), null, Enumerable.Range(0, 500).Select(i => 20 + i % 15.0).ToArray()));

            string chart = new PngChartUtil(new ReportSetting()).GeneratePngChart(_App, report);
            string pdf = new PdfUtil(new ReportSetting()).GeneratePDF(_App, report, chart);

            Assert.Matches(@"OutPut\\" + report.DeviceID + "-000001-[0-9a-f]{32}\\.pdf$", pdf);
            byte[] bytes = File.ReadAllBytes(pdf);
            string raw = Encoding.GetEncoding(28591).GetString(bytes);
            // The summary page plus two pages for 500 readings at 480 a page; \b keeps /Pages from
            // matching.
            Assert.Equal(3, Regex.Matches(raw, @"/Type\s*/Page\b").Count);
            string text = PdfStreams(raw, bytes);
            // Filled values appear as PDF literal strings in parentheses, the page numbers among
            // them.
            foreach (string value in new[] { report.DeviceID, "500", "2026/01/02 03:04:00", "132", "1/3", "2/3", "3/3" })
                Assert.Contains("(" + value + ")", text);
        }

        // Null readings count as none: the summary page alone, and a CSV.
        [Fact]
        public void Pdf_And_Csv_Of_A_Report_Without_Readings()
        {
            // This report is never stored, and its readings are set to null after Generate.
            Report report = Make(DeviceType.TempU03, High(30), null, 20);
            report.Datas = null;

            // No chart path is passed.
            string pdf = new PdfUtil(new ReportSetting()).GeneratePDF(_App, report, null);

            Assert.Single(Regex.Matches(Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(pdf)), @"/Type\s*/Page\b"));
            Assert.NotNull(new CsvUtil(new ReportSetting()).GenerateCSV(_App, report, false));
        }

        [Fact]
        public void Dat_Export_Then_Import_Restores_The_Recording()
        {
            Report report = Store(Make(DeviceType.TempU03, High(30), null, 20, 31, 25));
            var xml = new XmlSerializer(typeof(Report));
            // The export file is the report in XmlSerializer form under OutPut.
            string dat = Directory.GetCurrentDirectory() + "\\OutPut\\" + report.DeviceID + "-" + report.SerialID + "-" + Guid.NewGuid().ToString("N") + ".dat";
            using (var writer = new StreamWriter(dat, false)) xml.Serialize(writer, report);

            // Import refuses a recording that is still stored: it is deleted first.
            Assert.Equal(1, _App.DelReports(new[] { report.ID }));
            Assert.Null(DataService.GetLastReport(report.DeviceID));

            Report imported;
            using (var reader = new StreamReader(dat)) imported = (Report)xml.Deserialize(reader);
            // The deserialized report is stored as a new row, as a fresh download would be.
            new DataService(imported).CreateReport();

            Report back = _App.GetReport(DataService.GetLastReport(report.DeviceID).ID);
            // The mark on reading 1 must also survive the export and import.
            Assert.Equal(new object[] { report.SerialID, report.DType, report.BeginTime, report.T_Max, report.HT, report.Status, 1 },
                         new object[] { back.SerialID, back.DType, back.BeginTime, back.T_Max, back.HT, back.Status, back.Datas[1].Mark });
            Assert.Equal(new[] { 20.0, 31, 25 }, back.Datas.Select(d => d.Temperature));
        }

        // Answers an SMTP client on one connection and returns the message it sent (DATA).
        static Task<string> SmtpServer(TcpListener listener) => Task.Run(() =>
        {
            // One connection is served: the greeting, then 250 for every command, until QUIT or
            // the client closes.
            using (TcpClient client = listener.AcceptTcpClient())
            {
                var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                var data = new StringBuilder();
                writer.WriteLine("220 fake");
                for (string line; (line = reader.ReadLine()) != null && line.ToUpperInvariant() != "QUIT";)
                {
                    if (line.ToUpperInvariant() == "DATA")
                        for (writer.WriteLine("354 go"); (line = reader.ReadLine()) != ".";) data.Append(line).Append('\n');
                    writer.WriteLine("250 ok");
                }
                writer.WriteLine("221 bye");
                return data.ToString();
            }
        });

        [Fact]
        public void Mail_Carries_The_Pdf_And_Csv_To_The_Smtp_Server()
        {
            // Port 0 lets the system pick a free port, which the settings then use.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task<string> received = SmtpServer(listener);
            _App.AppSetting = new AppSetting { MailName = "tm@localhost", MailPassword = "pw", MailSMTP = "127.0.0.1", MailPort = ((IPEndPoint)listener.LocalEndpoint).Port, MailSSL = false };
            Report report = Store(Make(DeviceType.TempU03, High(30), null, 20, 31, 25));

            // Both boxes ticked in SendMailWindow; the recipient typed with a closing ';'.
            string chart = new PngChartUtil(new ReportSetting()).GeneratePngChart(_App, report);
            var files = new List<string> { new PdfUtil(new ReportSetting()).GeneratePDF(_App, report, chart), new CsvUtil(new ReportSetting()).GenerateCSV(_App, report, false) };
            AppSetting s = _App.AppSetting;
            // The trailing ';' stands for a recipient typed as in the mail window.
            int sent = EmailHelper.ToSendEmail("Report", "see attached", files, s.MailName, s.MailPassword, s.MailSMTP, s.MailPort, s.MailSSL, "qa@localhost;", out string error);

            Assert.True(received.Wait(30000));
            listener.Stop();
            Assert.Equal("", error);
            Assert.Equal(1, sent);
            // Removing the line breaks lets base64 that is wrapped over several lines be matched
            // as one string.
            string mail = received.Result, body = mail.Replace("\n", "");
            Assert.Contains("Subject: Report\n", mail);
            foreach (string file in files)
            {
                // Attachments are named by the file name after the last backslash.
                Assert.Contains("filename=" + file.Substring(file.LastIndexOf('\\') + 1), mail);
                Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(file)), body);
                // Released once sent.
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            }
        }

        [Fact]
        public void Http_Upload_Posts_The_Report_As_Json()
        {
            // A free port is found by listening on port 0 and stopping, so HttpListener can use
            // it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _App.AppSetting.HttpUrl = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/report/";
            free.Stop();
            var server = new HttpListener();
            server.Prefixes.Add(_App.AppSetting.HttpUrl);
            server.Start();
            Task<string> received = Task.Run(() =>
            {
                // Only one request is answered; its method, content type and body are returned as
                // one string.
                HttpListenerContext c = server.GetContext();
                string body = c.Request.HttpMethod + " " + c.Request.ContentType + " " + new StreamReader(c.Request.InputStream).ReadToEnd();
                c.Response.Close();
                return body;
            });
            Report report = Store(Make(DeviceType.TempU03, High(30), null, 20, 31, 25));

            // As btnExportHttp_Click sends it.
            var client = new WebClient { Credentials = CredentialCache.DefaultCredentials };
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            client.UploadString(_App.AppSetting.HttpUrl, JsonConvert.SerializeObject(report));

            Assert.True(received.Wait(30000));
            server.Stop();
            Assert.StartsWith("POST application/json {", received.Result);
            // The JSON starts at the first '{', after the method and content type.
            Report posted = JsonConvert.DeserializeObject<Report>(received.Result.Substring(received.Result.IndexOf('{')));
            // HT is 30 from High(30), and Status is 1 because 31 is above it.
            Assert.Equal(new object[] { report.DeviceID, report.SerialID, 30.0, 1 }, new object[] { posted.DeviceID, posted.SerialID, posted.HT, posted.Status });
            Assert.Equal(new[] { 20.0, 31, 25 }, posted.Datas.Select(d => d.Temperature));
        }

        [Fact]
        public void Recording_Is_Stored_Under_A_Comma_Decimal_Culture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator; 20.5 and 31.25 must still come back
            // unchanged, and the culture is restored in finally.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(new[] { 20.5, 31.25 }, Store(Make(DeviceType.TempU03, High(30), null, 20.5, 31.25)).Datas.Select(d => d.Temperature));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void Backup_Then_Restore_Brings_Back_The_Database_The_Program_Uses()
        {
            Report kept = Store(Make(DeviceType.TempU03, High(30), null, 20, 21));
            string db = Directory.GetCurrentDirectory() + "\\DB\\TM.db", chosen = Directory.GetCurrentDirectory() + "\\OutPut\\backup.db";

            // btnBackupData_Click: the database copied to the chosen file.
            if (File.Exists(chosen)) File.Delete(chosen);
            File.Copy(db, chosen);
            // This recording is stored after the copy, so the restore must remove it.
            Report later = Store(Make(DeviceType.TempU03, High(30), null, 22, 23));

            // btnRestoreData_Click: pooled connections closed, the current file kept aside, the
            // chosen one copied over it.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            // The current database is kept aside under a name stamped with the time.
            File.Copy(db, db + "_backup_" + DateTime.Now.ToString("yyMMddHHmmss"));
            File.Delete(db);
            File.Copy(chosen, db);

            Assert.Null(DataService.GetLastReport(later.DeviceID));
            Assert.Equal(new[] { 20.0, 21 }, _App.GetReport(DataService.GetLastReport(kept.DeviceID).ID).Datas.Select(d => d.Temperature));
            // Only this test makes such copies in the shared DB folder, so there is exactly one.
            Assert.Single(Directory.GetFiles("DB", "TM.db_backup_*"));
        }

        [Fact]
        public void Compare_Loads_Each_Selected_Recording_With_Its_Own_Readings()
        {
            Report a = Store(Make(DeviceType.TempU03, High(30), null, 20, 21));
            Report b = Store(Make(DeviceType.TempU03, High(30), null, 30, 31, 32));

            // btnMultChoice_Click: each checked ID loaded, one temperature unit for all.
            List<Report> reports = new[] { a.ID, b.ID }.Select(id => _App.GetReport(id)).ToList();

            // Each recording belongs to its own device, so both have SerialID 000001.
            Assert.Equal(new[] { a.DeviceID + "-000001", b.DeviceID + "-000001" }, reports.Select(r => r.DeviceID + "-" + r.SerialID));
            Assert.Single(reports.Select(r => r.TemperatureUnit).Distinct());
            Assert.Equal(new[] { 20.0, 21 }, reports[0].Datas.Select(d => d.Temperature));
            Assert.Equal(new[] { 30.0, 31, 32 }, reports[1].Datas.Select(d => d.Temperature));
        }

        [Fact]
        public void Alarm_Readings_Outside_An_Enabled_Limit_Only()
        {
            // Limits on: above H1 and below L1 alarm; the humidity limits are off (-1000).
            Report on = Make(DeviceType.TempU03, new AlarmSetting(true, 0, true, 30, 0, 0, 0, 0), null, 20, 31, -5, 30);
            // 30 equals the high limit and does not alarm; 31 is above it and -5 below the low
            // limit 0.
            Assert.Equal(new[] { 0, 1, 1, 0 }, on.Datas.Select(d => d.Alarm));
            // Status is 1 once any reading alarms.
            Assert.Equal(1, Store(on).Status);

            // Limits off: a U08 with H1 and L1 disabled raises nothing, and neither does a U03's
            // humidity without limits.
            Report off = Make(DeviceType.TempU08, new AlarmSetting(), new AlarmSetting(), 20, 80);
            Assert.Equal(new[] { 0, 0 }, off.Datas.Select(d => d.Alarm));
            Assert.Equal(0, Store(off).Status);
            // Only the low limit of -10 is on, and neither 20 nor 25 is below it.
            Assert.Equal(0, Store(Make(DeviceType.TempU03, new AlarmSetting(true, -10, false, 0, 0, 0, 0, 0), null, 20, 25)).Status);
        }

        [Fact]
        public void Mkt_Of_Degrees_Is_Computed_When_The_Logger_Sends_None()
        {
            // 20 and 40 degrees: the 10000 K weighting puts the MKT above the mean, at 34.3.
            Assert.Equal(34.3, Make(DeviceType.TempU03, new AlarmSetting(), null, 20, 40).MKT);
        }

        [Fact]
        public void Alarm_With_A_Delay_Needs_A_Long_Enough_Run_Or_Total()
        {
            // 60 s readings, H1 30 with a 180 s delay: two runs of two readings above it.
            double[] temps = { 31, 31, 20, 31, 31 };
            string[] run = Lines(new CsvUtil(new ReportSetting()).GenerateCSV(_App, Store(Make(DeviceType.TempU08, High(30, 0, 180), null, temps)), false));
            string[] total = Lines(new CsvUtil(new ReportSetting()).GenerateCSV(_App, Store(Make(DeviceType.TempU08, High(30, 1, 180), null, temps)), false));

            // Type 0 counts one unbroken run (120 s at most): no alarm. Type 1 adds up the time
            // above (240 s), reaching 180 s at the fourth reading.
            Assert.EndsWith(",00:03:00, 00/00/00 00:00:00,00:03:00,2," + Text.GetString("l_227"), Line(run, "H1:"));
            // Time above adds up at 60 s per reading, at 03:04, 03:05 and 03:07, reaching 180 s at
            // 03:07:00.
            Assert.EndsWith(",00:03:00, 2026/01/02 03:07:00,00:03:00,2," + Text.GetString("l_226"), Line(total, "H1:"));
            // High sets no low limit, so L1 shows N/A.
            Assert.Equal("L1:N/A", Line(run, "L1:"));
        }
    }
}

/*
 * Drives the main window of a desktop tool for temperature and humidity recording devices. The
 * window follows a device through connect, info, configuration and report events raised by an
 * AppServer, edits and writes back the device configuration, pages through stored reports, and
 * exports or sends them. It also keeps the application settings and a database file. Connection
 * events chain one request to the next: a connection asks for device info, accepted info asks for
 * the configuration, and a configuration asks for the report unless IsOnlyReadConfig is set.
 * Device events and the one-second timer reach controls through the Dispatcher, and long exports
 * run on Tasks that post their results back the same way.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Diagnostics;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Microsoft.Win32;

using Newtonsoft.Json;

using TempManage.Utils;
using TempManage.Model;
using TempManage.Engine;
using TempManage.Engine.Report;
using TempManage.WpfControls;
using TempManage.WpfControls.Chart;
using TempManage.WpfControls.DataGrid;

using Setting = TempManage.Model.Setting;
using ReportSetting = TempManage.Engine.Report.Setting;

namespace TempManage
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Fires about once a second on a thread-pool thread to refresh the PC clock box and the
        /// idle status text. Window_Closing stops it.
        /// </summary>
        public System.Timers.Timer _Timer;

        /// <summary>
        /// Source of every device event and every report storage query. It is created once in the
        /// constructor, and btnDisConnection_Click restarts this same instance instead of replacing
        /// it.
        /// </summary>
        private AppServer _AppServer = null;
        /// <summary>
        /// Copy of the last accepted device. It stays null until OnDeviceInfo accepts a device, and
        /// OnDisconnected resets it. GetConfig, the template handlers and the default configuration
        /// read its DType and FirmwareVersion.
        /// </summary>
        public Device _Device = null;//当前读取的设备
        /// <summary>
        /// Clone of the report last passed to ShowStatistical. The chart, the reading table and
        /// every export read it, and it is null while no report is shown.
        /// </summary>
        public Report _Report = null;//当前操作的记录报告
        /// <summary>
        /// Time-zone entries whose TimeZoneName strings fill cbbTimeZone; the constructor fills the
        /// list once.
        /// </summary>
        public List<TempManage.Model.TimeZone> TimeZoneList = null;
        public string TypeName = Properties.Resources.l_135;
        /// <summary>
        /// Set by btnReadConfig_Click so that the next OnGetDeviceConfig stops after showing the
        /// configuration instead of requesting the report. That handler clears it again, on a null
        /// configuration too.
        /// </summary>
        public bool IsOnlyReadConfig = false;

        //Config
        public double _TimeZone = 0d;
        /// <summary>
        /// _TimeZone holds the whole hours and _TimeZone_Min the minutes of the offset used for the
        /// clock box and for DeviceDateTime. After a combo change the minutes carry the sign of the
        /// hours, so UTC plus both values gives the local time.
        /// </summary>
        public int _TimeZone_Min = 0;
        /// <summary>
        /// Pattern for both clock boxes: a four-digit year, then month and day separated by
        /// slashes, then 24-hour time separated by colons.
        /// </summary>
        public readonly string TimeFormat = "yyyy/MM/dd HH:mm:ss";
        /// <summary>
        /// Reads and writes configuration templates as XML; this one instance serves every .config
        /// file.
        /// </summary>
        public XmlSerializer ConfigTempXmlConvert = new XmlSerializer(typeof(DeviceConfig));
        /// <summary>
        /// Template folder under the application's base directory. It ends with a backslash so that
        /// file names can be appended directly.
        /// </summary>
        public readonly string ConfigTempFilePath = AppDomain.CurrentDomain.BaseDirectory + "Config\\";

        //Data
        public int PageIndex = 1;
        /// <summary>
        /// PageIndex is one-based, and PageSize rows fill each page of dgData. Both also feed the
        /// row numbers and the page count.
        /// </summary>
        public int PageSize = 10;
        /// <summary>
        /// Query range as DateTimeUtil timestamps. ShowData overwrites both from the two text boxes
        /// before each query, so these starting values only hold until the first search.
        /// </summary>
        public long BeginTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime("2020/10/01 00:00:00"));
        public long EndTime = DateTimeUtil.GetTimestamp(DateTime.Now);
        /// <summary>
        /// Total number of matching reports. GetReports writes it as an out value, and ShowData
        /// turns it into the page count.
        /// </summary>
        public int TotalCount = 0;
        /// <summary>
        /// Reads and writes a whole Report as XML for the .dat export and import.
        /// </summary>
        public XmlSerializer PrivateXmlConvert = new XmlSerializer(typeof(Report));//导入导出私有XML格式

        //Setting
        public XmlSerializer SettingXmlConvert = new XmlSerializer(typeof(Setting));
        /// <summary>
        /// Time of the last status text posted by SetStatus. The timer replaces the status only
        /// once this stamp is more than five seconds old.
        /// </summary>
        public DateTime LastStatusTime = DateTime.Now;
        /// <summary>
        /// The report last shown in full, kept as it was passed in rather than as the clone. The
        /// Report menu and the settings handlers redraw it from here.
        /// </summary>
        public Report _LastReport = null;
        /// <summary>
        /// Alarm levels of the configuration being edited. ShowConfig fills them, the alarm dialogs
        /// replace them, the full-coverage prompts change them in place and GetConfig writes them.
        /// A list is null when the device has none.
        /// </summary>
        private List<AlarmSetting> TemperatureAlarmList = null;
        private List<AlarmSetting> HumidityAlarmList = null;
        /// <summary>
        /// Unit of the values in txtLT and txtHT: 0 for Celsius, 1 for Fahrenheit. Each unit
        /// handler converts only when this differs from its own unit.
        /// </summary>
        private int TemperatureUnit = 0;

        /// <summary>
        /// Set after a successful update query; from then on AppCheckUpdate starts the updater
        /// without asking the server again.
        /// </summary>
        public bool CheckUpdated = false;

        /// <summary>
        /// Set just before a language restart so that Window_Closing skips its exit prompt.
        /// </summary>
        private bool IsRestart = false;

        /// <summary>
        /// Attaches the AppServer handlers and then starts the server, so the handlers are in place
        /// for the first event. It then fills every combo with its choices and defaults, loads the
        /// settings and starts the timer.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Another process with the same name means a second copy is already running. This one
            // shuts down and returns at once, so no server or timer is started.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                Application.Current.Shutdown();
                return;
            }

            _AppServer = new AppServer();
            // Start of the connection chain. The handler may run off the UI thread, so it reaches
            // controls only through BeginInvoke.
            _AppServer.OnConnected += () =>
            {
                // These two lines make culture-dependent resource lookups and formatting on the
                // calling thread follow the application language. Every handler below repeats them
                // for its own thread.
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                // Enables the buttons that need a connected device; OnDisconnected reverses each
                // of them.
                Dispatcher.BeginInvoke((Action)delegate ()
                {
                    labConnectStatus.Content = Properties.Resources.l_136;
                    btnConfig.IsEnabled = true;
                    btnReadConfig.IsEnabled = true;
                    btnSaveConfig.IsEnabled = true;
                    btnConfigTemp.IsEnabled = true;
                    btnConfigTempOpen.IsEnabled = true;
                    btnDisConnection.Visibility = Visibility.Visible;
                });

                SetStatus(Properties.Resources.l_137);

                // Keeps the first status visible for a second before the next one replaces it. The
                // sleep blocks the thread that raised the event.
                Thread.Sleep(1000);

                SetStatus(Properties.Resources.l_138);

                // Asks for device information; the answer arrives in OnDeviceInfo.
                _AppServer.GetDeviceInfo();
            };

            _AppServer.OnDisconnected += () =>
            {
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                // Cleared at once so that template saving and the default configuration stop
                // acting on the old device.
                _Device = null;

                Dispatcher.BeginInvoke((Action)delegate ()
                {
                    // Resets the device panel to its empty image and placeholder texts, and
                    // disables the buttons that need a device.
                    imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/NoDevice.png"));
                    labDeviceType.Content = "";
                    labID.Content = "--";
                    labFirmwareVersion.Content = "--";
                    labConnectStatus.Content = Properties.Resources.l_139;
                    btnConfig.IsEnabled = false;
                    btnReadConfig.IsEnabled = false;
                    btnSaveConfig.IsEnabled = false;
                    btnConfigTemp.IsEnabled = false;
                    btnConfigTempOpen.IsEnabled = false;
                    btnDisConnection.Visibility = Visibility.Hidden;
                    // Clears the summary and _Report. If the Report or Config panel is open, it
                    // goes back to the device panel, because both depend on a device.
                    ShowStatistical(null, false);
                    if (gReport.Visibility == Visibility.Visible || gConfig.Visibility == Visibility.Visible) ShowMenu(0);
                });

                SetStatus(Properties.Resources.l_140);

                Thread.Sleep(1000);

                // The follow-up status is skipped while IsUseRemoveDevice is set; the timer
                // applies the same rule.
                if (!_AppServer.IsUseRemoveDevice) SetStatus(Properties.Resources.l_264);
            };

            // Second step of the chain. Everything inside runs on the UI thread through
            // BeginInvoke, including the request for the configuration.
            _AppServer.OnDeviceInfo += (TempManage.Model.Device device) =>
            {
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                Dispatcher.BeginInvoke((Action)delegate ()
                {
                    // 不支持的设备类型
                    if (device == null || device.DType == DeviceType.Unknown)
                    {
                        // A null or unknown device is rejected here. _Device keeps its old value
                        // and no configuration is requested, so the chain stops.
                        SetStatus(Properties.Resources.l_141);

                        labDeviceType.Content = Properties.Resources.l_141;
                        labID.Content = "--";
                        labFirmwareVersion.Content = "--";

                        ToastWin.Show(Properties.Resources.l_257);
                    }
                    //固件不支持
                    else if ((device.DType == DeviceType.TempU03 && device.FirmwareVersion < 319) || (device.DType == DeviceType.TempU04 && device.FirmwareVersion < 104))
                    {
                        // Firmware is an integer without its dot, so a TempU03 below 319 or a
                        // TempU04 below 104 stops the chain with a warning.
                        SetStatus(Properties.Resources.l_142);
                        ToastWin.Show(Properties.Resources.l_256);
                    }
                    else
                    {
                        // The image path is built from the DeviceType enum name plus ".png" under
                        // Resources/Images/Device.
                        imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/" + device.DType.ToString() + ".png"));
                        labDeviceType.Content = _AppServer.GetDeviceType(device.DType);
                        labID.Content = device.ID;
                        try
                        {
                            // Inserts a dot after the first digit, so firmware 319 shows as 3.19
                            // and 104 as 1.04.
                            labFirmwareVersion.Content = device.FirmwareVersion.ToString().Substring(0, 1) + "." + device.FirmwareVersion.ToString().Substring(1);
                        }
                        catch (Exception)
                        {
                            labFirmwareVersion.Content = device.FirmwareVersion.ToString();
                        }
                        // Stored through Clone rather than as the same reference the event passed
                        // in.
                        _Device = (Device)device.Clone();

                        SetStatus(Properties.Resources.l_143);
                        // Requests the configuration from the UI thread; the answer arrives in
                        // OnGetDeviceConfig.
                        _AppServer.GetDeviceConfig();
                    }
                });
            };

            // Receives the configuration requested after device info or by the Read button.
            _AppServer.OnGetDeviceConfig += (TempManage.Model.DeviceConfig config) =>
            {
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                Dispatcher.BeginInvoke((Action)delegate ()
                {
                    // A null configuration ends the chain, and no report is requested. A manual
                    // Read gets its button back.
                    if (config == null)
                    {
                        if (IsOnlyReadConfig) { IsOnlyReadConfig = false; btnReadConfig.IsEnabled = true; }
                        return;
                    }
                    // ShowConfig fills the editor, and ShowConfigTemp lists the templates for the
                    // device's type and firmware.
                    ShowConfig(config);
                    ShowConfigTemp();

                    // A manual Read ends here with a notice and gives its button back; an
                    // automatic read after connecting goes on to the report.
                    if (IsOnlyReadConfig)
                    {
                        IsOnlyReadConfig = false;
                        SetStatus(Properties.Resources.l_251); ToastWin.Show(Properties.Resources.l_251);
                        btnReadConfig.IsEnabled = true;
                    }
                    else
                    {
                        SetStatus(Properties.Resources.l_144);
                        // Last request of the chain; the report arrives in OnGetReport.
                        _AppServer.GetReport();
                    }
                });
            };

            // Result of a write started by btnSaveConfig_Click. The Save button, disabled there,
            // is enabled again here whether the write succeeded or not.
            _AppServer.OnSetDeviceConfig += (bool status) =>
            {
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                Dispatcher.BeginInvoke((Action)delegate ()
                {
                    if (status) { SetStatus(Properties.Resources.l_145); ToastWin.Show(Properties.Resources.l_145); }
                    else { SetStatus(Properties.Resources.l_147); ToastWin.Show(Properties.Resources.l_147); }

                    btnSaveConfig.IsEnabled = true;
                });
            };

            // Receives the report that ends the connection chain.
            _AppServer.OnGetReport += (Report report) =>
            {
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                // SetStatus posts through the Dispatcher itself, so it can be called here off the
                // UI thread.
                SetStatus(Properties.Resources.l_148);
                Dispatcher.BeginInvoke((Action)delegate ()
                {
                    // Shows the summary only (isChart is false). The chart and the table are built
                    // when the Report panel is opened through ShowMenu.
                    ShowStatistical(report, false);
                });
            };

            _AppServer.Start();

            // Starts on the device panel. txtID is disabled because the ID comes from the device.
            ShowMenu(0);
            txtID.IsEnabled = false;

            #region Config
            // The hour combo holds plain strings, so later code selects an hour offset by its
            // string value.
            TimeZoneList = TempManage.Model.TimeZone.GetTimeZoneList();
            string[] timeZone = new string[TimeZoneList.Count];
            for (int i = 0; i < TimeZoneList.Count; i++)
            {
                timeZone[i] = TimeZoneList[i].TimeZoneName;
            }
            cbbTimeZone.ItemsSource = timeZone;

            // Minute choices are two-digit strings from "00" to "59", so each index equals its
            // minute. ShowConfig relies on this when it selects the device's minutes.
            string[] timeZone_m = new string[60];
            for (int i = 0; i < 60; i++)
            {
                timeZone_m[i] = (i).ToString().PadLeft(2, '0');
            }
            cbbTimeZoneMinute.ItemsSource = timeZone_m;

            try
            {
                // Splits the local UTC offset in hours at the decimal point. For example, 5.5
                // gives hours 5 and minutes "5", padded to "50", times 0.6 = 30; 5.75 gives 75 ×
                // 0.6 = 45.
                string[] offsetParts = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalHours.ToString().Split('.');
                if (offsetParts.Length > 1)
                {
                    _TimeZone = Convert.ToInt32(offsetParts[0]);
                    _TimeZone_Min = Convert.ToInt32(Convert.ToInt32(offsetParts[1].PadRight(2, '0')) * 0.6);
                }
                else
                {
                    _TimeZone = Convert.ToInt32(offsetParts[0]);
                }
                // Items in the time-zone list carry an explicit "+" for positive offsets and read
                // "UTC" for zero, so the selected value must be built the same way to match.
                cbbTimeZone.SelectedValue = _TimeZone > 0 ? "+" + _TimeZone : _TimeZone < 0 ? _TimeZone.ToString() : "UTC";
                // Minutes are selected as a padded two-digit string, e.g. 30 selects "30", and a
                // whole-hour zone selects "00".
                cbbTimeZoneMinute.SelectedValue = _TimeZone_Min.ToString().PadLeft(2, '0');
            }
            catch (Exception)
            {
                // Any failure in the offset parse falls back to selecting "UTC".
                cbbTimeZone.SelectedValue = "UTC";
            }

            // Three formats are offered until ShowConfig knows the device type. ShowConfig then
            // offers two, or all three fixed on the third for TempU08.
            cbbTimeFormat.ItemsSource = new string[] { "MM/DD/YY HH:MM:SS", "DD/MM/YY HH:MM:SS", "YY/MM/DD HH:MM:SS" };
            cbbTimeFormat.SelectedIndex = 0;

            cbbChartSet.ItemsSource = new string[] { Properties.Resources.l_149, Properties.Resources.l_150 };
            cbbChartSet.SelectedIndex = 0;

            // Both clock boxes are display only. The timer refreshes the PC clock, and ShowConfig
            // fills the device clock.
            txtDeviceDateTime.IsEnabled = false;
            txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(TimeFormat);
            txtDateTime.IsEnabled = false;

            // The start-time combos stay disabled until the timed-start option rbtStartup2 is
            // chosen.
            cbbStartTime_y.IsEnabled = false;
            cbbStartTime_mm.IsEnabled = false;
            cbbStartTime_d.IsEnabled = false;
            cbbStartTime_h.IsEnabled = false;
            cbbStartTime_m.IsEnabled = false;
            cbbStartTime_s.IsEnabled = false;

            //初始化下拉框
            SetComboBox(cbbLCD_m, 4);
            // SetComboBox(cbb, max) lists "00" up to max, so each index equals its value. The
            // maxima bound what the user can pick: interval hours 0–18, display minutes 0–4, and
            // delay seconds only "00".
            SetComboBox(cbbLCD_s, 59);
            SetComboBox(cbbInterval_h, 18);
            SetComboBox(cbbInterval_m, 59);
            SetComboBox(cbbInterval_s, 59);
            SetComboBox(cbbDelayTime_h, 4);
            SetComboBox(cbbDelayTime_m, 59);
            SetComboBox(cbbDelayTime_s, 0);
            SetComboBox(cbbAlarmDelayTime_h, 16);
            SetComboBox(cbbAlarmDelayTime_m, 59);
            SetComboBox(cbbAlarmDelayTime_s, 59);
            SetComboBoxYear(cbbStartTime_y, 2018, 2030);
            SetComboBoxMonth(cbbStartTime_mm);
            SetComboBoxDay(cbbStartTime_d);
            SetComboBox(cbbStartTime_h, 23);
            SetComboBox(cbbStartTime_m, 59);
            SetComboBox(cbbStartTime_s, 59);

            //设定Index
            cbbInterval_m.SelectedIndex = 10;
            // Defaults are set by index, which equals the value: interval 10 minutes, start delay
            // 30 minutes, display 15 seconds and alarm delay 10 minutes.
            cbbDelayTime_m.SelectedIndex = 30;
            cbbLCD_s.SelectedIndex = 15;
            cbbAlarmDelayTime_m.SelectedIndex = 10;
            // The year list starts at 2018, so the current year minus 2018 is its index. Months
            // and days are one-based, so one is subtracted from each.
            cbbStartTime_y.SelectedIndex = DateTime.Now.Year - 2018;
            cbbStartTime_mm.SelectedIndex = DateTime.Now.Month - 1;
            cbbStartTime_d.SelectedIndex = DateTime.Now.Day - 1;
            cbbStartTime_h.SelectedIndex = DateTime.Now.Hour;
            cbbStartTime_m.SelectedIndex = DateTime.Now.Minute;
            cbbStartTime_s.SelectedIndex = DateTime.Now.Second;

            labLT_Control.Content = Properties.Resources.l_062 + "L1";
            labHT_Control.Content = Properties.Resources.l_063 + "H1";
            #endregion

            #region Data
            // Semicolons in the resource text become line breaks in the tips box.
            labBackupDataTips.Text = Properties.Resources.l_113.Replace(";", "\r\n");
            #endregion

            #region Setting
            // en-US gets a second date format and other languages get one. This matches the clamp
            // to index 0 that ShowSetting applies for zh-CN.
            if (AppServer.AppLanguage == "en-US")
                cbbSettingDateTimeFormat.ItemsSource = new string[] { "YY/MM/DD HH:MM:SS", "DD/MM/YY HH:MM:SS" };
            else
                cbbSettingDateTimeFormat.ItemsSource = new string[] { "YY/MM/DD HH:MM:SS" };

            // The order of these items matches the language codes in ShowSetting and
            // btnSettingSave_Click: 0 is zh-CN, 1 en-US and 2 ja.
            cbbSettingLanguage.ItemsSource = new string[] { "中文", "English", "日本語" };

            cbbTimeFormat.SelectedIndex = 0;
            cbbSettingLanguage.SelectedIndex = 0;

            // Loads Setting.xml into _AppServer.AppSetting and fills the settings panel. It sets
            // cbbSettingLanguage from the saved language after the default index chosen above.
            ShowSetting();

            labVersion.Content = GetVersion();

            btnCheckUpdate.Visibility = Visibility.Hidden;
            #endregion

            // One-second timer. Its handler runs off the UI thread, touches controls only through
            // BeginInvoke and swallows every exception.
            _Timer = new System.Timers.Timer(1000);
            _Timer.Enabled = true;
            _Timer.Elapsed += (object sender, ElapsedEventArgs e) =>
            {
                try
                {
                    // While IsReadWrite is set the tick does nothing at all, neither the clock nor
                    // the status.
                    if (_AppServer.IsReadWrite) return;

                    //设备时间
                    Dispatcher.BeginInvoke((Action)delegate ()
                    {
                        txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(TimeFormat);
                    });

                    //显示连接状态
                    if ((DateTime.Now - LastStatusTime).TotalSeconds > 5)
                    {
                        // Once the status is more than five seconds old it is replaced. A loaded
                        // report of known type gives its device type plus the connected text; a
                        // disconnected server gives l_264 unless IsUseRemoveDevice is set.
                        Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                        if (_AppServer.IsConnected)
                        {
                            if (_AppServer._Report != null && _AppServer._Report.DType != DeviceType.Unknown)
                                SetStatus(_AppServer.GetDeviceType(_AppServer._Report.DType) + " " + Properties.Resources.l_136);
                        }
                        else
                        {
                            if (!_AppServer.IsUseRemoveDevice)
                                SetStatus(Properties.Resources.l_264);
                        }
                    }
                }
                catch (Exception)
                {

                }
            };

            _Timer.Start();
        }

        /// <summary>
        /// Shows one of eight panels by index: 0 device, 1 report, 2 config, 3 data, 4
        /// import/export, 5 backup, 6 setting and 7 info. Each panel is hidden in turn and shown
        /// when its index matches. The report and config panels are gated, and their early return
        /// skips the hiding of the later panels, which keep their current visibility.
        /// </summary>
        public void ShowMenu(int i)
        {
            gDevice.Visibility = Visibility.Hidden;
            if (i == 0) gDevice.Visibility = Visibility.Visible;

            gReport.Visibility = Visibility.Hidden;
            if (i == 1)
            {
                // The report panel needs an enabled Report button and a last report. It is redrawn
                // with chart and table each time it opens.
                if (!btnReport.IsEnabled) return;
                if (_LastReport == null) return;
                ShowStatistical(_LastReport, true);
                gReport.Visibility = Visibility.Visible;
            }

            gConfig.Visibility = Visibility.Hidden;
            if (i == 2)
            {
                // Config opens only while btnConfig is enabled; OnConnected sets that and
                // OnDisconnected clears it.
                if (!btnConfig.IsEnabled) return;
                gConfig.Visibility = Visibility.Visible;
            }

            gData.Visibility = Visibility.Hidden;
            if (i == 3)
            {
                gData.Visibility = Visibility.Visible;
            }

            gImportExport.Visibility = Visibility.Hidden;
            if (i == 4)
            {
                gImportExport.Visibility = Visibility.Visible;
            }

            gBackup.Visibility = Visibility.Hidden;
            if (i == 5)
            {
                gBackup.Visibility = Visibility.Visible;
            }

            gSetting.Visibility = Visibility.Hidden;
            if (i == 6)
            {
                gSetting.Visibility = Visibility.Visible;
            }

            gInfo.Visibility = Visibility.Hidden;
            if (i == 7)
            {
                gInfo.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Drops the current device and restarts the server. The button is disabled during the work
        /// and enabled again in the finally block.
        /// </summary>
        private void btnDisConnection_Click(object sender, RoutedEventArgs e)
        {
            btnDisConnection.IsEnabled = false;
            try
            {
                // A transfer in progress needs confirmation; answering No leaves everything
                // untouched.
                if (_AppServer.IsReadWrite)
                {
                    MessageBoxResult result = MessageBox.Show(Properties.Resources.l_266, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.No) { btnDisConnection.IsEnabled = true; return; }
                }

                // Dispose is followed by Start on the same instance. No new AppServer is created,
                // so no handlers are attached again here.
                _AppServer.RemoveDevice(false);
                _AppServer.Dispose();
                _AppServer.Start();
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_267, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnDisConnection.IsEnabled = true;
            }
        }

        /// <summary>
        /// Posts a status text to labStatus and stamps LastStatusTime on the UI thread, so any
        /// thread may call it. Null or empty text is ignored and does not restart the five-second
        /// window.
        /// </summary>
        public void SetStatus(string statusMsg)
        {
            if (string.IsNullOrEmpty(statusMsg)) return;
            Dispatcher.BeginInvoke((Action)delegate ()
            {
                labStatus.Content = statusMsg;
                LastStatusTime = DateTime.Now;
            });
        }

        /// <summary>
        /// Fills the summary labels from a report, or clears them for null. The report is cloned
        /// into _Report, which the chart, the table and the exports use, while the object passed in
        /// becomes _LastReport. isChart also rebuilds the chart and the table. An exception is
        /// shown in a message box, and the labels keep whatever was filled before it.
        /// </summary>
        public void ShowStatistical(Report report, bool isChart)
        {
            try
            {
                if (report != null)
                {
                    btnReport.IsEnabled = true;
                    _Report = (Report)report.Clone();

                    labDeviceBeginTime.Content = _AppServer.GetDateTime(report.BeginTime);
                    labDeviceEndTime.Content = _AppServer.GetDateTime(report.EndTime);

                    labDeviceTotalData.Content = report.DataCount;
                    // TotalTime is taken as milliseconds, while StartDelay and LogInterval below
                    // are taken as seconds.
                    labDeviceTotalTime.Content = _AppServer.GetTimeSpan(TimeSpan.FromMilliseconds(report.TotalTime));
                    //TMax                    
                    labDeviceMAX.Content = (report.T_Max != -1000 ? report.GetStringTemperature(report.T_Max) : "--") + "  " + (report.H_Max != -1000 ? report.H_Max.ToString() : "--") + "%";
                    //TMin
                    labDeviceMIN.Content = (report.T_Min != -1000 ? report.GetStringTemperature(report.T_Min) : "--") + "  " + (report.H_Min != -1000 ? report.H_Min.ToString() : "--") + "%";
                    //Average Temperature
                    labDeviceAVGT.Content = (report.T_Average != -1000 ? report.GetStringTemperature(report.T_Average) : "--") + "  " + (report.H_Average != -1000 ? report.H_Average.ToString() : "--") + "%";
                    // The code treats -1000 as no value here and in the three pairs above, and
                    // shows "--" for it. For example, a maximum temperature with H_Max of -1000
                    // shows the formatted temperature followed by "--%".
                    labDeviceMKT.Content = (report.MKT != -1000 ? report.GetStringTemperature(report.MKT) : "--");

                    labDeviceStartDelay.Content = _AppServer.GetTimeSpan(TimeSpan.FromSeconds(report.StartDelay));
                    labDeviceLogInterval.Content = _AppServer.GetTimeSpan(TimeSpan.FromSeconds(report.LogInterval));

                    // Start mode codes 1 and 2 have their own texts; any other code, 0 included,
                    // uses the first text.
                    string startMode = Properties.Resources.l_151;
                    if (report.StartMode == 1) startMode = Properties.Resources.l_152;
                    else if (report.StartMode == 2) startMode = Properties.Resources.l_304;
                    labDeviceStartMode.Content = startMode;

                    // Stop modes 1, 2, 4, 5 and 10 have their own texts; every other code, 3
                    // included, shows l_153.
                    string stopMode = Properties.Resources.l_153;
                    if (report.StopMode == 1) stopMode = Properties.Resources.l_154;
                    else if (report.StopMode == 2) stopMode = Properties.Resources.l_155;
                    else if (report.StopMode == 4) stopMode = Properties.Resources.l_156;
                    else if (report.StopMode == 5) stopMode = Properties.Resources.l_305;
                    else if (report.StopMode == 10) stopMode = Properties.Resources.l_306;
                    labDeviceStopMode.Content = stopMode;

                    labDeviceDescription.Text = report.Description;

                    // The chart and the table read _Report, so they are drawn only after the clone
                    // above is in place.
                    if (isChart) { ShowReportChart(); ShowReportTable(); }
                    _LastReport = report;
                }
                else
                {
                    // Without a report the Report button is disabled, which also keeps ShowMenu
                    // from opening the report panel.
                    btnReport.IsEnabled = false;
                    _Report = null;
                    labDeviceBeginTime.Content = "--";
                    labDeviceEndTime.Content = "--";
                    labDeviceTotalData.Content = 0;
                    labDeviceTotalTime.Content = "--";
                    labDeviceMAX.Content = "--";
                    labDeviceMIN.Content = "--";
                    labDeviceAVGT.Content = "--";
                    labDeviceMKT.Content = "--";
                    labDeviceStartDelay.Content = "--";
                    labDeviceLogInterval.Content = "--";
                    labDeviceStartMode.Content = "--";
                    labDeviceStopMode.Content = "--";
                    labDeviceDescription.Text = "";
                    _LastReport = null;
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        #region Config
        /// <summary>
        /// Copies a device configuration into the editor. A value of -1 for times and flags, or
        /// -1000 for alarm limits and calibration, is taken as absent: its controls are disabled or
        /// its layout hidden, and GetConfig later reads a hidden layout as absent too. GetTime
        /// splits seconds into hour, minute and second indexes. An exception stops the filling
        /// silently, and later controls keep their previous state.
        /// </summary>
        private void ShowConfig(DeviceConfig config)
        {
            try
            {
                txtID.Text = config.ID;

                // The interval combos are disabled first and enabled only when the device reports
                // an interval; otherwise the previous selection stays.
                cbbInterval_h.IsEnabled = false;
                cbbInterval_m.IsEnabled = false;
                cbbInterval_s.IsEnabled = false;

                if (config.Interval > -1)
                {
                    cbbInterval_h.IsEnabled = true;
                    cbbInterval_m.IsEnabled = true;
                    cbbInterval_s.IsEnabled = true;

                    // Indexes equal values, so an interval of 3725 seconds gives [1, 2, 5] and
                    // selects 01:02:05.
                    cbbInterval_h.SelectedIndex = GetTime(config.Interval)[0];
                    cbbInterval_m.SelectedIndex = GetTime(config.Interval)[1];
                    cbbInterval_s.SelectedIndex = GetTime(config.Interval)[2];
                }

                cbbDelayTime_h.IsEnabled = false;
                cbbDelayTime_m.IsEnabled = false;
                cbbDelayTime_s.IsEnabled = false;

                if (config.DelayTime > -1)
                {
                    cbbDelayTime_h.IsEnabled = true;
                    cbbDelayTime_m.IsEnabled = true;
                    cbbDelayTime_s.IsEnabled = true;

                    cbbDelayTime_h.SelectedIndex = GetTime(config.DelayTime)[0];
                    cbbDelayTime_m.SelectedIndex = GetTime(config.DelayTime)[1];
                    cbbDelayTime_s.SelectedIndex = GetTime(config.DelayTime)[2];
                }

                // The hour offset is selected by the list index from TimeZone.GetIndex, and the
                // minutes directly, because each index equals its minute.
                cbbTimeZone.SelectedIndex = TempManage.Model.TimeZone.GetIndex(config.Timezone[0]);
                cbbTimeZoneMinute.SelectedIndex = config.Timezone[1];

                // Only entry 0 of the alarm list goes into the text boxes; the whole list is kept
                // for GetConfig and the alarm dialog.
                layoutTempAlarmSetting.Visibility = Visibility.Hidden;
                if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
                {
                    layoutTempAlarmSetting.Visibility = Visibility.Visible;

                    AlarmSetting alarmSetting = config.TemperatureAlarmList[0];
                    // A disabled limit, or one of -1000, leaves its text box as it was, text and
                    // enabled state included.
                    if (alarmSetting.H_Enable)
                    {
                        if (alarmSetting.H != -1000)
                        {
                            txtHT.IsEnabled = true;
                            txtHT.Text = alarmSetting.H.ToString();
                        }
                    }
                    if (alarmSetting.L_Enable)
                    {
                        if (alarmSetting.L != -1000)
                        {
                            txtLT.IsEnabled = true;
                            txtLT.Text = alarmSetting.L.ToString();
                        }
                    }

                    // The field refers to the configuration's own list, so the dialogs and
                    // GetConfig change entries in that list.
                    TemperatureAlarmList = config.TemperatureAlarmList;
                }
                else
                {
                    TemperatureAlarmList = null;
                }

                layoutHumidityAlarmSetting.Visibility = Visibility.Hidden;
                if (config.HumidityAlarmList != null && config.HumidityAlarmList.Count > 0)
                {
                    layoutHumidityAlarmSetting.Visibility = Visibility.Visible;

                    AlarmSetting alarmSetting = config.HumidityAlarmList[0];
                    if (alarmSetting.H_Enable)
                    {
                        if (alarmSetting.H != -1000)
                        {
                            txtHH.IsEnabled = true;
                            txtHH.Text = alarmSetting.H.ToString();
                        }
                    }
                    if (alarmSetting.L_Enable)
                    {
                        if (alarmSetting.L != -1000)
                        {
                            txtLH.IsEnabled = true;
                            txtLH.Text = alarmSetting.L.ToString();
                        }
                    }

                    HumidityAlarmList = config.HumidityAlarmList;
                }
                else
                {
                    HumidityAlarmList = null;
                }

                // With one alarm delay shared by all levels, the per-level dialog buttons are
                // hidden. Without it, the dialogs edit the delays level by level.
                layoutAlarmDelayTime.Visibility = Visibility.Hidden;
                if (config.AlarmDelayTime > -1)
                {
                    layoutAlarmDelayTime.Visibility = Visibility.Visible;
                    btnTempAlarmSetting.Visibility = Visibility.Hidden;
                    btnHumidityAlarmSetting.Visibility = Visibility.Hidden;

                    cbbAlarmDelayTime_h.SelectedIndex = GetTime(config.AlarmDelayTime)[0];
                    cbbAlarmDelayTime_m.SelectedIndex = GetTime(config.AlarmDelayTime)[1];
                    cbbAlarmDelayTime_s.SelectedIndex = GetTime(config.AlarmDelayTime)[2];
                }
                else
                {
                    btnTempAlarmSetting.Visibility = Visibility.Visible;
                    btnHumidityAlarmSetting.Visibility = Visibility.Visible;
                }

                // The checkbox is the inverse of IsButtonStop: it is checked when the flag is
                // false, and GetConfig inverts it back.
                ccbButtonStop.IsChecked = true;
                if (config.IsButtonStop) ccbButtonStop.IsChecked = false;

                // A device clock of 0 or less leaves the box as it was.
                if (config.DeviceDateTime > 0)
                    txtDeviceDateTime.Text = DateTimeUtil.GetDateTime(config.DeviceDateTime).ToString(TimeFormat);

                // TempU08 uses the third format, fixed. Other types choose between the first two
                // and take the device's index only when it is in range, so an index of 2 falls
                // back to 0.
                if (config.DType == DeviceType.TempU08)
                {
                    cbbTimeFormat.ItemsSource = new string[] { "MM/DD/YY HH:MM:SS", "DD/MM/YY HH:MM:SS", "YY/MM/DD HH:MM:SS" };
                    cbbTimeFormat.IsEnabled = false;
                    cbbTimeFormat.SelectedIndex = 2;
                }
                else
                {
                    cbbTimeFormat.ItemsSource = new string[] { "MM/DD/YY HH:MM:SS", "DD/MM/YY HH:MM:SS" };
                    cbbTimeFormat.IsEnabled = true;
                    cbbTimeFormat.SelectedIndex = 0;

                    if (cbbTimeFormat.Items.Count > config.TimeFormat)
                        cbbTimeFormat.SelectedIndex = config.TimeFormat;
                }

                // ChartSet 1 selects the second choice, and any other value the first.
                cbbChartSet.SelectedIndex = 0;
                if (config.ChartSet == 1)
                    cbbChartSet.SelectedIndex = 1;

                // A calibration of -1000 hides its layout. GetConfig reads the temperature
                // calibration from its box even when hidden, but the humidity calibration only
                // when shown.
                layoutTemperatureCalibration.Visibility = Visibility.Hidden;
                if (config.TemperatureCalibration != -1000)
                {
                    layoutTemperatureCalibration.Visibility = Visibility.Visible;
                    txtTemperatureCalibration.Text = config.TemperatureCalibration.ToString();
                }

                layoutHumidityCalibration.Visibility = Visibility.Hidden;
                if (config.HumidityCalibration != -1000)
                {
                    layoutHumidityCalibration.Visibility = Visibility.Visible;
                    txtHumidityCalibration.Text = config.HumidityCalibration.ToString();
                }

                // Immediate start is the default. A StartTime above -1 switches to timed start and
                // shows that time.
                rbtStartup1.IsChecked = true;
                cbbStartTime_y.IsEnabled = false;
                cbbStartTime_mm.IsEnabled = false;
                cbbStartTime_d.IsEnabled = false;
                cbbStartTime_h.IsEnabled = false;
                cbbStartTime_m.IsEnabled = false;
                cbbStartTime_s.IsEnabled = false;
                if (config.StartTime > -1)
                {
                    rbtStartup2.IsChecked = true;
                    cbbStartTime_y.IsEnabled = true;
                    cbbStartTime_mm.IsEnabled = true;
                    cbbStartTime_d.IsEnabled = true;
                    cbbStartTime_h.IsEnabled = true;
                    cbbStartTime_m.IsEnabled = true;
                    cbbStartTime_s.IsEnabled = true;

                    string year = DateTimeUtil.GetDateTime(config.StartTime).Year.ToString();
                    string month = DateTimeUtil.GetDateTime(config.StartTime).Month.ToString();
                    string day = DateTimeUtil.GetDateTime(config.StartTime).Day.ToString();
                    string hour = DateTimeUtil.GetDateTime(config.StartTime).Hour.ToString();
                    string minute = DateTimeUtil.GetDateTime(config.StartTime).Minute.ToString();
                    string second = DateTimeUtil.GetDateTime(config.StartTime).Second.ToString();
                    // Years up to 2018 select index 0; later years select their offset from 2018.
                    if (Convert.ToInt32(year) > 2018) cbbStartTime_y.SelectedIndex = Convert.ToInt32(year) - 2018;
                    else cbbStartTime_y.SelectedIndex = 0;

                    if (Convert.ToInt32(month) > 0) cbbStartTime_mm.SelectedIndex = Convert.ToInt32(month) - 1;
                    else cbbStartTime_mm.SelectedIndex = 0;

                    if (Convert.ToInt32(day) > 0) cbbStartTime_d.SelectedIndex = Convert.ToInt32(day) - 1;
                    else cbbStartTime_d.SelectedIndex = 0;

                    // Hour, minute and second equal their indexes.
                    cbbStartTime_h.SelectedIndex = Convert.ToInt32(hour);
                    cbbStartTime_m.SelectedIndex = Convert.ToInt32(minute);
                    cbbStartTime_s.SelectedIndex = Convert.ToInt32(second);
                }
                else
                {
                    // Without a start time, the combos show the current local time.
                    cbbStartTime_y.SelectedIndex = DateTime.Now.Year - 2018;
                    cbbStartTime_mm.SelectedIndex = DateTime.Now.Month - 1;
                    cbbStartTime_d.SelectedIndex = DateTime.Now.Day - 1;
                    cbbStartTime_h.SelectedIndex = DateTime.Now.Hour;
                    cbbStartTime_m.SelectedIndex = DateTime.Now.Minute;
                    cbbStartTime_s.SelectedIndex = DateTime.Now.Second;
                }

                rbtLCD1.IsChecked = true;
                cbbLCD_m.IsEnabled = false;
                cbbLCD_s.IsEnabled = false;
                // LCD is in seconds, and only its minutes and seconds are shown: 60 gives [0, 1,
                // 0] and selects 01:00.
                if (config.LCD > -1)
                {
                    rbtLCD2.IsChecked = true;
                    cbbLCD_m.IsEnabled = true;
                    cbbLCD_s.IsEnabled = true;
                    cbbLCD_m.SelectedIndex = GetTime(config.LCD)[1];
                    cbbLCD_s.SelectedIndex = GetTime(config.LCD)[2];
                }

                // RepeateStart and FullCoverage are flags. A value above -1 shows the checkbox,
                // and only 1 checks it.
                layoutRepeateStart.Visibility = Visibility.Hidden;
                if (config.RepeateStart > -1)
                {
                    layoutRepeateStart.Visibility = Visibility.Visible;
                    if (config.RepeateStart == 1) ccbRepeateStart.IsChecked = true;
                    else ccbRepeateStart.IsChecked = false;
                }

                layoutFullCoverage.Visibility = Visibility.Hidden;
                if (config.FullCoverage > -1)
                {
                    layoutFullCoverage.Visibility = Visibility.Visible;
                    if (config.FullCoverage == 1) ccbFullCoverage.IsChecked = true;
                    else ccbFullCoverage.IsChecked = false;
                }

                txtDescription.Text = config.Description;

                // Range hint for the high limit by unit (0 is Celsius) and type. TempU08 shows the
                // wider range that GetConfig checks for it.
                if (config.TemperatureUnit == 0)
                {
                    labHT.Content = "[-30,60]℃";
                    if (config.DType == DeviceType.TempU08) labHT.Content = "[-60,160]℃";
                }
                else
                {
                    labHT.Content = "[-22,140]℉";
                    if (config.DType == DeviceType.TempU08) labHT.Content = "[-76,320]℉";
                }

                // TempU08 and TempU04 hide the chart setting, though GetConfig still writes
                // cbbChartSet for them.
                if (config.DType == DeviceType.TempU08 || config.DType == DeviceType.TempU04)
                    layoutChartSet.Visibility = Visibility.Hidden;
                else
                    layoutChartSet.Visibility = Visibility.Visible;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Validates the editor and builds a DeviceConfig for writing to the device or saving as a
        /// template. The first failed check shows a message and returns null, and a parse exception
        /// anywhere returns null with a general message. Temperatures are checked and written in
        /// Celsius. The alarm lists held in the fields are changed in place and attached to the
        /// result.
        /// </summary>
        private DeviceConfig GetConfig()
        {
            try
            {
                //Interval
                int Interval = Convert.ToInt32(cbbInterval_h.Text) * 60 * 60 +
                                Convert.ToInt32(cbbInterval_m.Text) * 60 +
                                Convert.ToInt32(cbbInterval_s.Text);

                // The interval is the three combos in seconds, so 0:10:00 is 600. The allowed
                // range is 10 to 65535 seconds, and GetTimeString(65535) shows the upper bound as
                // 18:12:15.
                if (Interval < 10 || Interval > 65535)
                {
                    MessageBox.Show(Properties.Resources.l_160 + " [00:00:10 - " + GetTimeString(65535) + "] ", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    cbbInterval_h.Focus();
                    return null;
                }

                //DelayTime
                int DelayTime = Convert.ToInt32(cbbDelayTime_h.Text) * 60 * 60 +
                    Convert.ToInt32(cbbDelayTime_m.Text) * 60 +
                    Convert.ToInt32(cbbDelayTime_s.Text);

                // The start delay may be 0 to 15300 seconds, shown as 04:15:00; its seconds combo
                // offers only 00.
                if (DelayTime < 0 || DelayTime > 15300)
                {
                    MessageBox.Show(Properties.Resources.l_161 + " [00:00:00 - " + GetTimeString(15300) + "] ", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    cbbDelayTime_h.Focus();
                    return null;
                }

                //StartTime
                string strDateTime = cbbStartTime_y.Text.Trim() + "/" +
                                        cbbStartTime_mm.Text.Trim() + "/" +
                                        cbbStartTime_d.Text.Trim() + " " +
                                        cbbStartTime_h.Text.Trim() + ":" +
                                        cbbStartTime_m.Text.Trim() + ":" +
                                        cbbStartTime_s.Text.Trim();
                // The start-time string is built in every case but parsed only for a timed start.
                // A day the month lacks, such as day 31 in a 30-day month, throws and is reported.
                // A time already past asks whether to go on.
                if (rbtStartup2.IsChecked == true)
                {
                    try
                    {
                        DateTime dtStartTime = Convert.ToDateTime(strDateTime);
                        if ((dtStartTime - DateTime.Now).TotalSeconds < 0)
                        {
                            MessageBoxResult result = MessageBox.Show(Properties.Resources.l_163, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (result == MessageBoxResult.No)
                            {
                                return null;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(Properties.Resources.l_164, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbStartTime_y.Focus();
                        return null;
                    }
                }
                //LCD
                int LCD = Convert.ToInt32(cbbLCD_m.Text) * 60 + Convert.ToInt32(cbbLCD_s.Text);
                // An enabled display time must be 10 to 240 seconds (00:04:00). The minute combo
                // allows up to 4, so 04:59 gives 299 and is rejected.
                if (rbtLCD2.IsChecked == true && (LCD < 10 || LCD > 240))
                {
                    MessageBox.Show(Properties.Resources.l_165 + " [00:00:10 - " + GetTimeString(240) + "] !", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return null;
                }
                //Temperature
                if (layoutTempAlarmSetting.Visibility == Visibility.Visible)
                {
                    // An empty limit box takes the focus, and the method returns null without a
                    // message.
                    if (txtLT.Text == "") { txtLT.Focus(); return null; }
                    if (txtHT.Text == "") { txtHT.Focus(); return null; }
                    // The limits are checked and written in Celsius: boxes shown in Fahrenheit
                    // are turned back first.
                    if (TemperatureUnit == 1) rbtTemperatureUnit1_Checked(this, null);

                    // TempU08 allows -60 to 160 °C and other types -30 to 60 °C, with the low
                    // limit strictly below the high.
                    if (_Device.DType == DeviceType.TempU08)
                    {
                        if (!(Convert.ToDouble(txtLT.Text) >= -60 && Convert.ToDouble(txtLT.Text) <= 160 &&
                            Convert.ToDouble(txtHT.Text) >= -60 && Convert.ToDouble(txtHT.Text) <= 160 &&
                            Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                        {
                            MessageBox.Show(Properties.Resources.l_157 + " [-60-160]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            txtLT.Focus();
                            return null;
                        }

                        // With a second alarm entry, the first-level limits must lie inside its
                        // enabled limits by at least 0.5. A second low of 2 rejects a first low of
                        // 2.3 (difference 0.3) and accepts 2.5.
                        if (TemperatureAlarmList != null && TemperatureAlarmList.Count > 1)
                        {
                            if (TemperatureAlarmList[1].L_Enable && (Convert.ToDouble(txtLT.Text) <= TemperatureAlarmList[1].L || Math.Abs(Convert.ToDouble(txtLT.Text) - TemperatureAlarmList[1].L) < 0.5))
                            {
                                MessageBox.Show(Properties.Resources.l_291, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return null;
                            }
                            if (TemperatureAlarmList[1].H_Enable && (Convert.ToDouble(txtHT.Text) >= TemperatureAlarmList[1].H || Math.Abs(Convert.ToDouble(txtHT.Text) - TemperatureAlarmList[1].H) < 0.5))
                            {
                                MessageBox.Show(Properties.Resources.l_292, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return null;
                            }
                        }
                    }
                    else
                    {
                        if (!(Convert.ToDouble(txtLT.Text) >= -30 && Convert.ToDouble(txtLT.Text) <= 60 &&
                            Convert.ToDouble(txtHT.Text) >= -30 && Convert.ToDouble(txtHT.Text) <= 60 &&
                            Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                        {
                            MessageBox.Show(Properties.Resources.l_157 + " [-30-60]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            txtLT.Focus();
                            return null;
                        }
                    }
                }
                //Humidity
                if (layoutHumidityAlarmSetting.Visibility == Visibility.Visible)
                {
                    if (txtLH.Text == "") { txtLH.Focus(); return null; }
                    if (txtHH.Text == "") { txtHH.Focus(); return null; }
                    // Humidity limits must be within 0 to 100, with the low limit strictly below
                    // the high.
                    if (!(Convert.ToDouble(txtLH.Text) >= 0 && Convert.ToDouble(txtLH.Text) <= 100 &&
                        Convert.ToDouble(txtHH.Text) >= 0 && Convert.ToDouble(txtHH.Text) <= 100 &&
                        Convert.ToDouble(txtLH.Text) < Convert.ToDouble(txtHH.Text)))
                    {
                        MessageBox.Show(Properties.Resources.l_158 + " [0-100]！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        txtLH.Focus();
                        return null;
                    }
                }
                //AlarmDelayTime
                int AlarmDelayTime = -1;
                // AlarmDelayTime stays -1 while its layout is hidden, which ShowConfig reads as no
                // shared delay. When shown, it must be 0 to 57600 seconds, that is up to 16:00:00.
                if (layoutAlarmDelayTime.Visibility == Visibility.Visible)
                {
                    AlarmDelayTime = Convert.ToInt32(cbbAlarmDelayTime_h.Text) * 60 * 60 +
                                        Convert.ToInt32(cbbAlarmDelayTime_m.Text) * 60 +
                                        Convert.ToInt32(cbbAlarmDelayTime_s.Text);
                    if (AlarmDelayTime < 0 || AlarmDelayTime > 57600)
                    {
                        MessageBox.Show(Properties.Resources.l_159 + " [00:00:00 - " + GetTimeString(57600) + "] ", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbAlarmDelayTime_h.Focus();
                        return null;
                    }
                }

                //TemperatureCalibration
                double TemperatureCalibration = Convert.ToDouble(txtTemperatureCalibration.Text);
                // Temperature calibration must be within -5 to 5. The box is read whether or not
                // its layout is shown.
                if (!(TemperatureCalibration >= -5 && TemperatureCalibration <= 5))
                { MessageBox.Show(Properties.Resources.l_166 + " [-5-5]℃!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification); return null; }
                //HumidityCalibration
                double HumidityCalibration = -1000d;
                // Humidity calibration stays -1000 while hidden, the same absent marker ShowConfig
                // uses; when shown it must be within -20 to 20.
                if (layoutHumidityCalibration.Visibility == Visibility.Visible)
                {
                    HumidityCalibration = Convert.ToDouble(txtHumidityCalibration.Text);
                    if (!(HumidityCalibration >= -20 && HumidityCalibration <= 20))
                    { MessageBox.Show(Properties.Resources.l_167 + " [-20-20]%!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification); return null; }
                }

                // After trimming, the description may hold 55 characters on TempU08 and 27 on
                // other types.
                if (_Device.DType == DeviceType.TempU08)
                {
                    if (txtDescription.Text.Trim().Length > 55)
                    {
                        MessageBox.Show(string.Format(Properties.Resources.l_168, 55), Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return null;
                    }
                }
                else
                {
                    if (txtDescription.Text.Trim().Length > 27)
                    {
                        MessageBox.Show(string.Format(Properties.Resources.l_168, 27), Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return null;
                    }
                }

                // Starts from the device and then overrides each edited field. TemperatureUnit 0
                // matches the Celsius values checked above.
                DeviceConfig config = new DeviceConfig(_Device);
                config.TemperatureUnit = 0;

                double HT = -1000d, LT = -1000d;
                if (layoutTempAlarmSetting.Visibility == Visibility.Visible)
                {
                    HT = Convert.ToDouble(txtHT.Text);
                    LT = Convert.ToDouble(txtLT.Text);
                    // Writes the limits into entry 0. With a shared delay it also writes both of
                    // that entry's delays, so a 600-second alarm delay sets H_DelayTime and
                    // L_DelayTime to 600.
                    if (TemperatureAlarmList.Count > 0)
                    {
                        TemperatureAlarmList[0].H = HT;
                        TemperatureAlarmList[0].L = LT;
                    }
                    if (AlarmDelayTime > -1)
                    {
                        TemperatureAlarmList[0].H_DelayTime = AlarmDelayTime;
                        TemperatureAlarmList[0].L_DelayTime = AlarmDelayTime;
                    }
                    config.TemperatureAlarmList = TemperatureAlarmList;
                }

                double HH = -1000d, LH = -1000d;
                if (layoutHumidityAlarmSetting.Visibility == Visibility.Visible)
                {
                    // The humidity limits are converted with ToInt32, so a decimal in these boxes
                    // throws and the general error is shown.
                    HH = Convert.ToInt32(txtHH.Text);
                    LH = Convert.ToInt32(txtLH.Text);
                    if (HumidityAlarmList.Count > 0)
                    {
                        HumidityAlarmList[0].H = HH;
                        HumidityAlarmList[0].L = LH;
                    }
                    if (AlarmDelayTime > -1)
                    {
                        HumidityAlarmList[0].H_DelayTime = AlarmDelayTime;
                        HumidityAlarmList[0].L_DelayTime = AlarmDelayTime;
                    }
                    config.HumidityAlarmList = HumidityAlarmList;
                }

                config.AlarmDelayTime = AlarmDelayTime;
                config.Interval = Interval;
                config.DelayTime = DelayTime;
                config.Timezone = new int[2];
                // The hour offset comes from the combo text: "UTC" is 0, otherwise the "+" is
                // dropped and the sign kept, so "+8" gives 8 and "-5" gives -5.
                if (cbbTimeZone.Text == "UTC") config.Timezone[0] = 0;
                else config.Timezone[0] = Convert.ToInt32(cbbTimeZone.Text.Replace("+", ""));
                // DST is written as 0 here in every case.
                config.DST = 0;
                if (ccbButtonStop.IsChecked == false) config.IsButtonStop = true;

                config.PDFLanguage = _AppServer.AppSetting.SysLanguage;
                // The device clock is set from UTC plus the editor's offset, the same time
                // txtDateTime shows.
                config.DeviceDateTime = DateTimeUtil.GetTimestamp(DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min));
                // Minutes are taken unsigned from the combo, e.g. "30", even for a negative hour
                // offset, whereas _TimeZone_Min carries the sign.
                config.Timezone[1] = Convert.ToInt32(cbbTimeZoneMinute.SelectedValue);
                config.TimeFormat = cbbTimeFormat.SelectedIndex;
                config.ChartSet = 0;
                if (cbbChartSet.SelectedIndex == 1) config.ChartSet = 1;
                config.TemperatureCalibration = TemperatureCalibration;
                config.HumidityCalibration = HumidityCalibration;

                // StartTime is the timestamp of the chosen date for a timed start and -1 for
                // immediate; LCD is likewise -1 when switched off.
                if (rbtStartup2.IsChecked == true)
                {
                    config.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(strDateTime));
                }
                else
                {
                    config.StartTime = -1;
                }
                if (rbtLCD2.IsChecked == true) config.LCD = LCD;
                else config.LCD = -1;

                // These flags are written only while their checkbox is shown; otherwise the value
                // from new DeviceConfig(_Device) stays.
                if (layoutRepeateStart.Visibility == Visibility.Visible)
                {
                    if (ccbRepeateStart.IsChecked == true) config.RepeateStart = 1; else config.RepeateStart = 0;
                }
                if (layoutFullCoverage.Visibility == Visibility.Visible)
                {
                    if (ccbFullCoverage.IsChecked == true) config.FullCoverage = 1; else config.FullCoverage = 0;
                }
                config.Description = txtDescription.Text.Trim();
                return config;
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_169, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return null;
            }
        }
        #endregion

        #region ConfigTemp
        /// <summary>
        /// Lists the saved templates for the current device in cbbConfig. A file matches when its
        /// name without extension contains the device type text, the firmware number and dashes,
        /// for example "-104-" after the type for firmware 104. The last match is selected. A
        /// missing folder makes GetFiles throw, and the list is cleared.
        /// </summary>
        private void ShowConfigTemp()
        {
            try
            {
                if (_Device == null) return;
                string[] dfiles = Directory.GetFiles(ConfigTempFilePath);
                List<string> dResult = new List<string>();
                for (int i = 0; i < dfiles.Length; i++)
                {
                    // Cuts off the folder and the extension: keeps the text after the last
                    // backslash, up to its last dot.
                    string fileName = dfiles[i].Substring(dfiles[i].LastIndexOf(@"\") + 1);
                    fileName = fileName.Substring(0, fileName.LastIndexOf("."));

                    if (fileName.IndexOf(_AppServer.GetDeviceType(_Device.DType) + "-" + _Device.FirmwareVersion.ToString() + "-") != -1)
                        dResult.Add(fileName);
                }
                if (dResult.Count > 0)
                {
                    cbbConfig.ItemsSource = dResult.ToArray();
                    cbbConfig.SelectedIndex = dResult.Count - 1;
                }
                else
                {
                    cbbConfig.ItemsSource = null;
                }
            }
            catch (Exception)
            {
                cbbConfig.ItemsSource = null;
            }
        }
        #endregion

        /// <summary>
        /// Reads the hour offset from the chosen item, with "UTC" as 0 and the "+" dropped, and
        /// gives the minutes the same sign. "-3" with 30 minutes makes _TimeZone_Min -30, so the
        /// clock shows UTC minus 3:30.
        /// </summary>
        private void cbbTimeZone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string strTimeZoneValue = cbbTimeZone.SelectedValue.ToString();
                if (strTimeZoneValue == "UTC") strTimeZoneValue = "0";
                strTimeZoneValue = strTimeZoneValue.Replace("+", "");
                _TimeZone = Convert.ToDouble(strTimeZoneValue);
                if (_TimeZone >= 0) _TimeZone_Min = Math.Abs(_TimeZone_Min);
                else _TimeZone_Min = Math.Abs(_TimeZone_Min) * -1;

                txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(TimeFormat);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The same sign rule applies when the minutes change: "45" under hour +5 gives +45, and
        /// under -9 it gives -45.
        /// </summary>
        private void cbbTimeZoneMinute_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                _TimeZone_Min = Convert.ToInt32(cbbTimeZoneMinute.SelectedValue.ToString());
                if (_TimeZone >= 0) _TimeZone_Min = Math.Abs(_TimeZone_Min);
                else _TimeZone_Min = Math.Abs(_TimeZone_Min) * -1;

                txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(TimeFormat);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Switches the limit boxes to Celsius, rounded to one decimal: 46.4 becomes (46.4 − 32) /
        /// 1.8 = 8. It does nothing when the boxes are already in Celsius, so a repeated event
        /// cannot convert twice. A parse failure skips the conversion, but the unit is still marked
        /// as Celsius.
        /// </summary>
        private void rbtTemperatureUnit1_Checked(object sender, RoutedEventArgs e)
        {
            if (TemperatureUnit == 0) return;
            try
            {
                double LT = Convert.ToDouble(txtLT.Text);
                double HT = Convert.ToDouble(txtHT.Text);

                txtLT.Text = Math.Round((LT - 32) / 1.8, 1).ToString();
                txtHT.Text = Math.Round((HT - 32) / 1.8, 1).ToString();

                labTemperatureCalibration.Content = "[-5,5]℃";
                labHT.Content = "[-30,60]℃";
                if (_Device != null && _Device.DType == DeviceType.TempU08) labHT.Content = "[-60,160]℃";
            }
            catch (Exception)
            {
            }
            TemperatureUnit = 0;
        }

        /// <summary>
        /// Reverse conversion: 8 becomes 8 × 1.8 + 32 = 46.4. The hints switch to Fahrenheit, so
        /// -30..60 °C becomes -22..140 °F and -60..160 °C becomes -76..320 °F.
        /// </summary>
        private void rbtTemperatureUnit2_Checked(object sender, RoutedEventArgs e)
        {
            if (TemperatureUnit == 1) return;
            try
            {
                double LT = Convert.ToDouble(txtLT.Text);
                double HT = Convert.ToDouble(txtHT.Text);

                txtLT.Text = Math.Round(LT * 1.8 + 32, 1).ToString();
                txtHT.Text = Math.Round(HT * 1.8 + 32, 1).ToString();

                labTemperatureCalibration.Content = "[-9,9]℉";
                labHT.Content = "[-22,140]℉";
                if (_Device != null && _Device.DType == DeviceType.TempU08) labHT.Content = "[-76,320]℉";
            }
            catch (Exception)
            {
            }
            TemperatureUnit = 1;
        }

        private void cbbTimeFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// With the first display option the LCD combos are off, and GetConfig writes LCD as -1.
        /// </summary>
        private void rbtLCD1_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                cbbLCD_m.IsEnabled = false;
                cbbLCD_s.IsEnabled = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// With the second display option the combos are on, and GetConfig checks 10 to 240
        /// seconds.
        /// </summary>
        private void rbtLCD2_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                cbbLCD_m.IsEnabled = true;
                cbbLCD_s.IsEnabled = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Immediate start: the start-time combos are off and the delay combos on.
        /// </summary>
        private void rbtStartup1_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                cbbStartTime_y.IsEnabled = false;
                cbbStartTime_mm.IsEnabled = false;
                cbbStartTime_d.IsEnabled = false;
                cbbStartTime_h.IsEnabled = false;
                cbbStartTime_m.IsEnabled = false;
                cbbStartTime_s.IsEnabled = false;

                cbbDelayTime_h.IsEnabled = true;
                cbbDelayTime_m.IsEnabled = true;
                cbbDelayTime_s.IsEnabled = true;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Timed start: the delay is reset to 00:00:00 and locked, so GetConfig writes DelayTime as
        /// 0.
        /// </summary>
        private void rbtStartup2_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                cbbStartTime_y.IsEnabled = true;
                cbbStartTime_mm.IsEnabled = true;
                cbbStartTime_d.IsEnabled = true;
                cbbStartTime_h.IsEnabled = true;
                cbbStartTime_m.IsEnabled = true;
                cbbStartTime_s.IsEnabled = true;

                cbbDelayTime_h.IsEnabled = false;
                cbbDelayTime_m.IsEnabled = false;
                cbbDelayTime_s.IsEnabled = false;

                cbbDelayTime_h.SelectedIndex = 0;
                cbbDelayTime_m.SelectedIndex = 0;
                cbbDelayTime_s.SelectedIndex = 0;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Checking the box asks for confirmation, then sets alarm type and delay to 0 in place for
        /// each enabled level of both lists. Declining unchecks the box, and unchecking it changes
        /// nothing.
        /// </summary>
        private void ccbFullCoverage_Click(object sender, RoutedEventArgs e)
        {
            if (ccbFullCoverage.IsChecked == true)
            {
                if (System.Windows.MessageBox.Show(Properties.Resources.l_302, Properties.Resources.l_146, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (TemperatureAlarmList != null)
                    {
                        foreach (AlarmSetting alarmSetting in TemperatureAlarmList)
                        {
                            if (alarmSetting.L_Enable) { alarmSetting.L_AlarmType = 0; alarmSetting.L_DelayTime = 0; }
                            if (alarmSetting.H_Enable) { alarmSetting.H_AlarmType = 0; alarmSetting.H_DelayTime = 0; }
                        }
                    }

                    if (HumidityAlarmList != null)
                    {
                        foreach (AlarmSetting alarmSetting in HumidityAlarmList)
                        {
                            if (alarmSetting.L_Enable) { alarmSetting.L_AlarmType = 0; alarmSetting.L_DelayTime = 0; }
                            if (alarmSetting.H_Enable) { alarmSetting.H_AlarmType = 0; alarmSetting.H_DelayTime = 0; }
                        }
                    }
                }
                else ccbFullCoverage.IsChecked = false;
            }
        }

        /// <summary>
        /// Opens the alarm dialog on the current temperature list. On OK the returned list replaces
        /// the field, and entry 0 fills the boxes. With full coverage on, the zeroing prompt runs
        /// again so that the dialog's new values are reset as well.
        /// </summary>
        private void btnTempAlarmSetting_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while the modal dialog is open and enabled again after it closes, whatever
            // the result.
            btnTempAlarmSetting.IsEnabled = false;
            AlarmSettingWindow window = new AlarmSettingWindow("Temperature", 0, TemperatureAlarmList);
            if (window.ShowDialog() == true)
            {
                TemperatureAlarmList = window._AlarmSettingList;
                if (TemperatureAlarmList != null && TemperatureAlarmList.Count > 0)
                {
                    txtLT.Text = TemperatureAlarmList[0].L.ToString();
                    txtHT.Text = TemperatureAlarmList[0].H.ToString();
                }

                if (ccbFullCoverage.IsChecked == true)
                {
                    if (MessageBox.Show(Properties.Resources.l_294 + ":" + Properties.Resources.l_302, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (TemperatureAlarmList != null)
                        {
                            foreach (AlarmSetting alarmSetting in TemperatureAlarmList)
                            {
                                if (alarmSetting.L_Enable) { alarmSetting.L_AlarmType = 0; alarmSetting.L_DelayTime = 0; }
                                if (alarmSetting.H_Enable) { alarmSetting.H_AlarmType = 0; alarmSetting.H_DelayTime = 0; }
                            }
                        }

                        if (HumidityAlarmList != null)
                        {
                            foreach (AlarmSetting alarmSetting in HumidityAlarmList)
                            {
                                if (alarmSetting.L_Enable) { alarmSetting.L_AlarmType = 0; alarmSetting.L_DelayTime = 0; }
                                if (alarmSetting.H_Enable) { alarmSetting.H_AlarmType = 0; alarmSetting.H_DelayTime = 0; }
                            }
                        }
                    }
                    else ccbFullCoverage.IsChecked = false;
                }
            }
            btnTempAlarmSetting.IsEnabled = true;
        }

        /// <summary>
        /// Same as the temperature dialog, without the full-coverage step.
        /// </summary>
        private void btnHumidityAlarmSetting_Click(object sender, RoutedEventArgs e)
        {
            btnHumidityAlarmSetting.IsEnabled = false;
            AlarmSettingWindow window = new AlarmSettingWindow("Humidity", 0, HumidityAlarmList);
            if (window.ShowDialog() == true)
            {
                HumidityAlarmList = window._AlarmSettingList;
                if (HumidityAlarmList != null && HumidityAlarmList.Count > 0)
                {
                    txtLH.Text = HumidityAlarmList[0].L.ToString();
                    txtHH.Text = HumidityAlarmList[0].H.ToString();
                }
            }
            btnHumidityAlarmSetting.IsEnabled = true;
        }

        /// <summary>
        /// Loads the template named in cbbConfig from the Config folder and shows it. The ID and
        /// the device clock are replaced with the current ID and now, so the editor keeps the
        /// connected device's ID. Nothing reaches the device until Save.
        /// </summary>
        private void btnConfigTempOpen_Click(object sender, RoutedEventArgs e)
        {
            btnConfigTempOpen.IsEnabled = false;
            try
            {
                //设备配置临时文件
                string name = cbbConfig.Text.Trim();
                if (string.IsNullOrEmpty(name)) { btnConfigTempOpen.IsEnabled = true; return; }
                string filePath = ConfigTempFilePath + name + ".config";
                if (!File.Exists(filePath)) { btnConfigTempOpen.IsEnabled = true; return; }
                using (StreamReader streamReader = new StreamReader(filePath))
                {
                    // Reads the XML that btnConfigTemp_Click wrote for this name.
                    DeviceConfig config = (DeviceConfig)ConfigTempXmlConvert.Deserialize(streamReader);
                    streamReader.Close();
                    config.ID = txtID.Text;
                    config.DeviceDateTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                    ShowConfig(config);
                    MessageBox.Show(Properties.Resources.l_170, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                }
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_171, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnConfigTempOpen.IsEnabled = true;
            }
        }

        /// <summary>
        /// Saves the editor as a template. GetConfig validates it, the user gives a name, and the
        /// XML goes to the Config folder. A file of the same name is overwritten, and the list is
        /// reloaded so the new file shows.
        /// </summary>
        private void btnConfigTemp_Click(object sender, RoutedEventArgs e)
        {
            btnConfigTemp.IsEnabled = false;
            try
            {
                DeviceConfig config = GetConfig();
                if (_Device == null || config == null) { btnConfigTemp.IsEnabled = true; return; }

                InputNameWindow window = new InputNameWindow()
                {
                    Title = Properties.Resources.l_252
                };
                if (!(window.ShowDialog() == true)) { btnConfigTemp.IsEnabled = true; return; }
                // Names must be 1 to 10 ASCII letters or digits.
                if (string.IsNullOrEmpty(window.OutputName) || !Regex.IsMatch(window.OutputName, "^[0-9a-zA-Z]{1,10}$"))
                { MessageBox.Show(Properties.Resources.l_253, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification); btnConfigTemp.IsEnabled = true; return; }

                if (!Directory.Exists(ConfigTempFilePath)) Directory.CreateDirectory(ConfigTempFilePath);
                // ShowConfigTemp matches on this type-firmware-name pattern.
                string filePath = ConfigTempFilePath + _AppServer.GetDeviceType(_Device.DType) + "-" + _Device.FirmwareVersion.ToString() + "-" + window.OutputName + ".config";
                using (StreamWriter streamWriter = new StreamWriter(filePath, false))
                {
                    ConfigTempXmlConvert.Serialize(streamWriter, config);
                    streamWriter.Close();
                }
                ShowConfigTemp();
                MessageBox.Show(Properties.Resources.l_172, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_173, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnConfigTemp.IsEnabled = true;
            }
        }

        /// <summary>
        /// Deletes the chosen template after confirmation. A missing file is skipped, and the list
        /// is reloaded in either case.
        /// </summary>
        private void btnConfigTempDelete_Click(object sender, RoutedEventArgs e)
        {
            btnConfigTempDelete.IsEnabled = false;
            try
            {
                string name = cbbConfig.Text.Trim();
                if (string.IsNullOrEmpty(name)) { btnConfigTempDelete.IsEnabled = true; return; }
                MessageBoxResult result = MessageBox.Show(string.Format(Properties.Resources.l_260, name), Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No) { btnConfigTempDelete.IsEnabled = true; return; }
                if (string.IsNullOrEmpty(name)) { btnConfigTempDelete.IsEnabled = true; return; }
                string filePath = ConfigTempFilePath + name + ".config";
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                ShowConfigTemp();
                MessageBox.Show(Properties.Resources.l_261, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_262, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnConfigTempDelete.IsEnabled = true;
            }
        }

        /// <summary>
        /// Validates the editor and starts the write. The button stays disabled until
        /// OnSetDeviceConfig reports the result, or until an exception here.
        /// </summary>
        private void btnSaveConfig_Click(object sender, RoutedEventArgs e)
        {
            btnSaveConfig.IsEnabled = false;
            try
            {
                DeviceConfig config = GetConfig();
                if (config == null) { btnSaveConfig.IsEnabled = true; return; }
                _AppServer.SetDeviceConfig(config);
            }
            catch (Exception)
            {
                btnSaveConfig.IsEnabled = true;
                MessageBox.Show(Properties.Resources.l_174, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// Re-reads the configuration only. IsOnlyReadConfig makes OnGetDeviceConfig stop before
        /// the report request and enable this button again.
        /// </summary>
        private void btnReadConfig_Click(object sender, RoutedEventArgs e)
        {
            btnReadConfig.IsEnabled = false;
            try
            {
                IsOnlyReadConfig = true;
                SetStatus(Properties.Resources.l_143);
                _AppServer.GetDeviceConfig();
            }
            catch (Exception)
            {
                IsOnlyReadConfig = false;
                btnReadConfig.IsEnabled = true;
                MessageBox.Show(Properties.Resources.l_250, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// Fills the editor with defaults for the device type and keeps the current ID. TempU03
        /// gets one temperature and one humidity alarm entry and TempU04 one temperature entry.
        /// Other types get one temperature entry plus interval 10, no delay and both flags off.
        /// Only the editor changes until Save is pressed.
        /// </summary>
        private void btnDefaultConfig_Click(object sender, RoutedEventArgs e)
        {
            if (_Device == null) return;
            MessageBoxResult result = MessageBox.Show(Properties.Resources.l_175, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No) return;

            string tempID = txtID.Text;
            DeviceConfig defaultConfig = new DeviceConfig(_Device);
            defaultConfig.ID = tempID;
            defaultConfig.TemperatureAlarmList = new List<AlarmSetting>();
            if (_Device.DType == DeviceType.TempU03)
            {
                defaultConfig.TemperatureAlarmList.Add(new AlarmSetting(true, 2, true, 8, 0, 0, 0, 0));
                defaultConfig.HumidityAlarmList = new List<AlarmSetting>();
                defaultConfig.HumidityAlarmList.Add(new AlarmSetting(true, 40, true, 80, 0, 0, 0, 0));
                defaultConfig.Description = "Humiture Recorder";
                defaultConfig.AlarmDelayTime = 600;
                defaultConfig.Timezone = new int[] { 9, 0 };
                defaultConfig.LCD = 60;
            }
            else if (_Device.DType == DeviceType.TempU04)
            {
                defaultConfig.TemperatureAlarmList.Add(new AlarmSetting(true, 2, true, 8, 0, 0, 0, 0));
                defaultConfig.Description = "Temperature Recorder";
                defaultConfig.AlarmDelayTime = 600;
                defaultConfig.Timezone = new int[] { 9, 0 };
                defaultConfig.LCD = 60;
            }
            else
            {
                defaultConfig.Interval = 10;
                defaultConfig.DelayTime = 0;
                defaultConfig.TemperatureAlarmList.Add(new AlarmSetting(true, 10, true, 30, 0, 0, 0, 0));
                defaultConfig.Timezone = new int[] { 9, 0 };
                defaultConfig.LCD = 60;
                defaultConfig.RepeateStart = 0;
                defaultConfig.FullCoverage = 0;
                defaultConfig.Description = "";
            }
            ShowConfig(defaultConfig);
            MessageBox.Show(Properties.Resources.l_176, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
        }

        /// <summary>
        /// Rescans the folder each time the list opens, so files added while the program runs
        /// appear.
        /// </summary>
        private void cbbConfig_DropDownOpened(object sender, EventArgs e)
        {
            ShowConfigTemp();
        }

        #region comboBox
        /// <summary>
        /// Lists the years from begin to end as four-digit strings; 2018..2030 gives 13 items, and
        /// each index is the year minus begin.
        /// </summary>
        private void SetComboBoxYear(ComboBox cbb, int begin, int end)
        {
            string[] arr = new string[(end - begin) + 1];//年份下拉框
            for (int i = 0; i <= ((end - begin)); i++)
            {
                arr[i] = (begin + i).ToString().PadLeft(4, '0');
            }
            cbb.ItemsSource = arr;
            cbb.SelectedIndex = 0;
        }
        /// <summary>
        /// Months "01" to "12"; each index is the month minus 1.
        /// </summary>
        private void SetComboBoxMonth(ComboBox cbb)
        {
            string[] arr = new string[12];//月份下拉框
            for (int i = 0; i < 12; i++)
            {
                arr[i] = (i + 1).ToString().PadLeft(2, '0');
            }
            cbb.ItemsSource = arr;
            cbb.SelectedIndex = 0;
        }
        /// <summary>
        /// Days "01" to "31" for every month. GetConfig catches a date that does not exist when it
        /// parses it.
        /// </summary>
        private void SetComboBoxDay(ComboBox cbb)
        {
            string[] arr = new string[31];//日期下拉框
            for (int i = 0; i < 31; i++)
            {
                arr[i] = (i + 1).ToString().PadLeft(2, '0');
            }
            cbb.ItemsSource = arr;
            cbb.SelectedIndex = 0;
        }
        /// <summary>
        /// Items run from "00" up to max, padded to two digits; a max of 0 gives "00" only.
        /// </summary>
        private void SetComboBox(ComboBox cbb, int max)
        {
            string[] arr = new string[max + 1];
            for (int i = 0; i <= max; i++)
            {
                arr[i] = i.ToString().PadLeft(2, '0');
            }
            cbb.ItemsSource = arr;
            cbb.SelectedIndex = 0;
        }
        /// <summary>
        /// Splits seconds into hours, minutes and seconds: 3725 gives [1, 2, 5] and 65535 gives
        /// [18, 12, 15]. Hours are not capped at 24.
        /// </summary>
        public int[] GetTime(int i)
        {
            int[] result = new int[3];
            result[0] = i / 60 / 60;
            result[1] = (i - result[0] * 60 * 60) / 60;
            result[2] = i - result[0] * 60 * 60 - result[1] * 60;
            return result;
        }

        /// <summary>
        /// Formats GetTime's parts as HH:MM:SS, so 240 gives 00:04:00.
        /// </summary>
        public string GetTimeString(int i)
        {
            int[] s = GetTime(i);
            return s[0].ToString().PadLeft(2, '0') + ":" + s[1].ToString().PadLeft(2, '0') + ":" + s[2].ToString().PadLeft(2, '0');
        }
        #endregion

        #region ReportChart
        /// <summary>
        /// Replaces the chart area with a new TempRH built from _Report; errors are swallowed.
        /// </summary>
        public void ShowReportChart()
        {
            try
            {
                if (_Report == null) return;
                TempRH chart = new TempRH();
                chart.FontStyle = FontStyles.Normal;
                gdChart.Children.Clear();
                gdChart.Children.Add(chart);
                chart.CreateChart(_AppServer, _Report);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Binds one row per reading of _Report, with formatted texts, a mark flag and an alarm
        /// flag from IsAlarm. A humidity of -1000 shows as "--". Refresh makes the grid read the
        /// projection again.
        /// </summary>
        public void ShowReportTable()
        {
            try
            {
                if (_AppServer == null || _Report == null) return;
                dgReportData_Temperature.Header = Properties.Resources.l_258;
                dgReportData_Humidity.Header = Properties.Resources.l_259;

                dgReportData.ItemsSource = _Report.Datas.Select(a => new
                {
                    ID = a.ID,
                    Temperature = _Report.GetStringTemperature(a.Temperature),
                    Humidity = a.Humidity != -1000 ? a.Humidity.ToString() + "%" : "--",
                    CreateTime = _AppServer.GetDateTime(a.CreateTime),
                    Mark = a.Mark == 1 ? Properties.Resources.l_177 : Properties.Resources.l_178,
                    Alarm = IsAlarm(_Report, a) ? Properties.Resources.l_177 : Properties.Resources.l_178
                });
                dgReportData.Items.Refresh();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A reading counts as an alarm when it is outside the report's low/high limits. Readings
        /// and high limits of -1000 are skipped.
        /// </summary>
        public bool IsAlarm(Report report, TerminalData data)
        {
            if (report == null || data == null) return false;
            else
            {
                if (data.Temperature != -1000)
                {
                    if (report.HT != -1000 && data.Temperature > report.HT) return true;
                    // The low limits are compared without a -1000 check, so a low limit of -1000
                    // only catches readings below -1000.
                    if (data.Temperature < report.LT) return true;
                }
                if (data.Humidity != -1000)
                {
                    if (report.HH != -1000 && data.Humidity > report.HH) return true;
                    if (data.Humidity < report.LH) return true;
                }
            }
            return false;
        }
        #endregion

        #region Data
        /// <summary>
        /// Queries one page of stored reports and binds it. The filter is SQL text: the device ID
        /// as a quoted literal, and Status = 1 for alarms only. TotalCount from GetReports sets the
        /// page count: 23 reports at 10 per page give 3 pages, 20 give 2 and 0 give 0. A date in
        /// the boxes that does not parse throws, and the grid keeps its old rows.
        /// </summary>
        public void ShowData()
        {
            try
            {
                string DeviceID = txtDataID.Text.Trim();
                bool IsAlarm = ccbDataAlarm.IsChecked == true;
                BeginTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(txtDataBeginTime.Text.Trim()));
                EndTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(txtDataEndTime.Text.Trim()));
                string strWhere = "";
                if (!string.IsNullOrEmpty(DeviceID))
                    strWhere += " DeviceID = '" + DeviceID.Replace("'", "''") + "'";
                if (IsAlarm)
                {
                    if (string.IsNullOrEmpty(strWhere)) strWhere += " Status = 1";
                    else
                        strWhere += " and Status = 1";
                }

                List<Report> reports = _AppServer.GetReports(PageIndex, PageSize, BeginTime, EndTime, strWhere, out TotalCount);

                // Removing the handler before adding it keeps exactly one row-number handler,
                // however often ShowData runs.
                dgData.LoadingRow -= DgData_LoadingRow;
                dgData.LoadingRow += DgData_LoadingRow;

                // DeviceID joins the report's DeviceID and SerialID with a dash. The limit columns
                // show temperature and humidity on two lines, with "--%" for a humidity of -1000.
                dgData.ItemsSource = reports.Select(a => new
                {
                    ID = a.ID,
                    DeviceID = a.DeviceID + "-" + a.SerialID,
                    DataCount = a.DataCount,
                    TMax = a.GetStringTemperature(a.T_Max) + "\n" + (a.H_Max != -1000 ? a.H_Max.ToString() + "%" : "--%"),
                    TMin = a.GetStringTemperature(a.T_Min) + "\n" + (a.H_Min != -1000 ? a.H_Min.ToString() + "%" : "--%"),
                    BeginTime = _AppServer.GetDateTime(a.BeginTime),
                    EndTime = _AppServer.GetDateTime(a.EndTime),
                    Status = a.Status == 1 ? Properties.Resources.l_087 : Properties.Resources.l_179,
                });
                dgData.Items.Refresh();

                pagerData.CurrentPage = PageIndex.ToString();
                pagerData.TotalPage = (TotalCount % PageSize) > 0 ? (TotalCount / PageSize + 1).ToString() : (TotalCount / PageSize).ToString();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Numbers rows across pages: on page 3 the row at index 4 gets 2 × 10 + 4 + 1 = 25.
        /// </summary>
        private void DgData_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = ((PageIndex - 1) * PageSize + e.Row.GetIndex() + 1);
        }

        /// <summary>
        /// _AppServer is null only before the constructor assigns it, so a Checked event raised
        /// during InitializeComponent is ignored.
        /// </summary>
        private void rbtnDataTime1_Checked(object sender, RoutedEventArgs e)
        {
            if (_AppServer != null)
            {
                txtDataBeginTime.IsEnabled = true;
                txtDataEndTime.IsEnabled = true;
            }
        }

        /// <summary>
        /// Preset range from one month ago to now. The boxes are filled and locked, and ShowData
        /// reads the range back from their text.
        /// </summary>
        private void rbtnDataTime2_Checked(object sender, RoutedEventArgs e)
        {
            if (_AppServer != null)
            {
                BeginTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddMonths(-1));
                EndTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                txtDataBeginTime.Text = DateTimeUtil.GetDateTime(BeginTime).ToString("yyyy-MM-dd HH:mm:ss");
                txtDataEndTime.Text = DateTimeUtil.GetDateTime(EndTime).ToString("yyyy-MM-dd HH:mm:ss");

                txtDataBeginTime.IsEnabled = false;
                txtDataEndTime.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same as the one-month preset, over three months.
        /// </summary>
        private void rbtnDataTime3_Checked(object sender, RoutedEventArgs e)
        {
            if (_AppServer != null)
            {
                BeginTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddMonths(-3));
                EndTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                txtDataBeginTime.Text = DateTimeUtil.GetDateTime(BeginTime).ToString("yyyy-MM-dd HH:mm:ss");
                txtDataEndTime.Text = DateTimeUtil.GetDateTime(EndTime).ToString("yyyy-MM-dd HH:mm:ss");

                txtDataBeginTime.IsEnabled = false;
                txtDataEndTime.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same as the one-month preset, over six months.
        /// </summary>
        private void rbtnDataTime4_Checked(object sender, RoutedEventArgs e)
        {
            if (_AppServer != null)
            {
                BeginTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddMonths(-6));
                EndTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                txtDataBeginTime.Text = DateTimeUtil.GetDateTime(BeginTime).ToString("yyyy-MM-dd HH:mm:ss");
                txtDataEndTime.Text = DateTimeUtil.GetDateTime(EndTime).ToString("yyyy-MM-dd HH:mm:ss");

                txtDataBeginTime.IsEnabled = false;
                txtDataEndTime.IsEnabled = false;
            }
        }

        /// <summary>
        /// A new search starts again at page 1.
        /// </summary>
        private void btnDataSearch_Click(object sender, RoutedEventArgs e)
        {
            PageIndex = 1; ShowData();
        }

        private void pagerData_FirstPage(object sender, RoutedEventArgs e)
        {
            if (PageIndex > 1) { PageIndex = 1; ShowData(); }
        }

        private void pagerData_PreviousPage(object sender, RoutedEventArgs e)
        {
            if (PageIndex > 1) { PageIndex--; ShowData(); }
        }

        private void pagerData_NextPage(object sender, RoutedEventArgs e)
        {
            // Moves forward until the pager's last page; a total of 0 pages allows no step.
            if (PageIndex > 0 && PageIndex < Convert.ToInt32(pagerData.TotalPage)) { PageIndex++; ShowData(); }
        }

        private void pagerData_LastPage(object sender, RoutedEventArgs e)
        {
            // Jumps to the last page the pager shows, if not already there.
            if (PageIndex < Convert.ToInt32(pagerData.TotalPage)) { PageIndex = Convert.ToInt32(pagerData.TotalPage); ShowData(); }
        }

        /// <summary>
        /// The header checkbox copies its state to the checkbox in column 7 of each row, finding
        /// each row through its container by index.
        /// </summary>
        private void dgDataAllSelet_Click(object sender, RoutedEventArgs e)
        {
            CheckBox dgDataCheckBox = sender as CheckBox;
            if (dgDataCheckBox != null)
            {
                for (int i = 0; i < dgData.Items.Count; i++)
                {
                    DataGridRow dataGridRow = (DataGridRow)dgData.ItemContainerGenerator.ContainerFromIndex(i);
                    CheckBox cbx = (CheckBox)dgData.Columns[7].GetCellContent(dataGridRow);
                    cbx.IsChecked = dgDataCheckBox.IsChecked;
                }
            }
        }

        /// <summary>
        /// Collects the report IDs held in the Tag of each checked box in column 7, in row order.
        /// </summary>
        public int[] GetCheckIds()
        {
            List<int> ids = new List<int>();
            for (int i = 0; i < dgData.Items.Count; i++)
            {
                DataGridRow dataGridRow = (DataGridRow)dgData.ItemContainerGenerator.ContainerFromIndex(i);
                CheckBox cbx = (CheckBox)dgData.Columns[7].GetCellContent(dataGridRow);
                if (cbx.IsChecked == true)
                {
                    ids.Add(Convert.ToInt32(cbx.Tag));
                }
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Compares 1 to 5 checked reports in one window. All must share a temperature unit: the
        /// first report's unit is kept, and any report with a different one stops with a message.
        /// SelectTempRHWindow then supplies a unit, and MultReport opens with the list.
        /// </summary>
        private void btnMultChoice_Click(object sender, RoutedEventArgs e)
        {
            int[] ids = GetCheckIds();
            if (ids == null || ids.Count() == 0)
            {
                MessageBox.Show(Properties.Resources.l_180, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            if (ids.Count() > 5)
            {
                MessageBox.Show(Properties.Resources.l_181, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }

            try
            {
                List<Report> mult_list = new List<Report>();
                int temperatureUnit = -1;
                for (int i = 0; i < ids.Length; i++)
                {
                    Report report = _AppServer.GetReport(ids[i]);
                    if (temperatureUnit == -1) temperatureUnit = report.TemperatureUnit;
                    else
                    {
                        if (temperatureUnit != report.TemperatureUnit)
                        {
                            MessageBox.Show(Properties.Resources.l_263, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return;
                        }
                    }
                    mult_list.Add(report);
                }

                SelectTempRHWindow select = new SelectTempRHWindow() { Title = Properties.Resources.l_284 };
                if (select.ShowDialog() == true)
                {
                    MultReport multReport = new MultReport(_AppServer, mult_list, select.unit);
                    multReport.ShowDialog();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Exactly one checked report is loaded, shown with chart and table, and the report panel
        /// opened.
        /// </summary>
        private void btnViewDetail_Click(object sender, RoutedEventArgs e)
        {
            int[] ids = GetCheckIds();
            if (ids == null || ids.Count() != 1)
            {
                MessageBox.Show(Properties.Resources.l_182, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }

            try
            {
                ShowStatistical(_AppServer.GetReport(ids[0]), true);
                ShowMenu(1);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes the checked reports and queries the page again. The message shows the number
        /// selected, and it appears only when DelReports returns more than 0.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            int[] ids = GetCheckIds();
            if (ids == null || ids.Count() == 0)
            {
                MessageBox.Show(Properties.Resources.l_183, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }

            int del_count = _AppServer.DelReports(ids);
            if (del_count > 0)
            {
                MessageBox.Show(string.Format(Properties.Resources.l_184, ids.Count()), Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            ShowData();
        }
        #endregion
        #region Export/Import
        /// <summary>
        /// The chart PNG is made on the UI thread, and only its path goes to the Task that builds
        /// the PDF. The Task sets the language culture, and the result comes back through the
        /// Dispatcher, which hides the loader and offers to open the file.
        /// </summary>
        private void btnExportPDF_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_Report == null)
                {
                    MessageBox.Show(Properties.Resources.l_185, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }

                _loading.Visibility = Visibility.Visible;
                string chartPngPath = new PngChartUtil(new ReportSetting()).GeneratePngChart(_AppServer, _Report);
                Task task = new Task(() =>
                {
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                    string strFilePath = new PdfUtil(new ReportSetting()).GeneratePDF(_AppServer, _Report, chartPngPath);
                    Dispatcher.BeginInvoke((Action)delegate ()
                    {
                        _loading.Visibility = Visibility.Collapsed;
                        // A failed export returns no path.
                        if (strFilePath == null) { MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                        // Yes opens the file with the program Windows associates with its type.
                        if (MessageBox.Show(string.Format(Properties.Resources.l_230, strFilePath), Properties.Resources.l_229, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            Process.Start(strFilePath);

                        SetStatus(Properties.Resources.l_186);
                    });
                });
                task.Start();
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }
        /// <summary>
        /// CSV export follows the PDF flow without a chart. GenerateCSV gets false as its third
        /// argument here, whereas the TXT export passes true.
        /// </summary>
        private void btnExportCSV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_Report == null)
                {
                    MessageBox.Show(Properties.Resources.l_185, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }

                _loading.Visibility = Visibility.Visible;
                Task task = new Task(() =>
                {
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                    string strFilePath = new CsvUtil(new ReportSetting()).GenerateCSV(_AppServer, _Report, false);
                    Dispatcher.BeginInvoke((Action)delegate ()
                    {
                        _loading.Visibility = Visibility.Collapsed;
                        if (strFilePath == null) { MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                        if (MessageBox.Show(string.Format(Properties.Resources.l_246, strFilePath), Properties.Resources.l_229, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            Process.Start(strFilePath);

                        SetStatus(Properties.Resources.l_187);
                    });
                });
                task.Start();
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }
        private void btnExportXLS_Click(object sender, RoutedEventArgs e)
        {
        }
        private void btnExportWord_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// TXT export goes through GenerateCSV with true as its third argument; the rest matches
        /// the CSV export.
        /// </summary>
        private void btnExportTXT_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_Report == null)
                {
                    MessageBox.Show(Properties.Resources.l_185, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }

                _loading.Visibility = Visibility.Visible;
                Task task = new Task(() =>
                {
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                    string strFilePath = new CsvUtil(new ReportSetting()).GenerateCSV(_AppServer, _Report, true);
                    Dispatcher.BeginInvoke((Action)delegate ()
                    {
                        _loading.Visibility = Visibility.Collapsed;
                        if (strFilePath == null) { MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                        if (MessageBox.Show(string.Format(Properties.Resources.l_247, strFilePath), Properties.Resources.l_229, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            Process.Start(strFilePath);

                        SetStatus(Properties.Resources.l_190);
                    });
                });
                task.Start();
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }
        /// <summary>
        /// Saves _Report in the private XML format to the OutPut folder under the current
        /// directory. The name is DeviceID, SerialID and a new GUID, so repeated exports of one
        /// report do not overwrite each other. The outer try covers only the part on the UI thread.
        /// </summary>
        private void btnExportXML_Click(object sender, RoutedEventArgs e)
        {
            if (_Report == null)
            {
                MessageBox.Show(Properties.Resources.l_185, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }

            try
            {
                _loading.Visibility = Visibility.Visible;
                Task task = new Task(() =>
                {
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                    // Guid.ToString("N") gives 32 hex digits without dashes.
                    string dataName = _Report.DeviceID + "-" + _Report.SerialID + "-" + Guid.NewGuid().ToString("N");
                    string strFilePath = Directory.GetCurrentDirectory() + "\\OutPut\\" + dataName + ".dat";
                    using (StreamWriter streamWriter = new StreamWriter(strFilePath, false))
                    {
                        PrivateXmlConvert.Serialize(streamWriter, _Report);
                        streamWriter.Close();
                    }

                    Dispatcher.BeginInvoke((Action)delegate ()
                    {
                        _loading.Visibility = Visibility.Collapsed;
                        SetStatus(Properties.Resources.l_191);
                        MessageBox.Show(string.Format(Properties.Resources.l_193, strFilePath), Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    });
                });
                task.Start();
            }
            catch (Exception)
            {
                SetStatus(Properties.Resources.l_192);
                MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }
        /// <summary>
        /// Asks for subject, text, recipient and attachments. A Task then builds the chosen PDF and
        /// CSV and sends them with the mail settings from AppSetting. A return above 0 from
        /// ToSendEmail counts as sent. The loader is hidden and the status reset after either
        /// outcome.
        /// </summary>
        private void btnExportEmail_Click(object sender, RoutedEventArgs e)
        {
            if (_Report == null) { MessageBox.Show(Properties.Resources.l_185); return; }
            try
            {
                SendMailWindow sendMailWindow = new SendMailWindow();
                string subject = Properties.Resources.l_195;
                string contents = "";
                List<string> filesUrl = new List<string>();
                string receiveEmail = "";
                if (sendMailWindow.ShowDialog() == true)
                {
                    subject = sendMailWindow.Subject;
                    contents = sendMailWindow.MsgContent;
                    SetStatus(Properties.Resources.l_194);
                    _loading.Visibility = Visibility.Visible;

                    // The chart is rendered on the UI thread before the Task starts, as in the PDF
                    // export.
                    string chartPngPath = new PngChartUtil(new ReportSetting()).GeneratePngChart(_AppServer, _Report);
                    Task task = new Task(() =>
                    {
                        try
                        {
                            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                            if (sendMailWindow.PDF)
                            {
                                string filePDF = new PdfUtil(new ReportSetting()).GeneratePDF(_AppServer, _Report, chartPngPath);
                                if (filePDF != null) filesUrl.Add(filePDF);
                            }

                            if (sendMailWindow.CSV)
                            {
                                string fileCSV = new CsvUtil(new ReportSetting()).GenerateCSV(_AppServer, _Report, false);
                                if (fileCSV != null) filesUrl.Add(fileCSV);
                            }

                            // An attachment path that came back null is left out above, and an
                            // empty list is passed on as null.
                            if (filesUrl.Count == 0) filesUrl = null;
                            receiveEmail = sendMailWindow.ReceiveEmail;

                            string ErrorMessage = "";
                            if (EmailHelper.ToSendEmail(subject, contents, filesUrl, _AppServer.AppSetting.MailName, _AppServer.AppSetting.MailPassword, _AppServer.AppSetting.MailSMTP, _AppServer.AppSetting.MailPort, _AppServer.AppSetting.MailSSL, receiveEmail, out ErrorMessage) > 0)
                            {
                                Dispatcher.BeginInvoke((Action)delegate ()
                                {
                                    SetStatus(Properties.Resources.l_196);
                                    MessageBox.Show(string.Format(Properties.Resources.l_197, receiveEmail), Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                });
                            }
                            else
                            {
                                _loading.Dispatcher.BeginInvoke((Action)delegate ()
                                {
                                    SetStatus(Properties.Resources.l_198);
                                    MessageBox.Show(Properties.Resources.l_199, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                });
                            }
                        }
                        catch (Exception)
                        {
                            _loading.Dispatcher.BeginInvoke((Action)delegate ()
                            {
                                MessageBox.Show(Properties.Resources.l_199, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            });
                        }

                        // Queued after the result message, so it runs after success, failure or an
                        // exception.
                        _loading.Dispatcher.BeginInvoke((Action)delegate ()
                        {
                            _loading.Visibility = Visibility.Collapsed;

                            SetStatus(Properties.Resources.l_033);
                        });
                    });
                    task.Start();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Builds the PDF on a Task and then calls Printer on the same PdfUtil instance, directly
        /// after GeneratePDF.
        /// </summary>
        private void btnExportPrinter_Click(object sender, RoutedEventArgs e)
        {
            if (_Report == null) { MessageBox.Show(Properties.Resources.l_185); return; }
            SetStatus(Properties.Resources.l_200);

            string chartPngPath = new PngChartUtil(new ReportSetting()).GeneratePngChart(_AppServer, _Report);
            _loading.Visibility = Visibility.Visible;

            Task task = new Task(() =>
            {
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                PdfUtil pdfUtil = new PdfUtil(new ReportSetting());
                pdfUtil.GeneratePDF(_AppServer, _Report, chartPngPath);
                pdfUtil.Printer();
                Dispatcher.BeginInvoke((Action)delegate ()
                {
                    _loading.Visibility = Visibility.Collapsed;
                    SetStatus(Properties.Resources.l_201);
                });
            });
            task.Start();
        }
        /// <summary>
        /// Posts _Report as JSON to the HttpUrl setting, after generating the PDF and the CSV. Any
        /// exception on the Task counts as failure, and the Dispatcher shows one of two messages.
        /// </summary>
        private void btnExportHttp_Click(object sender, RoutedEventArgs e)
        {
            if (_Report == null) { MessageBox.Show(Properties.Resources.l_185); return; }
            try
            {
                string httpUrl = _AppServer.AppSetting.HttpUrl;
                // An empty URL stops here, before the loader is shown.
                if (string.IsNullOrEmpty(httpUrl)) { MessageBox.Show(Properties.Resources.l_298); return; }

                _loading.Visibility = Visibility.Visible;
                string chartPngPath = new PngChartUtil(new ReportSetting()).GeneratePngChart(_AppServer, _Report);

                Task task = new Task(() =>
                {
                    bool isOk = false;
                    try
                    {
                        Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                        string strFilePath = new PdfUtil(new ReportSetting()).GeneratePDF(_AppServer, _Report, chartPngPath);
                        string strFilePath1 = new CsvUtil(new ReportSetting()).GenerateCSV(_AppServer, _Report, false);

                        System.Net.WebClient client = new System.Net.WebClient();
                        client.Credentials = System.Net.CredentialCache.DefaultCredentials;
                        client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                        // UploadString sends the JSON as a POST body with the process's default
                        // credentials and waits for the reply; an error status throws.
                        client.UploadString(httpUrl, JsonConvert.SerializeObject(_Report));
                        isOk = true;
                    }
                    catch (Exception) { }

                    Dispatcher.BeginInvoke((Action)delegate () {
                        _loading.Visibility = Visibility.Collapsed;
                        SetStatus(Properties.Resources.l_033);
                        if (isOk)
                            MessageBox.Show(Properties.Resources.l_299);
                        else
                            MessageBox.Show(Properties.Resources.l_300);
                    });
                });
                task.Start();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Imports a .dat report written by the XML export. The report must have a DeviceID and a
        /// SerialID, and must not match a stored report with the same pair. New reports are stored
        /// through DataService and shown in the summary.
        /// </summary>
        private void btnImportXML_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_AppServer == null) return;
                OpenFileDialog fileDialog = new OpenFileDialog() { Filter = "DAT|*.dat" };
                if (fileDialog.ShowDialog() == true)
                {
                    string filePath = fileDialog.FileName;
                    int totalCount = 0;
                    // Only the reports this one query returns, the first page of up to 1000 from
                    // time 0 to tomorrow, are checked for duplicates.
                    List<Report> reports = _AppServer.GetReports(1, 1000, 0, DateTimeUtil.GetTimestamp(DateTime.Now.AddDays(1)), "", out totalCount);
                    using (StreamReader streamReader = new StreamReader(filePath))
                    {
                        Report report = (Report)PrivateXmlConvert.Deserialize(streamReader);
                        streamReader.Close();

                        if (string.IsNullOrEmpty(report.DeviceID) || string.IsNullOrEmpty(report.SerialID))
                        {
                            MessageBox.Show(Properties.Resources.l_203, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return;
                        }

                        // A stored report with the same DeviceID and SerialID counts as the same
                        // report.
                        if (reports != null &&
                            reports.Where(a => a.DeviceID == report.DeviceID && a.SerialID == report.SerialID).Count() > 0)
                        {
                            MessageBox.Show(Properties.Resources.l_255, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return;
                        }

                        // Stored first, then shown in the summary without a chart.
                        new DataService(report).CreateReport();
                        MessageBox.Show(Properties.Resources.l_202, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        ShowStatistical(report, false);
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_203, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        #endregion

        #region Backup
        #endregion

        #region Setting
        /// <summary>
        /// Loads Setting.xml from the current directory into AppSetting. A read error keeps the old
        /// value, and a missing setting becomes a default one. The method then fills the settings
        /// controls. zh-CN forces date format 0, the only choice its combo offers. A negative port
        /// shows as empty, and a logo missing from Resources falls back to the built-in image.
        /// </summary>
        public void ShowSetting()
        {
            try
            {
                try
                {
                    string fileName = Directory.GetCurrentDirectory() + "\\" + typeof(Setting).Name + ".xml";
                    using (StreamReader streamReader = new StreamReader(fileName))
                    {
                        _AppServer.AppSetting = (Setting)SettingXmlConvert.Deserialize(streamReader);
                        streamReader.Close();
                    }
                }
                catch (Exception)
                {
                }
                if (_AppServer.AppSetting == null) _AppServer.AppSetting = new Setting();
                if (_AppServer.AppSetting.SysLanguage == "zh-CN")
                {
                    if (_AppServer.AppSetting.DateTimeFormat > 0) _AppServer.AppSetting.DateTimeFormat = 0;
                }

                cbbSettingDateTimeFormat.SelectedIndex = _AppServer.AppSetting.DateTimeFormat;

                txtSettingEmailName.Text = _AppServer.AppSetting.MailName;
                txtSettingEmailPassword.Password = _AppServer.AppSetting.MailPassword;
                txtSettingEmailSMTP.Text = _AppServer.AppSetting.MailSMTP;
                if (_AppServer.AppSetting.MailSSL) ccbSettingSSL.IsChecked = true; else ccbSettingSSL.IsChecked = false;

                txtSettingEmailPort.Text = (_AppServer.AppSetting.MailPort >= 0) ? _AppServer.AppSetting.MailPort.ToString() : "";

                txtSettingHttpUrl.Text = _AppServer.AppSetting.HttpUrl;

                if (!string.IsNullOrEmpty(_AppServer.AppSetting.Logo) && System.IO.File.Exists(Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo))
                    imgSettingLogo.Source = new BitmapImage(new Uri(Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo, UriKind.Absolute));
                else
                    imgSettingLogo.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/logo.png"));

                if (_AppServer.AppSetting.SysLanguage == "en-US")
                    cbbSettingLanguage.SelectedIndex = 1;
                else if (_AppServer.AppSetting.SysLanguage == "ja")
                    cbbSettingLanguage.SelectedIndex = 2;
                else
                    cbbSettingLanguage.SelectedIndex = 0;

                txtSettingUrl.Text = _AppServer.AppSetting.WebUrl;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies the controls into AppSetting and writes Setting.xml. A change of language offers
        /// a restart. Otherwise the shown report is redrawn with the new settings.
        /// </summary>
        private void btnSettingSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _AppServer.AppSetting.DateTimeFormat = cbbSettingDateTimeFormat.SelectedIndex;

                _AppServer.AppSetting.MailName = txtSettingEmailName.Text;
                _AppServer.AppSetting.MailPassword = txtSettingEmailPassword.Password;
                _AppServer.AppSetting.MailSMTP = txtSettingEmailSMTP.Text;
                if (ccbSettingSSL.IsChecked == true) _AppServer.AppSetting.MailSSL = true; else _AppServer.AppSetting.MailSSL = false;

                // An empty port becomes -1, which ShowSetting shows as empty. Text that is not a
                // number throws, and the file is not written.
                _AppServer.AppSetting.MailPort = (!string.IsNullOrEmpty(txtSettingEmailPort.Text.Trim())) ? Convert.ToInt32(txtSettingEmailPort.Text) : -1;

                _AppServer.AppSetting.HttpUrl = txtSettingHttpUrl.Text;

                bool IsRestartApp = false;
                string sysLanguage = "zh-CN";
                if (cbbSettingLanguage.SelectedIndex == 1)
                    sysLanguage = "en-US";
                else if (cbbSettingLanguage.SelectedIndex == 2)
                    sysLanguage = "ja";

                // The restart is offered only when the language differs from the saved one.
                if(_AppServer.AppSetting.SysLanguage != sysLanguage)
                    IsRestartApp = true;
                _AppServer.AppSetting.SysLanguage = sysLanguage;

                _AppServer.AppSetting.WebUrl = txtSettingUrl.Text;

                // Same zh-CN clamp as in ShowSetting, applied before writing.
                if (_AppServer.AppSetting.SysLanguage == "zh-CN")
                {
                    if (_AppServer.AppSetting.DateTimeFormat > 0) _AppServer.AppSetting.DateTimeFormat = 0;
                }

                string fileName = Directory.GetCurrentDirectory() + "\\" + typeof(Setting).Name + ".xml";
                using (StreamWriter streamWriter = new StreamWriter(fileName, false))
                {
                    SettingXmlConvert.Serialize(streamWriter, _AppServer.AppSetting);
                    streamWriter.Close();
                }

                if (IsRestartApp)
                {
                    if(MessageBox.Show(Properties.Resources.l_273, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // IsRestart lets Window_Closing skip its exit prompt. Restart starts a new
                        // process, and Shutdown ends this one.
                        try { IsRestart = true; System.Windows.Forms.Application.Restart(); Application.Current.Shutdown(); } catch (Exception) { }
                        return;
                    }
                }

                MessageBox.Show(Properties.Resources.l_172, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                if (_LastReport != null) ShowStatistical(_LastReport, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes a default Setting to Setting.xml, replacing every saved value, mail settings
        /// included, and then reloads the panel from the file.
        /// </summary>
        private void btnSettingDefault_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _AppServer.AppSetting = new Setting();
                string fileName = Directory.GetCurrentDirectory() + "\\" + typeof(Setting).Name + ".xml";
                using (StreamWriter streamWriter = new StreamWriter(fileName, false))
                {
                    SettingXmlConvert.Serialize(streamWriter, _AppServer.AppSetting);
                    streamWriter.Close();
                }
                MessageBox.Show(Properties.Resources.l_204, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                ShowSetting();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies a chosen PNG or JPG into Resources under a new GUID name with the original
        /// extension, and stores only that name in AppSetting.Logo. The name reaches Setting.xml
        /// with the next Save. The preview and the shown report are then refreshed.
        /// </summary>
        private void btnSettingLogo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog() { Filter = "Image|*.png;*.jpg" };
                if (openFileDialog.ShowDialog() == true)
                {
                    string soureFileName = openFileDialog.FileName;
                    // Keeps the extension from the last dot of the file name, such as ".png".
                    string newFileName = Guid.NewGuid().ToString("N") + openFileDialog.SafeFileName.Substring(openFileDialog.SafeFileName.LastIndexOf('.'));
                    string targetFileName = Directory.GetCurrentDirectory() + "\\Resources\\" + newFileName;
                    if (!Directory.Exists(Directory.GetCurrentDirectory() + "\\Resources"))
                        Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\Resources");

                    if (System.IO.File.Exists(targetFileName)) System.IO.File.Delete(targetFileName);
                    System.IO.File.Copy(soureFileName, targetFileName);
                    _AppServer.AppSetting.Logo = newFileName;
                }

                // The preview is refreshed even when the dialog was cancelled.
                if (!string.IsNullOrEmpty(_AppServer.AppSetting.Logo) && System.IO.File.Exists(Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo))
                    imgSettingLogo.Source = new BitmapImage(new Uri(Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo, UriKind.Absolute));

                if (_LastReport != null) ShowStatistical(_LastReport, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.l_205 + ex.ToString(), Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// Copies DB\TM.db from the current directory to the chosen file, replacing that file if it
        /// exists.
        /// </summary>
        private void btnBackupData_Click(object sender, RoutedEventArgs e)
        {
            btnBackupData.IsEnabled = false;
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Database|*.db";
                saveFileDialog.FilterIndex = 0;
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.CreatePrompt = true;
                saveFileDialog.Title = Properties.Resources.l_206;

                if (saveFileDialog.ShowDialog() == true)
                {
                    //文件路径
                    string sourceFileName = System.IO.Directory.GetCurrentDirectory() + "\\DB\\TM.db";
                    string outSaveFileName = saveFileDialog.FileName;
                    if (System.IO.File.Exists(outSaveFileName)) System.IO.File.Delete(outSaveFileName);
                    System.IO.File.Copy(sourceFileName, outSaveFileName);
                    System.Windows.MessageBox.Show(Properties.Resources.l_207, Properties.Resources.l_146, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    btnBackupData.IsEnabled = true;
                    return;
                }
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_208, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnBackupData.IsEnabled = true;
            }
        }

        /// <summary>
        /// After confirmation, replaces DB\TM.db with the chosen file, creating the DB folder if
        /// needed. The current database is first copied to a file with "_backup_" and a
        /// yyMMddHHmmss stamp appended, then deleted, and the chosen file is copied in.
        /// </summary>
        private void btnRestoreData_Click(object sender, RoutedEventArgs e)
        {
            btnRestoreData.IsEnabled = false;
            try
            {
                MessageBoxResult result = MessageBox.Show(Properties.Resources.l_209, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No) { btnRestoreData.IsEnabled = true; return; }

                OpenFileDialog openFileDialog = new OpenFileDialog() { Filter = "Database|*.db" };
                if (openFileDialog.ShowDialog() == true)
                {
                    //文件
                    string backupFileName = openFileDialog.FileName;

                    string dbFileName = System.IO.Directory.GetCurrentDirectory() + "\\DB\\TM.db";
                    if (!Directory.Exists(System.IO.Directory.GetCurrentDirectory() + "\\DB"))
                        Directory.CreateDirectory(System.IO.Directory.GetCurrentDirectory() + "\\DB");
                    // Pooled connections keep the current file open; they are closed so that it
                    // can be replaced and the next query opens the restored one.
                    System.Data.SQLite.SQLiteConnection.ClearAllPools();
                    if (System.IO.File.Exists(dbFileName))
                    {
                        System.IO.File.Copy(dbFileName, dbFileName + "_backup_" + DateTime.Now.ToString("yyMMddHHmmss"));//先备份
                        System.IO.File.Delete(dbFileName);
                    }
                    System.IO.File.Copy(backupFileName, dbFileName);
                    System.Windows.MessageBox.Show(Properties.Resources.l_210, Properties.Resources.l_146, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    btnRestoreData.IsEnabled = true;
                    return;
                }
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_211, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnRestoreData.IsEnabled = true;
            }
        }
        #endregion

        #region Info
        /// <summary>
        /// The first call fetches the publish info on a Task and reports on the button's
        /// Dispatcher. No info re-enables the button. A version equal to GetVersion marks the
        /// button as current and leaves it disabled. A different one lists version, date and notes,
        /// and offers AppUpdater.exe. After a successful fetch, later calls start the updater
        /// directly. isErrTip adds message boxes to the button texts.
        /// </summary>
        private void AppCheckUpdate(bool isErrTip)
        {
            btnCheckUpdate.IsEnabled = false;
            if (!CheckUpdated)
            {
                btnCheckUpdate.Content = Properties.Resources.l_279;
                new Task(() =>
                {
                    // GetCheckUpdate waits on the network, so it runs on the Task rather than the
                    // UI thread.
                    string[] publish = GetCheckUpdate();
                    btnCheckUpdate.Dispatcher.BeginInvoke((Action)delegate ()
                    {
                        if (publish == null || publish.Length < 3)
                        {
                            btnCheckUpdate.Content = Properties.Resources.l_276;
                            btnCheckUpdate.IsEnabled = true;
                            if (isErrTip) MessageBox.Show(Properties.Resources.l_281, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        }
                        else
                        {
                            CheckUpdated = true;
                            // The check is a plain string comparison with GetVersion's three-part
                            // version, so any difference, newer or older, counts as an update.
                            if (GetVersion() == publish[0])
                            {
                                btnCheckUpdate.Content = Properties.Resources.l_277;
                                if (isErrTip) MessageBox.Show(Properties.Resources.l_277, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            }
                            else
                            {
                                btnCheckUpdate.Content = Properties.Resources.l_278;
                                btnCheckUpdate.IsEnabled = true;
                                string strMsg = Properties.Resources.l_282 + ":" + publish[0] + "\n";
                                strMsg += Properties.Resources.l_283 + ":" + publish[1] + "\n";
                                // The notes are split into lines on ASCII or full-width
                                // semicolons.
                                strMsg += "\n" + publish[2].Replace("；", "\n").Replace(";", "\n") + "\n";
                                if (MessageBox.Show(strMsg, Properties.Resources.l_278, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    try
                                    {
                                        // AppUpdater.exe is looked for in the current directory;
                                        // if it fails to start, a warning is shown.
                                        Process.Start(Directory.GetCurrentDirectory() + "\\AppUpdater.exe");
                                    }
                                    catch (Exception)
                                    {
                                        MessageBox.Show(Properties.Resources.l_280, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    }
                                }
                            }
                        }
                    });
                }).Start();
            }
            else
            {
                try
                {
                    Process.Start(Directory.GetCurrentDirectory() + "\\AppUpdater.exe");
                }
                catch (Exception)
                {
                    MessageBox.Show(Properties.Resources.l_280, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                }
                btnCheckUpdate.IsEnabled = true;
            }
        }
        #endregion

        private void btnCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
        }

        #region MenuClick
        private void btnDeviceInfo_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(0);
        }

        private void btnReport_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(1);
        }

        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(2);
        }

        /// <summary>
        /// Opens the data panel with the last month as its range and queries page PageIndex, which
        /// keeps its previous value.
        /// </summary>
        private void btnData_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(3);
            txtDataBeginTime.Text = DateTime.Now.AddMonths(-1).ToString("yyyy-MM-dd HH:mm:ss");
            txtDataEndTime.Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            ShowData();
        }

        private void btnExportExport_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(4);
        }

        private void btnBackup_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(5);
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(6);
        }

        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(7);
        }

        /// <summary>
        /// Picks the help PDF by application language, English by default, and opens it after
        /// confirmation.
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string helpFile = Directory.GetCurrentDirectory() + "\\Help_en-US.pdf";
                if (AppServer.AppLanguage == "zh-CN") helpFile = Directory.GetCurrentDirectory() + "\\Help_zh-CN.pdf";
                if (AppServer.AppLanguage == "ja") helpFile = Directory.GetCurrentDirectory() + "\\Help_ja.pdf";
                if (!File.Exists(helpFile))
                {
                    MessageBox.Show(Properties.Resources.l_271, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }

                if (MessageBox.Show(Properties.Resources.l_270, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Process.Start(helpFile);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closing goes through Window_Closing, which asks before exiting.
        /// </summary>
        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        /// <summary>
        /// Stops the timer first. A language restart closes without asking. Otherwise Yes disposes
        /// the server and ends the process, and No cancels the close.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_Timer != null) _Timer.Stop();
            if (IsRestart) return;

            if (_AppServer != null)
            {
                MessageBoxResult result = MessageBox.Show(Properties.Resources.l_212, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question);
                // Environment.Exit ends the process with code 0 at once, without returning to the
                // window.
                if (result == MessageBoxResult.Yes) { _AppServer.Dispose(); e.Cancel = false; System.Environment.Exit(0);/*kill*/ }
                if (result == MessageBoxResult.No) e.Cancel = true;
            }
        }

        /// <summary>
        /// Assembly version as major.minor.build, or "0.0.0" if it cannot be read.
        /// </summary>
        public string GetVersion()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            }
            catch (Exception)
            {
                return "0.0.0";
            }
        }

        /// <summary>
        /// Reads the publish XML with DTD processing prohibited. The root attribute ID gives the
        /// version, PublishDate the date, and the PublishDescription child named after the app
        /// language the notes. Returns these three strings, each empty where missing, or null on
        /// any failure.
        /// </summary>
        public string[] GetCheckUpdate()
        {
            string NewVersion = "", LastTime = "", PublishDescription = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlReaderSettings readerSettings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit };
                using (XmlReader xmlReader = XmlReader.Create("http://updates.example/app/TM/app_publish.xml", readerSettings))
                {
                    xmlDoc.Load(xmlReader);
                }
                XmlElement xmlRoot = xmlDoc.DocumentElement;
                if (xmlRoot.HasAttribute("ID")) NewVersion = xmlRoot.Attributes["ID"].Value;
                if (xmlRoot.HasChildNodes)
                {
                    foreach (XmlNode xmlNode in xmlRoot.ChildNodes)
                    {
                        if (xmlNode.Name == "PublishDate") LastTime = xmlNode.InnerText;
                        if (xmlNode.Name == "PublishDescription")
                        {
                            foreach (XmlNode node in xmlNode)
                            {
                                if (node.Name == AppServer.AppLanguage)
                                    PublishDescription = node.InnerText;
                            }
                        }
                    }
                }
                return new string[] { NewVersion, LastTime, PublishDescription };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

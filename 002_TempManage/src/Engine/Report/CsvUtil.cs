/*
 * Builds a device log report as text and writes it to a new .csv or .txt file under an OutPut
 * folder in the current directory. The constructor takes a Setting. GenerateCSV then stores the
 * AppServer and Report it is given in public fields and appends the report's sections to one
 * StringBuilder in a fixed order: device info, summary, marks, threshold results and, optionally,
 * the full reading list. The threshold section changes shape by device type. Any exception along
 * the way is logged and turns the result into null rather than a path.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using System.Collections.Generic;
using TempManage.Model;
using TempManage.Utils;
using TempManage.Properties;

namespace TempManage.Engine.Report
{
    /// <summary>
    /// Each instance keeps the state of its last GenerateCSV call in public fields, so one instance
    /// handles one report at a time.
    /// </summary>
    public class CsvUtil
    {
        /// <summary>
        /// Overwritten at the start of every GenerateCSV call; it supplies date, time, device-type
        /// and duration formatting for the whole report.
        /// </summary>
        public AppServer _AppServer;

        /// <summary>
        /// Overwritten at the start of every GenerateCSV call; every section reads its values and
        /// thresholds from here.
        /// </summary>
        public TempManage.Model.Report _Report;

        public Setting _Setting = null;

        /// <summary>
        /// Replaced on each call with the report's own unit, so the "°C" default only shows before
        /// the first call.
        /// </summary>
        public string TemperatureUnit = "°C";

        /// <summary>
        /// Stays null until a file has been written; a failed call leaves the previous value in
        /// place.
        /// </summary>
        public string outFilePath = null;

        /// <summary>
        /// A null setting is rejected here, so _Setting is never null when GenerateCSV reads
        /// IsShowDataList.
        /// </summary>
        public CsvUtil(Setting setting)
        {
            if (setting == null) throw new Exception("Setting is not null");
            _Setting = setting;
        }

        /// <summary>
        /// Returns the full path of the written file, or null if any step throws, including the
        /// argument checks just below, because everything sits inside one try block. isTxt changes
        /// only the file extension; the content is the same either way.
        /// </summary>
        public string GenerateCSV(AppServer appServer, TempManage.Model.Report report, bool isTxt)
        {
            try
            {
                if (appServer == null) throw new Exception("appServer is null");

                if (report == null) throw new Exception("report is null");

                _AppServer = appServer;

                _Report = report;

                // DataCount is written back onto the report and bounds every threshold loop below,
                // so a null Datas list gives 0 and those loops never index into it.
                report.DataCount = report.Datas != null ? report.Datas.Count : 0;

                TemperatureUnit = _Report.GetTemperatureUnit();

                // The GUID in "N" format is 32 hex digits without hyphens, so repeated exports of
                // the same device never overwrite each other.
                string fileName = _Report.DeviceID + "-" + _Report.SerialID + "-" + Guid.NewGuid().ToString("N");

                // The path is joined with backslashes under the current working directory; if
                // OutPut does not exist, the FileStream further down throws and the method returns
                // null.
                string FilePath = Directory.GetCurrentDirectory() + "\\OutPut\\" + fileName + ".csv";

                if (isTxt) FilePath = Directory.GetCurrentDirectory() + "\\OutPut\\" + fileName + ".txt";

                StringBuilder sb = new StringBuilder();

                sb.AppendLine(Resources.l_011);

                sb.AppendLine("******************************");

                sb.AppendLine(Resources.l_232 + ":\t   " + _AppServer.GetDeviceType(_Report.DType));

                // The firmware number's text is split after its first character. For example, 123
                // becomes "1.23". A one-character value gives "1.", and an empty string throws,
                // which ends the export with null. Only the label differs between English and
                // other languages.
                if (AppServer.AppLanguage == "en-US") sb.AppendLine("Firmware Ver:   " + ((_Report.FirmwareVersion).ToString()).Substring(0, 1) + "." + ((_Report.FirmwareVersion).ToString()).Substring(1));
                else sb.AppendLine(Resources.l_013 + ":   " + ((_Report.FirmwareVersion).ToString()).Substring(0, 1) + "." + ((_Report.FirmwareVersion).ToString()).Substring(1));

                if (AppServer.AppLanguage == "en-US") sb.AppendLine("ID:   " + _Report.DeviceID);
                else sb.AppendLine("ID:   " + _Report.DeviceID);

                // StartDelay is taken as seconds and shown in minutes, so 90 prints "1.5 min".
                sb.AppendLine(Resources.l_027 + ":   " + (TimeSpan.FromSeconds(_Report.StartDelay)).TotalMinutes.ToString() + " min");

                // Converting to a TimeSpan and back to seconds leaves the number unchanged; 60
                // prints "60 sec".
                sb.AppendLine(Resources.l_028 + ":   " + (TimeSpan.FromSeconds(_Report.LogInterval)).TotalSeconds.ToString() + " sec");

                sb.AppendLine(Resources.l_031 + ":      " + _Report.Description);

                // The "%z" custom format gives the local UTC offset in hours with a sign and no
                // leading zero, for example "+8". The date format string is uppercased before it
                // goes into the resource template.
                sb.AppendLine(string.Format(Resources.l_223, DateTime.Now.ToString("%z"), _AppServer.GetDateTimeFormat().ToUpper()));

                sb.AppendLine("");

                sb.AppendLine(Resources.l_234);

                sb.AppendLine("******************************");

                sb.AppendLine(Resources.l_235 + ": \t" + _AppServer.GetDateTime(_Report.BeginTime));

                sb.AppendLine(Resources.l_236 + ":      " + _AppServer.GetDateTime(_Report.EndTime));

                sb.AppendLine(Resources.l_237 + ":      " + _Report.DataCount.ToString());

                // TotalTime is read as milliseconds before AppServer formats it as a duration.
                sb.AppendLine(Resources.l_238 + ":      " + _AppServer.GetTimeSpan(TimeSpan.FromMilliseconds(_Report.TotalTime)));

                // Any StartMode other than 1 or 2 keeps this default text.
                string startModeStr = Resources.l_151;

                if (_Report.StartMode == 1) startModeStr = Resources.l_152;
                else if (_Report.StartMode == 2) startModeStr = Resources.l_304;
                
                sb.AppendLine(Resources.l_029 + ":      " + startModeStr);

                // StopMode values 1, 2, 4, 5 and 10 have their own texts; every other value,
                // including 3, falls back to this default.
                string stopModeStr = Resources.l_153;

                if (_Report.StopMode == 1) stopModeStr = Resources.l_154;
                else if (_Report.StopMode == 2) stopModeStr = Resources.l_155;
                else if (_Report.StopMode == 4) stopModeStr = Resources.l_156;
                else if (_Report.StopMode == 5) stopModeStr = Resources.l_305;
                else if (_Report.StopMode == 10) stopModeStr = Resources.l_306;

                sb.AppendLine(Resources.l_030 + ":      " + stopModeStr);

                // A humidity of -1000 is printed as "--", so devices without humidity still get
                // the "/--%RH" form. The temperature half is formatted by the report itself.
                sb.AppendLine(Resources.l_092 + ":        " + _Report.GetStringTemperature(_Report.T_Max) + "/" + (_Report.H_Max == -1000 ? "--" : _Report.H_Max.ToString()) + "%RH");

                sb.AppendLine(Resources.l_093 + ":        " + _Report.GetStringTemperature(_Report.T_Min) + "/" + (_Report.H_Min == -1000 ? "--" : _Report.H_Min.ToString()) + "%RH");

                sb.AppendLine(Resources.l_024 + ":        " + _Report.GetStringTemperature(_Report.T_Average) + "/" + (_Report.H_Average == -1000 ? "--" : _Report.H_Average.ToString()) + "%RH");

                // MKT has only a temperature part, with no humidity pair.
                sb.AppendLine(Resources.l_025 + ":" + _Report.GetStringTemperature(_Report.MKT));

                sb.AppendLine("");

                sb.AppendLine(Resources.l_239);

                sb.AppendLine("******************************");

                // At most the first six marks are printed, numbered 1 to 6; any further entries in
                // the list are ignored.
                List<TerminalData> markList = _Report.GetMarkList();

                if (markList != null && markList.Count > 0)
                {
                    if (markList.Count > 0)
                    {
                        sb.AppendLine("1." + _AppServer.GetDateTime(markList[0].CreateTime) + " " + _Report.GetStringTemperature(markList[0].Temperature) + " " + (markList[0].Humidity == -1000 ? "--" : markList[0].Humidity.ToString()) + "%RH");
                    }

                    if (markList.Count > 1)
                    {
                        sb.AppendLine("2." + _AppServer.GetDateTime(markList[1].CreateTime) + " " + _Report.GetStringTemperature(markList[1].Temperature) + " " + (markList[1].Humidity == -1000 ? "--" : markList[1].Humidity.ToString()) + "%RH");
                    }

                    if (markList.Count > 2)
                    {
                        sb.AppendLine("3." + _AppServer.GetDateTime(markList[2].CreateTime) + " " + _Report.GetStringTemperature(markList[2].Temperature) + " " + (markList[2].Humidity == -1000 ? "--" : markList[2].Humidity.ToString()) + "%RH");
                    }

                    if (markList.Count > 3)
                    {
                        sb.AppendLine("4." + _AppServer.GetDateTime(markList[3].CreateTime) + " " + _Report.GetStringTemperature(markList[3].Temperature) + " " + (markList[3].Humidity == -1000 ? "--" : markList[3].Humidity.ToString()) + "%RH");
                    }

                    if (markList.Count > 4)
                    {
                        sb.AppendLine("5." + _AppServer.GetDateTime(markList[4].CreateTime) + " " + _Report.GetStringTemperature(markList[4].Temperature) + " " + (markList[4].Humidity == -1000 ? "--" : markList[4].Humidity.ToString()) + "%RH");
                    }

                    if (markList.Count > 5)
                    {
                        sb.AppendLine("6." + _AppServer.GetDateTime(markList[5].CreateTime) + " " + _Report.GetStringTemperature(markList[5].Temperature) + " " + (markList[5].Humidity == -1000 ? "--" : markList[5].Humidity.ToString()) + "%RH");
                    }

                }
                else
                {
                    // An empty or null mark list prints "N/A" plus a blank line, so the next
                    // section starts after the same kind of gap either way.
                    sb.AppendLine("N/A");

                    sb.AppendLine("");
                }

                // The six column titles of the threshold rows that follow. Each row below fills
                // them in as comma-separated fields in the same order.
                sb.AppendLine(Resources.l_240 + "    \t ," + Resources.l_241 + "    \t ," + Resources.l_242 + "        \t ," + Resources.l_243 + "        \t ," + Resources.l_244 + "        \t ," + Resources.l_245);

                sb.AppendLine("******************************,******************************,******************************,******************************");

                // TempU03 prints four rows (H1, L1, H2, L2), TempU04 prints two unprefixed rows,
                // and every other type runs the delay-aware alarm logic further down.
                if (_Report.DType == DeviceType.TempU03)
                {
                    // Every reading strictly above HT counts, whether or not the readings are
                    // consecutive, and readings of -1000 are skipped. mTime keeps the time of the
                    // first one. With no match, the placeholder "00/00/00 00:00:00" stays.
                    if (_Report.HT != -1000)
                    {
                        string mTime = "00/00/00 00:00:00";
                        int mCount = 0;
                        for (int i = 0; i < _Report.DataCount; i++)
                        {
                            TerminalData data = _Report.Datas[i];
                            if (data.Temperature != -1000)
                            {
                                if (data.Temperature > _Report.HT)
                                {
                                    if (mCount == 0)
                                        mTime = _AppServer.GetDateTime(data.CreateTime);
                                    mCount++;
                                }
                            }
                        }
                        // The duration column is LogInterval × (count − 1). For example, 5 matches
                        // at a 60-second interval print 00:04:00. The final column picks the
                        // triggered text whenever the count is above zero; the delay value is
                        // printed but not applied.
                        sb.AppendLine("H1:" + Resources.l_224 + " "
                            + _Report.GetStringTemperature(_Report.HT)
                            + "," + TimeSpan.FromSeconds(_Report.HT_DelayTime) + ", "
                            + mTime + ","
                            + (mCount > 0 ? TimeSpan.FromSeconds(_Report.LogInterval * (mCount - 1)) : TimeSpan.FromSeconds(0))
                            + ","
                            + mCount
                            + ","
                            + (mCount > 0 ? Resources.l_226 : Resources.l_227));
                    }
                    else sb.AppendLine("H1:N/A");

                    // The same counting as the H1 row, but for readings strictly below LT.
                    if (_Report.LT != -1000)
                    {
                        string mTime = "00/00/00 00:00:00";
                        int mCount = 0;
                        for (int i = 0; i < _Report.DataCount; i++)
                        {
                            TerminalData data = _Report.Datas[i];
                            if (data.Temperature != -1000)
                            {
                                if (data.Temperature < _Report.LT)
                                {
                                    if (mCount == 0)
                                        mTime = _AppServer.GetDateTime(data.CreateTime);
                                    mCount++;
                                }
                            }
                        }
                        sb.AppendLine("L1:" + Resources.l_225 + " "
                            + _Report.GetStringTemperature(_Report.LT)
                            + "," + TimeSpan.FromSeconds(_Report.LT_DelayTime) + ", "
                            + mTime + ","
                            + (mCount > 0 ? TimeSpan.FromSeconds(_Report.LogInterval * (mCount - 1)) : TimeSpan.FromSeconds(0))
                            + ","
                            + mCount
                            + ","
                            + (mCount > 0 ? Resources.l_226 : Resources.l_227));
                    }
                    else sb.AppendLine("L1:N/A");

                    // Humidity limits are printed as a bare number followed by "%", not through
                    // the temperature formatter.
                    if (_Report.HH != -1000)
                    {
                        string mTime = "00/00/00 00:00:00";
                        int mCount = 0;
                        for (int i = 0; i < _Report.DataCount; i++)
                        {
                            TerminalData data = _Report.Datas[i];
                            if (data.Humidity != -1000)
                            {
                                if (data.Humidity > _Report.HH)
                                {
                                    if (mCount == 0)
                                        mTime = _AppServer.GetDateTime(data.CreateTime);
                                    mCount++;
                                }
                            }
                        }
                        sb.AppendLine("H2:" + Resources.l_224 + " "
                            + _Report.HH.ToString() + "%"
                            + "," + TimeSpan.FromSeconds(_Report.HH_DelayTime) + ", "
                            + mTime + ","
                            + (mCount > 0 ? TimeSpan.FromSeconds(_Report.LogInterval * (mCount - 1)) : TimeSpan.FromSeconds(0))
                            + ","
                            + mCount
                            + ","
                            + (mCount > 0 ? Resources.l_226 : Resources.l_227));
                    }
                    else sb.AppendLine("H2:N/A");

                    if (_Report.LH != -1000)
                    {
                        string mTime = "00/00/00 00:00:00";
                        int mCount = 0;
                        for (int i = 0; i < _Report.DataCount; i++)
                        {
                            TerminalData data = _Report.Datas[i];
                            if (data.Humidity != -1000)
                            {
                                if (data.Humidity < _Report.LH)
                                {
                                    if (mCount == 0)
                                        mTime = _AppServer.GetDateTime(data.CreateTime);
                                    mCount++;
                                }
                            }
                        }
                        sb.AppendLine("L2:" + Resources.l_225 + " "
                            + _Report.LH.ToString() + "%"
                            + "," + TimeSpan.FromSeconds(_Report.LH_DelayTime) + ", "
                            + mTime + ","
                            + (mCount > 0 ? TimeSpan.FromSeconds(_Report.LogInterval * (mCount - 1)) : TimeSpan.FromSeconds(0))
                            + ","
                            + mCount
                            + ","
                            + (mCount > 0 ? Resources.l_226 : Resources.l_227));
                    }
                    else sb.AppendLine("L2:N/A");
                }
                else if (_Report.DType == DeviceType.TempU04)
                {
                    // Same counting as TempU03 but only for the temperature limits, and the rows
                    // carry no H1/L1 prefix.
                    if (_Report.HT != -1000)
                    {
                        string mTime = "00/00/00 00:00:00";
                        int mCount = 0;
                        for (int i = 0; i < _Report.DataCount; i++)
                        {
                            TerminalData data = _Report.Datas[i];
                            if (data.Temperature != -1000)
                            {
                                if (data.Temperature > _Report.HT)
                                {
                                    if (mCount == 0)
                                        mTime = _AppServer.GetDateTime(data.CreateTime);
                                    mCount++;
                                }
                            }
                        }
                        sb.AppendLine(Resources.l_224 + " "
                            + _Report.GetStringTemperature(_Report.HT)
                            + "," + TimeSpan.FromSeconds(_Report.HT_DelayTime) + ", "
                            + mTime + ","
                            + (mCount > 0 ? TimeSpan.FromSeconds(_Report.LogInterval * (mCount - 1)) : TimeSpan.FromSeconds(0))
                            + ","
                            + mCount
                            + ","
                            + (mCount > 0 ? Resources.l_226 : Resources.l_227));
                    }
                    else sb.AppendLine("N/A");

                    if (_Report.LT != -1000)
                    {
                        string mTime = "00/00/00 00:00:00";
                        int mCount = 0;
                        for (int i = 0; i < _Report.DataCount; i++)
                        {
                            TerminalData data = _Report.Datas[i];
                            if (data.Temperature != -1000)
                            {
                                if (data.Temperature < _Report.LT)
                                {
                                    if (mCount == 0)
                                        mTime = _AppServer.GetDateTime(data.CreateTime);
                                    mCount++;
                                }
                            }
                        }
                        sb.AppendLine(Resources.l_225 + " "
                            + _Report.GetStringTemperature(_Report.LT)
                            + "," + TimeSpan.FromSeconds(_Report.LT_DelayTime) + ", "
                            + mTime + ","
                            + (mCount > 0 ? TimeSpan.FromSeconds(_Report.LogInterval * (mCount - 1)) : TimeSpan.FromSeconds(0))
                            + ","
                            + mCount
                            + ","
                            + (mCount > 0 ? Resources.l_226 : Resources.l_227));
                    }
                    else sb.AppendLine("N/A");
                }
                else
                {
                    // This branch covers TempU08, Unknown and any other value. Each of its four
                    // blocks finds an alarm time by weighing elapsed logging time against the
                    // limit's delay, instead of simply counting matches.
                    if (_Report.HH != -1000)
                    {
                        string mTime = "00/00/00 00:00:00";
                        // currentRun holds the current unbroken run of readings past the threshold;
                        // a reading inside the limit clears it.
                        List<TerminalData> currentRun = new List<TerminalData>();
                        // mCount is the total number of readings past the limit and feeds both the
                        // cumulative alarm test and the printed duration.
                        int mCount = 0;
                        // mAlarmCount counts separate runs: it rises only when a reading past the
                        // limit starts a new run.
                        int mAlarmCount = 0;
                        // Once set, isAlarm freezes mTime at the reading that first met the delay,
                        // so later readings cannot move it.
                        bool isAlarm = false;
                        for (int i = 0; i < _Report.DataCount; i++)
                        {
                            TerminalData data = _Report.Datas[i];
                            if (data.Temperature != -1000)
                            {
                                if (data.Temperature > _Report.HH)
                                {
                                    mCount++;

                                    if (currentRun.Count == 0) mAlarmCount++;

                                    currentRun.Add(data);

                                    if (!isAlarm)
                                    {
                                        if (_Report.HH_AlarmType == 0)
                                        {
                                            // With alarm type 0, only the current unbroken run
                                            // counts. With a delay of 0, the first matching
                                            // reading triggers at once.
                                            if ((currentRun.Count * _Report.LogInterval) >= _Report.HH_DelayTime)
                                            {
                                                isAlarm = true;
                                                mTime = _AppServer.GetDateTime(data.CreateTime);
                                            }
                                        }
                                        else
                                        {
                                            // Any non-zero alarm type uses the running total of
                                            // matching readings, so separate short runs can add up
                                            // to the delay.
                                            if ((mCount * _Report.LogInterval) >= _Report.HH_DelayTime)
                                            {
                                                isAlarm = true;
                                                mTime = _AppServer.GetDateTime(data.CreateTime);
                                            }
                                        }
                                    }
                                }
                                else currentRun.Clear();
                            }
                        }
                        // Unlike the simpler device rows, this one reports the number of runs and
                        // whether the delay was ever met, not the raw match count.
                        sb.AppendLine("H2:" + Resources.l_224 + " "
                            + _Report.GetStringTemperature(_Report.HH)
                            + "," + TimeSpan.FromSeconds(_Report.HH_DelayTime) + ", "
                            + mTime + ","
                            + (mCount > 0 ? TimeSpan.FromSeconds(_Report.LogInterval * (mCount - 1)) : TimeSpan.FromSeconds(0))
                            + ","
                            + mAlarmCount
                            + ","
                            + (isAlarm ? Resources.l_226 : Resources.l_227));
                    }
                    else sb.AppendLine("H2:N/A");

                    // Worked case: interval 60, delay 180, readings over, over, in-range, over,
                    // over, over. Type 0: the first run reaches only 120, is cleared, and the
                    // second run hits 180 at the sixth reading. Other types: the total hits 180 at
                    // the fourth reading. In both cases there are 2 runs and the duration is 60 ×
                    // 4 = 00:04:00. Readings of -1000 neither count nor clear the run.
                    if (_Report.HT != -1000)
                    {
                        string mTime = "00/00/00 00:00:00";
                        List<TerminalData> currentRun = new List<TerminalData>();
                        int mCount = 0;
                        int mAlarmCount = 0;
                        bool isAlarm = false;
                        for (int i = 0; i < _Report.DataCount; i++)
                        {
                            TerminalData data = _Report.Datas[i];
                            if (data.Temperature != -1000)
                            {
                                if (data.Temperature > _Report.HT)
                                {
                                    mCount++;

                                    if (currentRun.Count == 0) mAlarmCount++;

                                    currentRun.Add(data);

                                    if (!isAlarm)
                                    {
                                        if (_Report.HT_AlarmType == 0)
                                        {
                                            if ((currentRun.Count * _Report.LogInterval) >= _Report.HT_DelayTime)
                                            {
                                                isAlarm = true;
                                                mTime = _AppServer.GetDateTime(data.CreateTime);
                                            }
                                        }
                                        else
                                        {
                                            if ((mCount * _Report.LogInterval) >= _Report.HT_DelayTime)
                                            {
                                                isAlarm = true;
                                                mTime = _AppServer.GetDateTime(data.CreateTime);
                                            }
                                        }
                                    }
                                }
                                else currentRun.Clear();
                            }
                        }
                        sb.AppendLine("H1:" + Resources.l_224 + " " + _Report.GetStringTemperature(_Report.HT)
                            + "," + TimeSpan.FromSeconds(_Report.HT_DelayTime) + ", "
                            + mTime + ","
                            + (mCount > 0 ? TimeSpan.FromSeconds(_Report.LogInterval * (mCount - 1)) : TimeSpan.FromSeconds(0))
                            + ","
                            + mAlarmCount
                            + ","
                            + (isAlarm ? Resources.l_226 : Resources.l_227));
                    }
                    else sb.AppendLine("H1:N/A");

                    // Mirrors the H1 block, but a reading must fall strictly below LT to join a
                    // run.
                    if (_Report.LT != -1000)
                    {
                        string mTime = "00/00/00 00:00:00";
                        List<TerminalData> currentRun = new List<TerminalData>();
                        int mCount = 0;
                        int mAlarmCount = 0;
                        bool isAlarm = false;
                        for (int i = 0; i < _Report.DataCount; i++)
                        {
                            TerminalData data = _Report.Datas[i];
                            if (data.Temperature != -1000)
                            {
                                if (data.Temperature < _Report.LT)
                                {
                                    mCount++;

                                    if (currentRun.Count == 0) mAlarmCount++;

                                    currentRun.Add(data);

                                    if (!isAlarm)
                                    {
                                        if (_Report.LT_AlarmType == 0)
                                        {
                                            if ((currentRun.Count * _Report.LogInterval) >= _Report.LT_DelayTime)
                                            {
                                                isAlarm = true;
                                                mTime = _AppServer.GetDateTime(data.CreateTime);
                                            }
                                        }
                                        else
                                        {
                                            if ((mCount * _Report.LogInterval) >= _Report.LT_DelayTime)
                                            {
                                                isAlarm = true;
                                                mTime = _AppServer.GetDateTime(data.CreateTime);
                                            }
                                        }
                                    }
                                }
                                else currentRun.Clear();
                            }
                        }
                        sb.AppendLine("L1:" + Resources.l_225 + " "
                            + _Report.GetStringTemperature(_Report.LT)
                            + "," + TimeSpan.FromSeconds(_Report.LT_DelayTime) + ", "
                            + mTime + ","
                            + (mCount > 0 ? TimeSpan.FromSeconds(_Report.LogInterval * (mCount - 1)) : TimeSpan.FromSeconds(0))
                            + ","
                            + mAlarmCount
                            + ","
                            + (isAlarm ? Resources.l_226 : Resources.l_227));
                    }
                    else sb.AppendLine("L1:N/A");

                    if (_Report.LH != -1000)
                    {
                        string mTime = "00/00/00 00:00:00";
                        List<TerminalData> currentRun = new List<TerminalData>();
                        int mCount = 0;
                        int mAlarmCount = 0;
                        bool isAlarm = false;
                        for (int i = 0; i < _Report.DataCount; i++)
                        {
                            TerminalData data = _Report.Datas[i];
                            if (data.Temperature != -1000)
                            {
                                if (data.Temperature < _Report.LH)
                                {
                                    mCount++;

                                    if (currentRun.Count == 0) mAlarmCount++;

                                    currentRun.Add(data);

                                    if (!isAlarm)
                                    {
                                        if (_Report.LH_AlarmType == 0)
                                        {
                                            if ((currentRun.Count * _Report.LogInterval) >= _Report.LH_DelayTime)
                                            {
                                                isAlarm = true;
                                                mTime = _AppServer.GetDateTime(data.CreateTime);
                                            }
                                        }
                                        else
                                        {
                                            if ((mCount * _Report.LogInterval) >= _Report.LH_DelayTime)
                                            {
                                                isAlarm = true;
                                                mTime = _AppServer.GetDateTime(data.CreateTime);
                                            }
                                        }
                                    }
                                }
                                else currentRun.Clear();
                            }
                        }
                        sb.AppendLine("L2:" + Resources.l_225 + " "
                            + _Report.GetStringTemperature(_Report.LH)
                            + "," + TimeSpan.FromSeconds(_Report.LH_DelayTime) + ", "
                            + mTime + ","
                            + (mCount > 0 ? TimeSpan.FromSeconds(_Report.LogInterval * (mCount - 1)) : TimeSpan.FromSeconds(0))
                            + ","
                            + mAlarmCount
                            + ","
                            + (isAlarm ? Resources.l_226 : Resources.l_227));
                    }
                    else sb.AppendLine("L2:N/A");
                }

                // The reading table is printed only when the setting allows it, and the Setting
                // constructor turns it on by default.
                if (_Setting.IsShowDataList)
                {
                    sb.AppendLine("");

                    sb.AppendLine(Resources.l_265 + "," + Resources.l_077 + "," + Resources.l_075 + "(" + _Report.GetTemperatureUnit() + ")," + Resources.l_076 + "(%RH)");

                    sb.AppendLine("******************************,******************************,******************************,******************************,******************************");

                    // A null Datas list gives an empty table here instead of throwing.
                    foreach (var item in _Report.Datas ?? new List<TerminalData>())
                    {
                        // The formatted time is split on its first space into a date column and a
                        // time column; a format without a space makes index 1 throw and the whole
                        // export returns null. The unit text is stripped so the column holds only
                        // the number.
                        sb.AppendLine(_AppServer.GetDateTime(item.CreateTime).Split(' ')[0] + "," + _AppServer.GetDateTime(item.CreateTime).Split(' ')[1] + ", " + _Report.GetStringTemperature(item.Temperature).Replace(_Report.GetTemperatureUnit(), "") + "," + (item.Humidity == -1000 ? "--" : item.Humidity.ToString()));
                    }

                    sb.AppendLine("");
                }

                // Japanese UI text is written in Shift_JIS; every other language uses UTF-8 from
                // Encoding.UTF8.GetBytes, which adds no byte-order mark.
                byte[] fileBytes = null;
                if (AppServer.AppLanguage == "ja")
                    fileBytes = Encoding.GetEncoding("shift_jis").GetBytes(sb.ToString());
                else fileBytes = Encoding.UTF8.GetBytes(sb.ToString());

                // FileMode.Create would overwrite an existing file, but the GUID in the name means
                // each call creates a fresh one.
                using (FileStream Fs = new FileStream(FilePath, FileMode.Create))
                {
                    Fs.Write(fileBytes, 0, fileBytes.Length);
                }

                // Set only after the write succeeds, so a caller can read the last written path
                // from the instance.
                outFilePath = FilePath;

                return FilePath;
            }
            catch (Exception ex)
            {
                // Every failure ends here: the stack trace and message go to the error log, and
                // the caller must handle a null return.
                LogHelper.WriteLog(LogFile.Error, "CsvUtil GenerateCSV => " + ex.StackTrace + ex.Message);

                return null;
            }
        }
    }
}

/*
 * Wraps a USB temperature logger in a background service. Start sets up a USB arrival/removal
 * watcher and a 3-second timer, and both call IsFindDevice to connect while no device is attached.
 * Connecting, removing and every read or write run on a new Task and report back through the
 * events, so callers subscribe first and get results on a worker thread. IsReadWrite is one busy
 * flag shared by the four device requests, and a request made while another runs returns without
 * raising its event. GetReport also saves a newly read report through DataService, and the
 * remaining members forward stored-report queries and format dates and durations.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TempManage.Model;
using TempManage.Utils;
using System.Threading.Tasks;
using System.Threading;
using System.Management;
using System.Timers;

namespace TempManage.Engine
{
    /// <summary>
    /// 应用服务类
    /// </summary>
    public class AppServer
    {
        #region Fields and Constructors =====================================

        /// <summary>
        /// 获取服务是否运行
        /// </summary>
        public bool IsRunning { private set; get; }

        /// <summary>
        /// 获取设备是否已经连接
        /// </summary>
        public bool IsConnected { private set; get; }

        /// <summary>
        /// 获取设备是否读写数据
        /// </summary>
        public bool IsReadWrite { private set; get; }

        /// <summary>
        /// 获取是否使用遥控器
        /// </summary>
        public bool IsUseRemoveDevice { private set; get; }

        /// <summary>
        /// 获取当前连接设备识别号
        /// </summary>
        public string DeviceID { private set; get; }

        /// <summary>
        /// 最新一份收到的报告
        /// </summary>
        public Model.Report _Report { private set; get; }

        /// <summary>
        /// Each of these events is raised from a Task, timer or USB watcher thread, never from the
        /// thread that called the public method.
        /// </summary>
        public event Action OnConnected;
        public event Action OnDisconnected;
        public event Action<Device> OnDeviceInfo;
        public event Action<DeviceConfig> OnGetDeviceConfig;
        public event Action<bool> OnSetDeviceConfig;
        public event Action<Model.Report> OnGetReport;

        /// <summary>
        /// Only clears the flags; no watcher, timer or device access exists until Start is called.
        /// </summary>
        public AppServer()
        {
            IsRunning = false;
            IsConnected = false;
            IsReadWrite = false;
            IsUseRemoveDevice = false;
        }

        #endregion

        #region Service Methods =====================================

        /// <summary>
        /// 开始服务
        /// </summary>
        public void Start()
        {
            // Makes repeated Start calls no-ops; Dispose clears the flag, so a later Start creates
            // a fresh watcher and timer.
            if (IsRunning) return;
            IsRunning = true;

            // 监控USB事件
            _UsbWatcher = new USBWatcher();
            // One handler serves both arrival and removal; it tells them apart by the WMI event
            // class name.
            _UsbWatcher.AddUSBEventWatcher(USBEventHandler, USBEventHandler, new TimeSpan(0, 0, 3));

            // Polls every 3000 ms so a device that raised no arrival event, for example one
            // attached before Start, is still found.
            _Timer = new System.Timers.Timer(3 * 1000);
            _Timer.Enabled = true;
            _Timer.Elapsed += Timer_Elapsed;
            _Timer.Start();
        }
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Polling stops while connected and while IsUseRemoveDevice is set, so a
                // disconnect requested through RemoveDevice(false) is not undone by the next tick.
                if (IsConnected) return;
                if (IsUseRemoveDevice) return;

                IsFindDevice();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Stops polling and releases the device, but leaves IsConnected unchanged and raises
            // no OnDisconnected.
            IsRunning = false;
            if (_Timer != null) _Timer.Stop();
            _DeviceService.TM_RemoveDevice();
            if (_UsbWatcher != null) _UsbWatcher.RemoveUSBEventWatcher();
            _UsbWatcher = null;
        }

        #endregion

        #region Device Methods =========================================

        private System.Timers.Timer _Timer = null;
        private DeviceService _DeviceService = new DeviceService();
        protected USBWatcher _UsbWatcher = null;
        /// <summary>
        /// Starts three seconds in the past so the very first arrival event passes the debounce
        /// check in USBEventHandler.
        /// </summary>
        private DateTime LastIn = DateTime.Now.AddSeconds(-3);
        /// <summary>
        /// IsFinding is only changed from false to true under FindLock; IsRemoveing has no lock.
        /// </summary>
        private bool IsFinding = false;
        private readonly object FindLock = new object();
        private bool IsRemoveing = false;

        private void USBEventHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                LogHelper.WriteLog(LogFile.Debug, this.GetType().ToString() + " USBEventHandler => " + e.NewEvent.ClassPath.ClassName);
                if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
                {
                    // Debounces arrivals: accepted at 10.0 s, an event at 11.5 s is dropped (1.5 <
                    // 3), one at 13.2 s is accepted and becomes the new LastIn.
                    if ((DateTime.Now - LastIn).TotalSeconds < 3) return;
                    LastIn = DateTime.Now;

                    IsFindDevice();
                }
                else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
                {
                    // Passing true clears IsUseRemoveDevice, so after the device is unplugged the
                    // timer may reconnect it when it comes back.
                    RemoveDevice(true);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " USBEventHandler => " + ex.Message);
            }
        }
        private void IsFindDevice()
        {
            // Unlocked early exit; the lock below is what actually prevents two concurrent connect
            // attempts.
            if (IsConnected) return;
            // Claimed under a lock before the task starts so a second USB event or timer tick,
            // arriving at the same moment or while a connect attempt runs, returns early instead
            // of opening the device twice.
            lock (FindLock)
            {
                if (IsFinding) return;
                IsFinding = true;
            }

            new Task(() =>
            {
                try
                {
                    // IsConnected is set only on success, so a failed attempt leaves it false and
                    // the timer retries three seconds later.
                    if (_DeviceService.ConnectDevice())
                    {
                        IsConnected = true;
                        if (OnConnected != null) OnConnected();
                    }
                }
                catch (Exception ex)
                {

                }
                // Reset after the try/catch so a thrown exception cannot leave the flag set and
                // block every later attempt.
                IsFinding = false;
            }).Start();
        }
        /// <summary>
        /// isUsbEvent false marks a disconnect requested by the app rather than a physical unplug.
        /// </summary>
        public void RemoveDevice(bool isUsbEvent)
        {
            // The flag is updated before the IsConnected check, so even a call made while
            // disconnected switches timer polling on or off.
            if (isUsbEvent)
                IsUseRemoveDevice = false;
            else
                IsUseRemoveDevice = true;

            if (!IsConnected) return;
            if (IsRemoveing) return;
            IsRemoveing = true;

            new Task(() =>
            {
                try
                {
                    if (IsUseRemoveDevice)
                    {
                        // A zero handle from TM_FindDevice means the device is no longer present,
                        // so the flag is cleared and timer polling resumes.
                        if (_DeviceService.TM_FindDevice().ToInt32() == 0)
                            IsUseRemoveDevice = false;
                    }

                    _DeviceService.TM_RemoveDevice();

                    IsConnected = false;
                    if (OnDisconnected != null) OnDisconnected();
                }
                catch (Exception ex)
                {
                    // On failure the state is still marked disconnected, but OnDisconnected is not
                    // raised.
                    IsConnected = false;
                }
                IsRemoveing = false;
            }).Start();
        }

        /// <summary>
        /// 获取设备信息
        /// </summary>
        public void GetDeviceInfo()
        {
            // Check-then-set on a plain bool; it keeps requests sequential from a single caller
            // but is not a lock.
            if (IsReadWrite) return;
            IsReadWrite = true;
            new Task(() =>
            {
                try
                {
                    Thread.Sleep(1000);
                    if (IsConnected && _DeviceService.GetDeviceInfo())
                    {
                        // Records the reported ID in DeviceID before subscribers see the device.
                        IsNewDevice(_DeviceService._Device);

                        // Cleared before the event so a handler can start the next request from
                        // inside it; otherwise that request would return early.
                        IsReadWrite = false;
                        if (OnDeviceInfo != null) OnDeviceInfo(_DeviceService._Device);
                    }
                    else
                    {
                        IsReadWrite = false;
                        // Null tells subscribers that the device was disconnected or the read
                        // failed.
                        if (OnDeviceInfo != null) OnDeviceInfo(null);
                    }
                }
                catch (Exception ex)
                {
                    IsReadWrite = false;
                    if (OnDeviceInfo != null) OnDeviceInfo(null);
                }
            }).Start();
        }

        /// <summary>
        /// 获取配置
        /// </summary>
        public void GetDeviceConfig()
        {
            if (IsReadWrite) return;
            IsReadWrite = true;

            new Task(() =>
            {
                try
                {
                    Thread.Sleep(1000);

                    // Stays null when disconnected, so subscribers receive null instead of a stale
                    // configuration.
                    DeviceConfig data = null;
                    if (IsConnected)
                        data = _DeviceService.GetDeviceConfig();

                    IsReadWrite = false;
                    if (OnGetDeviceConfig != null) OnGetDeviceConfig(data);
                }
                catch (Exception ex)
                {
                    IsReadWrite = false;
                    if (OnGetDeviceConfig != null) OnGetDeviceConfig(null);
                }
            }).Start();
        }

        /// <summary>
        /// 配置
        /// </summary>
        public void SetDeviceConfig(DeviceConfig config)
        {
            if (IsReadWrite) return;
            IsReadWrite = true;
            
            new Task(() =>
            {
                try
                {
                    Thread.Sleep(1000);

                    // False is reported both when disconnected and when the device rejects the
                    // configuration.
                    bool isOK = false;
                    if (IsConnected)
                        isOK = _DeviceService.SetDeviceConfig(config);

                    IsReadWrite = false;
                    if (OnSetDeviceConfig != null) OnSetDeviceConfig(isOK);
                }
                catch (Exception ex)
                {
                    IsReadWrite = false;
                    if (OnSetDeviceConfig != null) OnSetDeviceConfig(false);
                }
            }).Start();
        }

        /// <summary>
        /// 获取数据（清除原数据）
        /// </summary>
        public void GetReport()
        {
            if (IsReadWrite) return;
            IsReadWrite = true;
            // Cleared up front so _Report holds only this read's result and stays null if it
            // fails.
            _Report = null;
            
            new Task(() =>
            {
                try
                {
                    Thread.Sleep(1000);

                    Model.Report data = null;
                    if (IsConnected)
                        data = _DeviceService.GetReport();

                    #region 保存数据
                    if (data != null)
                    {
                        // Saves only reports newer than the last stored one for the device: with a
                        // stored BeginTime of 1000, a read starting at 1000 is not saved and takes
                        // the stored SerialID, while one starting at 1200 is created as a new
                        // record.
                        Model.Report item = DataService.GetLastReport(data.DeviceID);
                        if (item == null || data.BeginTime > item.BeginTime)
                        {
                            DataService ds = new DataService(data);
                            ds.CreateReport();
                        }
                        else
                        {
                            data.SerialID = item.SerialID;
                        }
                        _Report = data;
                    }
                    #endregion

                    IsReadWrite = false;
                    // Raised with the read data even when it was not saved because a matching
                    // report already exists.
                    if (OnGetReport != null) OnGetReport(data);
                }
                catch (Exception ex)
                {
                    IsReadWrite = false;
                    if (OnGetReport != null) OnGetReport(null);
                }
            }).Start();
        }

        /// <summary>
        /// Either path leaves DeviceID equal to device.ID; a null device throws, and the exception
        /// is swallowed with DeviceID unchanged.
        /// </summary>
        public void IsNewDevice(Device device)
        {
            try
            {
                if (!String.IsNullOrEmpty(DeviceID) && device.ID == DeviceID) return;
                DeviceID = device.ID;
            }
            catch (Exception ex)
            { }
        }

        #endregion

        #region Setting Methods =========================================
        /// <summary>
        /// When null, GetDateTimeFormat falls back to a fixed format per language.
        /// </summary>
        public Setting AppSetting { get; set; }

        #endregion

        #region CRUD Handle =========================================
        public Model.Report GetReport(int id)
        {
            return DataService.GetReport(id);
        }
        /// <summary>
        /// Paging and the time-range and where-clause filtering are done by DataService.GetReports.
        /// </summary>
        public List<Model.Report> GetReports(int pageIndex, int pageSize, long beginTime, long endTime, string tsql_where, out int totalCount)
        {
            totalCount = 0;
            return DataService.GetReports(pageIndex, pageSize, beginTime, endTime, tsql_where, out totalCount);
        }
        public int DelReports(int[] ids)
        {
            return DataService.DelReports(ids);
        }
        #endregion

        #region Format ==================================================
        /// <summary>
        /// Static, so it is shared by every instance; only "en-US" gives a month- or day-first
        /// format, and any other value, including "ja", uses year-first.
        /// </summary>
        public static string AppLanguage = "ja";

        public string GetDateTimeFormat()
        {
            try
            {
                if (AppSetting == null)
                {
                    if (AppLanguage == "en-US")
                        return "MM/dd/yyyy HH:mm:ss";
                    else
                        return "yyyy/MM/dd HH:mm:ss";
                }

                string fmt = "";
                if (AppLanguage == "en-US")
                {
                    // A DateTimeFormat of 1 selects day-first; every other value gives
                    // month-first.
                    if (AppSetting.DateTimeFormat == 1) fmt += "dd/MM/yyyy HH:mm:ss";
                    else fmt += "MM/dd/yyyy HH:mm:ss";
                    return fmt;
                }
                else
                    return "yyyy/MM/dd HH:mm:ss";
            }
            catch (Exception ex)
            {
                if (AppLanguage == "en-US")
                    return "MM/dd/yyyy HH:mm:ss";
                else
                    return "yyyy/MM/dd HH:mm:ss";
            }
        }
        /// <summary>
        /// Any failure, in the conversion or in formatting, yields an empty string instead of an
        /// exception.
        /// </summary>
        public string GetDateTime(Int64 dt)
        {
            try
            {
                return DateTimeUtil.GetDateTime(dt).ToString(GetDateTimeFormat());
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        public string GetDateTime(DateTime dt)
        {
            try
            {
                return dt.ToString(GetDateTimeFormat());
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        public string GetTimeSpan(TimeSpan timeSpan)
        {
            try
            {
                // For example 1 day 2 h 3 min 4 s gives "01日 02時間 03分 04秒 " with a trailing space;
                // PadLeft only pads, so 123 days prints all three digits.
                return timeSpan.Days.ToString().PadLeft(2, '0') + "日 " +
                        timeSpan.Hours.ToString().PadLeft(2, '0') + "時間 " +
                        timeSpan.Minutes.ToString().PadLeft(2, '0') + "分 " +
                        timeSpan.Seconds.ToString().PadLeft(2, '0') + "秒 ";
            }
            catch (Exception ex)
            {
                return timeSpan.ToString();
            }
        }
        public string GetDeviceType(Model.DeviceType deviceType)
        {
            // TempU08 gets a fixed label; every other type is "TZ-" plus its enum name.
            if (deviceType == DeviceType.TempU08)
                return "BT 温度計";
            else
                return "TZ-" + deviceType.ToString();
        }
        #endregion;

        /// <summary>
        /// 获取应用程序版本
        /// </summary>
        /// <returns></returns>
        public static string GetAppVersion()
        {
            try
            {
                // ToString(3) gives major.minor.build, for example "1.2.3"; "0.0.0" is returned if
                // reading the version fails.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            }
            catch (Exception ex)
            {
                return "0.0.0";
            }
        }
    }
}

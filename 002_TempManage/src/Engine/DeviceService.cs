/*
 * Connects to a temperature and humidity data logger through SCSI.dll, reads and writes its
 * configuration block, and downloads its recorded samples as a Report. All device traffic goes
 * through TM_ReadDeviceData and TM_WriteDeviceData, which share one handle, connect on demand and
 * reconnect once on failure. GetDeviceInfo must run first, since the device type, hardware code
 * and firmware it stores pick the config layout and the sample decoding. A successful
 * GetDeviceConfig must come before GetReport, which takes the timezone and interval from the
 * cached config. Setters write a packed block, read it back and compare field by field.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Runtime.InteropServices;

using TempManage;
using TempManage.Utils;
using TempManage.Model;

namespace TempManage.Engine
{
    /// <summary>
    /// Holds one native handle, the identified Device, the last config read, and the counts and
    /// addresses found while parsing a record directory. This state lives between calls, so every
    /// method on one instance works on the same handle and cache.
    /// </summary>
    public class DeviceService
    {
        /// <summary>
        /// Vendor and product strings passed to FindDevice to match attached units; changing either
        /// changes which devices the search returns.
        /// </summary>
        public const string vendor = "Belrovel";
        public const string product = "DataLogger";

        /// <summary>
        /// Native device handle, where zero means not connected. TM_CreateDevice fills it,
        /// TM_RemoveDevice closes and zeroes it, and the read and write helpers test it before each
        /// transfer.
        /// </summary>
        private IntPtr hSCSI = new IntPtr(0);

        /// <summary>
        /// Device 连接功能
        /// </summary>
        #region Device 连接功能

        [DllImport("SCSI.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int FindDevice(string ven, string product, string ver, UHANDLE* hdlList, int nTotal);

        /// <summary>
        /// Returns a success flag; TM_WriteDeviceData uses a false result to trigger one reconnect
        /// and a single retry.
        /// </summary>
        [DllImport("SCSI.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool SendHWriteData(IntPtr hDrive, byte cmd_id, byte[] pData, int nLength, int nStartAddr);

        /// <summary>
        /// The code relies on the native side writing into pData, since the caller's own array is
        /// passed in and then decoded by the callers.
        /// </summary>
        [DllImport("SCSI.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool SendHReadData(IntPtr hDrive, byte cmd_id, byte[] pData, int nLength, int nStartAddr);

        /// <summary>
        /// Used by TM_RemoveDevice to release the current handle before a new device search
        /// replaces it.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("msvcrt.dll", EntryPoint = "memcpy")]
        private static extern IntPtr memcpy(IntPtr dest, IntPtr src, long size);

        /// <summary>
        /// Identity of the attached unit; GetDeviceInfo sets its type, hardware code, firmware
        /// number and ID, and each config and report method branches on these.
        /// </summary>
        public Device _Device { get; private set; }

        /// <summary>
        /// Copy of the last successfully parsed configuration; GetReport refuses to run without it
        /// and takes the timezone and sample interval from it.
        /// </summary>
        public DeviceConfig _DeviceConfig { get; private set; }

        /// <summary>
        /// Creates an empty Device that GetDeviceInfo fills later, and clears the record-directory
        /// state that GetReport sets.
        /// </summary>
        public DeviceService() 
        {
            _Device = new Device();
            DATA_Count = 0;
            DATA_BeginTime = 0;
            DATA_Address_M = null;
            DATA_Address_T = null;
            DATA_Address_RH = null;

        }

        /// <summary>
        /// 查找设备
        /// </summary>
        /// <returns></returns>
        public unsafe IntPtr TM_FindDevice()
        {
            // Asks the native library for up to 32 matching handles and returns the positive one
            // nearest the end of the list, or a zero pointer when the search returns nothing
            // positive or throws. Example: if slots 0 and 1 hold handles and the rest are zero,
            // the backwards scan returns slot 1.
            try
            {
                // nTotal tells FindDevice that the array has room for 32 entries.
                UHANDLE[] hdlList = new UHANDLE[32];
                int nRet = 0;
                // fixed pins the array so the native code can write handles into it during the
                // call without the garbage collector moving it.
                fixed (UHANDLE* phdlGate = hdlList)
                {
                    nRet = FindDevice(vendor, product, null, phdlGate, hdlList.Length);
                }
                // A non-positive return is treated as no device, and the handle array is not
                // inspected at all.
                if (nRet > 0)
                {
                    for (int i = 0; i < hdlList.Length; i++)
                    {
                        // Index Length-1-i walks from the last slot backward, so a later positive
                        // entry wins over an earlier one.
                        UHANDLE hdl = hdlList[hdlList.Length - 1 - i];
                        if (hdl.hdl.ToInt32() > 0)
                            return hdl.hdl;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Zero is the shared "no device" value that TM_CreateDevice and the read and write
            // helpers test for; exceptions from the search also end here.
            return new IntPtr(0);
        }

        /// <summary>
        /// 連接設備
        /// </summary>
        /// <returns></returns>
        public bool TM_CreateDevice() 
        {
            // Drops any current handle, searches again and stores the result; returns true only
            // when a positive handle was found. ConnectDevice calls it directly, and the read and
            // write helpers call it when they need a fresh connection.
            bool isOk = false;
            try
            {
                // Closing first keeps a reconnect from leaving the old handle open when the search
                // overwrites the field.
                TM_RemoveDevice();
                hSCSI = TM_FindDevice();
                if (hSCSI.ToInt32() > 0)
                    isOk = true;
                // The handle is logged even on failure, so a zero in this log line means the
                // search found nothing.
                LogHelper.WriteLog(LogFile.Debug, this.GetType().ToString() + " TM_CreateDevice => hSCSI:" + hSCSI.ToString());
            }
            catch (Exception excep)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " TM_CreateDevice => " + excep.Message);
            }
            return isOk;
        }

        /// <summary>
        /// 讀取設備數據
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="addr"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public bool TM_ReadDeviceData(byte cmd, int addr, ref byte[] bytes) 
        {
            // Reads bytes.Length bytes at addr with command cmd into the caller's array. With no
            // handle it connects first; if the transfer fails it reconnects, waits one second and
            // tries once more. Returns the result of the last attempt, or false if anything
            // throws, such as a null array failing at bytes.Length.
            bool isOk = false;
            try
            {
                if (hSCSI.ToInt32() == 0)
                    TM_CreateDevice();
                isOk = SendHReadData(hSCSI, cmd, bytes, bytes.Length, addr);
                if (!isOk)
                {
                    TM_CreateDevice();
                    // Pause after reconnecting before the single retry; there is no further
                    // attempt, so two failed transfers give false.
                    Thread.Sleep(1000);
                    isOk = SendHReadData(hSCSI, cmd, bytes, bytes.Length, addr);
                }
                string strhex = "";
                if (bytes != null)
                    strhex = BytesUtil.ToHexString(bytes);
                // The buffer is logged whether or not the read succeeded, so after a failure the
                // log shows whatever the array held before the call.
                LogHelper.WriteLog(LogFile.Debug, this.GetType().ToString() + " TM_ReadDeviceData => hSCSI:" + hSCSI.ToString() + " cmd:" + cmd + " bytes:" + strhex + " isOk = " + isOk);
            }
            catch (Exception excep)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " TM_ReadDeviceData => " + excep.Message);
            }
            return isOk;
        }

        /// <summary>
        /// 寫入設備數據
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="addr"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public bool TM_WriteDeviceData(byte cmd, int addr, byte[] bytes) 
        {
            // Same pattern as TM_ReadDeviceData for writes: connect on demand, one reconnect with
            // a one-second pause and a single retry, and false on any exception. The array is only
            // sent, not changed.
            bool isOk = false;
            try
            {
                if (hSCSI.ToInt32() == 0)
                    TM_CreateDevice();
                isOk = SendHWriteData(hSCSI, cmd, bytes, bytes.Length, addr);
                if (!isOk)
                {
                    TM_CreateDevice();
                    Thread.Sleep(1000);
                    isOk = SendHWriteData(hSCSI, cmd, bytes, bytes.Length, addr);
                }
                string strhex = "";
                if (bytes != null)
                    strhex = BytesUtil.ToHexString(bytes);
                LogHelper.WriteLog(LogFile.Debug, this.GetType().ToString() + " TM_WriteDeviceData => hSCSI:" + hSCSI.ToString() + " cmd:" + cmd + " bytes:" + strhex + " isOk = " + isOk);
            }
            catch (Exception excep)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " TM_WriteDeviceData => " + excep.Message);
            }
            return isOk;
        }

        /// <summary>
        /// 關閉設備連接
        /// </summary>
        public void TM_RemoveDevice() 
        {
            // Closes the handle only when it is positive, then resets the field to zero so the
            // next read or write reconnects.
            try
            {
                if (hSCSI.ToInt32() > 0)
                    CloseHandle(hSCSI);
                hSCSI = new IntPtr(0);
                LogHelper.WriteLog(LogFile.Debug, this.GetType().ToString() + " TM_RemoveDevice ");
            }
            catch (Exception excep)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " TM_RemoveDevice => " + excep.Message);
            }
        }

        /// <summary>
        /// 建立USB连接
        /// </summary>
        /// <returns></returns>
        public bool ConnectDevice()
        {
            // Public entry for opening the connection; gives the same result as TM_CreateDevice.
            return TM_CreateDevice();
        }

        /// <summary>
        /// 取得設備信息
        /// </summary>
        /// <returns></returns>
        public bool GetDeviceInfo()
        {
            // Identifies the unit in two reads: a 6-byte version block and a 12-byte ID block. The
            // version block splits into three 2-byte hex strings: type code, hardware code and
            // firmware. Only three type and hardware pairs map to a known DeviceType; anything
            // else becomes Unknown, which makes GetDeviceConfig, SetDeviceConfig and GetReport
            // refuse to run. Returns false if either read fails or parsing throws.
            try
            {
                byte[] bytes = new byte[6];
                if (!TM_ReadDeviceData(0xec, 0x4000000, ref bytes))
                    return false;
                string strhex = "";
                if (bytes != null)
                    strhex = BytesUtil.ToHexString(bytes);

                LogHelper.WriteLog(LogFile.Debug, this.GetType().ToString() + " GetDeviceInfo => bytes:" + strhex);

                // Each pair of bytes becomes four hex digits in byte order, e.g. bytes 03 01 give
                // "0301"; the comparisons below match these strings exactly.
                string typeCode = BytesUtil.ToHexString(BytesUtil.CloneRange<byte>(bytes, 0, 2));
                string hardware = BytesUtil.ToHexString(BytesUtil.CloneRange<byte>(bytes, 2, 2));
                string firmware = BytesUtil.ToHexString(BytesUtil.CloneRange<byte>(bytes, 4, 2));

                // Hardware 0100 and 0104 both count as TempU03; the exact hardware string is
                // stored because the U03 config layout depends on it.
                if (typeCode == "0301" && (hardware== "0100" || hardware == "0104"))
                    _Device.DType = DeviceType.TempU03;
                else if (typeCode == "0302" && hardware == "0200")
                    _Device.DType = DeviceType.TempU04;
                else if (typeCode == "0304" && hardware == "0401")
                {
                    _Device.DType = DeviceType.TempU08;
                    // Dropping the first character turns four hex digits into three before the
                    // decimal parse below, e.g. "0105" becomes "105" and FirmwareVersion becomes
                    // 105.
                    firmware = firmware.Substring(1);//前两位 主版本号, 后两位为次版本号
                }
                else
                    _Device.DType = DeviceType.Unknown;
                _Device.Hardware = hardware;
                // The hex digits are parsed as a decimal number, e.g. "0321" gives 321, so a
                // firmware string holding A to F throws here and the method returns false.
                // GetReport compares this number with 319, 321 and 103.
                _Device.FirmwareVersion = Convert.ToInt32(firmware);

                bytes = new byte[12];
                if (!TM_ReadDeviceData(0xec, 0x2100, ref bytes))
                    return false;

                if (bytes != null)
                    strhex = BytesUtil.ToHexString(bytes);
                LogHelper.WriteLog(LogFile.Debug, this.GetType().ToString() + " GetDeviceInfo => bytes:" + strhex);

                // All 12 bytes become the ID string, including any zero padding, which appears as
                // NUL characters.
                _Device.ID = System.Text.Encoding.ASCII.GetString(bytes, 0, bytes.Length);

                return true;
            }
            catch (Exception excep)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceInfo => " + excep.Message);
                return false;
            }
        }

        /// <summary>
        /// 讀取設備配置
        /// </summary>
        /// <returns></returns>
        public DeviceConfig GetDeviceConfig()
        {
            // Dispatches to the reader for the identified type, returning null for an unknown
            // device or a type with no reader. Each reader also refreshes the cached _DeviceConfig
            // on success.
            if (_Device == null || _Device.DType == DeviceType.Unknown)
                return null;
            else if (_Device.DType == DeviceType.TempU03)
                return GetDeviceConfig_U03();
            else if (_Device.DType == DeviceType.TempU04)
                return GetDeviceConfig_U04();
            else if (_Device.DType == DeviceType.TempU08)
                return GetDeviceConfig_UX();


            return null;
        }

        /// <summary>
        /// 設置設備配置
        /// </summary>
        /// <returns></returns>
        public bool SetDeviceConfig(DeviceConfig config)
        {
            // Dispatches to the writer for the identified type, returning false for an unknown
            // device. Each writer both writes and verifies by reading back.
            if (_Device == null || _Device.DType == DeviceType.Unknown)
                return false;
            else if (_Device.DType == DeviceType.TempU03)
                return SetDeviceConfig_U03(config);
            else if (_Device.DType == DeviceType.TempU04)
                return SetDeviceConfig_U04(config);
            else if (_Device.DType == DeviceType.TempU08)
                return SetDeviceConfig_UX(config);

            return false;
        }

        #endregion

        /// <summary>
        /// U03-L1 设备配置
        /// </summary>
        /// <returns></returns>
        #region U03-L1 设备配置
        public DeviceConfig GetDeviceConfig_U03()
        {
            // Reads and decodes the U03 configuration block. Hardware 0100 uses a 92-byte block
            // and 0104 a 104-byte block, both read with command 0xec at 0x18000; other hardware
            // uses a 28-byte block read with 0xd3 at 0x14000. Fields sit at fixed offsets, with
            // multi-byte numbers little-endian. On success a clone is stored in _DeviceConfig and
            // that same cached object is returned; a failed read or parse exception gives null and
            // leaves the cache unchanged.
            if (_Device == null || _Device.DType != DeviceType.TempU03 )
                return null;
            try
            {
                byte[] bytes = null;
                if (_Device.Hardware == "0100")
                {
                    bytes = new byte[92];
                    if (!TM_ReadDeviceData(0xec, 0x18000, ref bytes))
                        return null;
                }
                else if (_Device.Hardware == "0104")
                {
                    bytes = new byte[104];
                    if (!TM_ReadDeviceData(0xec, 0x18000, ref bytes))
                        return null;
                }
                else
                {
                    bytes = new byte[28];
                    if (!TM_ReadDeviceData(0xd3, 0x14000, ref bytes))
                        return null;
                }
                string strhex = "";
                if (bytes != null)
                    strhex = BytesUtil.ToHexString(bytes);
                LogHelper.WriteLog(LogFile.Debug, this.GetType().ToString() + " GetDeviceConfig_U03 => " + strhex);

                DeviceConfig dconfig = new DeviceConfig(_Device);

                // Byte 3 selects the temperature unit; any value other than 1 leaves the
                // DeviceConfig default.
                if (bytes[3] == 1)
                    dconfig.TemperatureUnit = 1;

                // High and low temperature thresholds are signed 16-bit little-endian tenths.
                // Example: bytes 38 FF give 0xFF38 = 65336, which is above 32767, so 65336 - 65536
                // = -200, giving -20.0.
                double H = bytes[5] * 256 + bytes[4];
                double L = bytes[7] * 256 + bytes[6];

                if (H > 32767)
                    H = (H - 65536) / 10d;
                else
                    H = H / 10d;
                if (L > 32767)
                    L = (L - 65536) / 10d;
                else
                    L = L / 10d;

                // Humidity thresholds use the same encoding but integer division, so tenths are
                // dropped: 655 becomes 65 and -55 becomes -5.
                int RH = bytes[9] * 256 + bytes[8];
                int RL = bytes[11] * 256 + bytes[10];
                if (RH > 32767)
                    RH = (RH - 65536) / 10;
                else
                    RH = RH / 10;
                if (RL > 32767)
                    RL = (RL - 65536) / 10;
                else
                    RL = RL / 10;

                // Interval is an unsigned 16-bit little-endian count, e.g. bytes 58 02 give 600.
                dconfig.Interval = bytes[13] * 256 + bytes[12];
                // The delay is one byte multiplied by 60, so only multiples of 60 survive the
                // setter's DelayTime / 60.
                dconfig.DelayTime = bytes[14] * 60;
                int timezone1 = 0;
                // Hour offset: 0 stays 0, bytes 0xF4 to 0xFF map to -12 to -1 (e.g. 0xF8 = 248
                // gives -(256 - 248) = -8), 1 to 12 stay positive, and anything from 13 to 0xF3
                // falls through as 0.
                if (bytes[15] == 0)
                    timezone1 = 0;
                else if (bytes[15] >= 0xf4)
                    timezone1 = (256 - bytes[15]) * -1;
                else if (bytes[15] <= 12)
                    timezone1 = bytes[15];
                dconfig.Timezone[0] = timezone1;
                // One delay value is shared by both threshold sides of both the temperature and
                // the humidity alarm.
                int AlarmDelayTime = bytes[17] * 256 + bytes[16];
                dconfig.TemperatureAlarmList = new List<AlarmSetting>();
                // Built with both enable flags true and the low value ahead of the high one; the
                // shared delay is passed for each side.
                dconfig.TemperatureAlarmList.Add(new AlarmSetting(true, L, true, H, 0, AlarmDelayTime, 0, AlarmDelayTime));
                dconfig.HumidityAlarmList = new List<AlarmSetting>();
                dconfig.HumidityAlarmList.Add(new AlarmSetting(true, RL, true, RH, 0, AlarmDelayTime, 0, AlarmDelayTime));
                dconfig.AlarmDelayTime = AlarmDelayTime;
                dconfig.IsButtonStop = false;
                if (bytes[18] == 1)
                    dconfig.IsButtonStop = true;
                // 0x3E at byte 19 selects the Chinese report language and any other value English;
                // the choice also decides how description bytes are decoded.
                if (bytes[19] == 0x3E)
                    dconfig.PDFLanguage = "zh-CN";
                else
                    dconfig.PDFLanguage = "en-US";
                // Clock bytes 20 to 25 hold year minus 1980, month, day, hour, minute and second;
                // they are joined into text and parsed by Convert.ToDateTime, so an impossible
                // value such as month 0 throws and the whole read returns null.
                string _y = Convert.ToString(bytes[20] + 1980);
                string _m = Convert.ToString(bytes[21]);
                string _d = Convert.ToString(bytes[22]);
                string _h = Convert.ToString(bytes[23]);
                string _mi = Convert.ToString(bytes[24]);
                string _s = Convert.ToString(bytes[25]);
                dconfig.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(_y + "/" + _m + "/" + _d + " " + _h + ":" + _mi + ":" + _s));
                // Hardware codes are compared as decimal integers, "0100" being 100 and "0104"
                // being 104, so this block runs for both extended layouts.
                if(Convert.ToInt32(_Device.Hardware)>= Convert.ToInt32("0100"))
                {
                    // Minute offset at byte 28, kept in 0 to 60; since a byte cannot be negative,
                    // only values above 60 are reset to 0.
                    int timezone2 = bytes[28];
                    if (timezone2 < 0 || timezone2 > 60)
                        timezone2 = 0;
                    dconfig.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(_y + "/" + _m + "/" + _d + " " + _h + ":" + _mi + ":" + _s));
                    dconfig.Timezone[1] = timezone2;
                    // 0x1A is the on marker for time format and chart setting; any other byte
                    // leaves the DeviceConfig default.
                    if (bytes[29] == 0x1A)
                        dconfig.TimeFormat = 1;
                    if (bytes[30] == 0x1A)
                        dconfig.ChartSet = 1;
                    if (_Device.Hardware == "0100")
                    {
                        // For hardware 0100 the description runs from byte 36 up to but not
                        // including the last byte: 92 - 36 - 1 = 55 bytes.
                        byte[] descBytes = BytesUtil.CloneRange<byte>(bytes,36, bytes.Length - 36-1);
                        // Trailing zero padding is removed by trimming '0' digits from the hex
                        // text and then restoring an even length, e.g. "414200" becomes "4142",
                        // while "4130" trims to "413" and gets its final 0 back as "4130".
                        string descHex = BytesUtil.ToHexString(descBytes).TrimEnd(new char[]{'0'});
                        if (descHex.Length % 2 != 0)
                            descHex += "0";
                        // Chinese descriptions are decoded with the system default code page and
                        // others as ASCII.
                        if (dconfig.PDFLanguage == "zh-CN")
                            dconfig.Description = Encoding.Default.GetString(BytesUtil.FromHexString(descHex));
                        else
                            dconfig.Description = Encoding.ASCII.GetString(BytesUtil.FromHexString(descHex));
                    }
                }
                if (Convert.ToInt32(_Device.Hardware) >= Convert.ToInt32("0104"))
                {
                    // Calibrations are two's-complement 16-bit tenths: the high and low bytes are
                    // joined as hex and parsed base 16 into a short, e.g. FF FB gives -5 and so
                    // -0.5. PadLeft changes nothing, since BitConverter.ToString already yields
                    // two digits per byte.
                    short ts_temp = Convert.ToInt16(BitConverter.ToString(bytes, 33, 1).PadLeft(2, '0') + BitConverter.ToString(bytes, 32, 1).PadLeft(2, '0'), 16);
                    // Temperature calibration comes from bytes 32 and 33, humidity calibration
                    // from 34 and 35 on the next lines.
                    dconfig.TemperatureCalibration = Convert.ToDouble(ts_temp) / 10;
                    short ts_hr = Convert.ToInt16(BitConverter.ToString(bytes, 35, 1).PadLeft(2, '0') + BitConverter.ToString(bytes, 34, 1).PadLeft(2, '0'), 16);
                    dconfig.HumidityCalibration = Convert.ToDouble(ts_hr) / 10;
                    // The start-time parse has its own try block, so a bad start date sets
                    // StartTime to 0 instead of failing the whole read; a zero year byte is
                    // replaced by a fixed default year.
                    try
                    {
                        _y = bytes[36] > 0 ? Convert.ToString(bytes[36] + 1980) : "2018";
                        _m = Convert.ToString(bytes[37]).PadLeft(2, '0');
                        _d = Convert.ToString(bytes[38]).PadLeft(2, '0');
                        _h = Convert.ToString(bytes[39]).PadLeft(2, '0');
                        _mi = Convert.ToString(bytes[40]).PadLeft(2, '0');
                        _s = Convert.ToString(bytes[41]).PadLeft(2, '0');
                        dconfig.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(Convert.ToInt32(_y) + "/" + Convert.ToInt32(_m) + "/" + Convert.ToInt32(_d) + " " + Convert.ToInt32(_h) + ":" + Convert.ToInt32(_mi) + ":" + Convert.ToInt32(_s)));
                    }
                    catch (Exception)
                    {
                        dconfig.StartTime = 0;
                    }
                    // LCD is -1 when byte 42 is zero, otherwise the raw byte value.
                    dconfig.LCD = -1;
                    if (bytes[42] != 0)
                        dconfig.LCD = bytes[42];
                    // Byte 43 zero means no timed start and overrides any parsed start time with
                    // -1; the setter writes 1 here whenever StartTime is above -1.
                    if (bytes[43] == 0)
                        dconfig.StartTime = -1;
                    // For hardware 0104 the description begins at byte 48: 104 - 48 - 1 = 55
                    // bytes, again excluding the last byte.
                    byte[] descBytes = BytesUtil.CloneRange<byte>(bytes, 48, bytes.Length - 48 - 1);
                    string descHex = BytesUtil.ToHexString(descBytes).TrimEnd(new char[] { '0' });
                    if (descHex.Length % 2 != 0)
                        descHex += "0";
                    
                    if (dconfig.PDFLanguage == "zh-CN")
                        dconfig.Description = Encoding.Default.GetString(BytesUtil.FromHexString(descHex));
                    else
                        dconfig.Description = Encoding.ASCII.GetString(BytesUtil.FromHexString(descHex));
                }
                // Clone separates the cache from dconfig; the cache object itself is what callers
                // receive.
                _DeviceConfig = (DeviceConfig)dconfig.Clone();
                return _DeviceConfig;
            }
            catch (Exception excep)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceConfig_U03 => " + excep.Message);
                return null;
            }
        }

        /// <summary>
        /// Packs a DeviceConfig into the U03 block for the current hardware, writes it, then reads
        /// the block back through GetDeviceConfig and returns true only if every compared field
        /// matches. Alarm entries past the first are ignored, and a disabled or -1000 threshold
        /// leaves its bytes at zero. Any exception, including a value too large for its field or a
        /// description longer than the remaining buffer, is logged and gives false.
        /// </summary>
        public bool SetDeviceConfig_U03(DeviceConfig config)
        {
            if (_Device == null || _Device.DType != DeviceType.TempU03)
                return false;
            try
            {
                byte[] bytes;
                if (_Device.Hardware == "0100")
                    bytes = new byte[92];
                else if (_Device.Hardware == "0104")
                    bytes = new byte[104];
                else
                    bytes = new byte[28];

                // Bytes 0 to 2 are a fixed header written on every save; the reader does not check
                // them.
                bytes[0] = 0x5A;
                bytes[1] = 0xA5;
                bytes[2] = 0x01;

                if (config.TemperatureUnit == 1)
                    bytes[3] = 0x01;
                else
                    bytes[3] = 0x00;

                if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
                {
                    AlarmSetting ta = config.TemperatureAlarmList[0];
                    // -1000 is the value the code uses for "no value"; such a threshold, or a
                    // disabled side, keeps the zero bytes of the new array.
                    if (ta.H_Enable && ta.H != -1000d)
                    {
                        // Rounded to tenths and split little-endian, e.g. -20.0 gives -200 =
                        // 0xFF38, stored as 38 then FF.
                        short temp = Convert.ToInt16(Math.Round(ta.H * 10,0));
                        bytes[4] = (byte)temp;
                        bytes[5] = (byte)(temp >> 8);
                    }
                    if (ta.L_Enable && ta.L != -1000d)
                    {
                        short temp = Convert.ToInt16(Math.Round(ta.L * 10, 0));
                        bytes[6] = (byte)temp;
                        bytes[7] = (byte)(temp >> 8);
                    }
                }
                if (config.HumidityAlarmList != null && config.HumidityAlarmList.Count > 0)
                {
                    AlarmSetting ha = config.HumidityAlarmList[0];
                    if (ha.H_Enable && ha.H != -1000d)
                    {
                        // Humidity is rounded to a whole number by Convert.ToInt32, which rounds
                        // halves to even, before scaling: 65.7 becomes 66 and is stored as 660.
                        short temp = Convert.ToInt16(Convert.ToInt32(ha.H) * 10);
                        bytes[8] = (byte)temp;
                        bytes[9] = (byte)(temp >> 8);
                    }
                    if (ha.L_Enable && ha.L != -1000d)
                    {
                        short temp = Convert.ToInt16(Convert.ToInt32(ha.L) * 10);
                        bytes[10] = (byte)temp;
                        bytes[11] = (byte)(temp >> 8);
                    }

                }
                // The low byte is i minus its largest multiple of 256 and the high byte i / 256:
                // 600 gives 88 (0x58) and 2.
                int i = config.Interval;
                bytes[12] = (byte)(i - i / 256 * 256);
                bytes[13] = (byte)(i / 256);
                // The delay is stored in units of 60 in a single byte, so the (byte) cast keeps
                // only the low 8 bits of larger counts.
                short sRecordDelay = Convert.ToInt16(config.DelayTime / 60);
                bytes[14] = (byte)sRecordDelay;
                // Positive offsets are stored directly and zero or negative ones as 256 + offset,
                // e.g. -8 becomes 248 (0xF8) and 0 becomes 256, which the unchecked byte cast
                // wraps to 0; this matches the reader's 0xF4 to 0xFF range.
                int timezone1 = config.Timezone[0];
                if (timezone1 > 0)
                    bytes[15] = (byte)timezone1;
                else
                    bytes[15] = (byte)(256 + timezone1);
                // Split little-endian into bytes 16 and 17, the single shared delay that the
                // reader rebuilds for every alarm side.
                int AlarmDelayTime = config.AlarmDelayTime;
                bytes[16] = (byte)AlarmDelayTime;
                bytes[17] = (byte)(AlarmDelayTime >> 8);
                bytes[18] = 0x00;
                if (config.IsButtonStop)
                    bytes[18] = 0x01;
                bytes[19] = 0x00;
                if (config.PDFLanguage == "zh-CN")
                    bytes[19] = 0x3E;

                // The device clock is written as year minus 1980 in byte 20, then month, day,
                // hour, minute and second one byte each.
                DateTime dt = DateTimeUtil.GetDateTime(config.DeviceDateTime);

                bytes[20] = (byte)(dt.Year - 1980);
                bytes[21] = (byte)dt.Month;
                bytes[22] = (byte)dt.Day;
                bytes[23] = (byte)dt.Hour;
                bytes[24] = (byte)dt.Minute;
                bytes[25] = (byte)dt.Second;

                // Both extended hardware codes pass this test and are written with command 0xce at
                // 0x18000; the 28-byte layout goes out with 0x3d at 0x14000.
                if (Convert.ToInt32(_Device.Hardware) >= Convert.ToInt32("0100"))
                {
                    bytes[28] = (byte)config.Timezone[1];
                    bytes[29] = 0;
                    if (config.TimeFormat == 1)
                        bytes[29] = 0x1A;
                    bytes[30] = 0;
                    if (config.ChartSet == 1)
                        bytes[30] = 0x1A;
                    // Hardware 0100 stores the description from byte 36 in the default code page
                    // whatever the language; 92 - 36 = 56 bytes fit before an index error aborts
                    // the save.
                    if (_Device.Hardware == "0100")
                    {
                        byte[] b = Encoding.Default.GetBytes(config.Description);
                        for (int j = 0; j < b.Length; j++)
                            bytes[36 + j] = b[j];
                    }
                    if (Convert.ToInt32(_Device.Hardware) >= Convert.ToInt32("0104"))
                    {
                        // Calibrations are scaled to tenths by Convert.ToInt32, which rounds
                        // halves to even, and stored as signed 16-bit little-endian, e.g. -0.5
                        // gives -5 = FB FF.
                        int value1 = Convert.ToInt32(config.TemperatureCalibration * 10);
                        short s1 = Convert.ToInt16(value1);
                        bytes[32] = (byte)s1; bytes[33] = (byte)(s1 >> 8);
                        int value2 = Convert.ToInt32(config.HumidityCalibration * 10);
                        short s2 = Convert.ToInt16(value2);
                        bytes[34] = (byte)s2; bytes[35] = (byte)(s2 >> 8);
                        // Start date bytes 36 to 41 are written only for a positive StartTime;
                        // otherwise they stay zero.
                        if (config.StartTime > 0)
                        {
                            dt = DateTimeUtil.GetDateTime(config.StartTime);
                            bytes[36] = (byte)(dt.Year - 1980);
                            bytes[37] = (byte)dt.Month;
                            bytes[38] = (byte)dt.Day;
                            bytes[39] = (byte)dt.Hour;
                            bytes[40] = (byte)dt.Minute;
                            bytes[41] = (byte)dt.Second;
                        }
                        if (config.LCD > -1)
                            bytes[42] = (byte)config.LCD;
                        // Byte 43 is 1 for any StartTime above -1, so only -1 is stored as 0. A
                        // StartTime of 0 leaves the date bytes zero, which the reader's date parse
                        // rejects and turns back into 0.
                        bytes[43] = (config.StartTime > -1) ? (byte)0x01 : (byte)0x00;
                        byte[] b = null;
                        // Encoding follows the report language, as in the reader; for hardware
                        // 0104 the description starts at byte 48, leaving 56 bytes before an index
                        // error.
                        if (config.PDFLanguage == "zh-CN")
                            b= Encoding.Default.GetBytes(config.Description);
                        else
                            b = Encoding.ASCII.GetBytes(config.Description);
                        if (b != null)
                        {
                            for (int j = 0; j < b.Length; j++)
                                bytes[48 + j] = b[j];
                        }
                    }

                    if (!TM_WriteDeviceData(0xce, 0x18000, bytes))
                        return false;
                }
                else
                {
                    if (!TM_WriteDeviceData(0x3d, 0x14000, bytes))
                        return false;
                }

                // Verification re-reads the block; GetDeviceConfig also replaces the cached
                // _DeviceConfig. If the read-back returns null, the next line throws and the catch
                // returns false.
                DeviceConfig dconfig = GetDeviceConfig();
                if (dconfig.TemperatureUnit != config.TemperatureUnit)
                    return false;
                if (dconfig.TemperatureAlarmList != null && dconfig.TemperatureAlarmList.Count > 0)
                {
                    AlarmSetting ta1 = dconfig.TemperatureAlarmList[0];
                    if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
                    {
                        if (!ta1.IsSame(config.TemperatureAlarmList[0]))
                            return false;
                    }
                }
                if (dconfig.HumidityAlarmList != null && dconfig.HumidityAlarmList.Count > 0)
                {
                    AlarmSetting ha1 = dconfig.HumidityAlarmList[0];
                    if (config.HumidityAlarmList != null && config.HumidityAlarmList.Count > 0)
                    {
                        if (!ha1.IsSame(config.HumidityAlarmList[0]))
                            return false;
                    }
                }
                if (dconfig.Interval != config.Interval)
                    return false;
                if (dconfig.DelayTime != config.DelayTime)
                    return false;
                // Both timezone parts must survive the round trip; an hour offset from 13 to 243,
                // or minutes above 60, reads back as 0 and makes the save return false.
                if (dconfig.Timezone[0] != config.Timezone[0] || dconfig.Timezone[1] != config.Timezone[1])
                    return false;
                if (dconfig.IsButtonStop != config.IsButtonStop)
                    return false;
                // Only the clock gets a tolerance; every other compared field must match exactly,
                // including the doubles, which both sides derive from tenths.
                if (Math.Abs(dconfig.DeviceDateTime - config.DeviceDateTime) > 5000)//误差5秒
                    return false;
                if (dconfig.TimeFormat != config.TimeFormat)
                    return false;
                if (dconfig.ChartSet != config.ChartSet)
                    return false;
                if (dconfig.TemperatureCalibration != config.TemperatureCalibration)
                    return false;
                if (dconfig.HumidityCalibration != config.HumidityCalibration)
                    return false;
                if (dconfig.StartTime != config.StartTime)
                    return false;
                if (dconfig.LCD != config.LCD)
                    return false;
                // The description must come back identical after encoding, zero padding and
                // trimming; characters the chosen encoding cannot represent fail here.
                if (dconfig.Description != config.Description)
                    return false;
                return true;
            }
            catch (Exception excep)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " SetDeviceConfig_U03 => " + excep.Message);
                return false;
            }
        }

        #endregion
        /// <summary>
        /// U04-L1 设备配置
        /// </summary>
        /// <returns></returns>
        #region U04-L1 设备配置
        public DeviceConfig GetDeviceConfig_U04()
        {
            // Reads the fixed 104-byte U04 block with command 0xec at 0x18000. The layout follows
            // the U03 0104 layout but holds no humidity thresholds or humidity calibration, so
            // only one temperature alarm entry is built. Returns the cached clone on success, null
            // on a failed read or parse exception.
            if (_Device == null || _Device.DType != DeviceType.TempU04)
                return null;
            try
            {
                byte[] bytes = new byte[104];
                if (!TM_ReadDeviceData(0xec, 0x18000, ref bytes))
                    return null;
                string strhex = "";
                if (bytes != null)
                    strhex = BytesUtil.ToHexString(bytes);
                LogHelper.WriteLog(LogFile.Debug, this.GetType().ToString() + " GetDeviceConfig_U04 => " + strhex);

                DeviceConfig dconfig = new DeviceConfig(_Device);

                if (bytes[3] == 1)
                    dconfig.TemperatureUnit = 1;

                // Same signed tenths decoding as the U03 reader: values above 32767 are shifted
                // down by 65536 before dividing by 10.
                double H = bytes[5] * 256 + bytes[4];
                double L = bytes[7] * 256 + bytes[6];

                if (H > 32767)
                    H = (H - 65536) / 10d;
                else
                    H = H / 10d;
                if (L > 32767)
                    L = (L - 65536) / 10d;
                else
                    L = L / 10d;

                dconfig.Interval = bytes[13] * 256 + bytes[12];
                dconfig.DelayTime = bytes[14] * 60;
                // Same hour-offset mapping as U03: 0xF4 to 0xFF negative, 1 to 12 positive,
                // everything else 0.
                int timezone1 = 0;
                if (bytes[15] == 0)
                    timezone1 = 0;
                else if (bytes[15] >= 0xf4)
                    timezone1 = (256 - bytes[15]) * -1;
                else if (bytes[15] <= 12)
                    timezone1 = bytes[15];
                dconfig.Timezone[0] = timezone1;
                int AlarmDelayTime = bytes[17] * 256 + bytes[16];
                dconfig.TemperatureAlarmList = new List<AlarmSetting>();
                // Both sides are set enabled, low value first, with the shared delay for each.
                dconfig.TemperatureAlarmList.Add(new AlarmSetting(true, L, true, H, 0, AlarmDelayTime, 0, AlarmDelayTime));
                    
                dconfig.AlarmDelayTime = AlarmDelayTime;
                dconfig.IsButtonStop = false;
                if (bytes[18] == 1)
                    dconfig.IsButtonStop = true;
                if (bytes[19] == 0x3E)
                    dconfig.PDFLanguage = "zh-CN";
                else
                    dconfig.PDFLanguage = "en-US";
                string _y = Convert.ToString(bytes[20] + 1980);
                string _m = Convert.ToString(bytes[21]);
                string _d = Convert.ToString(bytes[22]);
                string _h = Convert.ToString(bytes[23]);
                string _mi = Convert.ToString(bytes[24]);
                string _s = Convert.ToString(bytes[25]);
                dconfig.DeviceDateTime =DateTimeUtil.GetTimestamp(Convert.ToDateTime(_y + "/" + _m + "/" + _d + " " + _h + ":" + _mi + ":" + _s));
                // Minute offset at byte 28; only values above 60 are reset, since a byte cannot be
                // negative.
                int timezone2 = bytes[28];
                if (timezone2 < 0 || timezone2 > 60)
                    timezone2 = 0;
                dconfig.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(_y + "/" + _m + "/" + _d + " " + _h + ":" + _mi + ":" + _s));
                dconfig.Timezone[1] = timezone2;
                if (bytes[29] == 0x1A)
                    dconfig.TimeFormat = 1;
                if (bytes[30] == 0x1A)
                    dconfig.ChartSet = 1;

                // Temperature calibration only; bytes 34 and 35, which the U03 0104 layout uses
                // for humidity calibration, are not read for this type.
                short ts_temp = Convert.ToInt16(BitConverter.ToString(bytes, 33, 1).PadLeft(2, '0') + BitConverter.ToString(bytes, 32, 1).PadLeft(2, '0'), 16);
                dconfig.TemperatureCalibration = Convert.ToDouble(ts_temp) / 10;
                try
                {
                    // Guarded parse: a bad start date gives StartTime 0, and byte 43 below can
                    // still override it with -1.
                    _y = bytes[36] > 0 ? Convert.ToString(bytes[36] + 1980) : "2018";
                    _m = Convert.ToString(bytes[37]).PadLeft(2,'0');
                    _d = Convert.ToString(bytes[38]).PadLeft(2, '0');
                    _h = Convert.ToString(bytes[39]).PadLeft(2, '0');
                    _mi = Convert.ToString(bytes[40]).PadLeft(2, '0');
                    _s = Convert.ToString(bytes[41]).PadLeft(2, '0');
                    dconfig.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(Convert.ToInt32(_y) + "/" + Convert.ToInt32(_m) + "/" + Convert.ToInt32(_d) + " " + Convert.ToInt32(_h) + ":" + Convert.ToInt32(_mi) + ":" + Convert.ToInt32(_s)));
                }
                catch (Exception)
                {
                    dconfig.StartTime = 0;
                }
                dconfig.LCD = -1;
                if (bytes[42] != 0)
                    dconfig.LCD = bytes[42];
                if (bytes[43] == 0)
                    dconfig.StartTime = -1;
                // Description from byte 48 to the second-to-last byte, 55 bytes, trimmed of
                // trailing zero hex digits and decoded by language.
                byte[] descBytes = BytesUtil.CloneRange<byte>(bytes, 48, bytes.Length - 48 - 1);
                string descHex = BytesUtil.ToHexString(descBytes).TrimEnd(new char[] { '0' });
                if (descHex.Length % 2 != 0)
                    descHex += "0";
                if (dconfig.PDFLanguage == "zh-CN")
                    dconfig.Description = Encoding.Default.GetString(BytesUtil.FromHexString(descHex));
                else
                    dconfig.Description = Encoding.ASCII.GetString(BytesUtil.FromHexString(descHex));
                _DeviceConfig = (DeviceConfig)dconfig.Clone();
                return _DeviceConfig;
            }
            catch (Exception excep)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceConfig_U04 => " + excep.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a fresh 104-byte U04 block, so every byte not assigned below is sent as zero,
        /// writes it with 0xce at 0x18000 and verifies by reading back. Only the first temperature
        /// alarm entry is written and humidity settings are ignored. Returns false on a failed
        /// write, any mismatch or any exception.
        /// </summary>
        public bool SetDeviceConfig_U04(DeviceConfig config)
        {
            if (_Device == null || _Device.DType != DeviceType.TempU04)
                return false;
            try
            {
                byte[] bytes = new byte[104];
                    
                // Same three header bytes as the U03 writer.
                bytes[0] = 0x5A;
                bytes[1] = 0xA5;
                bytes[2] = 0x01;

                if (config.TemperatureUnit == 1)
                    bytes[3] = 0x01;
                else
                    bytes[3] = 0x00;

                if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
                {
                    AlarmSetting ta = config.TemperatureAlarmList[0];
                    if (ta.H_Enable && ta.H != -1000d)
                    {
                        short temp = Convert.ToInt16(Math.Round(ta.H * 10, 0));
                        bytes[4] = (byte)temp;
                        bytes[5] = (byte)(temp >> 8);
                    }
                    if (ta.L_Enable && ta.L != -1000d)
                    {
                        short temp = Convert.ToInt16(Math.Round(ta.L * 10, 0));
                        bytes[6] = (byte)temp;
                        bytes[7] = (byte)(temp >> 8);
                    }
                }
                // Interval split into low and high byte, e.g. 600 gives 0x58 and 0x02.
                int i = config.Interval;
                bytes[12] = (byte)(i - i / 256 * 256);
                bytes[13] = (byte)(i / 256);
                short sRecordDelay = Convert.ToInt16(config.DelayTime / 60);
                bytes[14] = (byte)sRecordDelay;
                // Zero or negative offsets become 256 + offset and wrap in the byte cast, e.g. -3
                // gives 253 (0xFD) and 0 gives 0.
                int timezone1 = config.Timezone[0];
                if (timezone1 > 0)
                    bytes[15] = (byte)timezone1;
                else
                    bytes[15] = (byte)(256 + timezone1);
                int AlarmDelayTime = config.AlarmDelayTime;
                bytes[16] = (byte)AlarmDelayTime;
                bytes[17] = (byte)(AlarmDelayTime >> 8);
                bytes[18] = 0x00;
                if (config.IsButtonStop)
                    bytes[18] = 0x01;
                bytes[19] = 0x00;
                if (config.PDFLanguage == "zh-CN")
                    bytes[19] = 0x3E;

                DateTime dt = DateTimeUtil.GetDateTime(config.DeviceDateTime);

                bytes[20] = (byte)(dt.Year - 1980);
                bytes[21] = (byte)dt.Month;
                bytes[22] = (byte)dt.Day;
                bytes[23] = (byte)dt.Hour;
                bytes[24] = (byte)dt.Minute;
                bytes[25] = (byte)dt.Second;

                bytes[28] = (byte)config.Timezone[1];
                bytes[29] = 0;
                if (config.TimeFormat == 1)
                    bytes[29] = 0x1A;
                bytes[30] = 0;
                if (config.ChartSet == 1)
                    bytes[30] = 0x1A;
                //temp calibration
                int value1 = Convert.ToInt32(config.TemperatureCalibration * 10);
                // Convert.ToInt16 throws for values outside the short range, which the catch turns
                // into false.
                short s1 = Convert.ToInt16(value1);
                bytes[32] = (byte)s1; bytes[33] = (byte)(s1 >> 8);
                // Start date bytes stay zero unless StartTime is positive.
                if (config.StartTime > 0)
                {
                    dt = DateTimeUtil.GetDateTime(config.StartTime);
                    bytes[36] = (byte)(dt.Year - 1980);
                    bytes[37] = (byte)dt.Month;
                    bytes[38] = (byte)dt.Day;
                    bytes[39] = (byte)dt.Hour;
                    bytes[40] = (byte)dt.Minute;
                    bytes[41] = (byte)dt.Second;
                }
                if (config.LCD > -1)
                    bytes[42] = (byte)config.LCD;
                // 1 for any StartTime above -1; only -1 is stored as 0, which the reader maps back
                // to -1.
                bytes[43] = (config.StartTime > -1) ? (byte)0x01 : (byte)0x00;
                byte[] b = null;
                if (config.PDFLanguage == "zh-CN")
                    b = Encoding.Default.GetBytes(config.Description);
                else
                    b = Encoding.ASCII.GetBytes(config.Description);
                if (b != null)
                {
                    for (int j = 0; j < b.Length; j++)
                        bytes[48 + j] = b[j];
                }

                if (!TM_WriteDeviceData(0xce, 0x18000, bytes))
                    return false;

                // Read-back dispatches to GetDeviceConfig_U04 and refreshes the cache; a null
                // result throws on the next line and yields false.
                DeviceConfig dconfig = GetDeviceConfig();
                if (dconfig.TemperatureUnit != config.TemperatureUnit)
                    return false;
                if (dconfig.TemperatureAlarmList != null && dconfig.TemperatureAlarmList.Count > 0)
                {
                    AlarmSetting ta1 = dconfig.TemperatureAlarmList[0];
                    if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
                    {
                        if (!ta1.IsSame(config.TemperatureAlarmList[0]))
                            return false;
                    }
                }
                    
                // Humidity alarms and humidity calibration are not compared, since this layout
                // does not store them.
                if (dconfig.Interval != config.Interval)
                    return false;
                if (dconfig.DelayTime != config.DelayTime)
                    return false;
                if (dconfig.Timezone[0] != config.Timezone[0] || dconfig.Timezone[1] != config.Timezone[1])
                    return false;
                if (dconfig.IsButtonStop != config.IsButtonStop)
                    return false;
                if (Math.Abs(dconfig.DeviceDateTime - config.DeviceDateTime) > 5000)//误差5秒
                    return false;
                if (dconfig.TimeFormat != config.TimeFormat)
                    return false;
                if (dconfig.ChartSet != config.ChartSet)
                    return false;
                if (dconfig.TemperatureCalibration != config.TemperatureCalibration)
                    return false;
                if (dconfig.StartTime != config.StartTime)
                    return false;
                if (dconfig.LCD != config.LCD)
                    return false;
                if (dconfig.Description != config.Description)
                    return false;
                return true;
            }
            catch (Exception excep)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " SetDeviceConfig_U04 => " + excep.Message);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// U08 設備配置
        /// </summary>
        /// <returns></returns>
        #region U08 设备配置
        public DeviceConfig GetDeviceConfig_UX()
        {
            // Reads the 256-byte U08 block with command 0xec at 0x18000. The layout differs from
            // U03 and U04: start flags and start date come first, timezone and clock sit at 20 to
            // 29, two temperature alarm entries occupy 64 to 93, and a 120-byte Shift-JIS
            // description starts at 128. No humidity settings are read, and the report language is
            // fixed rather than read.
            if (_Device == null || _Device.DType != DeviceType.TempU08)
                return null;
            try
            {
                byte[] bytes = new byte[256];
                if (!TM_ReadDeviceData(0xec, 0x18000, ref bytes))
                    return null;
                string strhex = "";
                if (bytes != null)
                    strhex = BytesUtil.ToHexString(bytes);
                LogHelper.WriteLog(LogFile.Debug, this.GetType().ToString() + " GetDeviceConfig_UX => " + strhex);

                DeviceConfig dconfig = new DeviceConfig(_Device);

                #region 数据解析
                if (bytes[3] == 1)
                    dconfig.TemperatureUnit = 1;
                // Byte 4 zero means no timed start; when it is 1 the start date below is parsed
                // instead.
                if(bytes[4] == 0)
                    dconfig.StartTime = -1;
                dconfig.IsButtonStop = false;
                if (bytes[5] == 1)
                    dconfig.IsButtonStop = true;
                // RepeateStart is inverted: a stored 1 reads as 0 and anything else as 1; the
                // writer applies the same inversion.
                dconfig.RepeateStart = (bytes[6] == 1) ? 0 : 1;
                dconfig.FullCoverage = (bytes[7] == 1) ? 1 : 0;
                // Interval sits at bytes 8 and 9 little-endian here, and the delay byte at 12 in
                // units of 60.
                dconfig.Interval = bytes[9] * 256 + bytes[8];
                dconfig.DelayTime = bytes[12] * 60;
                try
                {
                    // Guarded parse: if the start date throws, StartTime keeps the -1 set above or
                    // the DeviceConfig default.
                    if (bytes[4] == 1)
                    {
                        string _y = bytes[14] > 0 ? Convert.ToString(bytes[14] + 1980) : "2018";
                        string _m = Convert.ToString(bytes[15]).PadLeft(2, '0');
                        string _d = Convert.ToString(bytes[16]).PadLeft(2, '0');
                        string _h = Convert.ToString(bytes[17]).PadLeft(2, '0');
                        string _mi = Convert.ToString(bytes[18]).PadLeft(2, '0');
                        string _s = Convert.ToString(bytes[19]).PadLeft(2, '0');
                        dconfig.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(Convert.ToInt32(_y) + "/" + Convert.ToInt32(_m) + "/" + Convert.ToInt32(_d) + " " + Convert.ToInt32(_h) + ":" + Convert.ToInt32(_mi) + ":" + Convert.ToInt32(_s)));
                    }
                }
                catch (Exception)
                {
                }
                // Hour offset at byte 20 with the same mapping as the other types: 0xF4 to 0xFF
                // give -12 to -1, 1 to 12 stay positive, others 0.
                int timezone1 = 0;
                if (bytes[20] == 0)
                    timezone1 = 0;
                else if (bytes[20] >= 0xf4)
                    timezone1 = (256 - bytes[20]) * -1;
                else if (bytes[20] <= 12)
                    timezone1 = bytes[20];
                dconfig.Timezone[0] = timezone1;
                int timezone2 = bytes[21];
                if (timezone2 < 0 || timezone2 > 60)
                    timezone2 = 0;
                dconfig.Timezone[1] = timezone2;
                // DST is 1 only for a stored 1. TimeFormat has three states: 0x1A gives 1, 0x01
                // gives 2, anything else 0.
                dconfig.DST = (bytes[22] == 1) ? 1 : 0;
                dconfig.TimeFormat = 0;
                if (bytes[23] == 0x1A)
                    dconfig.TimeFormat = 1;
                else if (bytes[23] == 0x01)
                    dconfig.TimeFormat = 2;
                // The device clock is parsed in its own try block, so a bad clock leaves
                // DeviceDateTime at the DeviceConfig default instead of failing the read.
                try
                {
                    string _y = Convert.ToString(bytes[24] + 1980);
                    string _m = Convert.ToString(bytes[25]);
                    string _d = Convert.ToString(bytes[26]);
                    string _h = Convert.ToString(bytes[27]);
                    string _mi = Convert.ToString(bytes[28]);
                    string _s = Convert.ToString(bytes[29]);
                    dconfig.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(_y + "/" + _m + "/" + _d + " " + _h + ":" + _mi + ":" + _s));
                }
                catch (Exception)
                {
                }
                // Temperature calibration at bytes 30 and 31, signed 16-bit tenths as in the other
                // layouts.
                short ts_temp = Convert.ToInt16(BitConverter.ToString(bytes, 31, 1).PadLeft(2, '0') + BitConverter.ToString(bytes, 30, 1).PadLeft(2, '0'), 16);
                dconfig.TemperatureCalibration = Convert.ToDouble(ts_temp) / 10;
                // LCD at byte 34, where zero reads as -1.
                dconfig.LCD = -1;
                if (bytes[34] != 0)
                    dconfig.LCD = bytes[34];
                // This layout stores no language; it is always set to "ja", and the description
                // always uses Shift-JIS.
                dconfig.PDFLanguage = "ja";
                dconfig.ChartSet = 0;
                if (bytes[36] == 0x1A)
                    dconfig.ChartSet = 1;
                
                // First alarm entry: low side at bytes 64 to 69 (enable, alarm type, value, delay)
                // and high side at 72 to 77. A side counts as enabled, and its type as 1, only
                // when the byte is 0x1A.
                AlarmSetting tsas1 = new AlarmSetting();
                tsas1.L_Enable = bytes[64] == 0x1A;
                tsas1.L_AlarmType = (bytes[65] == 0x1A) ? 1 : 0;
                // Thresholds are signed 16-bit tenths, e.g. bytes 2C 01 give 300, so 30.0.
                double temp1 = bytes[67] * 256 + bytes[66];
                if (temp1 > 32767)
                    temp1 = (temp1 - 65536) / 10d;
                else
                    temp1 = temp1 / 10d;
                tsas1.L = temp1;
                tsas1.L_DelayTime = bytes[69] * 256 + bytes[68];
                tsas1.H_Enable = bytes[72] == 0x1A;
                tsas1.H_AlarmType = (bytes[73] == 0x1A) ? 1 : 0;
                double temp2 = bytes[75] * 256 + bytes[74];
                if (temp2 > 32767)
                    temp2 = (temp2 - 65536) / 10d;
                else
                    temp2 = temp2 / 10d;
                tsas1.H = temp2;
                tsas1.H_DelayTime = bytes[77] * 256 + bytes[76];

                // The second entry repeats the pattern 16 bytes further on: low side at 80 to 85,
                // high side at 88 to 93.
                AlarmSetting tsas2 = new AlarmSetting();
                tsas2.L_Enable = bytes[80] == 0x1A;
                tsas2.L_AlarmType = (bytes[81] == 0x1A) ? 1 : 0;
                double temp3 = bytes[83] * 256 + bytes[82];
                if (temp3 > 32767)
                    temp3 = (temp3 - 65536) / 10d;
                else
                    temp3 = temp3 / 10d;
                tsas2.L = temp3;
                tsas2.L_DelayTime = bytes[85] * 256 + bytes[84];
                tsas2.H_Enable = bytes[88] == 0x1A;
                tsas2.H_AlarmType = (bytes[89] == 0x1A) ? 1 : 0;
                double temp4 = bytes[91] * 256 + bytes[90];
                if (temp4 > 32767)
                    temp4 = (temp4 - 65536) / 10d;
                else
                    temp4 = temp4 / 10d;
                tsas2.H = temp4;
                tsas2.H_DelayTime = bytes[93] * 256 + bytes[92];

                // This reader always returns exactly two temperature entries, which the writer's
                // verification compares index by index.
                dconfig.TemperatureAlarmList = new List<AlarmSetting>();
                dconfig.TemperatureAlarmList.Add(tsas1);
                dconfig.TemperatureAlarmList.Add(tsas2);

                // The description is a fixed 120-byte field, bytes 128 to 247, with trailing zero
                // hex digits trimmed before Shift-JIS decoding.
                byte[] descBytes = BytesUtil.CloneRange<byte>(bytes, 128, 120);
                string descHex = BytesUtil.ToHexString(descBytes).TrimEnd(new char[] { '0' });
                if (descHex.Length % 2 != 0)
                    descHex += "0";
                dconfig.Description = System.Text.Encoding.GetEncoding("shift_jis").GetString(BytesUtil.FromHexString(descHex));
#endregion
                _DeviceConfig = (DeviceConfig)dconfig.Clone();
                return _DeviceConfig;
            }
            catch (Exception excep)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceConfig_UX => " + excep.Message);
                return null;
            }
        }

        /// <summary>
        /// Updates the U08 block by read, modify and write: the current 256 bytes are read, the
        /// mapped fields overwritten and the whole block written back with 0xce at 0x18000. Bytes
        /// the code does not assign, such as 10, 11, 13 and 37 to 63, keep the device's values.
        /// Verification re-reads and compares, allowing clock drift only. Returns false on a failed
        /// read or write, any mismatch or any exception.
        /// </summary>
        public bool SetDeviceConfig_UX(DeviceConfig config)
        {
            if (_Device == null || _Device.DType != DeviceType.TempU08)
                return false;
            try
            {
                // This read supplies the unassigned bytes; if it fails nothing is written.
                byte[] bytes = new byte[256];
                if (!TM_ReadDeviceData(0xec, 0x18000, ref bytes))
                    return false;

                bytes[0] = 0x5A;
                bytes[1] = 0xA5;
                bytes[2] = 0x01;

                bytes[3] = 0x00;
                if (config.TemperatureUnit == 1)
                    bytes[3] = 0x01;

                // Byte 4 is the timed-start flag, set only for a positive StartTime, so both 0 and
                // -1 clear it.
                bytes[4] = 0x00;
                if (config.StartTime > 0)
                    bytes[4] = 0x01;
                bytes[5] = 0x00;
                if (config.IsButtonStop)
                    bytes[5] = 0x01;
                // Inverted as in the reader: RepeateStart 1 is stored as 0, any other value as 1.
                bytes[6] = 0x01;
                if (config.RepeateStart == 1)
                    bytes[6] = 0x00;
                bytes[7] = 0x00;
                if (config.FullCoverage == 1)
                    bytes[7] = 0x01;
                // Convert.ToUInt16 throws for intervals below 0 or above 65535, which ends in
                // false rather than a truncated value.
                ushort interval = Convert.ToUInt16(config.Interval);
                bytes[8] = (byte)interval;
                bytes[9] = (byte)(interval >> 8);
                // Stored as a count of 60s in one byte; the cast keeps only the low 8 bits.
                ushort delayTime = Convert.ToUInt16(config.DelayTime / 60);
                bytes[12] = (byte)delayTime;
                // Start date bytes are cleared first so a config without a positive StartTime
                // leaves no date behind from the block just read.
                bytes[14] = 0;
                bytes[15] = 0;
                bytes[16] = 0;
                bytes[17] = 0;
                bytes[18] = 0;
                bytes[19] = 0;
                if (config.StartTime > 0)
                {
                    DateTime dt1 = DateTimeUtil.GetDateTime(config.StartTime);
                    bytes[14] = (byte)(dt1.Year - 1980);
                    bytes[15] = (byte)dt1.Month;
                    bytes[16] = (byte)dt1.Day;
                    bytes[17] = (byte)dt1.Hour;
                    bytes[18] = (byte)dt1.Minute;
                    bytes[19] = (byte)dt1.Second;
                }
                // Positive offsets are stored directly and zero or negative ones as 256 + offset,
                // e.g. -9 becomes 247 (0xF7).
                int timezone1 = config.Timezone[0];
                if (timezone1 > 0)
                    bytes[20] = (byte)timezone1;
                else
                    bytes[20] = (byte)(256 + timezone1);
                bytes[21] = (byte)config.Timezone[1];
                bytes[22] = 0;
                if (config.DST == 1)
                    bytes[22] = 0x01;
                // TimeFormat 1 is stored as 0x1A and 2 as 0x01; any other value becomes 0, which
                // reads back as 0.
                bytes[23] = 0;
                if (config.TimeFormat == 1)
                    bytes[23] = 0x1A;
                else if (config.TimeFormat == 2)
                    bytes[23] = 0x01;
                // Clock bytes are cleared and written only for a positive DeviceDateTime.
                bytes[24] = 0;
                bytes[25] = 0;
                bytes[26] = 0;
                bytes[27] = 0;
                bytes[28] = 0;
                bytes[29] = 0;
                if (config.DeviceDateTime > 0)
                {
                    DateTime dt2 = DateTimeUtil.GetDateTime(config.DeviceDateTime);
                    bytes[24] = (byte)(dt2.Year - 1980);
                    bytes[25] = (byte)(dt2.Month);
                    bytes[26] = (byte)(dt2.Day);
                    bytes[27] = (byte)(dt2.Hour);
                    bytes[28] = (byte)(dt2.Minute);
                    bytes[29] = (byte)(dt2.Second);
                }
                // Calibration scaled to tenths by Convert.ToInt32, which rounds halves to even,
                // then stored little-endian at bytes 30 and 31.
                int value1 = Convert.ToInt32(config.TemperatureCalibration * 10);
                short s1 = Convert.ToInt16(value1);
                bytes[30] = (byte)s1; bytes[31] = (byte)(s1 >> 8);
                // An LCD of -1 or lower is stored as 0, which the reader turns back into -1.
                bytes[34] = 0x00;
                if (config.LCD > -1)
                    bytes[34] = (byte)config.LCD;
                // Byte 35 is set to 0x1A on every save; the reader does not decode it.
                bytes[35] = 0x1A;
                bytes[36] = 0;
                if (config.ChartSet == 1)
                    bytes[36] = 0x1A;
                
                // All four alarm sides are cleared first, so a disabled side or a missing list
                // entry is written as zeros instead of keeping the values just read.
                bytes[64] = 0;
                bytes[65] = 0;
                bytes[66] = 0;
                bytes[67] = 0;
                bytes[68] = 0;
                bytes[69] = 0;
                bytes[72] = 0;
                bytes[73] = 0;
                bytes[74] = 0;
                bytes[75] = 0;
                bytes[76] = 0;
                bytes[77] = 0;
                bytes[80] = 0;
                bytes[81] = 0;
                bytes[82] = 0;
                bytes[83] = 0;
                bytes[84] = 0;
                bytes[85] = 0;
                bytes[88] = 0;
                bytes[89] = 0;
                bytes[90] = 0;
                bytes[91] = 0;
                bytes[92] = 0;
                bytes[93] = 0;
                if (config.TemperatureAlarmList != null)
                {
                    if (config.TemperatureAlarmList.Count > 0)
                    {
                        AlarmSetting tsas1 = config.TemperatureAlarmList[0];
                        if (tsas1.L_Enable)
                        {
                            bytes[64] = 0x1A;
                            // Enable byte 0x1A, alarm-type byte 0x1A for type 1 and 0 otherwise,
                            // then the value in tenths and the delay, each little-endian.
                            bytes[65] = (tsas1.L_AlarmType == 1) ? (byte)0x1A: (byte)0x00;
                            // Convert.ToInt16 on a double rounds to the nearest integer, halves to
                            // even, and throws outside the short range, e.g. -12.5 gives -125.
                            short l = Convert.ToInt16(tsas1.L * 10);
                            bytes[66] = (byte)l; bytes[67] = (byte)(l >> 8);
                            // The delay is cast to int, and only its low 16 bits are stored.
                            int lt = (int)tsas1.L_DelayTime;
                            bytes[68] = (byte)lt; bytes[69] = (byte)(lt >> 8);
                        }
                        if (tsas1.H_Enable)
                        {
                            bytes[72] = 0x1A;
                            bytes[73] = tsas1.H_AlarmType == 1 ? (byte)0x1A : (byte)0x00;
                            short h = Convert.ToInt16(tsas1.H * 10);
                            bytes[74] = (byte)h; bytes[75] = (byte)(h >> 8);
                            int ht = (int)tsas1.H_DelayTime;
                            bytes[76] = (byte)ht; bytes[77] = (byte)(ht >> 8);
                        }
                    }
                    // The second entry is written only when the list has at least two; otherwise
                    // its bytes stay cleared.
                    if (config.TemperatureAlarmList.Count > 1)
                    {
                        AlarmSetting tsas2 = config.TemperatureAlarmList[1];
                        if (tsas2.L_Enable)
                        {
                            bytes[80] = 0x1A;
                            bytes[81] = tsas2.L_AlarmType == 1 ? (byte)0x1A : (byte)0x00;
                            short l = Convert.ToInt16(tsas2.L * 10);
                            bytes[82] = (byte)l; bytes[83] = (byte)(l >> 8);
                            int lt = (int)tsas2.L_DelayTime;
                            bytes[84] = (byte)lt; bytes[85] = (byte)(lt >> 8);
                        }
                        if (tsas2.H_Enable)
                        {
                            bytes[88] = 0x1A;
                            bytes[89] = tsas2.H_AlarmType == 1 ? (byte)0x1A : (byte)0x00;
                            short h = Convert.ToInt16(tsas2.H * 10);
                            bytes[90] = (byte)h; bytes[91] = (byte)(h >> 8);
                            int ht = (int)tsas2.H_DelayTime;
                            bytes[92] = (byte)ht; bytes[93] = (byte)(ht >> 8);
                        }
                    }
                }
                // The Shift-JIS bytes fill the 120-byte field from 128; longer text is cut at 120
                // bytes and shorter text is zero-padded, so no old description bytes remain.
                byte[] b = System.Text.Encoding.GetEncoding("shift_jis").GetBytes(config.Description);
                if (b != null)
                {
                    for (int i = 0; i < 120; i++)
                    {
                        if (i < b.Length)
                            bytes[128 + i] = b[i];
                        else
                            bytes[128 + i] = 0x00;
                    }
                }

                if (!TM_WriteDeviceData(0xce, 0x18000, bytes))
                    return false;

                // Read-back refreshes the cache through GetDeviceConfig_UX; each alarm entry is
                // compared only when both the read-back and the input list have it.
                DeviceConfig dconfig = GetDeviceConfig();
                if (dconfig.TemperatureUnit != config.TemperatureUnit)
                    return false;
                if (dconfig.TemperatureAlarmList != null)
                {
                    if (dconfig.TemperatureAlarmList.Count > 0)
                    {
                        AlarmSetting tsa1 = dconfig.TemperatureAlarmList[0];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
                        {
                            if (!tsa1.IsSame(config.TemperatureAlarmList[0]))
                                return false;
                        }
                    }
                    if (dconfig.TemperatureAlarmList.Count > 1)
                    {
                        AlarmSetting tsa2 = dconfig.TemperatureAlarmList[1];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 1)
                        {
                            if (!tsa2.IsSame(config.TemperatureAlarmList[1]))
                                return false;
                        }
                    }
                }
                if (dconfig.Interval != config.Interval)
                    return false;
                if (dconfig.DelayTime != config.DelayTime)
                    return false;
                if (dconfig.Timezone[0] != config.Timezone[0] || dconfig.Timezone[1] != config.Timezone[1])
                    return false;
                if (dconfig.IsButtonStop != config.IsButtonStop)
                    return false;
                if (Math.Abs(dconfig.DeviceDateTime - config.DeviceDateTime) > 5000)//误差5秒
                    return false;
                if (dconfig.TimeFormat != config.TimeFormat)
                    return false;
                if (dconfig.ChartSet != config.ChartSet)
                    return false;
                if (dconfig.TemperatureCalibration != config.TemperatureCalibration)
                    return false;
                if (dconfig.StartTime != config.StartTime)
                    return false;
                if (dconfig.LCD != config.LCD)
                    return false;
                if (dconfig.Description != config.Description)
                    return false;
                return true;
            }
            catch (Exception excep)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " SetDeviceConfig_UX => " + excep.Message);
                return false;
            }
        }

        #endregion

        #region 記錄數據讀取

        /// <summary>
        /// Number of samples, taken from the directory header; zero makes GetReport return null.
        /// </summary>
        public int DATA_Count { get; private set; }
        /// <summary>
        /// Timestamp of the first sample after the timezone shift, as produced by
        /// DateTimeUtil.GetUTCTimestamp; zero means not parsed.
        /// </summary>
        public long DATA_BeginTime { get; private set; }
        public byte[] DATA_Address_M { get; private set; }
        /// <summary>
        /// Four raw directory bytes giving the temperature sample address, read with
        /// BitConverter.ToInt32.
        /// </summary>
        public byte[] DATA_Address_T { get; private set; }
        /// <summary>
        /// Four raw directory bytes giving the humidity sample address; null when the directory
        /// lists no humidity address.
        /// </summary>
        public byte[] DATA_Address_RH { get; private set; }
        /// <summary>
        /// Ring-buffer position in samples, four raw bytes present only when the header section is
        /// at least 16 bytes long.
        /// </summary>
        public byte[] DATA_Address_Offset { get; private set; }

        /// <summary>
        /// 记录数据
        /// </summary>
        /// <returns></returns>
        public Model.Report GetReport()
        {
            // Downloads the recorded samples. It reads a 64-byte directory frame, walks its
            // length-prefixed sections (header, channel addresses, marks, temperature alarms,
            // humidity alarms), then reads the temperature and humidity sample blocks, handling
            // wrap-around in a 64000-byte ring, and builds one TerminalData per sample. Needs a
            // known device and a config cached by GetDeviceConfig. Returns null on any failed
            // read, bad signature, zero count or exception.
            if (_Device == null || _Device.DType == DeviceType.Unknown)
                return null;
            if (_DeviceConfig==null)
                return null;
            // Directory state is cleared first so a failed run leaves no values from an earlier
            // report.
            DATA_Count = 0;
            DATA_BeginTime = 0;
            DATA_Address_M = null;
            DATA_Address_T = null;
            DATA_Address_RH = null;
            DATA_Address_Offset = null;
            try
            {
                Model.Report report = new Model.Report(_DeviceConfig);
                byte[] bytes = null;
                // Only U03 with firmware 319 or later, U04 and U08 read the directory; for older
                // U03 firmware bytes stays null and the signature check below returns null.
                if ((_Device.DType == DeviceType.TempU03 && _Device.FirmwareVersion >= 319) || _Device.DType == DeviceType.TempU04 || _Device.DType == DeviceType.TempU08)
                {
                    bytes = new byte[64];
                    if (!TM_ReadDeviceData(0xec, 0x5000000, ref bytes))//U03变更了读取地址
                        return null;
                }

                //Debug
                string strhex = "";
                if (bytes != null)
                    strhex = BytesUtil.ToHexString(bytes);
                LogHelper.WriteLog(LogFile.Debug, this.GetType().ToString() + " GetReport 记录数据 => " + strhex);

                // Directory signature: 0x54 0x55 at the start, then 0x26 at byte 4 and either 0x26
                // or 0x31 at byte 5.
                if (bytes == null || bytes[0] != 0x54 || bytes[1] != 0x55)
                    return null;
                int lenMain = bytes[3] * 256 + bytes[2];
                if ((bytes[5] != 0x26 && bytes[5] != 0x31) || bytes[4] != 0x26)
                    return null;

                // Sections start at offset 6. Each begins with a 2-byte little-endian length that
                // does not count itself, so the next section starts at offset + length + 2.
                int i = 6;
                // Header section: start mode, stop mode, sample count and a six-byte start date,
                // then MKT and the ring offset when the section is long enough.
                int lenHeader = bytes[i + 1] * 256 + bytes[i + 0];
                if (lenHeader > 0)
                {
                    report.StartMode = bytes[i + 2];
                    report.StopMode = bytes[i + 3];
                    // Sample count is little-endian, e.g. bytes 0E 01 give 270.
                    DATA_Count = bytes[i + 5] * 256 + bytes[i + 4];
                    string _y = Convert.ToString(bytes[i + 6]);
                    string _m = Convert.ToString(bytes[i + 7]);
                    string _d = Convert.ToString(bytes[i + 8]);
                    string _h = Convert.ToString(bytes[i + 9]);
                    string _mi = Convert.ToString(bytes[i + 10]);
                    string _s = Convert.ToString(bytes[i + 11]);
                    // The year byte is appended as text after "20", so two-digit byte values form
                    // a four-digit year.
                    DateTime dt1 = Convert.ToDateTime("20" + _y + "/" + _m + "/" + _d + " " + _h + ":" + _mi + ":" + _s);
                    // The device start time is shifted by the configured offset: hours are
                    // subtracted, and minutes are subtracted when the hour offset is positive but
                    // added otherwise. Example: 8 h 0 min moves the time back 8 hours; -5 h 30 min
                    // moves it forward 5 hours 30 minutes.
                    dt1 = dt1.AddHours(_DeviceConfig.Timezone[0] * -1);
                    dt1 = dt1.AddMinutes(_DeviceConfig.Timezone[0] > 0 ? _DeviceConfig.Timezone[1] * -1 : _DeviceConfig.Timezone[1]);
                    string BeginConvert = dt1.ToString("yyyy/MM/dd HH:mm:ss");
                    // The shifted time goes through a text round trip and then GetUTCTimestamp;
                    // the result becomes the timestamp of sample 1.
                    DATA_BeginTime = DateTimeUtil.GetUTCTimestamp(Convert.ToDateTime(BeginConvert));
                    // MKT is present when the header is at least 12 bytes. U03 below firmware 321
                    // and U04 below 103 store it as two's complement tenths; other devices use
                    // sign and magnitude.
                    if (lenHeader >= 12)
                    {
                        if ((_Device.DType == DeviceType.TempU03 && _Device.FirmwareVersion < 321) || (_Device.DType == DeviceType.TempU04 && _Device.FirmwareVersion < 103))
                        {
                            int iTemp = bytes[i + 13] * 256 + bytes[i + 12];
                            if (iTemp > 32767)
                                iTemp = iTemp - 65536;
                            report.MKT = iTemp / 10d;
                        }
                        else
                        {
                            // bMKT holds the high byte first. A high byte of 0xFE, or 0xFFFF as a
                            // whole, means no value and gives -1000.
                            byte[] bMKT = new byte[] { bytes[i + 13], bytes[i + 12] };
                            if ((bMKT[0] == 0xfe) || (bMKT[0] == 0xff && bMKT[1] == 0xff))
                            {
                                report.MKT = -1000;
                            }
                            else
                            {
                                // Shifting left then right inside a byte clears the sign bit,
                                // leaving a 15-bit magnitude. Example: high 0x80, low 0x64: the
                                // high magnitude part is 0, iTemp = 100, the sign bit is set, so
                                // MKT = -10.0.
                                byte b = (byte)(bMKT[0] << 1);
                                b >>= 1;
                                int iTemp = b * 256 + bMKT[1];
                                if ((bMKT[0] >> 7) == 1)
                                    iTemp = iTemp * -1;
                                report.MKT = iTemp / 10d;
                            }
                        }
                    }
                    // The ring offset exists only in headers of 16 bytes or more; without it
                    // samples are read straight from the channel address.
                    if (lenHeader >= 16)
                        DATA_Address_Offset = BytesUtil.CloneRange<byte>(bytes, i + 14, 4);
                }

                // Channel section: byte n+3 decides which addresses are taken. The temperature
                // address at n+4 is taken whenever the section is non-empty, since a byte is never
                // negative, and the humidity address at n+8 when that byte is 1 or more. Example:
                // lenHeader 16 puts this section at 6 + 16 + 2 = 24.
                int n = lenHeader + i + 2;
                int lenRH = bytes[n + 1] * 256 + bytes[n + 0];

                if (lenRH > 0)
                {
                    int RH1_NOT = bytes[n + 3];
                    if (RH1_NOT >= 0)
                        DATA_Address_T = BytesUtil.CloneRange<byte>(bytes, n + 4, 4);
                    if (RH1_NOT >= 1)
                        DATA_Address_RH = BytesUtil.CloneRange<byte>(bytes, n + 8, 4);
                }

                // One mark flag per sample, filled from the marks section; it stays all zero when
                // no marks are listed.
                int[] markedArray = new int[DATA_Count];
                #region 读取  Marked 数据
                // Marks section: entry count at m+2, total length at m+3 and entry width at m+4.
                // Entries come from a separate 64-byte read at 0x7000000, whose frame must carry
                // 0x54 0x55 and then 0x26 0x4D at bytes 4 and 5.
                int m = lenRH + n + 2;
                int lenMarked = bytes[m + 1] * 256 + bytes[m + 0];
                if (lenMarked > 0)
                {
                    int Marked_NOT = bytes[m + 2];
                    int MarkedLength = bytes[m + 3];
                    int MarkedUnitWidth = bytes[m + 4];
                    if (Marked_NOT > 0)
                    {
                        byte[] bytesM = new byte[64];
                        if (!TM_ReadDeviceData(0xec, 0x7000000, ref bytesM))
                            return null;
                        //Debug
                        strhex = "";
                        if (bytesM != null)
                            strhex = BytesUtil.ToHexString(bytesM);
                        LogHelper.WriteLog(LogFile.Debug, this.GetType().ToString() + " GetReport Marked数据 => " + strhex);

                        if (bytesM == null || bytesM[0] != 0x54 || bytesM[1] != 0x55 || bytesM[4] != 0x26 || bytesM[5] != 0x4D)
                        {
                            return null;
                        }
                        // The frame's own length sits at bytes 6 and 7; entries are taken from
                        // offset 12, len4Merged - 4 bytes of them, and a length of 6 or less means
                        // no entries.
                        int len4Merged = bytesM[7] * 256 + bytesM[6];
                        if (len4Merged > 6)
                        {
                            byte[] bytesMarked = BytesUtil.CloneRange<byte>(bytesM, 12, len4Merged - 4);
                            for (int j = 0; j < Marked_NOT; j++)
                            {
                                // Each entry is MarkedUnitWidth bytes; a first byte of 0xFE or a
                                // leading 0xFFFF marks an empty slot that is skipped.
                                byte[] bytesUnit = BytesUtil.CloneRange<byte>(bytesMarked, j * MarkedUnitWidth, MarkedUnitWidth);
                                if ((bytesUnit[0] == 0xff && bytesUnit[1] == 0xff))
                                    continue;
                                else if ((bytesUnit[0] == 0xfe))
                                    continue;
                                // The entry's first two bytes give the zero-based sample index,
                                // little-endian; indexes at or past DATA_Count are ignored.
                                int tnum = bytesUnit[1] * 256 + bytesUnit[0];
                                if (tnum < markedArray.Length)
                                    markedArray[tnum] = 1;
                            }
                        }
                    }
                }
                #endregion
                #region 读取  报警记录 温度数据
                // Temperature alarm section: when it lists entries, the alarm frame at 0x8000000
                // is read and its signature (0x26 0x54 at bytes 4 and 5) checked, and a bad frame
                // fails the whole report; its entries are not decoded here.
                int k = lenMarked + m + 2;
                int lenT_LH_Alarm = bytes[k + 1] * 256 + bytes[k + 0];
                if (lenT_LH_Alarm > 0)
                {
                    int T_Arm_NOT = bytes[k + 2];
                    int T_Arm_Length = bytes[k + 3];
                    int T_Arm_UWidth = bytes[k + 4];

                    if (T_Arm_NOT > 0)
                    {
                        byte[] bytesTA = new byte[64];
                        if (!TM_ReadDeviceData(0xec, 0x8000000, ref bytesTA))
                            return null;
                        //Debug
                        strhex = "";
                        if (bytesTA != null)
                            strhex = BytesUtil.ToHexString(bytesTA);
                        LogHelper.WriteLog(LogFile.Debug, this.GetType().ToString() + " GetReport 温度报警数据 => " + strhex);

                        if (bytesTA == null || bytesTA[0] != 0x54 || bytesTA[1] != 0x55 || bytesTA[4] != 0x26 || bytesTA[5] != 0x54)
                        {
                            return null;
                        }
                    }
                }
                #endregion
                #region 读取  报警记录 湿度数据
                // Humidity alarm section: same pattern with the frame at 0x9000000 and signature
                // 0x26 0x48.
                int t = lenT_LH_Alarm + k + 2;
                int lenH_LH_Alarm = bytes[t + 1] * 256 + bytes[t + 0];
                if (lenH_LH_Alarm > 0)
                {
                    int H_Arm_NOT = bytes[t + 2];
                    int H_Arm_Length = bytes[t + 3];
                    int H_Arm_UWidth = bytes[t + 4];
                    if (H_Arm_NOT > 0)
                    {
                        byte[] bytesHA = new byte[64];
                        if (!TM_ReadDeviceData(0xec, 0x9000000, ref bytesHA))
                            return null;
                        //Debug
                        strhex = "";
                        if (bytesHA != null)
                            strhex = BytesUtil.ToHexString(bytesHA);
                        LogHelper.WriteLog(LogFile.Debug, this.GetType().ToString() + " GetReport 湿度报警数据 => " + strhex);

                        if ((bytesHA == null || bytesHA[0] != 0x54 || bytesHA[1] != 0x55) || (bytesHA[4] != 0x26 || bytesHA[5] != 0x48))
                        {
                            return null;
                        }
                    }
                }
                #endregion

                // A report needs at least one sample and a parsed start time; either missing gives
                // null.
                if (DATA_Count == 0 || DATA_BeginTime == 0)
                    return null;

                // Temperatures stay 0 for every sample when the directory gave no temperature
                // address.
                double[] _arrT = new double[DATA_Count];
                if (DATA_Address_T != null)
                {
                    byte[] bytesT = new byte[DATA_Count * 2];
                    // BitConverter reads the four address bytes in the machine's byte order.
                    int iAddressT = BitConverter.ToInt32(DATA_Address_T, 0);
                    int iAddressOffset = 0;
                    if (DATA_Address_Offset != null && DATA_Address_Offset.Length == 4)
                        iAddressOffset = BitConverter.ToInt32(DATA_Address_Offset, 0);
                    // With a positive ring offset, reading starts offset*2 bytes into the
                    // 64000-byte ring of 2-byte samples; if fewer than DATA_Count samples remain
                    // before its end, the rest are read from the start of the ring.
                    if (iAddressOffset > 0)
                    {
                        int size=64000;
                        // When offset*2 is 64000 or more neither read happens and bytesT stays
                        // zero-filled, so every temperature decodes as 0.
                        if (iAddressOffset*2 < size)
                        {
                            // Samples left between the offset and the ring's end. Example: offset
                            // 31000 leaves 64000 - 62000 = 2000 bytes, so length_L = 1000; with
                            // DATA_Count 1500, 1000 samples come from address + 62000 and the
                            // other 500 from the address itself, joined in that order.
                            int length_L = (size - iAddressOffset * 2) / 2;
                            if (length_L < DATA_Count)
                            {
                                int lstartAddrL = iAddressT + iAddressOffset*2;
                                byte[] bytesL = new byte[length_L * 2];
                                byte[] bAddressT = BitConverter.GetBytes(lstartAddrL);
                                // The device address is rebuilt from the low three bytes of the
                                // computed address with 0x01 as the top byte. Example: 0x00012340
                                // has bytes 40 23 01 00, giving hex "01012340" and address
                                // 0x01012340.
                                if (!TM_ReadDeviceData(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, bAddressT[2], bAddressT[1], bAddressT[0] }), 16), ref bytesL))
                                    return null;

                                int lstartAddrH =iAddressT;
                                byte[] bytesH = new byte[(DATA_Count - length_L) * 2];
                                bAddressT = BitConverter.GetBytes(lstartAddrH);
                                if (!TM_ReadDeviceData(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, bAddressT[2], bAddressT[1], bAddressT[0] }), 16), ref bytesH))
                                    return null;
                                bytesL.CopyTo(bytesT, 0);
                                bytesH.CopyTo(bytesT, bytesL.Length);
                            }
                            else
                            {
                                // Enough samples remain before the ring's end, so one read from
                                // address + offset*2 fills the whole buffer.
                                iAddressT = iAddressT + iAddressOffset*2;
                                byte[] b = BitConverter.GetBytes(iAddressT);
                                if (!TM_ReadDeviceData(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, b[2], b[1], b[0] }), 16), ref bytesT))
                                    return null;
                            }
                        }
                    }
                    else
                    {
                        // No ring offset: one read of DATA_Count samples from the channel address,
                        // in the same 0x01 top-byte form.
                        byte[] b = BitConverter.GetBytes(iAddressT);
                        if (!TM_ReadDeviceData(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, b[2], b[1], b[0] }), 16), ref bytesT))
                            return null;
                    }

                    //Debug
                    strhex = "";
                    if (bytesT != null)
                        strhex = BytesUtil.ToHexString(bytesT);
                    LogHelper.WriteLog(LogFile.Debug, this.GetType().ToString() + " GetReport 温度数据 => " + strhex);

                    // Each sample is two bytes, low first, decoded with the same firmware rule as
                    // MKT: two's complement tenths for U03 below 321 and U04 below 103, otherwise
                    // sign and magnitude, with a 0xFE high byte or 0xFFFF giving -1000.
                    for (int j = 0; j < bytesT.Length / 2; j++)
                    {
                        if ((_Device.DType == DeviceType.TempU03 && _Device.FirmwareVersion < 321) || (_Device.DType == DeviceType.TempU04 && _Device.FirmwareVersion < 103))
                        {
                            int iTemp= bytesT[j * 2 + 1] * 256 + bytesT[j * 2];
                            if (iTemp > 32767)
                                iTemp = iTemp - 65536;
                            _arrT[j] = iTemp / 10d;
                        }
                        else
                        {
                            // Sign and magnitude example: stored bytes 2C 01 give high 0x01 and
                            // low 0x2C, magnitude 300 with the sign bit clear, so 30.0.
                            byte[] bT = new byte[] { bytesT[j * 2 + 1], bytesT[j * 2] };
                            if ((bT[0] == 0xfe) || (bT[0] == 0xff && bT[1] == 0xff))
                            {
                                _arrT[j] = -1000;
                            }
                            else
                            {
                                byte b = (byte)(bT[0] << 1);
                                b >>= 1;
                                int iTemp = b * 256 +bT[1];
                                if ((bT[0] >> 7) == 1)
                                    iTemp = iTemp * -1;
                                _arrT[j] = iTemp / 10d;
                            }
                        }
                    }
                }

                // Humidity follows the same address and ring logic as temperature, with its own
                // channel address and the shared offset.
                double[] _arrRH = new double[DATA_Count];
                if (DATA_Address_RH != null)
                {
                    byte[] bytesRH = new byte[DATA_Count * 2];
                    int iAddressRH = BitConverter.ToInt32(DATA_Address_RH, 0);
                    int iAddressOffset = 0;
                    if (DATA_Address_Offset != null && DATA_Address_Offset.Length == 4)
                        iAddressOffset = BitConverter.ToInt32(DATA_Address_Offset, 0);

                    if (iAddressOffset > 0)
                    {
                        int size = 64000;
                        if (iAddressOffset * 2 < size)
                        {
                            int length_L = (size - iAddressOffset * 2) / 2;
                            if (length_L < DATA_Count)
                            {
                                int lstartAddrL = iAddressRH + iAddressOffset * 2;
                                byte[] bytesL = new byte[length_L * 2];
                                byte[] bAddressRH = BitConverter.GetBytes(lstartAddrL);
                                if (!TM_ReadDeviceData(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, bAddressRH[2], bAddressRH[1], bAddressRH[0] }), 16), ref bytesL))
                                    return null;

                                int lstartAddrH = iAddressRH;
                                byte[] bytesH = new byte[(DATA_Count - length_L) * 2];
                                bAddressRH = BitConverter.GetBytes(lstartAddrH);
                                if (!TM_ReadDeviceData(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, bAddressRH[2], bAddressRH[1], bAddressRH[0] }), 16), ref bytesH))
                                    return null;
                                bytesL.CopyTo(bytesRH, 0);
                                bytesH.CopyTo(bytesRH, bytesL.Length);
                            }
                            else
                            {
                                iAddressRH = iAddressRH + iAddressOffset * 2;
                                byte[] b = BitConverter.GetBytes(iAddressRH);
                                if (!TM_ReadDeviceData(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, b[2], b[1], b[0] }), 16), ref bytesRH))
                                    return null;
                            }
                        }
                    }
                    else
                    {
                        byte[] b = BitConverter.GetBytes(iAddressRH);
                        if (!TM_ReadDeviceData(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, b[2], b[1], b[0] }), 16), ref bytesRH))
                            return null;
                    }

                    //Debug
                    strhex = "";
                    if (bytesRH != null)
                        strhex = BytesUtil.ToHexString(bytesRH);
                    LogHelper.WriteLog(LogFile.Debug, this.GetType().ToString() + " GetReport 湿度数据 => " + strhex);

                    for (int j = 0; j < bytesRH.Length / 2; j++)
                    {
                        // Humidity is always decoded as two's complement tenths, whatever the
                        // firmware; e.g. bytes 8A 02 give 650, so 65.0.
                        int iTemp = bytesRH[j * 2 + 1] * 256 + bytesRH[j * 2];
                        if (iTemp > 32767)
                            iTemp = iTemp - 65536;
                        _arrRH[j] = iTemp / 10d;
                    }
                }
                else
                {
                    // Without a humidity address every sample gets -1000, the value the code uses
                    // for no reading.
                    for (int j = 0; j < DATA_Count; j++)
                        _arrRH[j] = -1000d;
                }

                // Samples are numbered from 1, and sample j is stamped DATA_BeginTime + j *
                // Interval * 1000; with Interval 600, the third sample lies 1,200,000 after the
                // first.
                List<TerminalData> lUData = new List<TerminalData>();
                long tick = DATA_BeginTime;
                for (int j = 0; j < DATA_Count; j++)
                {
                    TerminalData data = new TerminalData();
                    data.ID = j + 1;
                    data.Temperature = _arrT[j];
                    data.Humidity = _arrRH[j];
                    // Mark flag from the marks section: 1 for listed samples, 0 otherwise.
                    data.Mark = markedArray[j];
                    data.CreateTime = tick;
                    lUData.Add(data);
                    tick = tick + _DeviceConfig.Interval * 1000;
                }
                // Report.Generate receives the full sample list; the report itself was built from
                // the cached config.
                report.Generate(lUData);
                return report;
            }
            catch (Exception excep)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetReport => " + excep.Message);
                return null;
            }
        }
        #endregion
        
        /// <summary>
        /// 记录数据
        /// </summary>
        /// <returns></returns>
        #region
        public Model.Report GetReportTest()
        {
            // Needs the cached config, as GetReport does.
            if (_DeviceConfig == null)
                return null;
            // Runs the same directory parsing as GetReport on a fixed frame embedded below, with
            // no device reads: the mark and alarm frames and the sample buffers are freshly
            // allocated arrays instead of read data. It skips GetReport's device-type check, yet
            // still uses the type and firmware that GetDeviceInfo stored to pick the MKT decoding.
            DATA_Count = 0;
            DATA_BeginTime = 0;
            DATA_Address_M = null;
            DATA_Address_T = null;
            DATA_Address_RH = null;
            DATA_Address_Offset = null;
            try
            {
                Model.Report report = new Model.Report(_DeviceConfig);

                // Fixed directory frame parsed in place of the device read; the rest of the method
                // walks it exactly as GetReport walks a real frame.
                byte[] bytes = BytesUtil.FromHexString("54552C00262610000002B30114070A09080F3F00000000000600010000403C000300000004030002010800000100AA550D0A00200000000055534243790F0000");

                if (bytes == null || bytes[0] != 0x54 || bytes[1] != 0x55)
                    return null;
                int lenMain = bytes[3] * 256 + bytes[2];
                if ((bytes[5] != 0x26 && bytes[5] != 0x31) || bytes[4] != 0x26)
                    return null;

                int i = 6;
                int lenHeader = bytes[i + 1] * 256 + bytes[i + 0];
                if (lenHeader > 0)
                {
                    report.StartMode = bytes[i + 2];
                    report.StopMode = bytes[i + 3];
                    DATA_Count = bytes[i + 5] * 256 + bytes[i + 4];
                    string _y = Convert.ToString(bytes[i + 6]);
                    string _m = Convert.ToString(bytes[i + 7]);
                    string _d = Convert.ToString(bytes[i + 8]);
                    string _h = Convert.ToString(bytes[i + 9]);
                    string _mi = Convert.ToString(bytes[i + 10]);
                    string _s = Convert.ToString(bytes[i + 11]);
                    DateTime dt1 = Convert.ToDateTime("20" + _y + "/" + _m + "/" + _d + " " + _h + ":" + _mi + ":" + _s);
                    dt1 = dt1.AddHours(_DeviceConfig.Timezone[0] * -1);
                    dt1 = dt1.AddMinutes(_DeviceConfig.Timezone[0] > 0 ? _DeviceConfig.Timezone[1] * -1 : _DeviceConfig.Timezone[1]);
                    string BeginConvert = dt1.ToString("yyyy/MM/dd HH:mm:ss");
                    DATA_BeginTime = DateTimeUtil.GetUTCTimestamp(Convert.ToDateTime(BeginConvert));
                    if (lenHeader >= 12)
                    {
                        if ((_Device.DType == DeviceType.TempU03 && _Device.FirmwareVersion < 321) || (_Device.DType == DeviceType.TempU04 && _Device.FirmwareVersion < 103))
                        {
                            int iTemp = bytes[i + 13] * 256 + bytes[i + 12];
                            if (iTemp > 32767)
                                iTemp = iTemp - 65536;
                            report.MKT = iTemp / 10d;
                        }
                        else
                        {
                            byte[] bMKT = new byte[] { bytes[i + 13], bytes[i + 12] };
                            if ((bMKT[0] == 0xfe) || (bMKT[0] == 0xff && bMKT[1] == 0xff))
                            {
                                report.MKT = -1000;
                            }
                            else
                            {
                                byte b = (byte)(bMKT[0] << 1);
                                b >>= 1;
                                int iTemp = b * 256 + bMKT[1];
                                if ((bMKT[0] >> 7) == 1)
                                    iTemp = iTemp * -1;
                                report.MKT = iTemp / 10d;
                            }
                        }
                    }
                    if (lenHeader >= 16)
                        DATA_Address_Offset = BytesUtil.CloneRange<byte>(bytes, i + 14, 4);
                }

                // Section offsets are derived as in GetReport: each section starts two bytes after
                // the previous one's length.
                int n = lenHeader + i + 2;
                int lenRH = bytes[n + 1] * 256 + bytes[n + 0];

                if (lenRH > 0)
                {
                    int RH1_NOT = bytes[n + 3];
                    if (RH1_NOT >= 0)
                        DATA_Address_T = BytesUtil.CloneRange<byte>(bytes, n + 4, 4);
                    if (RH1_NOT >= 1)
                        DATA_Address_RH = BytesUtil.CloneRange<byte>(bytes, n + 8, 4);
                }

                int[] markedArray = new int[DATA_Count];

                #region 读取  Marked 数据
                int m = lenRH + n + 2;
                int lenMarked = bytes[m + 1] * 256 + bytes[m + 0];
                if (lenMarked > 0)
                {
                    int Marked_NOT = bytes[m + 2];
                    int MarkedLength = bytes[m + 3];
                    int MarkedUnitWidth = bytes[m + 4];
                    if (Marked_NOT > 0)
                    {
                        byte[] bytesM = new byte[64];

                        if (bytesM == null || bytesM[0] != 0x54 || bytesM[1] != 0x55 || bytesM[4] != 0x26 || bytesM[5] != 0x4D)
                        {
                            return null;
                        }
                        int len4Merged = bytesM[7] * 256 + bytesM[6];
                        if (len4Merged > 6)
                        {
                            byte[] bytesMarked = BytesUtil.CloneRange<byte>(bytesM, 12, len4Merged - 4);
                            for (int j = 0; j < Marked_NOT; j++)
                            {
                                byte[] bytesUnit = BytesUtil.CloneRange<byte>(bytesMarked, j * MarkedUnitWidth, MarkedUnitWidth);
                                if ((bytesUnit[0] == 0xff && bytesUnit[1] == 0xff))
                                    continue;
                                else if ((bytesUnit[0] == 0xfe))
                                    continue;
                                int tnum = bytesUnit[1] * 256 + bytesUnit[0];
                                if (tnum < markedArray.Length)
                                    markedArray[tnum] = 1;
                            }
                        }
                    }
                }
                #endregion
                #region 读取  报警记录 温度数据
                int k = lenMarked + m + 2;
                int lenT_LH_Alarm = bytes[k + 1] * 256 + bytes[k + 0];
                if (lenT_LH_Alarm > 0)
                {
                    int T_Arm_NOT = bytes[k + 2];
                    int T_Arm_Length = bytes[k + 3];
                    int T_Arm_UWidth = bytes[k + 4];

                    if (T_Arm_NOT > 0)
                    {
                        byte[] bytesTA = new byte[64];

                        if (bytesTA == null || bytesTA[0] != 0x54 || bytesTA[1] != 0x55 || bytesTA[4] != 0x26 || bytesTA[5] != 0x54)
                        {
                            return null;
                        }
                    }
                }
                #endregion
                #region 读取  报警记录 湿度数据
                int t = lenT_LH_Alarm + k + 2;
                int lenH_LH_Alarm = bytes[t + 1] * 256 + bytes[t + 0];
                if (lenH_LH_Alarm > 0)
                {
                    int H_Arm_NOT = bytes[t + 2];
                    int H_Arm_Length = bytes[t + 3];
                    int H_Arm_UWidth = bytes[t + 4];
                    if (H_Arm_NOT > 0)
                    {
                        byte[] bytesHA = new byte[64];

                        if ((bytesHA == null || bytesHA[0] != 0x54 || bytesHA[1] != 0x55) || (bytesHA[4] != 0x26 || bytesHA[5] != 0x48))
                        {
                            return null;
                        }
                    }
                }
                #endregion

                if (DATA_Count == 0 || DATA_BeginTime == 0)
                    return null;

                double[] _arrT = new double[DATA_Count];
                if (DATA_Address_T != null)
                {
                    // This buffer is not filled from the device, so every sample decodes from zero
                    // bytes to 0.
                    byte[] bytesT = new byte[DATA_Count * 2];
                    for (int j = 0; j < bytesT.Length / 2; j++)
                    {
                        if ((_Device.DType == DeviceType.TempU03 && _Device.FirmwareVersion < 321) || (_Device.DType == DeviceType.TempU04 && _Device.FirmwareVersion < 103))
                        {
                            int iTemp= bytesT[j * 2 + 1] * 256 + bytesT[j * 2];
                            if (iTemp > 32767)
                                iTemp = iTemp - 65536;
                            _arrT[j] = iTemp / 10d;
                        }
                        else
                        {
                            byte[] bT = new byte[] { bytesT[j * 2 + 1], bytesT[j * 2] };
                            if ((bT[0] == 0xfe) || (bT[0] == 0xff && bT[1] == 0xff))
                            {
                                _arrT[j] = -1000;
                            }
                            else
                            {
                                byte b = (byte)(bT[0] << 1);
                                b >>= 1;
                                int iTemp = b * 256 + bT[1];
                                if ((bT[0] >> 7) == 1)
                                    iTemp = iTemp * -1;
                                _arrT[j] = iTemp / 10d;
                            }
                        }
                    }
                }

                // Humidity likewise decodes zero bytes to 0 when an address is present, or -1000
                // per sample otherwise.
                double[] _arrRH = new double[DATA_Count];
                if (DATA_Address_RH != null)
                {
                    byte[] bytesRH = new byte[DATA_Count * 2];
                    for (int j = 0; j < bytesRH.Length / 2; j++)
                    {
                        int iTemp = bytesRH[j * 2 + 1] * 256 + bytesRH[j * 2];
                        if (iTemp > 32767)
                            iTemp = iTemp - 65536;
                        _arrRH[j] = iTemp / 10d;
                    }
                }
                else
                {
                    for (int j = 0; j < DATA_Count; j++)
                        _arrRH[j] = -1000d;
                }

                // Timestamps step by Interval * 1000 from the parsed start, as in GetReport.
                List<TerminalData> lUData = new List<TerminalData>();
                long tick = DATA_BeginTime;
                for (int j = 0; j < DATA_Count; j++)
                {
                    TerminalData data = new TerminalData();
                    data.ID = j + 1;
                    data.Temperature = _arrT[j];
                    data.Humidity = _arrRH[j];
                    data.Mark = markedArray[j];
                    data.CreateTime = tick;
                    lUData.Add(data);
                    tick = tick + _DeviceConfig.Interval * 1000;
                }
                report.Generate(lUData);
                return report;
            }
            catch (Exception excep)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetReport => " + excep.Message);
                return null;
            }
        }
        #endregion
    }
}

using System.Collections.Generic;

namespace TempManage.Model
{
    /// <summary>
    /// Logger settings layered on a Device identity. The constructor starts DST, AlarmDelayTime,
    /// StartTime, RepeateStart and FullCoverage at -1. For RepeateStart and FullCoverage, -1 means
    /// the feature is not supported.
    /// </summary>
    public class DeviceConfig : Device
    {
        /// <summary>
 /// 温度单位 0.℃  1.℉
 /// </summary>
 public int TemperatureUnit { get; set; }

        /// <summary>
        /// 记录间隔s
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// 启动延时s
        /// </summary>
        public int DelayTime { get; set; }

        /// <summary>
        /// 时间时区
        /// </summary>
        public int[] Timezone { get; set; }

        /// <summary>
        /// 夏令时
        /// </summary>
        public int DST { get; set; }

        /// <summary>
        /// 是否需要按键启停
        /// </summary>
        public bool IsButtonStop { get; set; }

        /// <summary>
        /// 温度报警参数
        /// </summary>
        public List<AlarmSetting> TemperatureAlarmList { get; set; }

        /// <summary>
        /// 湿度报警参数
        /// </summary>
        public List<AlarmSetting> HumidityAlarmList { get; set; }

        /// <summary>
        /// 报警启动延时s
        /// </summary>
        public int AlarmDelayTime { get; set; }

        /// <summary>
        /// 日记语言
        /// </summary>
        public string PDFLanguage { get; set; }

        /// <summary>
        /// 设备时间
        /// </summary>
        public long DeviceDateTime { get; set; }

        /// <summary>
        /// 0:12小时，1:24小时
        /// </summary>
        public int TimeFormat { get; set; }

        /// <summary>
        /// 0:双轴  1:单轴
        /// </summary>
        public int ChartSet { get; set; }

        /// <summary>
        /// 温度标定
        /// </summary>
        public double TemperatureCalibration { get; set; }

        /// <summary>
        /// 湿度标定
        /// </summary>
        public double HumidityCalibration { get; set; }

        /// <summary>
        /// 延时停止的时间戳
        /// </summary>
        public long StartTime { get; set; }

        /// <summary>
        /// LCD显示模式
        /// bit0: 开机时按下按键切换LCD显示
        /// bit2: 开机时按按键总是开启LCD显示，（否则按一下LCD显示按钮，开启LCD显示，在指定时间后关闭LCD。)
        /// bit3: 自动切换0, 需要手动按按键切换1, 充电状态1
        /// bit4: 显示当前数据，有KEY显示Key
        /// bit5: 日记按钮
        /// bit6: 日记报警时报警
        /// </summary>
        public int LCD { get; set; }

        /// <summary>
        /// 重复启动
        /// -1:不支持重复启动，0：未启动，其他：已使用次数
        /// </summary>
        public int RepeateStart { get; set; }

        /// <summary>
        /// 无缝覆盖
        /// -1:不支持，0：不开启，开启：1
        /// </summary>
        public int FullCoverage { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Passing null leaves the identity fields at the Device defaults ("00000000",
        /// DeviceType.Unknown).
        /// </summary>
        public DeviceConfig() : this(null) { }

        public DeviceConfig(Device device)
        {
            // Only the identity fields come from the given device. Every setting below is reset to
            // its default whatever the device holds.
            if (device != null)
            {
                this.ID = device.ID;
                this.DType = device.DType;
                this.Hardware = device.Hardware;
                this.FirmwareVersion = device.FirmwareVersion;
            }
            TemperatureUnit = 0;
            // Both values are in seconds: 600 s is 10 minutes, 1800 s is 30 minutes.
            Interval = 600;
            DelayTime = 1800;
            // Two-element array, starting as {0, 0}.
            Timezone = new int[2];
            IsButtonStop = false;
            PDFLanguage = "zh-CN";
            DeviceDateTime = 0;
            TimeFormat = 0;
            ChartSet = 0;
            // 15 is binary 1111, which sets bits 0 through 3 of the LCD mode.
            LCD = 15;
            TemperatureCalibration = 0;
            HumidityCalibration = 0;
            Description = "Temperature and Humidity Recorder";
            this.TemperatureAlarmList = new List<AlarmSetting>();
            this.HumidityAlarmList = new List<AlarmSetting>();
            DST = -1;
            AlarmDelayTime = -1;
            StartTime = -1;
            RepeateStart = -1;
            FullCoverage = -1;


            // This must run after DType is copied above; with a null device DType is Unknown and
            // humidity stays. For these two types HumidityAlarmList is null, so readers must check
            // for null before indexing it.
            if (DType == DeviceType.TempU04 || DType == DeviceType.TempU08)
            {
                HumidityAlarmList = null;
                HumidityCalibration = -1000;
            }

        }



    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TempManage.Utils;

namespace TempManage.Model
{
    /// <summary>
    /// Summary of one recording. Throughout, -1000 means "no value" for readings, statistics and
    /// limits.
    /// </summary>
    public class Report : ICloneable
    {
        /// <summary>
        /// 数据库编号
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 设备号
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// 记录序号
        /// </summary>
        public string SerialID { get; set; }

        /// <summary>
        /// 设备型号
        /// </summary>
        public DeviceType DType { get; set; }

        /// <summary>
        /// 固件版本
        /// </summary>
        public int FirmwareVersion { get; set; }

        /// <summary>
        /// 记录间隔
        /// </summary>
        public long LogInterval { get; set; }

        /// <summary>
        /// 温度单位
        /// </summary>
        public int TemperatureUnit { get; set; }

        /// <summary>
        /// 启动延时
        /// </summary>
        public long StartDelay { get; set; }

        /// <summary>
        /// 固有描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 开始时间戳
        /// </summary>
        public long BeginTime { get; set; }

        /// <summary>
        /// 结束时间戳
        /// </summary>
        public long EndTime { get; set; }

        /// <summary>
        /// 数据点数
        /// </summary>
        public int DataCount { get; set; }

        /// <summary>
        /// 记录总时间
        /// </summary>
        public long TotalTime { get; set; }

        /// <summary>
        /// 启动方式
        /// </summary>
        public int StartMode { get; set; }

        /// <summary>
        /// 停止方式
        /// </summary>
        public int StopMode { get; set; }

        /// <summary>
        /// 温度最大值
        /// </summary>
        public double T_Max { get; set; }

        /// <summary>
        /// 温度最小值
        /// </summary>
        public double T_Min { get; set; }

        /// <summary>
        /// 温度平均值
        /// </summary>
        public double T_Average { get; set; }

        /// <summary>
        /// MKT值
        /// </summary>
        public double MKT { get; set; }

        /// <summary>
        /// 湿度最大值
        /// </summary>
        public double H_Max { get; set; }

        /// <summary>
        /// 湿度最小值
        /// </summary>
        public double H_Min { get; set; }

        /// <summary>
        /// 湿度平均值
        /// </summary>
        public double H_Average { get; set; }

        /// <summary>
        /// 温度下限
        /// </summary>
        public double LT { get; set; }


        /// <summary>
        /// 温度下限类型 0：立刻 1：积分
        /// </summary>
        public int LT_AlarmType { get; set; }

        /// <summary>
        /// 温度下限延时时间 0
        /// </summary>
        public long LT_DelayTime { get; set; }

        /// <summary>
        /// 温度上限
        /// </summary>
        public double HT { get; set; }

        /// <summary>
        /// 温度上限方式 0：立刻 1：积分
        /// </summary>
        public int HT_AlarmType { get; set; }

        /// <summary>
        /// 温度上限延时 0
        /// </summary>
        public long HT_DelayTime { get; set; }

        /// <summary>
        /// 湿度下限
        /// </summary>
        public double LH { get; set; }

        /// <summary>
        /// 湿度下限类型 0：立刻 1：积分
        /// </summary>
        public int LH_AlarmType { get; set; }

        /// <summary>
        /// 湿度下限延时 0
        /// </summary>
        public long LH_DelayTime { get; set; }

        /// <summary>
        /// 湿度上限
        /// </summary>
        public double HH { get; set; }

        /// <summary>
        /// 湿度上限方式  0：立刻 1：积分
        /// </summary>
        public int HH_AlarmType { get; set; }

        /// <summary>
        /// 湿度上限延时 0
        /// </summary>
        public long HH_DelayTime { get; set; }

        /// <summary>
        /// 报警延时
        /// </summary>
        public int AlarmDelayTime { get; set; }

        /// <summary>
        /// 报警状态 0:未报警 1:报警
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public long CreateTime { get; set; }

        /// <summary>
        /// 软件删除
        /// </summary>
        public int IsDelete { get; set; }

        /// <summary>
        /// 数据记录
        /// </summary>
        public List<TerminalData> Datas { get; set; }


        public Report():this(null){}

        /// <summary>
        /// With a null config every field inside the block keeps its type default, so the limit
        /// fields stay 0 rather than -1000.
        /// </summary>
        public Report(DeviceConfig deviceConfig)
        {
            if (deviceConfig != null)
            {
                DeviceID = deviceConfig.ID;

                DType = deviceConfig.DType;
                FirmwareVersion = deviceConfig.FirmwareVersion;
                TemperatureUnit = deviceConfig.TemperatureUnit;
                StartDelay = deviceConfig.DelayTime;
                LogInterval = deviceConfig.Interval;
                Description = deviceConfig.Description;

                // -1000 marks a side with no enabled limit; its type and delay then stay 0.
                LT = -1000;
                HT = -1000;
                if (deviceConfig.TemperatureAlarmList != null && deviceConfig.TemperatureAlarmList.Count > 0)
                {
                    // Only the first temperature alarm entry is used.
                    var temper = deviceConfig.TemperatureAlarmList[0];
                    if (temper.L_Enable)
                    {
                        LT = temper.L;
                        LT_AlarmType = temper.L_AlarmType;
                        LT_DelayTime = temper.L_DelayTime;
                    }
                    if (temper.H_Enable)
                    {
                        HT = temper.H;
                        HT_AlarmType = temper.H_AlarmType;
                        HT_DelayTime = temper.H_DelayTime;
                    }
                }

                LH = -1000;
                HH = -1000;
                if (deviceConfig.HumidityAlarmList != null && deviceConfig.HumidityAlarmList.Count > 0)
                {
                    var humidity = deviceConfig.HumidityAlarmList[0];
                    if (humidity.L_Enable)
                    {
                        LH = humidity.L;
                        LH_AlarmType = humidity.L_AlarmType;
                        LH_DelayTime = humidity.L_DelayTime;
                    }
                    if (humidity.H_Enable)
                    {
                        HH = humidity.H;
                        HH_AlarmType = humidity.H_AlarmType;
                        HH_DelayTime = humidity.H_DelayTime;
                    }
                }

                // For TempU08 the second temperature entry fills the humidity limit fields,
                // replacing only the sides it has enabled. DeviceConfig leaves HumidityAlarmList
                // null for this type, so these are the only LH/HH values it gets.
                if (deviceConfig.DType == DeviceType.TempU08)
                {
                    if (deviceConfig.TemperatureAlarmList != null && deviceConfig.TemperatureAlarmList.Count > 1)
                    {
                        var temper = deviceConfig.TemperatureAlarmList[1];
                        if (temper.L_Enable)
                        {
                            LH = temper.L;
                            LH_AlarmType = temper.L_AlarmType;
                            LH_DelayTime = temper.L_DelayTime;
                        }
                        if (temper.H_Enable)
                        {
                            HH = temper.H;
                            HH_AlarmType = temper.H_AlarmType;
                            HH_DelayTime = temper.H_DelayTime;
                        }
                    }
                }


                AlarmDelayTime = deviceConfig.AlarmDelayTime;
            }

            // Statistics start at -1000 and are filled by Generate.
            SerialID = "";
            BeginTime = 0;
            EndTime = 0;
            DataCount = 0;
            TotalTime = 0;
            StartMode = 0;
            StopMode = 0;
            T_Max = -1000;
            T_Min = -1000;
            T_Average = -1000;
            MKT = -1000;
            H_Max = -1000;
            H_Min = -1000;
            H_Average = -1000;
            Status = 0;
            
            // Time this object was built, not when the data was recorded.
            CreateTime = DateTimeUtil.GetTimestamp(DateTime.Now);

            IsDelete = 0;            

            Datas = null;
        }

        /// <summary>
        /// The list must be non-null and non-empty, or list[0] throws. Begin and end are taken from
        /// the first and last items, so the list is expected in time order: 1000 to 4600 gives
        /// TotalTime 3600. Datas becomes the caller's own list, and its items' Alarm is set in
        /// place.
        /// </summary>
        public void Generate(List<TerminalData> list)
        {
            BeginTime = list[0].CreateTime;
            EndTime = list[list.Count - 1].CreateTime;
            DataCount = list.Count;
            TotalTime = EndTime - BeginTime;
            // Readings of -1000 are left out; when none remain the result is -1000.
            T_Max = list.Where(a => a.Temperature != -1000).Count() > 0 ? list.Where(a => a.Temperature != -1000).OrderByDescending(a => a.Temperature).First().Temperature : -1000;
            T_Min = list.Where(a => a.Temperature != -1000).Count() > 0 ? list.Where(a => a.Temperature != -1000).OrderBy(a => a.Temperature).First().Temperature : -1000;
            // Truncated toward zero to one decimal: 23.47 gives 23.4 and -5.06 gives -5.0.
            T_Average = list.Where(a => a.Temperature != -1000).Count() > 0 ? Math.Truncate(list.Where(a => a.Temperature != -1000).Average(a => a.Temperature) * 10) / 10 : -1000;
            // An MKT already set, for example by an earlier Generate call, is kept.
            if (MKT == -1000)
                MKT = CalcMKT(list);

            // The Humidity getter already returns -1000 outside 0..100, so such readings drop out
            // here too.
            H_Max = list.Where(a => a.Humidity != -1000).Count() > 0 ? list.Where(a => a.Humidity != -1000).OrderByDescending(a => a.Humidity).First().Humidity : -1000;
            H_Min = list.Where(a => a.Humidity != -1000).Count() > 0 ? list.Where(a => a.Humidity != -1000).OrderBy(a => a.Humidity).First().Humidity : -1000;
            H_Average = list.Where(a => a.Humidity != -1000).Count() > 0 ? Math.Truncate(list.Where(a => a.Humidity != -1000).Average(a => a.Humidity) * 10) / 10 : -1000;
            Datas = list;

            //判断报警
            foreach (var item in Datas)
            {
                // Comparisons are strict, so a reading equal to a limit does not alarm. A high limit
                // of -1000 is off. Alarm and Status are only ever set to 1, never cleared back to 0.
                if (item.Temperature != -1000)
                {
                    if (HT != -1000 && item.Temperature > HT)
                    {
                        item.Alarm = 1;
                        Status = 1;
                    }
                    if (item.Temperature < LT)
                    {
                        item.Alarm = 1;
                        Status = 1;
                    }
                }
                if (item.Humidity != -1000)
                {
                    if (HH != -1000 && item.Humidity > HH)
                    {
                        item.Alarm = 1;
                        Status = 1;
                    }
                    if (item.Humidity < LH)
                    {
                        item.Alarm = 1;
                        Status = 1;
                    }
                }
            }
        }



        /// <summary>
        /// Null Datas counts as no readings and gives an empty list. Marked points are returned
        /// in their original order.
        /// </summary>
        public List<TerminalData> GetMarkList()
        {
            var list = new List<TerminalData>();
            foreach (var data in Datas ?? new List<TerminalData>())
            {
                if (data.Mark == 1)
                    list.Add(data);
            }
            return list;
        }

        /// <summary>
        /// MKT计算方法
        /// </summary>
        /// <param name="list"></param> 
        /// <returns></returns>
        public static double CalcMKT(List<TerminalData> list)
        {
            // Readings are in degrees and are worked in tenths: (Temperature * 10 + 2731) / 10 is
            // used as kelvin, with 10000 K as the constant. Example: every reading 25 gives
            // exp(-10000/298.1) as the mean, then 298.1 K, then (2981 - 2731) / 10 = 25. A
            // constant input returns itself.
            double result = -1000;
            if (list == null || list.Count == 0)
                return result;

            try
            {
                var templist = list.Where(a => a.Temperature != -1000).ToList();
                if (templist.Count == 0)
                    return result;
                double t = 0;
                double fMonitorT;
                for (int i = 0; i < templist.Count; i++)
                {
                    fMonitorT = templist[i].Temperature * 10 + 2731;
                    fMonitorT = -(10000.0 * 10 / fMonitorT);
                    fMonitorT = Math.Exp(fMonitorT);
                    t += fMonitorT;
                }

                fMonitorT = t/ templist.Count;
     
     
                fMonitorT = Math.Log(fMonitorT);
   

                fMonitorT = (-10000) / fMonitorT;
                fMonitorT *= 10;
                fMonitorT -= 2731;
                // Truncated toward zero to one decimal of a degree.
                result = Math.Truncate(fMonitorT) / 10;

            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Same formula with readings in hundredths: (Temperature + 27310) / 100 is the kelvin
        /// value, and the result is scaled back by 100. Example: all readings 2500 gives 298.1 K
        /// and (298.1 - 273.1) * 100 = 2500. A null list is caught and 0 is returned; a list with
        /// no temperature reading gives -1000.
        /// </summary>
        public static double CalcMKT_TS(List<TerminalData> list)
        {
            int QUOT_MKT5 = 10000;//MKT计算公式时的常数
            double expSum = 0;
            double count = 0;

            List<TerminalData> tempList;
            double mktTempDouble = 0;
            try
            {

                tempList = list.Where(a => a.Temperature != -1000).ToList();

                foreach (var mkttemp in tempList)
                {
                    expSum = expSum + Math.Exp(-1 * QUOT_MKT5 / (1 * ((mkttemp.Temperature + 27310) / 100)));
                    count++;
                }
                if (count == 0)
                    return -1000;
                double v = Math.Log(expSum / count);
                mktTempDouble = (QUOT_MKT5 / (-1 * v) - 273.1) * 100;
                // Math.Round defaults to rounding half to even, unlike the truncation in CalcMKT.
                mktTempDouble = Math.Round(mktTempDouble, 1);

            }
            catch { }
            return mktTempDouble;
        }


        /// <summary>
        /// Truncates toward zero: 12.39 gives 12.3 and -12.39 gives -12.3.
        /// </summary>
        public double GetTemperature(double temperature)
        {
            return Math.Truncate(temperature * 10.0) / 10.0;
        }

        /// <summary>
        /// 获取温度文字信息
        /// </summary>
        /// <returns></returns>
        public string GetStringTemperature(double temperature)
        {

            // The -1000 check must come before the range checks, or a missing value would show as
            // "LO".
            if (temperature == -1000) return "--";
            if (temperature > 160) return "HI";
            if (temperature < -60) return "LO";

            var result = GetTemperature(temperature).ToString(CultureInfo.InvariantCulture);

            // Whole numbers print with no decimal point, so 25 becomes "25.0".
            if (result.IndexOf(".") == -1)
                result = result + ".0";

            return (result + GetTemperatureUnit());
        }


        /// <summary>
        /// 获取华氏或摄氏
        /// </summary>
        /// <returns></returns>
        public string GetTemperatureUnit()
        {
            // Any value other than 1 gives Celsius.
            if (this.TemperatureUnit == 1)
                return "℉";
            else
                return "℃";
        }

        /// <summary>
        /// Shallow copy: the clone shares the Datas list and its TerminalData items with the
        /// original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }


    }
}

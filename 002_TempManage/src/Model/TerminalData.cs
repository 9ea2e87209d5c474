using System;

namespace TempManage.Model
{
    /// <summary>
    /// One reading. -1000 marks a missing temperature or humidity.
    /// </summary>
    public class TerminalData : ICloneable
    {
        /// <summary>
        /// 数据库编号
        /// </summary>
        public int ID { get; set; }

        private double _Humidity;

        /// <summary>
        /// 温度
        /// </summary>
        public double Temperature { get; set; }

        /// <summary>
        /// 湿度
        /// </summary>
        public double Humidity
        {
            get
            {
                // The raw value is kept, but anything outside 0..100 reads as -1000: a stored
                // 101.5 reads -1000, and so does the -1000 default.
                if (_Humidity < 0 || _Humidity > 100)
                    return -1000;
                else
                    return _Humidity;
            }
            set { _Humidity = value; }
        }

        /// <summary>
        /// 参考点 0:非 1:是
        /// </summary>
        public int Mark { get; set; }

        /// <summary>
        /// 报警 0:否 1:是
        /// </summary>
        public int Alarm { get; set; }

        /// <summary>
        /// 时间戳
        /// </summary>
        public long CreateTime { get; set; }

        /// <summary>
        /// 文件删除 0:否 1:是
        /// </summary>
        public int IsDelete { get; set; }

        public TerminalData()
        {
            ID = 0;
            Temperature = -1000;
            Humidity = -1000;
            Mark = 0;
            Alarm = 0;
            CreateTime = 0;
            IsDelete = 0;
        }

        /// <summary>
        /// Every field is a value type, so the clone is fully independent of the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}

/*
 * Describes a device by its ID, type, hardware string and firmware number, with placeholder
 * defaults set in the constructor.
 */
using System;

namespace TempManage.Model
{
    public class Device : ICloneable
    {
        /// <summary>
        /// 设备号
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 类型枚举
        /// </summary>
        public DeviceType DType { get; set; }

        /// <summary>
        /// 硬件号
        /// </summary>
        public string Hardware { get; set; }

        /// <summary>
        /// 固件版本号
        /// </summary>
        public int FirmwareVersion { get; set; }


        public Device()
        {
            ID = "00000000";
            DType = DeviceType.Unknown;
            Hardware = "";
            FirmwareVersion = 0;
        }

        public object Clone()
        {
            // The copy is shallow, and all four properties are strings or value types.
            return this.MemberwiseClone();
        }
    }
}

/*
 * Holds one pair of low and high alarm limits, each with its own enable flag, alarm-type code and
 * delay value, and tells whether two such pairs are equivalent. The full constructor sets all
 * eight values in one call, and IsSame compares two settings by looking only at the sides that are
 * enabled.
 */
namespace TempManage.Model
{
    public class AlarmSetting
    {
        /// <summary>
        /// 低温报警使能
        /// </summary>
        public bool L_Enable { get; set; }

        /// <summary>
        /// 温度下限
        /// </summary>
        public double L { get; set; }

        /// <summary>
        /// 低温报警方式 0:立即 1:积分
        /// </summary>
        public int L_AlarmType { get; set; }

        /// <summary>
        /// 低温延时时间
        /// </summary>
        public long L_DelayTime { get; set; }

        /// <summary>
        /// 高温报警使能
        /// </summary>
        public bool H_Enable { get; set; }

        /// <summary>
        /// 温度上限
        /// </summary>
        public double H { get; set; }

        /// <summary>
        /// 高温报警方式 0:立即 1:积分
        /// </summary>
        public int H_AlarmType { get; set; }

        /// <summary>
        /// 高温延时时间
        /// </summary>
        public long H_DelayTime { get; set; }

        public AlarmSetting()
        {
        }

        /// <summary>
        /// The parameter order differs from the property order: both enable flags and limits come
        /// first, then the low type and delay, then the high type and delay.
        /// </summary>
        public AlarmSetting(bool l_Enable,double l, bool h_Enable, double h,int l_alarmType,long l_delayTime,int h_alarmType,long h_delayTime)
        {
            L_Enable = l_Enable;
            L = l;
            L_AlarmType = l_alarmType;
            L_DelayTime = l_delayTime;

            H_Enable = h_Enable;
            H = h;
            H_AlarmType = h_alarmType;
            H_DelayTime = h_delayTime;
        }


        /// <summary>
        /// Returns false for null. Example: if both have L_Enable false but different L values, the
        /// low side still counts as the same.
        /// </summary>
        public bool IsSame(AlarmSetting alarmSetting)
        {
            if (alarmSetting == null)
                return false;

            if (alarmSetting.L_Enable != this.L_Enable)
                return false;
            // The low limit, type and delay are compared only when both settings have that side
            // enabled; the flags have already been checked for equality above.
            if (alarmSetting.L_Enable)
            {
                if (alarmSetting.L != this.L)
                    return false;
                if (alarmSetting.L_AlarmType!= this.L_AlarmType)
                    return false;
                if (alarmSetting.L_DelayTime!= this.L_DelayTime)
                    return false;
            }


            if (alarmSetting.H_Enable != this.H_Enable)
                return false;
            if (alarmSetting.H_Enable)
            {
                if (alarmSetting.H != this.H)
                    return false;
                if (alarmSetting.H_AlarmType != this.H_AlarmType)
                    return false;
                if (alarmSetting.H_DelayTime != this.H_DelayTime)
                    return false;
            }
            // Limits are doubles compared with exact inequality, so 25.0 and 25.000001 count as
            // different.
            return true;
        }
    }
}

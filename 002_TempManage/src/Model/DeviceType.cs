/*
 * Device models the report code branches on; Unknown is zero, the default value.
 */
namespace TempManage.Model
{
    public enum DeviceType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,
        TempU03 = 1,
        TempU04 = 2,
        TempU08 = 3
    }
}

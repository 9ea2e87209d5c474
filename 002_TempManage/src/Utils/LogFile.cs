using System.Windows;
using System.Diagnostics;

namespace TempManage.Utils
{
    /// <summary>
    /// Log categories, each with an explicit number so the values stay fixed if the order changes.
    /// </summary>
    public enum LogFile
    {
        /// <summary>
        /// Info of Log
        /// </summary>
        Info = 0,

        /// <summary>
        /// Warning of Log
        /// </summary>
        Warning = 1,

        /// <summary>
        /// Debug of Log
        /// </summary>
        Debug = 2,

        /// <summary>
        /// Error of Log
        /// </summary>
        Error = 3
    }
}

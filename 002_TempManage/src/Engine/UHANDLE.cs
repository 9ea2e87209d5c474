/*
 * A plain struct pairing a native IntPtr handle with one byte field.
 */
using System;

namespace TempManage.Engine
{
    public struct UHANDLE
    {
        public IntPtr hdl;
        public byte u;
    }
}

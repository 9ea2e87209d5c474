/*
 * A plain struct with two string fields, Antecedent and Dependent, and no methods.
 */
using System.Diagnostics.CodeAnalysis;
using System.Management;

namespace TempManage.Engine
{
    public struct USBControllerDevice
    {
        public string Antecedent;

        public string Dependent;
    }
}

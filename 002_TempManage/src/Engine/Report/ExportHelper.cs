/*
 * An empty export helper class whose only member is a parameterless constructor that does nothing.
 */
using TempManage.Engine;
using TempManage.Utils;
using TempManage.Model;
using TempManage.Properties;

namespace TempManage.Engine.Report
{
    public class ExportHelper
    {
        public ExportHelper() { 
        }
    }
}

/*
 * Lists the three export formats, PDF, CSV and TXT, numbered from zero.
 */
using TempManage.Utils;
using System.Windows;

namespace TempManage.Engine.Report
{
    public enum ExportType
    {
        PDF = 0,
        CSV,
        TXT
    }
}

/*
 * Holds report output options; IsShowDataList starts as true, which adds the reading table.
 */
namespace TempManage.Engine.Report
{
    public class Setting
    {
        public bool IsShowDataList {
            get;
            set;
        }

        public Setting() {
            IsShowDataList = true;
        }
    }
}

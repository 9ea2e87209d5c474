/*
 * Stores temperature and humidity reports in the SQLite database named by DatabaseName. The shared
 * Report table holds one row per report, and each report's readings go into a table of their own,
 * named from the device and serial IDs. An instance wraps one Model.Report: its constructor makes
 * sure the Report table exists, and CreateReport picks the serial ID, creates the readings table,
 * writes the report row and its readings, and records the table name in TableName, which the
 * instance GetTerminalDatas overloads depend on. The static methods read reports back by ID, the
 * newest per device or by page, and delete a report by flagging its row and dropping its readings
 * table. Most failures are caught and logged, leaving null, false or empty results.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TempManage.Model;
using TempManage.Utils;

namespace TempManage.Engine
{
    /// <summary>
    /// Each instance is tied to the report passed to its constructor, while the static methods work
    /// on any stored report and need no instance.
    /// </summary>
    public class DataService
    {
        /// <summary>
        /// Database name handed to every SQLiteHelper call and to GetConnectionString, so all
        /// tables used here live in the one database it names.
        /// </summary>
        public static readonly string DatabaseName = "TM";

        /// <summary>
        /// The report this instance writes. CreateReport reads it and may assign its SerialID, so
        /// the caller's object is changed.
        /// </summary>
        private Model.Report _Report = null;

        /// <summary>
        /// Name of the readings table for the current report. It stays null until CreateReport sets
        /// it, and both GetTerminalDatas overloads return null while it is empty, so CreateReport
        /// must run on this instance first.
        /// </summary>
        public string TableName { get; private set; }

        public DataService(Model.Report report)
        {
            _Report = report;

            SQLiteHelper.CheckDatabase(DatabaseName);

            // Looks the Report table up in sqlite_master; no row means the table has not been
            // created in this database yet. When the DataSet is not null, its first table is read
            // directly.
            DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, "SELECT name FROM sqlite_master WHERE type='table' and name ='Report' order by name");
            // A null DataSet is handled like a missing table, so the create statements run.
            if(ds == null || ds.Tables[0].Rows.Count == 0)
            {
                // Schema of the shared report table. Times and durations are INTEGER columns,
                // readings and alarm thresholds are REAL, and IsDelete marks soft-deleted rows.
                // The report queries in this class filter on IsDelete = 0, except the count in
                // CreateReport and the lookup in DelReport.
                SQLiteHelper.ExecuteNonQuery(DatabaseName,
                    "CREATE TABLE Report (" +
                    "ID INTEGER PRIMARY KEY UNIQUE," +
                    "DeviceID TEXT," +
                    "SerialID TEXT," +
                    "DeviceType INT," +
                    "FirmwareVersion INT," +
                    "TemperatureUnit INT," +
                    "StartDelay INTEGER," +
                    "LogInterval INTEGER," +
                    "Description TEXT," +
                    "BeginTime INTEGER," +
                    "EndTime INTEGER," +
                    "DataCount INT," +
                    "TotalTime INTEGER," +
                    "StartMode INT," +
                    "StopMode INT," +
                    "T_Max REAL," +
                    "T_Min REAL," +
                    "T_Average REAL," +
                    "H_Max REAL," +
                    "H_Min REAL," +
                    "H_Average REAL," +
                    "MKT REAL," +
                    "LT REAL," +
                    "LT_AlarmType INT," +
                    "LT_DelayTime INTEGER," +
                    "HT REAL," +
                    "HT_AlarmType INT," +
                    "HT_DelayTime INTEGER," +
                    "LH REAL," +
                    "LH_AlarmType INT," +
                    "LH_DelayTime INTEGER," +
                    "HH REAL," +
                    "HH_AlarmType INT," +
                    "HH_DelayTime INTEGER," +
                    "Status INT," +
                    "CreateTime INTEGER," +
                    "IsDelete INT);");

                // This CreateTime index matches the ordering by CreateTime that GetLastReport and
                // GetReports use.
                SQLiteHelper.ExecuteNonQuery(DatabaseName,
                    "CREATE INDEX idx_Report ON Report ( CreateTime ASC )");

                LogHelper.WriteLog(LogFile.Debug, GetType() + " 创建 Report 表");
            }
        }

        /// <summary>
        /// Persists _Report. It assigns a serial ID if none is set, derives TableName, creates the
        /// readings table, then inserts the report row and the readings inside one transaction. It
        /// returns silently when there is no report or no DeviceID, and TableName is then left
        /// unchanged.
        /// </summary>
        public void CreateReport()
        {
            if (_Report == null || String.IsNullOrEmpty(_Report.DeviceID))
                return;

            try
            {
                // Counts every Report row for this device, soft-deleted ones included, because the
                // count feeds the next serial number. Single quotes in the ID are doubled so that
                // the literal stays intact.
                string tsql = "SELECT count(*) FROM [Report] where DeviceID = '" + _Report.DeviceID.Replace("'", "''") + "';";
                Int32 existingCount = TypeConvert.GetInt(SQLiteHelper.ExecuteScalar(DatabaseName, tsql));

                // A new serial ID is the device's row count plus one, padded to six digits: with 4
                // existing rows the new SerialID is "000005". A SerialID that is already set on
                // the report is kept.
                if (String.IsNullOrEmpty(_Report.SerialID))
                    _Report.SerialID = (existingCount + 1).ToString().PadLeft(6, '0');

                // Builds the readings table name; DeviceID "A1" with SerialID "000005" gives
                // TerminalData_A1-000005. GetReport and DelReport rebuild the same name from the
                // stored IDs, so the format must match in all three places. The hyphen is why
                // every use passes the name through QuoteIdentifier.
                TableName = "TerminalData_" + _Report.DeviceID + "-" + _Report.SerialID;
                // The readings table is created through SQLiteHelper before the transaction below
                // opens. If the inserts fail, the table is not undone and TableName stays set.
                CreateTerminalData();

                // The inserts use their own connection so that they can all run under the
                // transaction begun on it.
                using (SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.GetConnectionString(DatabaseName)))
                {
                    conn.Open();
                    // Commands on this connection run inside this transaction. If anything throws
                    // before Commit, the catch logs it and none of the inserts is committed.
                    DbTransaction trans = conn.BeginTransaction();
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        cmd.Connection = conn;
                        // Only DeviceID, SerialID and Description are bound as parameters. The
                        // numeric fields are written into the SQL text through ToString(), the
                        // doubles in the invariant culture so that the decimal point stays '.'.
                        tsql = "INSERT INTO [Report] (DeviceID,SerialID,DeviceType,FirmwareVersion,TemperatureUnit,StartDelay,LogInterval,Description,BeginTime,EndTime,DataCount,TotalTime,StartMode,StopMode,T_Max,T_Min,T_Average,H_Max,H_Min,H_Average,MKT,LT,LT_AlarmType,LT_DelayTime,HT,HT_AlarmType,HT_DelayTime,LH,LH_AlarmType,LH_DelayTime,HH,HH_AlarmType,HH_DelayTime,Status,CreateTime,IsDelete)" +
                            "VALUES(@DeviceID, @SerialID, " + ((int)_Report.DType).ToString() + ", " + _Report.FirmwareVersion.ToString() + ", " + _Report.TemperatureUnit.ToString() +
                            ", " + _Report.StartDelay.ToString() + "," + _Report.LogInterval.ToString() + ", @Description, " + _Report.BeginTime.ToString() + ", " + _Report.EndTime.ToString() + "," + _Report.DataCount.ToString() +
                            ", " + _Report.TotalTime.ToString() + ", " + _Report.StartMode.ToString() + "," + _Report.StopMode.ToString() + "," + _Report.T_Max.ToString(CultureInfo.InvariantCulture) + "," + _Report.T_Min.ToString(CultureInfo.InvariantCulture) + 
                            ", " + _Report.T_Average.ToString(CultureInfo.InvariantCulture) + ", " + _Report.H_Max.ToString(CultureInfo.InvariantCulture) + "," + _Report.H_Min.ToString(CultureInfo.InvariantCulture) + ", " + _Report.H_Average.ToString(CultureInfo.InvariantCulture) + ", " + _Report.MKT.ToString(CultureInfo.InvariantCulture) +
                            ", " + _Report.LT.ToString(CultureInfo.InvariantCulture) + "," + _Report.LT_AlarmType.ToString() + "," + _Report.LT_DelayTime.ToString() + "," + _Report.HT.ToString(CultureInfo.InvariantCulture) + "," + _Report.HT_AlarmType.ToString() + "," + _Report.HT_DelayTime.ToString() +
                            ", " + _Report.LH.ToString(CultureInfo.InvariantCulture) + "," + _Report.LH_AlarmType.ToString() + "," + _Report.LH_DelayTime.ToString() + "," + _Report.HH.ToString(CultureInfo.InvariantCulture) + "," + _Report.HH_AlarmType.ToString() + "," + _Report.HH_DelayTime.ToString() +
                            "," + _Report.Status.ToString() + "," + _Report.CreateTime.ToString() + ",0)";

                        cmd.CommandText = tsql;
                        cmd.Parameters.AddWithValue("@DeviceID", _Report.DeviceID);
                        cmd.Parameters.AddWithValue("@SerialID", _Report.SerialID);
                        // A null Description is stored as an empty string.
                        cmd.Parameters.AddWithValue("@Description", _Report.Description ?? "");
                        cmd.ExecuteNonQuery();
                        // The same command is reused for the batches of readings, which carry no
                        // parameters, so the bound values are removed here.
                        cmd.Parameters.Clear();

                        // The logged text shows the @ placeholders, not the bound values.
                        LogHelper.WriteLog(LogFile.Debug, GetType() + " CreateReport => " + tsql);

                        // Readings are inserted in batches of countMax statements per command, and
                        // the countall + 1 passes cover the remainder. For example, 120 readings
                        // give countall = 2 and batches of 50, 50 and 20. With 100 readings the
                        // third pass has no rows, and the empty check below skips it.
                        int countMax = 50;
                        int countall = _Report.Datas.Count() / countMax;
                        for (int i = 0; i < countall + 1; i++)
                        {
                            tsql = "";
                            // j stops at countMax or at the number of readings left from this
                            // batch's start, whichever comes first.
                            for (int j = 0; j < countMax && j < (_Report.Datas.Count() - i * countMax); j++)
                            {
                                TerminalData terminalData = _Report.Datas[i * countMax + j];
                                // A reading is left out only when Temperature and Humidity both
                                // equal -1000. Mark and CreateTime go into the SQL text through
                                // ToString(), and the doubles go in with the invariant culture.
                                if (terminalData.Temperature != -1000 || terminalData.Humidity != -1000)
                                    tsql += "INSERT INTO " + QuoteIdentifier(TableName) + "(Temperature,Humidity,Mark,CreateTime,IsDelete) VALUES(" + terminalData.Temperature.ToString(CultureInfo.InvariantCulture) + "," + terminalData.Humidity.ToString(CultureInfo.InvariantCulture) + "," + terminalData.Mark.ToString() + "," + terminalData.CreateTime.ToString() + ",0);";
                            }
                            
                            // An empty tsql means every reading in this pass was skipped or the
                            // pass had none, so no command runs.
                            if (tsql != "")
                            {
                                // Strips the trailing ';' so that the text ends with the last
                                // INSERT. The earlier semicolons separate the statements that run
                                // as one command.
                                tsql = tsql.TrimEnd(';');
                                cmd.CommandText = tsql;
                                cmd.ExecuteNonQuery();

                                LogHelper.WriteLog(LogFile.Debug, GetType() + " CreateReport => " + tsql);
                            }
                        }
                    }
                    // Commits the report row and all the batches of readings together.
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged and the caller gets no signal. The readings table may
                // already exist with TableName set.
                LogHelper.WriteLog(LogFile.Error, GetType() + " CreateReport ex:" + ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// Wraps a name in double quotes for use as a SQLite identifier and doubles any quote
        /// inside it, so a"b becomes "a""b". A null name becomes an empty quoted name.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Creates the table named by TableName, with its CreateTime index, when sqlite_master does
        /// not list it yet, and does nothing when TableName is empty. If the table already exists,
        /// as with a reused SerialID, CreateReport adds its readings to that table.
        /// </summary>
        private void CreateTerminalData()
        {
            if (String.IsNullOrEmpty(TableName))
                return;

            // Here the name is compared as a string literal, so quotes are doubled, while the DDL
            // below uses the quoted identifier form.
            DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, "SELECT name FROM sqlite_master WHERE type='table' and name ='" + TableName.Replace("'", "''") + "' order by name");
            if(ds == null || ds.Tables[0].Rows.Count == 0)
            {
                SQLiteHelper.ExecuteNonQuery(DatabaseName,
                    "CREATE TABLE " + QuoteIdentifier(TableName) + " ( ID INTEGER PRIMARY KEY UNIQUE, Temperature REAL, Humidity REAL , Mark INT , CreateTime INTEGER, IsDelete INT )");

                SQLiteHelper.ExecuteNonQuery(DatabaseName,
                    "CREATE INDEX " + QuoteIdentifier("idx_" + TableName) + " ON " + QuoteIdentifier(TableName) + " ( CreateTime ASC )");

                LogHelper.WriteLog(LogFile.Debug, GetType() + " 创建 " + TableName + " 表");
            }
        }

        /// <summary>
        /// Returns the current table's readings with CreateTime strictly between beginTime and
        /// endTime, leaving out soft-deleted ones, oldest first. Paging is off, so the page
        /// arguments given to GetTable have no effect. If the first query in GetTable fails, the
        /// result is an empty list, because GetTable catches the error and returns an empty table.
        /// </summary>
        public List<TerminalData> GetTerminalDatas(Int64 beginTime,Int64 endTime)
        {
            if (String.IsNullOrEmpty(TableName))
                return null;

            int totalCount = 0;
            List<TerminalData> list = new List<TerminalData>();
            // "IsDelete = 0" is passed as the extra condition, because GetTable adds no IsDelete
            // filter of its own.
            DataTable dt = GetTable(TableName, false, 1, 0, beginTime, endTime, "IsDelete = 0", out totalCount);
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    TerminalData terminalData = new TerminalData();

                    terminalData.ID = TypeConvert.GetInt(dr["ID"]);
                    terminalData.Temperature = TypeConvert.GetDouble(dr["Temperature"]);
                    terminalData.Humidity = TypeConvert.GetDouble(dr["Humidity"]);
                    terminalData.Mark = TypeConvert.GetInt(dr["Mark"]);
                    terminalData.CreateTime = TypeConvert.GetInteger(dr["CreateTime"]);
                    terminalData.IsDelete = TypeConvert.GetInt(dr["IsDelete"]);

                    list.Add(terminalData);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns all non-deleted readings of the current table, oldest first. It returns null
        /// when TableName is not set or a query fails, and an empty list when no rows match.
        /// </summary>
        public List<TerminalData> GetTerminalDatas()
        {
            try
            {
                if (String.IsNullOrEmpty(TableName))
                    return null;

                List<TerminalData> list = new List<TerminalData>();
                string tsql = "select * from " + QuoteIdentifier(TableName) + " where IsDelete = 0 order by CreateTime asc";

                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql);
                LogHelper.WriteLog(LogFile.Debug, GetType() + " GetList => " + tsql);
                if (ds.Tables.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            TerminalData terminalData = new TerminalData();

                            terminalData.ID = TypeConvert.GetInt(dr["ID"]);
                            terminalData.Temperature = TypeConvert.GetDouble(dr["Temperature"]);
                            terminalData.Humidity = TypeConvert.GetDouble(dr["Humidity"]);
                            terminalData.Mark = TypeConvert.GetInt(dr["Mark"]);
                            terminalData.CreateTime = TypeConvert.GetInteger(dr["CreateTime"]);
                            terminalData.IsDelete = TypeConvert.GetInt(dr["IsDelete"]);

                            list.Add(terminalData);
                        }
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, GetType() + " GetList ex:" + ex.StackTrace + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns the newest non-deleted report for a device by CreateTime; limit 0,1 takes one
        /// row from offset 0. A null deviceId is searched as an empty string. Only the report row
        /// is loaded, and Datas is not set here. Returns null when nothing matches or an error
        /// occurs.
        /// </summary>
        public static Model.Report GetLastReport(string deviceId)
        {
            try
            {
                string tsql = "select * from [Report] where DeviceID = '" + (deviceId ?? "").Replace("'", "''") + "' and IsDelete = 0 order by CreateTime desc limit 0,1";

                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql);
                LogHelper.WriteLog(LogFile.Debug, " GetLastReport => " + tsql);
                if (ds.Tables.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        DataRow dr = dt.Rows[0];

                        Model.Report report = new Model.Report();

                        report.ID = TypeConvert.GetInt(dr["ID"]);
                        report.DeviceID = TypeConvert.GetString(dr["DeviceID"]);
                        report.SerialID = TypeConvert.GetString(dr["SerialID"]);
                        report.DType = (DeviceType)TypeConvert.GetInt(dr["DeviceType"]);
                        report.FirmwareVersion = TypeConvert.GetInt(dr["FirmwareVersion"]);
                        report.TemperatureUnit = TypeConvert.GetInt(dr["TemperatureUnit"]);
                        report.StartDelay = TypeConvert.GetInteger(dr["StartDelay"]);
                        report.LogInterval = TypeConvert.GetInteger(dr["LogInterval"]);
                        report.Description = TypeConvert.GetString(dr["Description"]);
                        report.BeginTime = TypeConvert.GetInteger(dr["BeginTime"]);
                        report.EndTime = TypeConvert.GetInteger(dr["EndTime"]);
                        report.DataCount = TypeConvert.GetInt(dr["DataCount"]);
                        report.TotalTime = TypeConvert.GetInteger(dr["TotalTime"]);
                        report.StartMode = TypeConvert.GetInt(dr["StartMode"]);
                        report.StopMode = TypeConvert.GetInt(dr["StopMode"]);
                        report.T_Max = TypeConvert.GetDouble(dr["T_Max"]);
                        report.T_Min = TypeConvert.GetDouble(dr["T_Min"]);
                        report.T_Average = TypeConvert.GetDouble(dr["T_Average"]);
                        report.MKT = TypeConvert.GetDouble(dr["MKT"]);
                        report.H_Max = TypeConvert.GetDouble(dr["H_Max"]);
                        report.H_Min = TypeConvert.GetDouble(dr["H_Min"]);
                        report.H_Average = TypeConvert.GetDouble(dr["H_Average"]);
                        report.LT = TypeConvert.GetDouble(dr["LT"]);
                        report.LT_AlarmType = TypeConvert.GetInt(dr["LT_AlarmType"]);
                        report.LT_DelayTime = TypeConvert.GetInteger(dr["LT_DelayTime"]);
                        report.HT = TypeConvert.GetDouble(dr["HT"]);
                        report.HT_AlarmType = TypeConvert.GetInt(dr["HT_AlarmType"]);
                        report.HT_DelayTime = TypeConvert.GetInteger(dr["HT_DelayTime"]);
                        report.LH = TypeConvert.GetDouble(dr["LH"]);
                        report.LH_AlarmType = TypeConvert.GetInt(dr["LH_AlarmType"]);
                        report.LH_DelayTime = TypeConvert.GetInteger(dr["LH_DelayTime"]);
                        report.HH = TypeConvert.GetDouble(dr["HH"]);
                        report.HH_AlarmType = TypeConvert.GetInt(dr["HH_AlarmType"]);
                        report.HH_DelayTime = TypeConvert.GetInteger(dr["HH_DelayTime"]);
                        report.Status = TypeConvert.GetInt(dr["Status"]);
                        report.CreateTime = TypeConvert.GetInteger(dr["CreateTime"]);
                        report.IsDelete = TypeConvert.GetInt(dr["IsDelete"]);

                        return report;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetLastReport ex:" + ex.StackTrace + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Loads one report together with its readings. If no non-deleted row has this id, the
        /// report keeps the values its constructor gave it, and the readings query still runs
        /// against a name built from those values. Returns null only when an exception is caught.
        /// </summary>
        public static Model.Report GetReport(int id)
        {
            try
            {
                Model.Report report = new Model.Report();

                string tableName = "Report";
                string tsql = "select * from [" + tableName + "] where id = " + id.ToString() + " and IsDelete = 0";

                LogHelper.WriteLog(LogFile.Debug, " GetReport => " + tsql);
                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql);
                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // ID is the primary key, so at most one row is read here.
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            report.ID = TypeConvert.GetInt(dr["ID"]);
                            report.DeviceID = TypeConvert.GetString(dr["DeviceID"]);
                            report.SerialID = TypeConvert.GetString(dr["SerialID"]);
                            report.DType = (DeviceType)TypeConvert.GetInt(dr["DeviceType"]);
                            report.FirmwareVersion = TypeConvert.GetInt(dr["FirmwareVersion"]);
                            report.TemperatureUnit = TypeConvert.GetInt(dr["TemperatureUnit"]);
                            report.StartDelay = TypeConvert.GetInteger(dr["StartDelay"]);
                            report.LogInterval = TypeConvert.GetInteger(dr["LogInterval"]);
                            report.Description = TypeConvert.GetString(dr["Description"]);
                            report.BeginTime = TypeConvert.GetInteger(dr["BeginTime"]);
                            report.EndTime = TypeConvert.GetInteger(dr["EndTime"]);
                            report.DataCount = TypeConvert.GetInt(dr["DataCount"]);
                            report.TotalTime = TypeConvert.GetInteger(dr["TotalTime"]);
                            report.StartMode = TypeConvert.GetInt(dr["StartMode"]);
                            report.StopMode = TypeConvert.GetInt(dr["StopMode"]);
                            report.T_Max = TypeConvert.GetDouble(dr["T_Max"]);
                            report.T_Min = TypeConvert.GetDouble(dr["T_Min"]);
                            report.T_Average = TypeConvert.GetDouble(dr["T_Average"]);
                            report.MKT = TypeConvert.GetDouble(dr["MKT"]);
                            report.H_Max = TypeConvert.GetDouble(dr["H_Max"]);
                            report.H_Min = TypeConvert.GetDouble(dr["H_Min"]);
                            report.H_Average = TypeConvert.GetDouble(dr["H_Average"]);
                            report.LT = TypeConvert.GetDouble(dr["LT"]);
                            report.LT_AlarmType = TypeConvert.GetInt(dr["LT_AlarmType"]);
                            report.LT_DelayTime = TypeConvert.GetInteger(dr["LT_DelayTime"]);
                            report.HT = TypeConvert.GetDouble(dr["HT"]);
                            report.HT_AlarmType = TypeConvert.GetInt(dr["HT_AlarmType"]);
                            report.HT_DelayTime = TypeConvert.GetInteger(dr["HT_DelayTime"]);
                            report.LH = TypeConvert.GetDouble(dr["LH"]);
                            report.LH_AlarmType = TypeConvert.GetInt(dr["LH_AlarmType"]);
                            report.LH_DelayTime = TypeConvert.GetInteger(dr["LH_DelayTime"]);
                            report.HH = TypeConvert.GetDouble(dr["HH"]);
                            report.HH_AlarmType = TypeConvert.GetInt(dr["HH_AlarmType"]);
                            report.HH_DelayTime = TypeConvert.GetInteger(dr["HH_DelayTime"]);
                            report.Status = TypeConvert.GetInt(dr["Status"]);
                            report.CreateTime = TypeConvert.GetInteger(dr["CreateTime"]);
                            report.IsDelete = TypeConvert.GetInt(dr["IsDelete"]);
                        }
                    }
                }

                // Datas is replaced with a new list, filled in CreateTime order from the table
                // named the same way as in CreateReport.
                report.Datas = new List<TerminalData>();

                tsql = "select * from " + QuoteIdentifier("TerminalData_" + report.DeviceID + "-" + report.SerialID) + " where IsDelete = 0 order by CreateTime asc";

                ds = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql);
                LogHelper.WriteLog(LogFile.Debug, " GetReport => " + tsql);
                if (ds.Tables.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            TerminalData terminalData = new TerminalData();

                            terminalData.ID = TypeConvert.GetInt(dr["ID"]);
                            terminalData.Temperature = TypeConvert.GetDouble(dr["Temperature"]);
                            terminalData.Humidity = TypeConvert.GetDouble(dr["Humidity"]);
                            terminalData.Mark = TypeConvert.GetInt(dr["Mark"]);
                            terminalData.CreateTime = TypeConvert.GetInteger(dr["CreateTime"]);
                            terminalData.IsDelete = TypeConvert.GetInt(dr["IsDelete"]);

                            report.Datas.Add(terminalData);
                        }
                    }
                }

                return report;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetReport ex:" + ex.StackTrace + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns one page of non-deleted reports whose BeginTime and EndTime lie strictly inside
        /// beginTime..endTime, ordered by CreateTime ascending. pageIndex is 1-based: page 3 with
        /// pageSize 20 skips 40 rows and returns rows 41 to 60. totalCount comes from a second
        /// count query with the same filters and no limit. tsql_where, when given, must be a
        /// complete SQL condition and is inserted after "and" as written. On error it returns null
        /// and totalCount stays 0.
        /// </summary>
        public static List<Model.Report> GetReports(Int32 pageIndex, Int32 pageSize, Int64 beginTime, Int64 endTime, string tsql_where, out int totalCount)
        {
            totalCount = 0;

            try
            {
                List<Model.Report> list = new List<Model.Report>();

                string tableName = "Report";
                int skip = (pageIndex - 1) * pageSize;
                // Both bounds are strict, so a report that begins exactly at beginTime or ends
                // exactly at endTime is left out.
                string tsql1 = "select * from [" + tableName + "] where ( BeginTime > " + beginTime.ToString() + " and EndTime < " + endTime.ToString() + " )";
                if(!String.IsNullOrEmpty(tsql_where))
                    tsql1 = tsql1 + " and " + tsql_where;
                tsql1 += " and IsDelete = 0";
                tsql1 += " order by CreateTime asc";
                tsql1 = tsql1 + " limit " + skip.ToString() + "," + pageSize.ToString();

                string tsql2 = " select count(*) from [" + tableName + "] where ( BeginTime > " + beginTime.ToString() + " and EndTime < " + endTime.ToString() + " )";
                if (!String.IsNullOrEmpty(tsql_where))
                    tsql2 = tsql2 + " and " + tsql_where;
                tsql2 += " and IsDelete = 0";

                LogHelper.WriteLog(LogFile.Debug, " GetReports => " + tsql1 + tsql2);
                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql1);
                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            Model.Report report = new Model.Report();

                            report.ID = TypeConvert.GetInt(dr["ID"]);
                            report.DeviceID = TypeConvert.GetString(dr["DeviceID"]);
                            report.SerialID = TypeConvert.GetString(dr["SerialID"]);
                            report.DType = (DeviceType)TypeConvert.GetInt(dr["DeviceType"]);
                            report.FirmwareVersion = TypeConvert.GetInt(dr["FirmwareVersion"]);
                            report.TemperatureUnit = TypeConvert.GetInt(dr["TemperatureUnit"]);
                            report.StartDelay = TypeConvert.GetInteger(dr["StartDelay"]);
                            report.LogInterval = TypeConvert.GetInteger(dr["LogInterval"]);
                            report.Description = TypeConvert.GetString(dr["Description"]);
                            report.BeginTime = TypeConvert.GetInteger(dr["BeginTime"]);
                            report.EndTime = TypeConvert.GetInteger(dr["EndTime"]);
                            report.DataCount = TypeConvert.GetInt(dr["DataCount"]);
                            report.TotalTime = TypeConvert.GetInteger(dr["TotalTime"]);
                            report.StartMode = TypeConvert.GetInt(dr["StartMode"]);
                            report.StopMode = TypeConvert.GetInt(dr["StopMode"]);
                            report.T_Max = TypeConvert.GetDouble(dr["T_Max"]);
                            report.T_Min = TypeConvert.GetDouble(dr["T_Min"]);
                            report.T_Average = TypeConvert.GetDouble(dr["T_Average"]);
                            report.MKT = TypeConvert.GetDouble(dr["MKT"]);
                            report.H_Max = TypeConvert.GetDouble(dr["H_Max"]);
                            report.H_Min = TypeConvert.GetDouble(dr["H_Min"]);
                            report.H_Average = TypeConvert.GetDouble(dr["H_Average"]);
                            report.LT = TypeConvert.GetDouble(dr["LT"]);
                            report.LT_AlarmType = TypeConvert.GetInt(dr["LT_AlarmType"]);
                            report.LT_DelayTime = TypeConvert.GetInteger(dr["LT_DelayTime"]);
                            report.HT = TypeConvert.GetDouble(dr["HT"]);
                            report.HT_AlarmType = TypeConvert.GetInt(dr["HT_AlarmType"]);
                            report.HT_DelayTime = TypeConvert.GetInteger(dr["HT_DelayTime"]);
                            report.LH = TypeConvert.GetDouble(dr["LH"]);
                            report.LH_AlarmType = TypeConvert.GetInt(dr["LH_AlarmType"]);
                            report.LH_DelayTime = TypeConvert.GetInteger(dr["LH_DelayTime"]);
                            report.HH = TypeConvert.GetDouble(dr["HH"]);
                            report.HH_AlarmType = TypeConvert.GetInt(dr["HH_AlarmType"]);
                            report.HH_DelayTime = TypeConvert.GetInteger(dr["HH_DelayTime"]);
                            report.Status = TypeConvert.GetInt(dr["Status"]);
                            report.CreateTime = TypeConvert.GetInteger(dr["CreateTime"]);
                            report.IsDelete = TypeConvert.GetInt(dr["IsDelete"]);

                            list.Add(report);
                        }
                    }
                }

                DataSet ds1 = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql2);
                if (ds1.Tables.Count > 0)
                {
                    // count(*) always returns exactly one row, so Rows[0] exists whenever the
                    // table does.
                    totalCount = TypeConvert.GetInt(ds1.Tables[0].Rows[0][0]);
                }

                return list;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetReports ex:" + ex.StackTrace + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Deletes each id in turn through DelReport and returns how many succeeded; a failed id
        /// does not stop the rest. A null array throws here, since this method catches nothing.
        /// </summary>
        public static int DelReports(int[] ids)
        {
            int deletedCount = 0;
            for (int i = 0; i < ids.Count(); i++)
            {
                if (DelReport(ids[i]))
                    deletedCount++;
            }
            return deletedCount;
        }

        /// <summary>
        /// Soft-deletes a report row and drops its readings table outright, so resetting IsDelete
        /// does not bring the readings back. The lookup does not filter on IsDelete. It goes ahead
        /// only if the row has both a DeviceID and a SerialID; otherwise, and on any exception, it
        /// returns false without logging.
        /// </summary>
        public static bool DelReport(int id)
        {
            try
            {
                string tsql = "select * from [Report] where id = " + id.ToString() + " limit 0,1";

                LogHelper.WriteLog(LogFile.Debug, " DelReport => " + tsql);
                string deviceId = "";
                string serialId = "";
                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql);
                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            deviceId = TypeConvert.GetString(dr["DeviceID"]);
                            serialId = TypeConvert.GetString(dr["SerialID"]);
                        }
                    }
                }

                if (!String.IsNullOrEmpty(deviceId) && !String.IsNullOrEmpty(serialId))
                {
                    // The update and the drop are separate calls with no shared transaction.
                    tsql = "update [Report] set isdelete = 1 where id = '" + id.ToString() + "'";
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, tsql);

                    LogHelper.WriteLog(LogFile.Debug, " DelReport => " + tsql);

                    // The table name is built as in CreateReport so that it matches the table
                    // created there.
                    tsql = "drop table " + QuoteIdentifier("TerminalData_" + deviceId + "-" + serialId);
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, tsql);

                    LogHelper.WriteLog(LogFile.Debug, " DelReport => " + tsql);

                    return true;
                }
            }
            catch (Exception)
            {
            }
            
            return false;
        }

        /// <summary>
        /// 获取表数据
        /// </summary>
        /// <param name="tabName">表名</param>
        /// <param name="allowPaging">是否翻页</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">页里条数</param>
        /// <param name="tsql_where">where语句</param>
        /// <param name="totalCount">记录总数</param>
        /// <returns></returns>
        public static DataTable GetTable(string tabName, bool allowPaging, int pageIndex, int pageSize, long beginTime, long endTime, string tsql_where, out int totalCount)
        {
            // beginTime and endTime are exclusive bounds on CreateTime. tsql_where is inserted
            // verbatim and no IsDelete filter is added, so callers pass one themselves. With
            // allowPaging true, pageIndex 2 and pageSize 10 give limit 10,10; with it false the
            // page arguments are ignored. totalCount counts all matching rows regardless of
            // paging. If the first query fails, the empty table created below, named tabName, is
            // returned; on any error totalCount stays 0.
            totalCount = 0;

            DataTable dt = new DataTable(tabName);
            try
            {
                int skip = (pageIndex - 1) * pageSize;
                string tsql1 = "select * from " + QuoteIdentifier(tabName) + " where ( CreateTime > " + beginTime.ToString() + " and CreateTime < " + endTime.ToString() + " )";
                if (!String.IsNullOrEmpty(tsql_where))
                    tsql1 = tsql1 + " and " + tsql_where;
                tsql1 += " order by CreateTime asc";
                if (allowPaging)
                    tsql1 = tsql1 + " limit " + skip.ToString() + "," + pageSize.ToString();

                string tsql2 = " select count(*) from " + QuoteIdentifier(tabName) + " where ( CreateTime > " + beginTime.ToString() + " and CreateTime < " + endTime.ToString() + " )";
                if (!String.IsNullOrEmpty(tsql_where))
                    tsql2 = tsql2 + " and " + tsql_where;

                LogHelper.WriteLog(LogFile.Debug, " GetTable => " + tsql1 + tsql2);
                DataSet ds1 = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql1);
                if (ds1.Tables.Count > 0)
                {
                    dt = ds1.Tables[0];
                }

                DataSet ds2 = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql2);
                if (ds2.Tables.Count > 0)
                {
                    totalCount = TypeConvert.GetInt(ds2.Tables[0].Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetTable ex:" + ex.StackTrace + ex.Message);
            }
            return dt;
        }
    }
}

/*
 * These tests run TempManage's logger chain end to end through LoggerFixture, which queues
 * AppServer's events by name and chains connect, device info, config read and, unless
 * OnlyReadConfig is set, report download. Each test starts the server, waits on named events and
 * then checks what the fixture captured, the database it wrote under its own working directory, or
 * the server's connection state. The logger's state is chosen with the SCSI_STUB_FIRMWARE and
 * SCSI_STUB_ABSENT environment variables, which the fixture clears on Dispose. A config written to
 * the logger is not undone by Dispose, so the test that writes one puts the first config back
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using TempManage.Model;
using TempManage.Utils;
using Xunit;

namespace Tests.TempManage
{
    /// <summary>
    /// The logger chain as MainWindow joins it (AppServer → DeviceService → DataService), on the
    /// logger stand-in stubs/scsi: a TempU03 (hardware 0104), serial TZ0321000123, recording 120
    /// samples of temperature (-50 + 37j mod 400) and humidity (400 + 13j mod 300) tenths, marks at
    /// samples 10 and 50.
    /// </summary>
    public class LoggerChainTests
    {
        /// <summary>
        /// The logger's serial is checked as Device.ID, as the config's ID and in the name of the
        /// readings table.
        /// </summary>
        private const string Serial = "TZ0321000123";

        /// <summary>A config as MainWindow.GetConfig builds it from the form.</summary>
        private static DeviceConfig FormConfig(Device device, int interval, double low, double high, int alarmDelay, string text)
        {
            // Only the interval, temperature limits, alarm delay and description vary between
            // calls; the humidity limits stay 20 and 80, and the alarm delay is passed both to
            // AlarmDelayTime and to both delay arguments of each AlarmSetting.
            return new DeviceConfig(device)
            {
                Interval = interval,
                DelayTime = 0,
                AlarmDelayTime = alarmDelay,
                TemperatureAlarmList = new List<AlarmSetting> { new AlarmSetting(true, low, true, high, 0, alarmDelay, 0, alarmDelay) },
                HumidityAlarmList = new List<AlarmSetting> { new AlarmSetting(true, 20, true, 80, 0, alarmDelay, 0, alarmDelay) },
                DST = 0,
                IsButtonStop = true,
                PDFLanguage = "en-US",
                DeviceDateTime = DateTimeUtil.GetTimestamp(DateTime.UtcNow),
                StartTime = -1,
                Description = text
            };
        }

        [Fact]
        public void PollFindsLoggerAndReadsIdentity()
        {
            // OnlyReadConfig stops the chain after the config read, so no download runs.
            using (var f = new LoggerFixture { OnlyReadConfig = true })
            {
                f.Server.Start();
                // The fixture sets Device before it queues "info", so Device is filled once this
                // wait returns.
                Assert.True(f.WaitFor("info"));
                Assert.Equal(Serial, f.Device.ID);
                Assert.Equal(DeviceType.TempU03, f.Device.DType);
                Assert.Equal("0104", f.Device.Hardware);
                // 321 is the firmware reported when SCSI_STUB_FIRMWARE is unset, which a fixture
                // made without an argument does.
                Assert.Equal(321, f.Device.FirmwareVersion);
                Assert.Equal(Serial, f.Server.DeviceID);
                Assert.Equal("TZ-TempU03", f.Server.GetDeviceType(f.Device.DType));
                // The config event follows because OnDeviceInfo asks for the config whenever the
                // type is not Unknown.
                Assert.True(f.WaitFor("config"));
            }
        }

        [Fact]
        public void ReadsConfig()
        {
            using (var f = new LoggerFixture { OnlyReadConfig = true })
            {
                f.Server.Start();
                Assert.True(f.WaitFor("config"));
                DeviceConfig c = f.Config;
                Assert.Equal(Serial, c.ID);
                Assert.Equal(60, c.Interval);
                Assert.Equal(new[] { -5d, 30d }, new[] { c.TemperatureAlarmList[0].L, c.TemperatureAlarmList[0].H });
                Assert.Equal(new[] { 20d, 80d }, new[] { c.HumidityAlarmList[0].L, c.HumidityAlarmList[0].H });
                Assert.True(c.IsButtonStop);
                Assert.Equal(15, c.LCD);
                Assert.Equal(-1, c.StartTime);
                Assert.Equal("Stand-in logger", c.Description);
                // DeviceDateTime is a millisecond timestamp, so the logger's clock must be within
                // 5 s of the current UTC time.
                Assert.InRange(c.DeviceDateTime - DateTimeUtil.GetTimestamp(DateTime.UtcNow), -5000, 5000);
            }
        }

        [Fact]
        public void WrittenConfigIsReadBackFromLogger()
        {
            using (var f = new LoggerFixture { OnlyReadConfig = true })
            {
                f.Server.Start();
                Assert.True(f.WaitFor("config"));
                try
                {
                    // "set True" means OnSetDeviceConfig reported success.
                    f.Server.SetDeviceConfig(FormConfig(f.Device, 120, -18.5, 8, 600, "Cold room 3"));
                    Assert.True(f.WaitFor("set True"));
                    // The config is read again so the asserted values are the ones the logger
                    // stores, not the object just sent.
                    f.Server.GetDeviceConfig();
                    Assert.True(f.WaitFor("config"));
                    DeviceConfig c = f.Config;
                    Assert.Equal(120, c.Interval);
                    Assert.Equal(new[] { -18.5, 8 }, new[] { c.TemperatureAlarmList[0].L, c.TemperatureAlarmList[0].H });
                    Assert.Equal(600, c.AlarmDelayTime);
                    Assert.Equal("Cold room 3", c.Description);
                }
                finally
                {
                    // the stand-in's first config again, for the other tests
                    f.Server.SetDeviceConfig(FormConfig(f.Device, 60, -5, 30, 0, "Stand-in logger"));
                    // These values are the ones ReadsConfig expects, so a failed restore breaks
                    // that test as well.
                    Assert.True(f.WaitFor("set True"));
                }
            }
        }

        [Fact]
        public void DownloadIsStoredInDatabaseOfWorkingDirectory()
        {
            // Without OnlyReadConfig the config event calls GetReport, so a single Start runs the
            // whole download.
            using (var f = new LoggerFixture())
            {
                f.Server.Start();
                Assert.True(f.WaitFor("report"));
                Assert.NotNull(f.Report);
                // The same recording again takes the stored row's SerialID and adds no row.
                f.Server.GetReport();
                Assert.True(f.WaitFor("report"));
                // The stored recording is this device's first, so its SerialID is 000001.
                Assert.Equal("000001", f.Report.SerialID);

                // .\DB\TM.db: the file App creates the folder for and backup and restore copy.
                using (var db = new SQLiteConnection("Data Source=" + Path.Combine(f.Dir, "DB", "TM.db")))
                {
                    // The file lies under the fixture's directory because the fixture set the
                    // current directory there and cleared SQLiteHelper.FilePath.
                    db.Open();
                    // The subquery counts every row of Report, so the value 1 shows that the
                    // second GetReport added no row.
                    var cmd = new SQLiteCommand("select DeviceID, SerialID, DataCount, EndTime - BeginTime, T_Min, H_Min, (select count(*) from Report) from Report", db);
                    using (var r = cmd.ExecuteReader())
                    {
                        Assert.True(r.Read());
                        Assert.Equal(Serial, r.GetString(0));
                        Assert.Equal("000001", r.GetString(1));
                        Assert.Equal(120, r.GetInt32(2));
                        // 120 samples one interval (60 s) apart span 119 intervals: 119 × 60 ×
                        // 1000 = 7,140,000 ms.
                        Assert.Equal(119 * 60 * 1000L, r.GetInt64(3));
                        // Temperature is -50 + (37j mod 400) tenths, smallest at j = 0, giving
                        // -5.0; humidity 400 + (13j mod 300) is smallest at j = 0, giving 40.0.
                        Assert.Equal(-5.0, r.GetDouble(4));
                        Assert.Equal(40.0, r.GetDouble(5));
                        Assert.Equal(1, r.GetInt32(6));
                    }
                    // Each recording has its own readings table named after the serial and
                    // SerialID; the hyphen in the name means it must be quoted.
                    cmd.CommandText = "select Temperature, Humidity, Mark from \"TerminalData_" + Serial + "-000001\" order by ID";
                    using (var r = cmd.ExecuteReader())
                    {
                        int j = 0;
                        for (; r.Read(); j++)
                        {
                            // The readings are compared to 6 decimal places; for j = 11, 37 × 11 =
                            // 407, and 407 mod 400 = 7, so the temperature is -43 tenths, -4.3.
                            Assert.Equal((-50 + j * 37 % 400) / 10d, r.GetDouble(0), 6);
                            Assert.Equal((400 + j * 13 % 300) / 10d, r.GetDouble(1), 6);
                            Assert.Equal(j == 10 || j == 50 ? 1 : 0, r.GetInt32(2));
                        }
                        // j ends at the number of rows read, so there must be exactly 120.
                        Assert.Equal(120, j);
                    }
                }
            }
        }

        [Fact]
        public void DisconnectKeepsPollFromReconnecting()
        {
            using (var f = new LoggerFixture { OnlyReadConfig = true })
            {
                f.Server.Start();
                Assert.True(f.WaitFor("config"));
                // as btnDisConnection_Click
                f.Server.RemoveDevice(false);
                // After RemoveDevice(false) the server is disposed and started again.
                f.Server.Dispose();
                f.Server.Start();
                Assert.True(f.WaitFor("disconnected"));
                Assert.False(f.Server.IsConnected);
                // WaitFor drops every event it skips, and the earlier "connected" was dropped
                // while waiting for "config", so only a new connection within 7 s would count
                // here.
                Assert.False(f.WaitFor("connected", 7));
            }
        }

        [Fact]
        public void LoggerFoundAgainAfterRemovalClosesNoOtherFile()
        {
            using (var f = new LoggerFixture { OnlyReadConfig = true })
            {
                f.Server.Start();
                Assert.True(f.WaitFor("config"));
                // as the USB removal event
                f.Server.RemoveDevice(true);
                Assert.True(f.WaitFor("disconnected"));
                string path = Path.Combine(f.Dir, "other.txt");
                // opened now, it takes the number of the logger handle just closed
                using (var other = new FileStream(path, FileMode.Create))
                {
                    // The reconnection happens while other is open; the byte written afterwards
                    // and the length of 1 show that file was not closed by it.
                    Assert.True(f.WaitFor("config"));
                    other.WriteByte(42);
                }
                Assert.Equal(1, new FileInfo(path).Length);
            }
        }

        [Fact]
        public void NoLoggerFound()
        {
            // This is set before the fixture is made; the fixture's Dispose clears it, so the
            // tests that follow find the logger again.
            Environment.SetEnvironmentVariable("SCSI_STUB_ABSENT", "1");
            using (var f = new LoggerFixture())
            {
                f.Server.Start();
                // Seven seconds pass without a connection.
                Assert.False(f.WaitFor("connected", 7));
                Assert.False(f.Server.IsConnected);
            }
        }

        [Fact]
        public void FirmwareBelowMinimumGivesNoReport()
        {
            // The firmware argument goes to SCSI_STUB_FIRMWARE, so the logger reports version 318.
            using (var f = new LoggerFixture("318"))
            {
                f.Server.Start();
                // The report event is still raised, but with a null report.
                Assert.True(f.WaitFor("report"));
                Assert.Equal(318, f.Device.FirmwareVersion);
                Assert.Null(f.Report);
                // No database file exists, so nothing was stored for the refused download.
                Assert.False(File.Exists(Path.Combine(f.Dir, "DB", "TM.db")));
            }
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.IO;
using TempManage.Engine;
using TempManage.Model;
using TempManage.Utils;

namespace Tests.TempManage
{
    /// <summary>
    /// Test helper: one start of TempManage's device chain in a fresh temporary working directory
    /// (DB\ and Logs\ land under it), with AppServer's events joined as MainWindow joins them:
    /// connected → device info → config → report. The logger is the stand-in stubs/scsi; its
    /// state is picked with SCSI_STUB_FIRMWARE / SCSI_STUB_ABSENT. Typical use:
    /// <c>using (var f = new LoggerFixture()) { f.Server.Start(); f.WaitFor("report"); … f.Report … }</c>
    /// </summary>
    public sealed class LoggerFixture : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "tm-" + Guid.NewGuid().ToString("N"));
        public readonly AppServer Server = new AppServer();
        public Device Device;
        public DeviceConfig Config;
        public Report Report;
        /// <summary>As MainWindow.IsOnlyReadConfig: the config read does not go on to the download.</summary>
        public bool OnlyReadConfig;
        private readonly string home = Directory.GetCurrentDirectory();
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();

        public LoggerFixture(string firmware = null)
        {
            Environment.SetEnvironmentVariable("SCSI_STUB_FIRMWARE", firmware);
            Directory.CreateDirectory(Dir);
            Directory.SetCurrentDirectory(Dir);
            // Unset, so they resolve under Dir as at a fresh start there.
            SQLiteHelper.FilePath = "";
            LogHelper.LogPath = "";
            Server.OnConnected += () => { events.Add("connected"); Server.GetDeviceInfo(); };
            Server.OnDisconnected += () => events.Add("disconnected");
            Server.OnDeviceInfo += d =>
            {
                Device = d;
                events.Add("info");
                if (d != null && d.DType != DeviceType.Unknown) Server.GetDeviceConfig();
            };
            Server.OnGetDeviceConfig += c =>
            {
                Config = c;
                events.Add("config");
                if (c != null && !OnlyReadConfig) Server.GetReport();
            };
            Server.OnSetDeviceConfig += ok => events.Add("set " + ok);
            Server.OnGetReport += r => { Report = r; events.Add("report"); };
        }

        /// <summary>Waits for the named event ("connected", "disconnected", "info", "config",
        /// "set True"/"set False", "report"), skipping others; false on timeout.</summary>
        public bool WaitFor(string name, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            string e;
            while (events.TryTake(out e, (int)Math.Max(0, (end - DateTime.Now).TotalMilliseconds)))
                if (e == name) return true;
            return false;
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.SetCurrentDirectory(home);
            Environment.SetEnvironmentVariable("SCSI_STUB_FIRMWARE", null);
            Environment.SetEnvironmentVariable("SCSI_STUB_ABSENT", null);
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}

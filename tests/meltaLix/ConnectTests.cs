/*
 * Tests drive the meltaLixRFGW form over a socat pseudo-terminal pair, and reach its private
 * fields and methods by reflection. WithGateway makes the pair in a fresh temp directory and, when
 * asked, starts the gateway program on the far end. It then runs the test body and kills both
 * processes afterwards. Pump runs the WinForms message loop on the test thread so timers and
 * serial events fire while a condition is awaited. Assertions read the COM log list box, where
 * lines the form sent start with ">" and lines it received start with "<"; some tests call tick
 * handlers directly instead of waiting for them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using meltaLixCustom01;
using Xunit;

namespace Tests.MeltaLix
{
    // The ports are socat pty pairs; the tool's end opens under Mono only with
    // stubs/ptyioctl/ptyioctl.so preloaded (tests/run.sh sets LD_PRELOAD).
    public class ConnectTests
    {
        /// <summary>
        /// CodeBase is a URI, so LocalPath turns it into a file path; four levels up from the
        /// assembly's folder is the root that the gateway executable path is built from.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(
            Path.GetDirectoryName(new Uri(typeof(ConnectTests).Assembly.CodeBase).LocalPath), "../../../.."));
        const BindingFlags NonPublicInstance = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// GetField returns null for an unknown name, so a misspelled field fails here with a
        /// NullReferenceException rather than a clear message.
        /// </summary>
        static T Get<T>(meltaLixRFGW form, string name) => (T)typeof(meltaLixRFGW).GetField(name, NonPublicInstance).GetValue(form);

        /// <summary>
        /// Exceptions thrown inside the invoked method arrive wrapped in a
        /// TargetInvocationException.
        /// </summary>
        static void Call(meltaLixRFGW form, string name, params object[] args) =>
            typeof(meltaLixRFGW).GetMethod(name, NonPublicInstance).Invoke(form, args);

        /// <summary>
        /// Snapshot of the log at call time; later entries need a fresh call.
        /// </summary>
        static string[] ComLog(meltaLixRFGW form) => Get<ListBox>(form, "COMLOG_listBox").Items.Cast<string>().ToArray();

        /// <summary>
        /// Returns false on timeout rather than throwing, so callers wrap it in Assert.True; done
        /// is checked once more after the loop, so a condition met during the last sleep still
        /// counts.
        /// </summary>
        static bool Pump(Func<bool> done, int ms)
        {
            var sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < ms) { Application.DoEvents(); Thread.Sleep(10); }
            return done();
        }

        // A pty pair: the tool's end at dir/ttyUSB0, the gateway's end at dir/gw; with the stand-in
        // on the gateway's end when asked.
        static void WithGateway(bool standIn, Action<string, string> test)
        {
            // The "N" format gives 32 hex digits without hyphens, so each run gets its own link
            // names.
            string dir = Path.Combine(Path.GetTempPath(), "gw" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string port = dir + "/ttyUSB0", end = dir + "/gw";
            // Each pty address creates a pseudo-terminal with echo off and a symlink at the given
            // path; bytes written to one end come out of the other.
            var socat = Process.Start("socat", "pty,raw,echo=0,link=" + port + " pty,raw,echo=0,link=" + end);
            Process gw = null;
            try
            {
                // The links exist only after socat has made both terminals, so the test waits up
                // to 5 s for them.
                Assert.True(Pump(() => File.Exists(port) && File.Exists(end), 5000));
                if (standIn)
                {
                    gw = Process.Start(new ProcessStartInfo("mono", Root + "/stubs/gateway/bin/Release/net48/gateway.exe " + end)
                    { UseShellExecute = false, RedirectStandardOutput = true });
                    // Blocks until the gateway prints its first line, so the test does not begin
                    // talking before the far end is listening; the line itself is ignored.
                    gw.StandardOutput.ReadLine();
                }
                test(port, end);
            }
            finally
            {
                // Runs even when an assertion fails, so no process outlives the test.
                if (gw != null && !gw.HasExited) gw.Kill();
                if (!socat.HasExited) socat.Kill();
            }
        }

        [Fact]
        public void ConnectWalksToReadyAndExchangesCommands()
        {
            WithGateway(true, (port, end) =>
            {
                using (var form = StartTests.Start(port))
                {
                    // The whole connect sequence may take up to 20 s of pumped time.
                    Assert.True(Pump(() => Get<Label>(form, "Ready_label").Text == "Ready", 20000));
                    Assert.Equal(port, Get<System.IO.Ports.SerialPort>(form, "serialPort1").PortName);
                    Assert.Equal("1.00", Get<Label>(form, "Version_value_label").Text);
                    Assert.Equal("356938035643809", Get<Label>(form, "IMEI_value_label").Text);
                    // Expected start of the exchange: the ">#D5001" query, its "<500,000000"
                    // reply, the ">#DI000000" query, its reply carrying version 1.00 and the IMEI,
                    // then ">#DE".
                    Assert.Equal(new[] { ">#D5001", "<500,000000", ">#DI000000", "<100,1.00,356938035643809", ">#DE" },
                        ComLog(form).Take(5));
                    Assert.Equal("<600,OK", ComLog(form).Last());

                    // The detail button switches to the detailed layout, where button3 sends "#DU".
                    Get<Button>(form, "simple_or_enhanced＿button").PerformClick();
                    Assert.False(form.inSimpleMode);
                    Assert.Equal(form.EnhancedModeWidth, form.Width);
                    Get<Button>(form, "button3").PerformClick();
                    // After the click the test waits for a "<300," reply; the entry just before it
                    // must then be the command that was sent.
                    Assert.True(Pump(() => ComLog(form).Last().StartsWith("<300,"), 5000));
                    Assert.Equal(">#DU", ComLog(form).Reverse().Skip(1).First());
                    Get<Button>(form, "simple_or_enhanced＿button").PerformClick();
                    Assert.True(form.inSimpleMode);
                    Assert.Equal(form.SimpleModeWidth, form.Width);
                    form.Close();
                }
            });
        }

        [Fact]
        public void MissingReplyIsResentThenToldOnce()
        {
            // No gateway is started, so nothing ever answers and every reply timeout fires.
            WithGateway(false, (port, end) =>
            {
                using (var form = StartTests.Start(port))
                {
                    int told = 0;
                    // Every 100 ms this closes the first open window other than the test form and
                    // counts it, so a message shown to the user does not block the test.
                    var closer = new System.Windows.Forms.Timer { Interval = 100 };
                    closer.Tick += (s, e) =>
                    {
                        foreach (Form f in Application.OpenForms)
                            if (f != form) { told++; f.Close(); break; }
                    };
                    closer.Start();
                    // Each reply timeout resends; the fifth finds the count over and tells the user.
                    for (int i = 0; i < 5; i++) Call(form, "timer2_Tick", null, EventArgs.Empty);
                    // A plain 1.5 s wait that keeps pumping messages so the closer timer can run;
                    // the false result is ignored.
                    Pump(() => false, 1500);
                    closer.Stop();
                    Assert.Equal(1, told);
                    Assert.Equal(5, ComLog(form).Count(l => l == ">#D5001"));
                    Assert.False(Get<System.Windows.Forms.Timer>(form, "timer2").Enabled);
                    Assert.True(form.chkSIOOK_NG);
                    Assert.False(Get<System.Windows.Forms.Timer>(form, "timer4").Enabled);
                    form.Close();
                }
            });
        }

        [Fact]
        public void QueuedSendsKeepTheirOrder()
        {
            WithGateway(false, (port, end) =>
            {
                using (var form = StartTests.Start(port))
                {
                    // While inSending is set, send queues "#DA" and "#DB"; "#DC" is sent after the
                    // flag is cleared, yet the log must still show A, B, C in order.
                    form.inSending = true;
                    Call(form, "send", "#DA");
                    Call(form, "send", "#DB");
                    form.inSending = false;
                    Call(form, "send", "#DC");
                    // Four timer6 ticks drain the queue, after which timer6 must be off.
                    for (int i = 0; i < 4; i++) Call(form, "timer6_Tick", null, EventArgs.Empty);
                    Assert.Equal(new[] { ">#D5001", ">#DA", ">#DB", ">#DC" }, ComLog(form));
                    Assert.False(Get<System.Windows.Forms.Timer>(form, "timer6").Enabled);
                    form.Close();
                }
            });
        }

        [Fact]
        public void LinesAreAssembledAcrossChunks()
        {
            // A port that does not exist; received text is fed straight into regRecvRingBuf
            // without any serial I/O.
            using (var form = StartTests.Start("/dev/ttyUSB97"))
            {
                // A line split over two chunks, then several lines in one chunk with a tail.
                Call(form, "regRecvRingBuf", "50");
                // "50" plus "0,000000" joins into "500,000000"; the trailing "60" is held until
                // "0,OK\n" completes it as "600,OK".
                Call(form, "regRecvRingBuf", "0,000000\n100,2.1,IMEI7\n60");
                Call(form, "timer5_Tick", null, EventArgs.Empty);
                Assert.True(form.passwdchked);
                Assert.True(form.IMEIchked);
                Assert.Equal("2.1", Get<Label>(form, "Version_value_label").Text);
                Assert.Equal("IMEI7", Get<Label>(form, "IMEI_value_label").Text);
                Call(form, "regRecvRingBuf", "0,OK\n");
                Call(form, "timer5_Tick", null, EventArgs.Empty);
                // cmdkindstr holds the first comma field of the last line handled.
                Assert.Equal("600", form.cmdkindstr);
                Assert.Equal(new[] { "<500,000000", "<100,2.1,IMEI7", "<600,OK" }, ComLog(form));
                form.Close();
            }
        }

        [Fact]
        public void NearlyFullLineBufferCarriesTheRestOver()
        {
            using (var form = StartTests.Start("/dev/ttyUSB97"))
            {
                // Shrinking the line buffer to 8 slots makes the overflow easy to reach.
                form.recvLINERingBuf = new string[8];
                form.recvLINERingBufWIxMax = 8;
                // Seven slots fill the buffer (empty tails count); the third chunk must wait whole.
                Call(form, "regRecvRingBuf", "201,A\n202,B\n203,C\n");
                Call(form, "regRecvRingBuf", "204,D\n205,E\n");
                Call(form, "regRecvRingBuf", "206,F\n207,G\n60");
                Call(form, "putInOrderRecvRingBuf");
                Assert.Equal("206,F\n207,G\n60", form.lastRestStrWoNL);
                // Once the buffered lines are read out, the next tick handles the held chunk
                // joined with "0,OK\n", so "60" becomes "600,OK".
                Call(form, "ReadRecvLines");
                Call(form, "regRecvRingBuf", "0,OK\n");
                Call(form, "timer5_Tick", null, EventArgs.Empty);
                Assert.Equal(new[] { "<201,A", "<202,B", "<203,C", "<204,D", "<205,E", "<206,F", "<207,G", "<600,OK" }, ComLog(form));
                form.Close();
            }
        }
    }
}

/*
 * Holds the state that the form's timers and handlers share: the status codes traded with the
 * menu, the window sizes of the simple and enhanced layouts, the send, receive and line ring
 * buffers, the counters and flags of the port check and resends, and the queue of title-bar
 * messages. A ring buffer is empty while its read index equals its write index, and its read index
 * wraps at the matching Max field. Every logging method goes through one locked file append, so
 * any thread may log.
 */
using System;
using System.IO;
using System.Text;

namespace meltaLixCustom01
{
    public partial class meltaLixRFGW
    {
        // States shared with the menu (meltalixMenu.RFGWstat, MenuStat, showstatg1..3), in order:
        // 0 = not started, then back to caller, back to menu, preparing, working.
        public const int StatRet2Caller = 1;
        public const int StatRet2Menu = 2;
        public const int StatPreparing = 3;
        public const int StatWorking = 4;

        public int SimpleModeWidth = 410;
        public int SimpleModeHeight = 340;
        public int EnhancedModeWidth = 1110;
        public int EnhancedModeHeight = 540;
        public bool RingBufTestON = false;
        public bool MyDebugON = false;

        public string[] sendRingBuf;
        public int sendRingBufRIx = 0;
        public int sendRingBufWIx = 0;
        public int sendRingBufWIxMax = 32;
        public string[] recvRingBuf;
        public bool[] recvRingBufwNL;
        public bool[] recvRingBufEndswNL;
        public int recvRingBufRIx = 0;
        public int recvRingBufWIx = 0;
        public int recvRingBufWIxMax = 256;
        /// <summary>
        /// ReadRecvLines reads from RIx up to WIx and wraps RIx at recvLINERingBufWIxMax, so index
        /// 1023 moves on to 0.
        /// </summary>
        public string[] recvLINERingBuf;
        public int recvLINERingBufRIx = 0;
        public int recvLINERingBufWIx = 0;
        public int recvLINERingBufWIxMax = 1024;
        public string lastRestStrWoNL = "";
        public bool lastRestStr_EndswNL = false;
        public string lastRecvedStr = "";
        public bool lastlnRecvedStrEndsWnl = true;
        public bool InReceiving = false;
        public string sendFromBufstr = "";
        public string sentstr = "";
        public bool wifisending = false;
        public bool RsltWaitF = false;
        public bool GettingAllConf = false;
        public bool DataReceivedAfterSIOopen = false;
        public int IsPortOKctrl = 0;
        public int IsPortOKcnt = 0;
        public int T1counter = 0;
        public int T1counterMAX = 1000;
        public int T7counter = 0;
        public int T7counterMAX = 1000;
        public int ResLimit1st = -1;
        public int ResLimitlast = -1;
        public int ResLimit1stSetCnt = -1;
        public int ResLimitlastSetCnt = -1;
        public bool ResL1stOK = false;
        public bool ResLlastOK = false;
        /// <summary>
        /// timer2_Tick marks a port still being checked as NG once ReSendCnt exceeds ReSendLimit,
        /// from 4 with the limit of 3; ReadRecvLines sets it back to 0 for each reply line.
        /// </summary>
        public int ReSendCnt = 0;
        public int ReSendLimit = 3;
        public string[] ExpectedRecvStr;
        public int chkix = 0;
        public int chkixmax = 0;
        public string[] chkSIOOKstrs = { "" };
        public string[] candidatePorts;
        public bool thisShowStat = false;
        public bool ToOpenQsw = false;
        public bool InTimer1 = false;
        /// <summary>
        /// DispTTLBnx grows both arrays by one and writes at timer3arraywix; timer3_Tick
        /// pre-increments timer3arrayrix, shows that message for its interval, and shows ttldisp
        /// again once the read index reaches the write index.
        /// </summary>
        public int timer3arrayrix = 0;
        public int timer3arraywix = 0;
        public string[] timer3dispmsgs;
        public int[] timer3intervals;
        public string ttldisp = "meltaLix RF Gateway";
        public int dbgwk = 0;

        // Debug log: one line a call, appended to meltaLixRFGW.log in the working directory. It
        // touches no control (it runs before InitializeComponent) and may be called from any thread.
        private static readonly object logLock = new object();
        private const string logFile = "meltaLixRFGW.log";

        private static void LogLine(string kind, string msg)
        {
            // The lock keeps appends from the UI thread and the serial pool thread from
            // interleaving; an IOException, such as a file held open elsewhere, drops the line
            // instead of reaching the caller.
            lock (logLock)
            {
                try
                {
                    // A line is the local time to the millisecond, then the kind prefix ("ERROR ",
                    // "TRACE ", "InOut " or empty), then the message.
                    File.AppendAllText(logFile, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff ") + kind + msg + "\r\n", Encoding.UTF8);
                }
                catch (IOException) { }
            }
        }

        public void LogWrite(string msg) { LogLine("", msg); }

        public void ELogWrite(string msg) { LogLine("ERROR ", msg); }

        public void LogTrace(string msg) { LogLine("TRACE ", msg); }

        public void WatchInOut(string msg) { LogLine("InOut ", msg); }
    }
}

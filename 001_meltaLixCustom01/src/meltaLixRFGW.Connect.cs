using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace meltaLixCustom01 {
    public partial class meltaLixRFGW : Form {

        private void connect_button_Click(object sender, EventArgs e) {
            LogWrite("RF connect_button_Click " + COM_comboBox.Text);
            // The port already accepted stays; another choice, or a port whose check did not
            // pass, is closed and checked anew.
            if (serialPort1.IsOpen) {
                if (portOKsw && serialPort1.PortName == COM_comboBox.Text) return;
                serialPort1.Close();
                portOKsw = false;
                IsPortOKctrl = 0;
            }
            ToOpenQ();
        }

        private void ToOpenQ() {
            ToOpenQsw = true;
            SIOopen();
            ToOpenQsw = false;
        }

        // Guide 1 (no gateway port) belongs to the menu: its state asks the menu to show it.
        private void showGuide1Message1() {
            LogWrite("RF showGuide1Message1");
            meltalixMenu.showstatg1 = StatWorking;
        }

        private void CloseIsHide() {
            LogWrite("RF CloseIsHide");
            thisShowStat = false;
            Hide();
        }

        private void Message(string msg) {
            LogWrite("RF Message " + msg);
            MessageBox.Show(msg, ttldisp);
        }

        private void DispTTLBnx(string dispstr, int dispinterval) {
            Array.Resize(ref timer3intervals, timer3arraywix + 1);
            Array.Resize(ref timer3dispmsgs, timer3arraywix + 1);
            timer3intervals[timer3arraywix] = dispinterval;
            timer3dispmsgs[timer3arraywix++] = ttldisp + "     " + dispstr;
        }

        // COM log: sent (">") and received ("<") lines.
        private void LogTemp(string msg) {
            LogWrite("COM " + msg);
            if (pause_COMLOG_sw) return;
            COMLOG_listBox.Items.Add(msg);
            COMLOG_listBox.TopIndex = COMLOG_listBox.Items.Count - 1;
        }

        // Identity query "#DI" + password; the reply "100,version,IMEI" sets IMEIchked.
        private void set_read_the_IMEI(string passwd) {
            WatchInOut("set_read_the_IMEI");
            send("#DI" + passwd);
            IMEIchked = false;
            chkIMEI = true;
            RsltWaitF = true;
        }

        private void get_config_all() {
            cmdkindstr = "";
            send("#DE");
        }

        private void SetResLimit(int firstCnt, int lastCnt) {
            // -1 switches a limit off.
            ResLimit1stSetCnt = firstCnt;
            ResLimitlastSetCnt = lastCnt;
            ResLimit1st = firstCnt < 0 ? -1 : CalcResLimit(firstCnt);
            ResLimitlast = lastCnt < 0 ? -1 : CalcResLimit(lastCnt);
            ResL1stOK = false;
            ResLlastOK = false;
            chkix = 0;
        }

        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e) {
            // Raised on a pool thread (not by Mono on Linux: timer1 calls it); the chunk is stored
            // on the UI thread.
            string data = serialPort1.ReadExisting();
            Action recv = () => {
                DataReceivedAfterSIOopen = true;
                lastlnRecvedStrEndsWnl = data.EndsWith("\n");
                regRecvRingBuf(data);
            };
            if (InvokeRequired) BeginInvoke(recv); else recv();
        }

        /// <summary>
        /// Reads the assembled reply lines "kind,value,...", kind being three digits: 500 password,
        /// 100 version and IMEI, 2nn a setting, 300 the "#DU" reply, 600 end of the settings, 900
        /// refused.
        /// </summary>
        private void ReadRecvLines() {
            while (recvLINERingBufRIx != recvLINERingBufWIx) {
                string line = recvLINERingBuf[recvLINERingBufRIx++];
                recvLINERingBufRIx %= recvLINERingBufWIxMax;
                if (line == "") continue;
                LogTemp("<" + line);
                string[] f = line.Split(',');
                timer2.Enabled = false;
                RsltWaitF = false;
                ReSendCnt = 0;
                if (f[0].Length != 3 || !int.TryParse(f[0], out _) || f[0] == "900") {
                    chkSIOOK_NG = true;
                    Cmd_NG_label.Text = "NG";
                    Cmd_NG_label.BackColor = Color.Red;
                    continue;
                }
                cmdkindstr = f[0];
                Cmd_OK_label.Text = "OK";
                Cmd_OK_label.BackColor = Color.Lime;
                if (cmdkindstr == "500") passwdchked = true;
                else if (cmdkindstr == "100" && f.Length > 2) {
                    Version_value_label.Text = f[1];
                    IMEI_value_label.Text = f[2];
                    IMEIchked = true;
                }
                else if (cmdkindstr == "600") {
                    GettingAllConf = false;
                    get_all_settings_button.Text = "全設定取得";
                    get_all_settings_button.BackColor = SystemColors.Control;
                }
            }
        }

        private void timer1_Tick(object sender, EventArgs e) {
            timer1.Enabled = false;
            InTimer1 = true;
            T1counter = (T1counter + 1) % T1counterMAX;
            // Mono never raises DataReceived on Linux: waiting bytes are fetched here. A port gone
            // (device unplugged) is closed.
            try {
                if (serialPort1.IsOpen && serialPort1.BytesToRead > 0) serialPort1_DataReceived(serialPort1, null);
            }
            catch (System.IO.IOException ex) {
                ELogWrite("RF timer1 " + ex.Message);
                serialPort1.Close();
            }
            InTimer1 = false;
            timer1.Enabled = true;
        }

        private void timer2_Tick(object sender, EventArgs e) {
            timer2.Enabled = false;
            LogWrite("RF timer2_Tick IsOpen=" + serialPort1.IsOpen.ToString() + " sentstr=" + sentstr);
            if (!serialPort1.IsOpen) {
                // A failed open (armed at 5 ms) is tried again 10 s later.
                if (timer2.Interval == 5) {
                    timer2.Interval = 10000;
                    timer2.Enabled = true;
                }
                else ToOpenQ();
                return;
            }
            // No reply in time: resend (this stands for the check's own repeat, IsPortOKcnt); when
            // the count is over, a port still being checked is NG.
            IsPortOKcnt = 0;
            if (ReSendCnt > ReSendLimit && !portOKsw) chkSIOOK_NG = true;
            ResendProc();
        }

        private void timer3_Tick(object sender, EventArgs e) {
            if (++timer3arrayrix < timer3arraywix) {
                Text = timer3dispmsgs[timer3arrayrix];
                timer3.Interval = timer3intervals[timer3arrayrix];
            }
            else {
                Text = ttldisp;
                timer3.Enabled = false;
            }
        }

        private void timer4_Tick(object sender, EventArgs e) {
            // IsPortOKsub arms timer4 again until the port is OK; a port found NG stops the check.
            timer4.Enabled = false;
            if (!chkSIOOK_NG) IsPortOKsub();
        }

        private void timer5_Tick(object sender, EventArgs e) {
            timer5.Enabled = false;
            putInOrderRecvRingBuf();
            ReadRecvLines();
        }

        private void timer6_Tick(object sender, EventArgs e) {
            if (sendRingBufRIx == sendRingBufWIx) timer6.Enabled = false;
            else sendFromBuf();
        }

        private void simple_or_enhanced＿button_Click(object sender, EventArgs e) {
            if (inSimpleMode) go_enhanced(); else go_simple();
        }
    }
}

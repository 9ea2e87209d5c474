/*
 * Runs the form's serial link: SIOopen opens the chosen COM port and, unless portOKsw is already
 * set, starts a stepped check in which each IsPortOKsub call advances IsPortOKctrl until PortIsOK
 * sets portOKsw. Outgoing strings go through send, which uses the inSending and InReceiving flags
 * and a ring buffer (regSendMsg, sendFromBuf) so that writes by sendSub never overlap. Incoming
 * chunks queued by regRecvRingBuf are joined into lines by putInOrderRecvRingBuf. Each line is
 * tested by CheckRecvedStr against expected strings and deadlines on the wrapping T1counter, and
 * ResendProc repeats sentstr on timeout. All of this shares fields of the partial form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Management;
using System.Threading; //thread
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.IO.Ports; // for SerialPort

namespace meltaLixCustom01 {
    public partial class meltaLixRFGW : System.Windows.Forms.Form {

        /// <summary>
        /// Opens the port named in COM_comboBox. The link settings are fixed before the name is
        /// assigned and the port is opened. Once the port is open, the Wi-Fi/LAN buttons are
        /// enabled. If portOKsw is already true, the connection is shown as good at once; otherwise
        /// the stepped port check is started through IsPortOK.
        /// </summary>
        private void SIOopen() {
            LogTrace("RF SIOopen:" + COM_comboBox.Text);

            // A blank or whitespace-only name is only logged: no open is tried, and the closing
            // WatchInOut call is skipped because it sits in the else branch.
            if (COM_comboBox.Text.Trim() == "") {
                LogWrite("Lora SIOopen portName is null");
            }
            else {
                //BaudRateは9600に固定
                    serialPort1.BaudRate = 9600;
                    serialPort1.Parity = System.IO.Ports.Parity.None;
                    serialPort1.DataBits = 8;
                    serialPort1.StopBits = System.IO.Ports.StopBits.One;
                    // ReadTimeout governs read calls only; the Write in sendSub is not bound by
                    // it.
                    serialPort1.ReadTimeout = 1000;
                    serialPort1.Encoding = System.Text.Encoding.UTF8; //これがないと.Net3.5以下はデフォルトがUSascii UTF8にして日本語OKとする
                    // NewLine is used by ReadLine and WriteLine; sendSub uses Write, which sends
                    // the string exactly as given, with nothing appended.
                    serialPort1.NewLine = "\r"; //"\r"で改行として扱う

                    try
                    {
                        // Both the name assignment and Open are inside the try because either can
                        // throw. On failure IsOpen stays false, so the block below is skipped and
                        // only timer2 is left armed.
                        serialPort1.PortName = COM_comboBox.Text;
                        serialPort1.Open();
                    }
                    catch (Exception ex)
                    {
                        LogWrite("SIOopen ERROR " + ex.Message);
                        // The failure path rearms timer2 with a 5 ms interval before the IsOpen
                        // test below.
                        timer2.Interval = 5;
                        timer2.Enabled = true;
                        LogWrite("timer2.Enabled = true 5ms!");
                    }

                    if (serialPort1.IsOpen == true) {
                        // send spins while this flag is false, so it is set here to keep the first
                        // send after opening from waiting on a line that never started.
                        lastlnRecvedStrEndsWnl = true;
                        getWiFiParam_button.Enabled = true;
                        setWiFiParam_button.Enabled = true;
                        get_wifi_or_lan_button.Enabled = true;
                        set_wifi_or_lan_button.Enabled = true;
                        // portOKsw is set only by PortIsOK, so a port that already passed the
                        // check is accepted on reopen without repeating it.
                        if (portOKsw == true) {
                            LogWrite("RF SIOopen portOKsw == true");
                            connect_button.BackgroundImage = meltaLixCustom01.Properties.Resources.QbuttonOn;
                            DispTTLB0("COM OK", 2000);
                            onoffs();
                            simple_button_onoffs();
                        }
                        else {//check this Port is OK or NG
                            LogWrite("RF start checking whether SIO OK? (portOKsw == false)");
                            Ready_label.Text = "Not Ready";
                            // These flags are reset before IsPortOK so that step 2 and step 4 of
                            // IsPortOKsub don't hold on a stale NG result, and timer2 is running
                            // while the check is in progress.
                            chkSIOOK_NG = false;
                            timer2.Enabled = true;
                            DataReceivedAfterSIOopen = false;
                            LogWrite("RF SIOopen timer2.Enabled = true");
                            DispTTLBblink("候補COMポート確認中");
                            // IsPortOK performs just the first step (the password inquiry); the
                            // remaining steps need further IsPortOK or IsPortOKsub calls.
                            IsPortOK();
                            LogWrite("RF IsPortOK() called from SIOopen()");
                    }
                }
                WatchInOut("SIOopen終了");
            }
        }
        /// <summary>
        /// Ends a successful check. The early return for portOKsw makes repeat calls harmless.
        /// Otherwise it stops timer2, shows Ready and the lit button image, and refreshes button
        /// states through onoffs and simple_button_onoffs.
        /// </summary>
        private void PortIsOK() {
            if (portOKsw == true) {
                LogWrite("RF PortIsOK portOKsw == true");
                return;
            }
            else {
                portOKsw = true;
                DispTTLB0("COMポートOK", 3000);
                LogWrite("RF PortIsOK");
                timer2.Enabled = false;
                LogWrite("RF PortIsOK T2 En=F");
                Ready_label.Text = "Ready";
                connect_button.BackgroundImage = meltaLixCustom01.Properties.Resources.QbuttonOn;
                LogWrite("RF PortIsOK onoffs");
                onoffs();
                simple_button_onoffs();
                LogWrite("RF End of PortIsOK");
            }
        }

        /// <summary>
        /// Although declared async, the body contains no await, so it runs to completion on the
        /// calling thread. It makes ten 1 ms sleeps, each wrapped in Application.DoEvents calls, so
        /// queued window messages such as timer ticks are processed during the roughly 10 ms wait.
        /// </summary>
        private async Task WaitForTheMoment() {
            LogWrite("WaitForTheMoment");
            Application.DoEvents();
            Thread.Sleep(1);//1ms
            Application.DoEvents();
            Application.DoEvents();
            Thread.Sleep(1);//1ms
            Application.DoEvents();
            Application.DoEvents();
            Thread.Sleep(1);//1ms
            Application.DoEvents();
            Application.DoEvents();
            Thread.Sleep(1);//1ms
            Application.DoEvents();
            Application.DoEvents();
            Thread.Sleep(1);//1ms
            Application.DoEvents();
            Application.DoEvents();
            Thread.Sleep(1);//1ms
            Application.DoEvents();
            Application.DoEvents();
            Thread.Sleep(1);//1ms
            Application.DoEvents();
            Application.DoEvents();
            Thread.Sleep(1);//1ms
            Application.DoEvents();
            Application.DoEvents();
            Thread.Sleep(1);//1ms
            Application.DoEvents();
            Application.DoEvents();
            Thread.Sleep(1);//1ms
            Application.DoEvents();
        }
        /// <summary>
        /// Sends the inquiry string, then marks a password check as pending: chkpasswd true and
        /// passwdchked false. IsPortOKsub step 2 waits on exactly this pair until passwdchked turns
        /// true or chkpasswd is cleared.
        /// </summary>
        private void sendInqPasswd() {
            WatchInOut("sendInqPasswd");
            LogWrite("RF send('#D5001')");
            send("#D5001");
            passwdchked = false;
            chkpasswd = true;
            RsltWaitF = true;
            WatchInOut("End of sendInqPasswd");
        }
        //Port確認制御

        private void IsPortOK_old() {
            // Blocking form of the port check. It sends the inquiry, then loops on
            // WaitForTheMoment until the password flags settle, timer2 stops or chkSIOOK_NG is
            // set. It then does the same for the IMEI flags, and calls PortIsOK only if timer2 is
            // still running, no NG was flagged and IMEIchked is true.
            if (portOKsw == true) {
                LogWrite("RF IsPortOK portOKsw == true");
                return;
            }
            else {
                LogWrite("RF IsPortOK" + chkpasswd.ToString() + passwdchked.ToString() + timer2.Enabled.ToString() + chkSIOOK_NG.ToString());
                // With timer2 off the check does not start; the wait loops below also end as soon
                // as timer2 goes off.
                if (timer2.Enabled == false) return;
                LogWrite("RF sendInqPasswd");
                sendInqPasswd();
                // WaitForTheMoment is called without await but finishes synchronously, so each
                // pass blocks for about 10 ms. The flags can change during its DoEvents calls.
                while (chkpasswd && !passwdchked && timer2.Enabled && !chkSIOOK_NG) {
                    WaitForTheMoment();
                }
                LogWrite("RF IsPortOK step 2" + chkpasswd.ToString() + passwdchked.ToString() + timer2.Enabled.ToString() + chkSIOOK_NG.ToString());
                if (chkSIOOK_NG == true) {
                    return;
                }
                else { //chkpasswd==false or passwdchked==true
                    LogWrite("RF sendInqPasswd OK");
                    LogWrite("RF call set_read_the_IMEI from IsPortOKold");
                    set_read_the_IMEI(password);
                    LogWrite("RF IsPortOK step 3" + chkpasswd.ToString() + passwdchked.ToString() + timer2.Enabled.ToString() + chkSIOOK_NG.ToString());
                    while (chkIMEI && !IMEIchked && timer2.Enabled && !chkSIOOK_NG) {
                        WaitForTheMoment();
                    }
                    LogWrite("RF IsPortOK step 3b" + chkpasswd.ToString() + passwdchked.ToString() + timer2.Enabled.ToString() + chkSIOOK_NG.ToString());
                    if (timer2.Enabled == true && chkSIOOK_NG == false && IMEIchked == true) { //chkSIOOK_NG==false and IMEIchked==trueなら
                        LogWrite("RF set_read_the_IMEI OK");
                        if (chkSIOOK_NG == true) return;
                        LogWrite("RF IsPortOKold END");
                        PortIsOK();
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Entry point of the stepped check. Any IsPortOKctrl outside 1..7 restarts at step 1,
        /// while a value inside resumes that step. For example, 0 (after a stop) or 8 (after
        /// completion) becomes 1, and 4 stays 4.
        /// </summary>
        private void IsPortOK() {
            LogWrite(serialPort1.PortName + " RF IsPortOK IsPortOKctrl=" + IsPortOKctrl.ToString());
            if (!(1 <= IsPortOKctrl && IsPortOKctrl <= 7)) IsPortOKctrl = 1;
            IsPortOKsub();
        }
        /// <summary>
        /// State machine that runs one step per call. Steps 2, 4, 6 and 7 return without advancing
        /// while their condition is unmet, so the method must be called again to progress. The step
        /// order is: 1 send the password inquiry, 2 wait for the password result, 3 request the
        /// IMEI, 4 wait for IMEIchked, 5 get_config_all, 6 wait for "#DE" to be sent, 7 wait for
        /// the reply, then PortIsOK.
        /// </summary>
        private void IsPortOKsub() {
            LogWrite("RF IsPortOKsub IsPortOKctrl=" + IsPortOKctrl.ToString() + " IsPortOKcnt=" + IsPortOKcnt.ToString());
            // Once the port is good the machine stops and both counters reset to 0. If it was
            // stopped mid-sequence with the version label still empty, set_read_the_IMEI is issued
            // once more.
            if (portOKsw == true) {
                LogWrite("RF IsPortOK portOKsw == true");
                if (1 <= IsPortOKctrl && IsPortOKctrl <= 7 && Version_value_label.Text == "") {
                    LogWrite("RF Stopping IsPortOKsub but Ver.='' => call set_read_the_IMEI");
                    set_read_the_IMEI(password);            
                }
                IsPortOKctrl = 0;
                IsPortOKcnt = 0;
                return;
            }
            else {
                // timer4 is switched on at every pass while the port is not yet marked good.
                timer4.Enabled = true;
                switch (IsPortOKctrl) {
                    case 1:
                        LogWrite("RF IsPortOK case 1");
                        // In the one-shot steps, the pass counter only produces a log line above
                        // 100; it is reset to 0 anyway when the step hands over.
                        if (IsPortOKcnt > 100) LogWrite("Something wrong in PortOKsub RF 1");
                        else IsPortOKcnt++;
                        DispTTLBblink("Inquiring password");
                        // If the inquiry is written at once, sendSub then replaces this interval
                        // with 10000, because the inquiry is not "#DE"; the 20000 stays only if
                        // the message is queued.
                        timer2.Interval = 20000;
                        sendInqPasswd();
                        IsPortOKctrl = 2;
                        IsPortOKcnt = 0;
                        LogWrite("RF IsPortOKctrl = 2 at case 1");
                        break;
                    case 2:
                        LogWrite("RF IsPortOK case 2 chkpasswd=" + chkpasswd.ToString() + " passwdchked=" + passwdchked.ToString() + " timer2.Enabled=" + timer2.Enabled.ToString() + " chkSIOOK_NG=" + chkSIOOK_NG.ToString());
                        // In the waiting steps, the 101st pass without progress resends the
                        // request and restarts the count. For example, at a count of 101 the
                        // request is resent and the count becomes 0.
                        if (IsPortOKcnt > 100) {
                            LogWrite("Something wrong in PortOKsub RF 2");
                            sendInqPasswd(); //redo
                            IsPortOKcnt = 0;
                        }
                        else IsPortOKcnt++;
                        // Step 2 holds while a password check is pending and no NG has been
                        // flagged. An NG result also holds here, so only passwdchked true or
                        // chkpasswd cleared leads to step 3.
                        if (chkpasswd && !passwdchked && !chkSIOOK_NG) return;
                        if (chkSIOOK_NG == true) {
                            return;
                        }
                        LogWrite("RF IsPortOK case 2 sendInqPasswd OK");
                        IsPortOKctrl = 3;
                        IsPortOKcnt = 0;
                        break;
                    case 3:
                        LogWrite("RF IsPortOK case 3 set_read_the_IMEI");
                        if (IsPortOKcnt > 100) LogWrite("Something wrong in PortOKsub RF 3");
                        else IsPortOKcnt++;
                        DispTTLBblink("Inquiring Ver. etc.");
                        set_read_the_IMEI(password);
                        IsPortOKctrl = 4;
                        IsPortOKcnt = 0;
                        break;
                    case 4:
                        LogWrite("RF IsPortOKsub case 4 " + chkIMEI.ToString() + IMEIchked.ToString() + timer2.Enabled.ToString() + chkSIOOK_NG.ToString());
                        if (IsPortOKcnt > 100) {
                            LogWrite("Something wrong in PortOKsub RF 4");
                            set_read_the_IMEI(password); //redo
                            IsPortOKcnt = 0;
                        }
                        else IsPortOKcnt++;
                        // Step 4 advances only when IMEIchked is true and no NG is flagged; unlike
                        // step 2, chkIMEI turning false alone is not enough.
                        if (chkIMEI && !IMEIchked && !chkSIOOK_NG) return;
                        if (chkSIOOK_NG == true || IMEIchked == false) {
                            return;
                        }
                        LogWrite("RF case 4 set_read_the_IMEI OK");
                        if (chkSIOOK_NG == true) return;
                        IsPortOKctrl = 5;
                        IsPortOKcnt = 0;
                        break;
                    case 5:
                        LogWrite("RF IsPortOK case 5 get_config_all");
                        if (IsPortOKcnt > 100) LogWrite("Something wrong in PortOKsub RF 5");
                        else IsPortOKcnt++;
                        DispTTLB("get_config_all 全設定取得中", 2000);
                        label23.Text = "全設定取得中";
                        label23.BackColor = Color.Gold;
                        label23.Visible = true;
                        get_config_all();
                        IsPortOKctrl = 6;
                        IsPortOKcnt = 0;
                        break;
                    case 6:
                        if (IsPortOKcnt > 100) LogWrite("Something wrong in PortOKsub RF 6");
                        else IsPortOKcnt++;
                        // sendSub sets sentstr to "#DE" and the button text to the one tested here
                        // when it writes "#DE", so either condition shows that request has gone
                        // out.
                        if (sentstr != "#DE" && get_all_settings_button.Text != "設定取得中") {
                            return;
                        }
                        IsPortOKctrl = 7;
                        IsPortOKcnt = 0;
                        break;
                    case 7:
                        LogWrite("RF IsPortOKsub case 7 IsPortOKcnt=" + IsPortOKcnt.ToString()); ;
                        if (IsPortOKcnt > 100) {
                            LogWrite("Something wrong in PortOKsub RF 7");
                            get_config_all();
                            IsPortOKcnt = 0;
                        }
                        else IsPortOKcnt++;
                        // Step 7 completes when cmdkindstr equals "600" or the button text is
                        // "全設定取得"; until then each pass returns.
                        if (cmdkindstr != "600" && get_all_settings_button.Text != "全設定取得") {
                            return;
                        }
                        // Value 8 lies outside 1..7, so a later IsPortOK would restart at step 1,
                        // but PortIsOK below sets portOKsw, so the next IsPortOKsub only clears
                        // the counters. timer2 is stopped, and its interval is set back to 10000
                        // before that.
                        IsPortOKctrl = 8;
                        LogWrite("RF IsPortOKsub case 8 IsPortOKcnt=" + IsPortOKcnt.ToString());
                        timer2.Enabled = false;
                        timer2.Interval = 10000;
                        DispTTLB("全設定取得 完了", 2000);
                        label23.Text = "全設定取得完";
                        label23.BackColor = Color.Cyan;
                        label23.Visible = true;
                        label23.Refresh();
                        LogWrite("RF IsPortOK END (Port IS OK).");
                        PortIsOK();
                        IsPortOKcnt = 0;
                        break;
                    // Reached only by direct IsPortOKsub calls with a value outside 1..7 (such as
                    // 0 or 8), since IsPortOK clamps the value first.
                    default:
                        LogWrite("RF case default IsPortOKctrl=" + IsPortOKctrl.ToString());
                        IsPortOKcnt = 0;
                        break;
                }
                LogWrite("RF End of IsPortOKsub");
            }
        }

        /// <summary>
        /// Together with MouseDown, this triggers connect_button_Click once the pointer is both
        /// over the button and pressed while connect1st is true; whichever event arrives second
        /// fires it. MouseLeave clears both flags, so the pair must happen again.
        /// </summary>
        private void connect_button_MouseEnter(object sender, EventArgs e) {
            connectBmouseEnter = true;
            if (connectBmouseDown && connect1st) {
                connect_button_Click(sender, e);
            }
        }

        private void connect_button_MouseLeave(object sender, EventArgs e) {
            connectBmouseEnter = false;
            connectBmouseDown = false;
        }

        private void connect_button_MouseDown(object sender, EventArgs e) {
            connectBmouseDown = true;
            if (connectBmouseEnter && connect1st) {
                connect_button_Click(sender, e);
            }
        }

        /// <summary>
        /// Performs the actual write. It first waits for wifisending to clear, then holds inSending
        /// for the whole write. It records sentstr, restarts timer2, clears the OK/NG labels and
        /// updates the settings indicators. A closed port only clears inSending and logs, and the
        /// pop-up appears only when RF_Lora is 3.
        /// </summary>
        private void sendSub(string sendmsg) {
            int wlp = 0;
            if (wifisending) LogWrite("RF sendSub 2436 wifisending == true");
            // The wait is capped at 1000 passes of about 10 ms each (about 10 s); after that the
            // write goes ahead even if wifisending is still true.
            while (wifisending && wlp < 1000) { Application.DoEvents(); Thread.Sleep(10); Application.DoEvents(); wlp++; }
            LogWrite("sendSub waitcnt=" + wlp.ToString() + " wifisending:" + wifisending.ToString());
            inSending = true;
            LogWrite("RF sendSub inSending = true at entry "+sendmsg);
            if (serialPort1.IsOpen == false) {
                inSending = false;
                LogWrite("RF sendSub inSending = false when serialPort1.IsOpen = F " + sendmsg);
                if (meltalixMenu.RF_Lora == 3 ) Message("通信ポートがオープンされていません");
                LogWrite("通信ポートがオープンされていません."+ meltalixMenu.RF_Lora.ToString());
            }
            else {
                LogWrite("RF Do send(sub):" + sendmsg);
                serialPort1.Write(sendmsg);
                DispTTLB0("送信しました", 500);
                sentstr = sendmsg;
                LogTemp(">" + sendmsg);
                LogWrite("RF send(sub) END:" + sendmsg);
                // Disabling and then re-enabling restarts the timer's countdown from the new
                // interval: 20000 ms after "#DE", 10000 ms after any other message.
                timer2.Enabled = false;
                if (sentstr == "#DE") timer2.Interval = 20000;
                else timer2.Interval = 10000;
                timer2.Enabled = true;
                LogWrite("RF 2522 timer2.Enabled = true in send");
                Cmd_NG_label.BackColor = SystemColors.Control;
                Cmd_OK_label.BackColor = SystemColors.Control;
                Cmd_NG_label.Text = "";
                Cmd_OK_label.Text = "";
                LogWrite("RF Cmd_OK ''");
                // This sleep blocks the UI thread for 100 ms, and inSending stays true throughout
                // it.
                Thread.Sleep(100); //システムリソースを開放するために100ms休止
                // Writing "#DE" sets GettingAllConf and the in-progress button text, which
                // IsPortOKsub step 6 tests.
                if (sendmsg == "#DE") {
                    LogWrite("sendmsg == '#DE'");
                    GettingAllConf = true;
                    get_all_settings_button.BackColor = Color.Gold;
                    get_all_settings_button.Text = "設定取得中";
                    label23.Text = "設定取得中";
                    label23.BackColor = Color.Gold;
                    LogWrite("設定取得中");
                }
                else {
                    if (label22.Text == "全設定更新完") {
                        label22.Text = "";
                    }
                    LogWrite("sendmsg != '#DE' >" + sendmsg + "<");
                    label23.Text = "";
                    label23.BackColor = SystemColors.Control;
                }
                inSending = false;
                LogWrite("RF sendSub inSending = false at END"+sendmsg);
            }
        }
        /// <summary>
        /// Serves two cases. If sendFromBufstr is non-empty, the message came from the ring via
        /// sendFromBuf and could not go out, so the read index steps back to keep it queued. For
        /// example, with sendRingBufWIxMax 8, index 0 wraps back to 7, and sendmsg itself is not
        /// stored again. Otherwise sendmsg is appended at the write index.
        /// </summary>
        private void regSendMsg(string sendmsg) {
            if (sendFromBufstr != "") { //send()がsendRingBufから出したものを送ろうとして入ったけど送られていない時
                if (sendRingBufRIx == 0) sendRingBufRIx = sendRingBufWIxMax - 1; //出力ポインタを戻す
                else sendRingBufRIx--;
                sendFromBufstr = "";
            }
            else {
                LogWrite("RF reged into sendRingBuf[" + sendRingBufWIx.ToString() + "]=" + sendmsg);
                // The ring keeps no count: it reads as empty whenever the read and write indices
                // are equal, so at most sendRingBufWIxMax - 1 messages can be waiting before an
                // append makes them equal again.
                sendRingBuf[sendRingBufWIx++] = sendmsg;
                sendRingBufWIx %= (sendRingBufWIxMax);
                timer6.Enabled = true; //バッファを出すように仕掛ける
                LogWrite("RF timer6.Enabled = true;");
                if (inSending == true) return; //送信中だったら、送信完了時にサイクルがまわってくるのを待つ
                sendFromBuf(); //inSending==Falseなので送り始める。
            }
        }
        /// <summary>
        /// Sends the oldest queued message. It does nothing when the ring is empty or while a send
        /// or receive is in progress, and it takes at most one entry per call.
        /// </summary>
        private void sendFromBuf() {
            LogWrite("RF sendFromBuf");
            if (sendRingBufRIx == sendRingBufWIx) { //バッファにデータがないのでなにもしない			
            }
            else {//バッファにデータがある
                LogWrite("RF sendFromBuf(" + sendRingBufRIx.ToString() + "):" + sendRingBuf[sendRingBufRIx]);
                if (inSending == true || InReceiving == true) { //送信中・受信中なのでsendできないから何もしない。
                    LogWrite("RF 2607 sendFromBuf canNOT send inSending=" + inSending.ToString() + " InReceiving=" + InReceiving.ToString());
                    return;
                }
                else {
                    string wstr = sendRingBuf[sendRingBufRIx++]; //stringで入れているので取り出しはそのまま
                    sendRingBufRIx %= (sendRingBufWIxMax);
                    // sendFromBufstr is set before calling send so that, if send finds the link
                    // busy, it rewinds the read index instead of queuing the same text a second
                    // time.
                    sendFromBufstr = wstr;
                    LogWrite("RF 2613 sendFromBuf() sendFromBufstr=" + sendFromBufstr);
                    send(wstr);
                    sendFromBufstr = "";
                }
            }
        }
        /// <summary>
        /// Maps a delay onto the wrapping T1counter: with T1counter 95, T1counterMAX 100 and
        /// LmtInterval 10 the limit is (95 + 10) % 100 = 5, so callers must treat a limit below the
        /// current count as wrapped, not as already past.
        /// </summary>
        private int CalcResLimit(int LmtInterval) {
            return (T1counter + LmtInterval) % T1counterMAX;
        }
        /// <summary>
        /// When the link is busy, a direct call queues the message, while a call from sendFromBuf
        /// puts its entry back. When the link is free, the call claims it, waits for any partly
        /// received line to finish, and then sends either the oldest queued message or this one.
        /// </summary>
        private void send(string sendmsg) {
            LogWrite("send(entry):" + sendmsg + " sendFromBufstr=" + sendFromBufstr);
            if (inSending == true || InReceiving == true) {
                LogWrite("RF inSending=" + inSending.ToString() + "RsltWaitF=" + RsltWaitF.ToString()  + "InReceiving=" + InReceiving.ToString() + "sendFromBufstr=" + sendFromBufstr);
                if (sendFromBufstr == "") {
                    regSendMsg(sendmsg); //inSendingの時は送るとACKがこない可能性があるため送らないでためる。
                    LogWrite("RF End of send(rsved and NOT sent):" + sendmsg);
                }
                else {
                    if (sendRingBufRIx == 0) sendRingBufRIx = sendRingBufWIxMax - 1; //出力ポインタを戻す
                    else sendRingBufRIx--;
                    sendFromBufstr = "";
                    LogWrite("RF End of send(Busy ＝＞ reset i.e. NOT sent):" + sendmsg);
                }
                return;
            }
            else { //送信中・受信中でない（現在は送れる状態）
                // Claiming inSending before the wait loop means any send reached through DoEvents
                // during the wait sees a busy link and queues its message instead of writing in
                // between.
                inSending = true; //送信タイミングが重ならないように先にtrueをセットしておく
                LogWrite("RF Waiting at send 2297 lastlnRecvedStrEndsWnl=" + lastlnRecvedStrEndsWnl.ToString());
                int lpchkcntr = 0;
                while (lastlnRecvedStrEndsWnl == false) {//受信途中でおくると進まなくなる。すこしまつ
                    Application.DoEvents();
                    Thread.Sleep(1);//1ms
                    // The wait is capped at 3000 passes, each sleeping at least 1 ms, so it lasts
                    // roughly 3 s or more before sending anyway.
                    if (lpchkcntr < 3000) lpchkcntr++; else { LogWrite("RF 2620 lpchkcntr=" + lpchkcntr.ToString()); break; }
                    Application.DoEvents();
                }
                LogWrite("RF sending.... " + sendmsg);
                // To keep first-in-first-out order, the new message is appended and the oldest one
                // is sent. Only one message leaves per call, and the rest stay queued. The empty
                // sendFromBufstr makes regSendMsg append rather than rewind, and because inSending
                // is true it returns without draining.
                if (sendRingBufRIx != sendRingBufWIx && sendFromBufstr == "") { //バッファに送信待ちのデータがあるので、先にそれを送る
                    LogWrite("RF send inSending = true when inSending = F || RsltWaitF = T " + sendmsg + " And msg2send in sendRingBuf:"+sendRingBuf[sendRingBufRIx]);
                    regSendMsg(sendmsg);
                    string wstr = sendRingBuf[sendRingBufRIx++]; //stringで入れているので取り出しはそのまま
                    sendRingBufRIx %= (sendRingBufWIxMax);
                    sendSub(wstr);
                    LogWrite("RF At the end of send, inSendingF = " + inSending.ToString() + " for " + wstr);
                    LogWrite("RF End of send:" + sendmsg + " is reged and sent from sendRingBuf:" + wstr);
                }
                else {
                    sendSub(sendmsg);
                    LogWrite("RF End of send(direct):" + sendmsg);
                }
            }
        }
        /// <summary>
        /// Stores one received chunk. The contains-newline and ends-with-newline flags go into
        /// parallel arrays at the same slot as the data, so they must be written before the write
        /// index advances. For example, "OK\r\nAB" contains "\n" but does not end with it.
        /// </summary>
        private void regRecvRingBuf(string data) {
            LogWrite("RF regRecvRB(Entry) data="+ data);
            LogWrite("RF regRecvRB(Entry) recvRingBufWIx=" + recvRingBufWIx.ToString() + " recvRingBufRIx=" + recvRingBufRIx.ToString()+" recvRingBuf.Length="+ recvRingBuf.Length.ToString());
            //受信データにNLが入っているかどうか調べて入れておく
            if (data.Contains("\n")) {
                recvRingBufwNL[recvRingBufWIx] = true;
                LogWrite("RF wNL "+ recvRingBufWIx.ToString());
            }
            else {
                recvRingBufwNL[recvRingBufWIx] = false;
                LogWrite("RF withoutNL " + recvRingBufWIx.ToString());
            }
            // Endswithをチェックして入れておく
            if (data.EndsWith("\n") == true) {
                recvRingBufEndswNL[recvRingBufWIx] = true;
                LogWrite("RF EndswNL " + recvRingBufWIx.ToString());
            }
            else {
                recvRingBufEndswNL[recvRingBufWIx] = false;
                LogWrite("EndswithoutNL " + recvRingBufWIx.ToString());
            }
            //改行があるないにかかわらずRecvRingBufに収める
            LogWrite("RecvRingBuf[" + recvRingBufWIx.ToString() +"] reged " + data);
            recvRingBuf[recvRingBufWIx++] = data;
            recvRingBufWIx %= recvRingBufWIxMax;
            LogWrite("RecvRingBuf recvRingBufWIx=" + recvRingBufWIx.ToString());
            lastRecvedStr = data; //受信したデータが配列にレジスタされるたびに毎回の受信値変数に入れている
            LogTrace("regRecvRB(END) recvRingBuf["+ recvRingBufRIx.ToString() + "] lastRecvedStr = " + data);
            LogWrite("RF regRecvRB(END) recvRingBuf[" + recvRingBufRIx.ToString() + "] lastRecvedStr = " + data);
            if (timer5.Enabled == false) timer5.Enabled = true;
        }
        /// <summary>
        /// Checks one line against the current expectation. ResLimitlast -1 means no check is
        /// active. Within the first deadline, the line must contain ExpectedRecvStr[0]. After that,
        /// ExpectedRecvStr[1..chkixmax] must appear by the last deadline, and chkix keeps its place
        /// between calls, so these can arrive over several lines in order. A missed deadline calls
        /// ResendProc.
        /// </summary>
        private void CheckRecvedStr(string TargetStr) {
            //受信文字列が制限時間内に期待される文字列を含んでいるかチェックし、時間オーバーなら再送する
            if (ResLimitlast == -1) return;
            LogWrite("CheckRecvedStr >" + TargetStr + "<");
            // This allows for the counter wrap. If T1counter is in its top 10 values and the limit
            // is below 10, the limit has wrapped. For example, with T1counter 95, T1counterMAX 100
            // and a limit of 5, the test 95 <= 5 fails, but 95 > 90 and 10 > 5 holds. After the
            // wrap, 3 <= 5 is still in time, while 6 is late.
            if (T1counter <= ResLimitlast || (T1counter > (T1counterMAX - 10) && 10 > ResLimitlast)) {
                LogWrite("最終チェックリミット内 " + T1counter.ToString() + " " + ResLimitlast.ToString());
                if (ResL1stOK) { //最初の期待文字受信がすでに終わっている場合
                    if (ResLimitlast > 0) { //最後まで期待文字のチェックがおわっていない
                        while (chkix <= chkixmax) {
                            // The first missing string ends this call; chkix stays at that string,
                            // so the next line resumes from it.
                            if (!TargetStr.Contains(ExpectedRecvStr[chkix])) {
                                return;
                            }
                            chkix++;
                        }
                        ResLlastOK = true; //チェック完了。ResLimitlast=-1で以降のチェックを止める
                        ResLimitlast = -1;
                        LogWrite("*** ResLlastOK = true; 1 2521 ***");
                    }
                }
                else {
                    if (T1counter <= ResLimit1st || (T1counter > (T1counterMAX - 10) && 10 > ResLimit1st)) {
                        // A line without ExpectedRecvStr[0] inside the first window is simply
                        // ignored, and the check waits for the next line.
                        if (TargetStr.Contains(ExpectedRecvStr[0])) {
                            ResL1stOK = true;
                            LogWrite("ResL1stOK = true");
                            // With ResLimitlast 0, the later strings are not tested and the check
                            // completes on the first string alone.
                            if (ResLimitlast > 0) {
                                // Index 0 has just matched, so matching of the remaining strings
                                // starts at 1.
                                chkix = 1;
                                while (chkix <= chkixmax) {
                                    if (!TargetStr.Contains(ExpectedRecvStr[chkix])) {
                                        return;
                                    }
                                    chkix++;
                                }
                            }
                            ResLlastOK = true;  //チェック完了。ResLimitlast=-1で以降のチェックを止める
                            ResLimitlast = -1;
                            LogWrite("*** ResLlastOK = true; 2 2554 ***");
                        }
                    }
                    else {
                        LogWrite("最初の受信制限時間オーバー ＝＞再送");
                        ResendProc();
                    }
                }
            }
            else { //ResLimitlastオーバー
                LogWrite("最終チェック時間オーバー ＝＞再送");
                ResendProc();
            }
        }
        /// <summary>
        /// Repeats sentstr after a missed deadline. Once ReSendCnt exceeds ReSendLimit, it clears
        /// every limit and flag, resets the count to 0 and the limit to 3, shows a message and
        /// stops. Starting from 0 with a limit of 3, four resends go out (counts 1 to 4) and the
        /// fifth call gives up.
        /// </summary>
        private void ResendProc() {
            LogWrite("ResendProc " + ReSendCnt.ToString() + " " + sentstr);
            if (ReSendCnt > ReSendLimit) {
                ResLimit1stSetCnt = -1;
                ResLimitlastSetCnt = -1;
                ResLimit1st = -1;
                ResLimitlast = -1;
                ResL1stOK = false;
                ResLlastOK = false;
                ReSendCnt = 0;
                ReSendLimit = 3;
                LogWrite("Resend 再送信カウントオーバー " + sentstr);
                Message(sentstr+"再送信カウントオーバー \n チェックし、必要なら再度送信操作してください");
                return;
            }
            ReSendCnt++;
            ResL1stOK = false;
            // The deadlines are recomputed from the stored set counts so that the retry gets fresh
            // windows measured from the current T1counter.
            SetResLimit(ResLimit1stSetCnt, ResLimitlastSetCnt);
            send(sentstr);
        }
        /// <summary>
        /// Drains the receive ring from the read index to the write index. Each chunk is prefixed
        /// with the carried-over partial text, split on "\n", and its complete lines are checked
        /// and stored in recvLINERingBuf. For example, a carry of "AB" and a chunk of "C\nDE" give
        /// "ABC\nDE": "ABC" is stored and "DE" is carried.
        /// </summary>
        private void putInOrderRecvRingBuf() {
            //受信データ格納buf(recvLINERingBuf)にLINE単位で入れる line by line
            while (!(recvRingBufRIx == recvRingBufWIx)) {
                string recvdata = lastRestStrWoNL + recvRingBuf[recvRingBufRIx];
                LogWrite("put... recvdat=" + recvdata);
                lastRestStr_EndswNL = recvRingBufEndswNL[recvRingBufRIx];
                // A join with no newline yet is carried whole to the next chunk.
                if (!recvdata.Contains("\n")) { //今回連結データがNLを含まないとき
                    lastRestStrWoNL = recvdata;
                    LogWrite("put... withoutNL lastRestStrWoNL=" + recvdata);
                }
                else {
                    //NLがある
                    LogWrite("put... wNL recvRBix = " + recvRingBufRIx.ToString());
                    LogWrite("put... wNL recvdat = " + recvdata);
                    string[] recvdatarr = recvdata.Split('\n');
                    LogWrite("put... wNL recvdatarr.Length=" + recvdatarr.Length.ToString());
                    if (lastRestStr_EndswNL == true) { //連結データがNLで終わっている
                        LogWrite("put... 継ぎ足したデータは、NLで終わっている");
                        // Estimates the free line slots as the read index minus the write index
                        // minus the piece count. When the writer is at or ahead of the reader, a
                        // negative result is wrapped by adding the size. For example, with a size
                        // of 16, read index 2, write index 5 and 3 pieces: 2 - 5 - 3 = -6, plus 16
                        // gives 10, so all pieces fit.
                        int recvLINEbufMargin = recvLINERingBufRIx - recvLINERingBufWIx - recvdatarr.Length;
                        LogWrite("put... Wmargin = " + recvLINEbufMargin.ToString());
                        if (recvLINERingBufWIx >= recvLINERingBufRIx && recvLINEbufMargin < 0) {
                            recvLINEbufMargin += recvLINERingBufWIxMax;
                            LogWrite("put... step2 Wmargin = " + recvLINEbufMargin.ToString());
                        }
                        lastRestStrWoNL = "";
                        if (recvLINEbufMargin > 0) { //予定していた数格納できる
                            // All pieces are stored. Splitting "X\n" yields "X" and an empty
                            // string, and both elements go into the line ring.
                            int wlpmax = recvdatarr.Length;
                            LogWrite("put... wlpmax=" + wlpmax.ToString());
                            int wlp = 0;
                            while (wlp < wlpmax) {
                                LogWrite("put... recvLINERingBuf[recvLINERingBufWIx:" + recvLINERingBufWIx.ToString() + "++] = recvdatarr[wlp:" + wlp.ToString() + "]:" + recvdatarr[wlp]);
                                CheckRecvedStr(recvdatarr[wlp]); //recvLINERingBuffに入れる前にチェックしてしまう。
                                recvLINERingBuf[recvLINERingBufWIx++] = recvdatarr[wlp];
                                recvLINERingBufWIx %= recvLINERingBufWIxMax;
                                wlp++;
                            }
                        }
                        else {
                            // Only margin + pieces - 1 pieces are stored. For example, a margin of
                            // 0 with 3 pieces stores 2. The rest are carried with their "\n"
                            // restored, so they are split again on the next chunk.
                            int wlpmax = recvLINEbufMargin + recvdatarr.Length - 1;
                            LogWrite("put... wlpmax=" + wlpmax.ToString());
                            int wlp = 0;
                            while (wlp < wlpmax) { //空き容量より送れる分までをput 
                                LogWrite("put... (2) recvLINERingBuf[recvLINERingBufWIx:" + recvLINERingBufWIx.ToString() + "++] = recvdatarr[wlp:" + wlp.ToString() + "]:" + recvdatarr[wlp]);
                                CheckRecvedStr(recvdatarr[wlp]); //recvLINERingBuffに入れる前にチェックしてしまう。
                                recvLINERingBuf[recvLINERingBufWIx++] = recvdatarr[wlp];
                                recvLINERingBufWIx %= recvLINERingBufWIxMax;
                                wlp++;
                            }
                            wlp = wlpmax;
                            while (wlp < recvdatarr.Length) { //空きがないので、残りは次につなげていく
                                CheckRecvedStr(recvdatarr[wlp]);
                                lastRestStrWoNL = lastRestStrWoNL + recvdatarr[wlp] + "\n";
                                wlp++;
                            }
                        }
                    } //if (lastRestStr_EndswNL == true) { //連結データがNLで終わっている
                    else { //lastRestStr_EndswNL == false 連結データがNLで終わっていない
                        LogWrite("継ぎ足したデータは、NLで終わっていない");
                        // The last piece is an unfinished line and is not stored, so one fewer
                        // slot is needed, hence the + 1.
                        int recvLINEbufMargin = recvLINERingBufRIx - recvLINERingBufWIx - recvdatarr.Length + 1;
                        LogWrite("put... (else) Wmargin = " + recvLINEbufMargin.ToString());
                        if (recvLINERingBufWIx >= recvLINERingBufRIx && recvLINEbufMargin < 0) {
                            recvLINEbufMargin += recvLINERingBufWIxMax;
                            LogWrite("put... (else step2) Wmargin = " + recvLINEbufMargin.ToString());
                        }
                        if (recvLINEbufMargin > 0) { //予定していた数格納できる
                            // The unfinished last piece becomes the carry; all pieces before it
                            // are stored.
                            lastRestStrWoNL = recvdatarr[recvdatarr.Length - 1];
                            int wlpmax = recvdatarr.Length - 1;
                            LogWrite("put... (else Wmargin > 0) wlpmax=" + wlpmax.ToString());
                            int wlp = 0;
                            while (wlp < wlpmax) {
                                LogWrite("put... (3) recvLINERingBuf[recvLINERingBufWIx:" + recvLINERingBufWIx.ToString() + "++] = recvdatarr[wlp:" + wlp.ToString() + "]:" + recvdatarr[wlp]);
                                CheckRecvedStr(recvdatarr[wlp]); //recvLINERingBuffに入れる前にチェックしてしまう。
                                recvLINERingBuf[recvLINERingBufWIx++] = recvdatarr[wlp];
                                recvLINERingBufWIx %= recvLINERingBufWIxMax;
                                wlp++;
                            }
                        }
                        else {
                            // The -2 keeps the unfinished last piece out of the stored range, as
                            // well as the pieces that do not fit.
                            int wlpmax = recvLINEbufMargin + recvdatarr.Length - 2; //最後以外
                            LogWrite("put... (4) wlpmax=" + wlpmax.ToString());
                            int wlp = 0;
                            while (wlp < wlpmax) { //空き容量より送れる分までをput
                                LogWrite("put... (4) recvLINERingBuf[recvLINERingBufWIx:" + recvLINERingBufWIx.ToString() + "++] = recvdatarr[wlp:" + wlp.ToString() + "]:" + recvdatarr[wlp]);
                                CheckRecvedStr(recvdatarr[wlp]); //recvLINERingBuffに入れる前にチェックしてしまう。
                                recvLINERingBuf[recvLINERingBufWIx++] = recvdatarr[wlp];
                                recvLINERingBufWIx %= recvLINERingBufWIxMax;
                                wlp++;
                            }
                            lastRestStrWoNL = "";
                            wlp = wlpmax;
                            while (wlp < recvdatarr.Length - 1) { //最後を除いて空きがないので、次につなげていく
                                lastRestStrWoNL = lastRestStrWoNL + recvdatarr[wlp] + "\n";
                                wlp++;
                            }
                            // When this loop ends, wlp points at the last piece. It is added
                            // without "\n" because that line is still incomplete.
                            lastRestStrWoNL += recvdatarr[wlp]; //最後は+\nしない
                            CheckRecvedStr(recvdatarr[wlp]);
                        }
                    }
                }
                LogWrite("put... lastRestStrWoNL=" + lastRestStrWoNL+"<<<");
                // The read index advances after each chunk with wrap-around, so the outer loop
                // stops once it reaches the write index.
                recvRingBufRIx = (recvRingBufRIx + 1) % recvRingBufWIxMax; //調査終了したら進める
                LogTrace("put... recvRingBufRIx=" + recvRingBufRIx.ToString() + "  recvRingBufWIx=" + recvRingBufWIx.ToString());
            }
            LogTrace("put... (END) recvRingBufRIx=" + recvRingBufRIx.ToString() + "  recvRingBufWIx=" + recvRingBufWIx.ToString());
        }
    }
}

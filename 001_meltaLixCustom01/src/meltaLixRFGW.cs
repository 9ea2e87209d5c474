/*
 * Runs a Windows Forms window that configures a gateway device over a serial port, sharing its
 * state with the menu form through the static fields of meltalixMenu (portList, RFGWstat, RF_Lora
 * and the Guide show/hide request flags). Load reads the ini file, sizes the send and receive ring
 * buffers, fills the port list and then calls Go_WorkingState, which shows the window and opens
 * the port when it is closed. When no port is known the window stays minimized and hidden, and
 * RFGWstat is set to StatPreparing. go_simple and go_enhanced switch between two fixed pixel
 * layouts, then call onoffs, which enables controls by port state, and enhanced_button_onoffs,
 * which shows or hides controls by mode. Title-bar messages are queued in the timer3 arrays and
 * paced by timer3's interval.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using meltaLixCustom01.Properties;
using System.Text;

namespace meltaLixCustom01
{
    public partial class meltaLixRFGW : Form
    {
        private Label COM_label;
        private ComboBox COM_comboBox;
        private Label label2;
        private Label present_password_label;
        private GroupBox changePW;
        private Button WritenewPW;
        private TextBox newPWtext;
        private Label NewPassword;
        private GroupBox LowVoltageAlarm;
        private TextBox LowVoltageSetting;
        private Button UpdateLowVoltageSetting;
        private Button ReadLowVoltageSetting;
        private Label LowVoltage;
        private Button simple_or_enhanced＿button;
        private GroupBox Ack_groupBox;
        private Button set_send_ack_setting_button;
        private Button get_send_ack_setting_button;
        private CheckBox TAG_ACK_checkBox;
        private GroupBox TransmissionMethod;
        private Button set_wifi_or_lan_button;
        private Button get_wifi_or_lan_button;
        private RadioButton LANradioButton;
        private RadioButton WIFIradioButton;
        private Label label4;
        private GroupBox IP_port_groupBox;
        private TextBox Port_No_textBox;
        private Label label9;
        private Button set_IP_port_settings_button;
        private Button get_IP_port_settings_button;
        private Label label8;
        private RadioButton IP_radioButton;
        private RadioButton Domain_radioButton;
        private Label label7;
        private GroupBox Xfer_Interval_groupBox;
        private Button set_GPRSinterval_button;
        private Button get_GPRSinterval_button;
        private Label label11;
        private TextBox GPRS_Interval_textBox;
        private Label label10;
        private GroupBox PowOffSendInterval_groupBox;
        private Button set_GPRSintervalWhenExPowOff_button;
        private Button GPRSintervalWhenExPowOff_button;
        private Label label13;
        private TextBox ExPowOffInterval_textBox;
        private Label label12;
        private GroupBox WiFi_groupBox;
        private Button setWiFiParam_button;
        private Button getWiFiParam_button;
        private TextBox SSIDtextBox;
        private TextBox WiFiPassword_textBox;
        private Label label15;
        private Label label14;
        private GroupBox RFgroupBox;
        private Button setRF_onoff_button;
        private Button getRF_onoff_button;
        private CheckBox RFcheckBox;
        private GroupBox Clear_Queue_groupBox;
        private Button Clear_Queue_button;
        private GroupBox AutoReboot_groupBox;
        private Label label19;
        private CheckBox setAutoReboot_checkBox;
        private Button set_AutoReboot_settings_button;
        private Button get_AutoReboot_settings_button;
        private TextBox AutoRebootInterval_textBox;
        private Label label17;
        private GroupBox Protocol_groupBox;
        private Button set_UDP_TCP_button;
        private Button get_UDP_TCP_button;
        private RadioButton TCPradioButton;
        private RadioButton UDPradioButton;
        private Label label21;
        private GroupBox SetSensor_groupBox;
        private ComboBox TagChannel_comboBox;
        private Button get_all_tag_settings_button;
        private Button Del_All_Tags_button;
        private Button Del_a_Tag_button;
        private Button Add_a_Tag_button;
        private TextBox TagID_textBox;
        private Label label22;
        private GroupBox Reboot_groupBox;
        private Button Reboot_button;
        private GroupBox RF_restart_groupBox;
        private Label label25;
        private Button RF_restart_button;
        private Button get_RF_restart_button;
        private Label label24;
        private TextBox RFNORECTIMEtextBox;
        private Label label26;
        private GroupBox Init_Tracker_groupBox;
        private Button Init_Tracker_button;
        public string cmdkindstr;
        private Button connect_button;
        private Button update_config_all_button;
        private Button save_com_log_button;
        private Button send_cmd_button;
        private Button get_all_settings_button;
        private Label command_label;
        private TextBox command_textBox;
        public string[] WkTextArr;
        public int lpw;
        private SerialPort serialPort1;
        private Label Version_label;
        private Label Version_value_label;
        private Label IMEI_value_label;
        private Label IMEI_label;
        private Label Ready_label;
        private CheckBox Server_ACK_checkBox;
        private CheckBox Close_SMS_checkBox;
        private ListBox COMLOG_listBox;
        private Label labelLog;
        private Timer timer1;
        private Timer timer2;
        private Button COMLOG_Clear_button;
        private Button pause_COMLOG_disp_button;
        private Label Cmd_OK_label;
        private Label Cmd_NG_label;
        private Label WiFiVer_label;
        private Label WiFi_Version_label;
        private TextBox IP_Domain_textBox;
        private Timer timer3;
        private Label label1;
        private Label label3;
        private Label label5;
        private Label BatteryVoltage_label;
        private Label SupplyVoltage_label;
        private Label SupplyVolValue_label;
        private Label BatteryVolValue_label;
        private Label label6;
        private ComboBox TagData_comboBox;
        private Label TagInfoRegedCnt_label;
        private Label label16;
        private GroupBox ResetGWsettings_groupBox;
        private Button ResetGWsettings_button;
        private Button Back2Menu_button;
        private Timer timer4;
        private Button button2;
        private GroupBox groupBox1;
        private Button button3;
        private Timer timer5;
        private Label label18;
        private Label label20;
        private Label label23;
        private Timer timer6;
        private Timer timer7;
        private OpenFileDialog openFileDialog;
        private Button button1;
        public string password = "000000";
        public bool connectsw = false;
        public bool portOKsw = false;
        /// <summary>
        /// Scratch flag that changes meaning with its last writer: simple_button_onoffs and onoffs
        /// store whether serialPort1 is open, while enhanced_button_onoffs stores whether the form
        /// is in enhanced mode.
        /// </summary>
        public bool onoffsw = false;
        /// <summary>
        /// Set only by go_simple and go_enhanced. Go_WorkingState reads it to decide which layout
        /// to reapply, and Guide2Guide3 reads it to decide which guide windows to request.
        /// </summary>
        public bool inSimpleMode = true;
        public bool chkpasswd = false;
        public bool passwdchked = false;
        public bool chkIMEI = false;
        public bool IMEIchked = false;
        public bool chkSIOOK_NG = false;
        public bool cmdend = true;
        public bool inSending = false;
        public string ResText = "";
        public int lcnt = 0;
        public bool connectBmouseEnter = false;
        public bool connectBmouseDown = false;
        public bool connect1st = true;
        public int TagCnt = 0;
        public int T147ix = 0;
        public int tagtypewk = 0;
        public bool pause_COMLOG_sw = false;
        private IContainer components = null;

        /// <summary>
        /// Timers 1 and 7 are enabled here, after the controls exist. Load enables timer7 again
        /// once initialization has finished.
        /// </summary>
        public meltaLixRFGW()
        {
            // While meltalixMenu.portList is null or empty the form stays minimized and hidden. Null
            // and zero length are treated alike here and in every later check.
            if (meltalixMenu.portList == null)
            {
                WindowState = FormWindowState.Minimized;
                LogWrite("RF Visible=false 200");
                Visible = false;
            }
            else if (meltalixMenu.portList.Length == 0)
            {
                WindowState = FormWindowState.Minimized;
                LogWrite("RF Visible=false 207");
                Visible = false;
            }

            // The designer-generated setup creates serialPort1, the timers and every control, so
            // it must run before any code that touches them, such as the timer enables below.
            InitializeComponent();
            if (meltalixMenu.portList == null)
            {
                WindowState = FormWindowState.Minimized;
                LogWrite("RF Visible=false 214");
                Visible = false;
            }
            else if (meltalixMenu.portList.Length == 0)
            {
                WindowState = FormWindowState.Minimized;
                LogWrite("RF Visible=false 218");
                Visible = false;
            }
            // timer1's interval is changed later: 1000 ms in Go_WorkingState, and 500 ms when no
            // port is found or the port is closed in enhanced mode.
            timer1.Enabled = true;
            timer7.Enabled = true;
        }

        /// <summary>
        /// Order matters here. go_simple sets inSimpleMode and the simple-mode width first, ReadIni
        /// fills chkSIOOKstrs, and only then does Do_Init_Processes fill the port list and possibly
        /// call Go_WorkingState, which compares Width against SimpleModeWidth.
        /// </summary>
        private void MeltaLixRFGW_Load(object sender, EventArgs e)
        {
            LogWrite("\n\n\n---------------- RF ------------------\n\n");
            go_simple();
            WatchInOut("Load");
            ReadIni();

            Do_Init_Processes();
            timer7.Enabled = true;
            WatchInOut("End of Load");
        }

        /// <summary>
        /// The window is shown only when portList has entries and meltalixMenu.RFGWReturning2Menu
        /// is false. The port open, layout check and RFGWstat = StatWorking steps run whatever the
        /// visibility outcome.
        /// </summary>
        private void Go_WorkingState()
        {
            LogWrite("RF Go_WorkingState");
            if (meltalixMenu.portList == null)
            {
                WindowState = FormWindowState.Minimized;
                LogWrite("RF Visible=false 256");
                Visible = false;
            }
            else if (meltalixMenu.portList.Length == 0)
            {
                WindowState = FormWindowState.Minimized;
                LogWrite("RF Visible=false 260");
                Visible = false;
            }
            else
            {
                if (meltalixMenu.RFGWReturning2Menu == false)
                {
                    if (meltalixMenu.portList != null)
                    {
                        if (meltalixMenu.portList.Length != 0)
                        {
                            WindowState = FormWindowState.Normal;
                            // thisShowStat keeps Show from running more than once; later calls
                            // only restore the window state. It is set before Show, which
                            // VisibleChanged checks.
                            if (thisShowStat == false) { thisShowStat = true; Show(); }
                            ShowInTaskbar = true;
                            LogWrite("this.Show(); at RFGW 278");
                            Refresh();
                        }
                    }
                }
            }

            // ToOpenQ runs only when the port is closed. When the port is already open, only the
            // connect button image is updated to the on state.
            timer1.Interval = 1000;
            if (!serialPort1.IsOpen)
            {
                LogWrite("RF Go_WorkingState ToOpenQ");
                ToOpenQ();
            }
            else
            {
                if (connect_button.BackgroundImage != Resources.QbuttonOn)
                    connect_button.BackgroundImage = Resources.QbuttonOn;
            }

            // The width test picks the layout to reapply. For example, if inSimpleMode is true but
            // Width is still above SimpleModeWidth from enhanced mode, go_simple runs. If the
            // width already matches the mode, no relayout happens.
            if (inSimpleMode)
            {
                if (this.Width > (SimpleModeWidth)) go_simple();
            }
            else
            {
                if (!(this.Width > (SimpleModeWidth))) go_enhanced();
            }

            WindowState = FormWindowState.Normal;
            meltalixMenu.RFGWstat = StatWorking;
            LogWrite("RF End of Go_WorkingState");
        }

        /// <summary>
        /// Sizes the ring buffers to their configured maxima, then populates the port combo box and
        /// chooses the state. A null buffer is allocated and filled with empty strings. A buffer of
        /// a different length is resized, keeping the entries that fit, and any new slots are
        /// blanked. For example, a sendRingBuf of length 2 with a maximum of 4 keeps entries 0 and
        /// 1 and sets entries 2 and 3 to "".
        /// </summary>
        private void Do_Init_Processes()
        {
            LogWrite("RFGW Do_Init_Processes");

            // In test mode, small fixed sizes replace the maxima before any allocation, so every
            // resize below uses them.
            if (RingBufTestON)  // リングバッファサイズ確認用 Test Mode  2024.03.13
            {
                LogWrite("RF Resize for TEST");
                sendRingBufWIxMax = 4;
                recvRingBufWIxMax = 32;
                recvLINERingBufWIxMax = 64;
            }

            if (sendRingBuf == null)  // リングバッファ初期化 2024.03.11
            {
                LogWrite("RF sendRingBuf == null");
                // Array.Resize on a null reference allocates a new array of the requested length,
                // so the null and resize cases share the same call.
                Array.Resize(ref sendRingBuf, sendRingBufWIxMax);
                for (int ix = 0; ix < sendRingBufWIxMax; ix++)
                    sendRingBuf[ix] = "";
            }
            else if (sendRingBuf.Length != sendRingBufWIxMax)
            {
                LogWrite("RF sendRingBuf.Length != sendRingBufWIxMax");
                int oix = sendRingBuf.Length;
                Array.Resize(ref sendRingBuf, sendRingBufWIxMax);
                // Shrinking drops the trailing entries. This loop only runs when the new length
                // exceeds the old one.
                for (int ix = oix; ix < sendRingBufWIxMax; ix++)
                    sendRingBuf[ix] = "";
            }
            LogWrite("RF sendRingBuf 初期化完了 sendRingBuf.Length=" + sendRingBuf.Length.ToString());

            LogWrite("RF recvRingBuf 初期化");
            if (recvRingBuf == null)  //  2024.03.13
            {
                LogWrite("RF recvRingBuf == null");
                // recvRingBuf, recvRingBufwNL and recvRingBufEndswNL are resized and blanked
                // together so the three stay the same length and any index is valid in all of
                // them.
                Array.Resize(ref recvRingBuf, recvRingBufWIxMax);
                Array.Resize(ref recvRingBufwNL, recvRingBufWIxMax);
                Array.Resize(ref recvRingBufEndswNL, recvRingBufWIxMax);
                for (int ix = 0; ix < recvRingBufWIxMax; ix++)
                {
                    recvRingBuf[ix] = "";
                    recvRingBufwNL[ix] = false;
                    recvRingBufEndswNL[ix] = false;
                }
            }
            else if (recvRingBuf.Length != recvRingBufWIxMax)
            {
                LogWrite("RF recvRingBuf.Length != recvRingBufWIxMax");
                int oix = recvRingBuf.Length;
                Array.Resize(ref recvRingBuf, recvRingBufWIxMax);
                Array.Resize(ref recvRingBufwNL, recvRingBufWIxMax);
                Array.Resize(ref recvRingBufEndswNL, recvRingBufWIxMax);
                for (int ix = oix; ix < recvRingBufWIxMax; ix++)
                {
                    recvRingBuf[ix] = "";
                    recvRingBufwNL[ix] = false;
                    recvRingBufEndswNL[ix] = false;
                }
            }

            LogWrite("RF recvRingBuf 初期化完了 recvRingBuf.Length=" + recvRingBuf.Length.ToString() +
                " recvRingBufwNL.Length=" + recvRingBufwNL.Length.ToString() +
                " recvRingBufEnswNL.Length=" + recvRingBufEndswNL.Length.ToString()
            );

            if (recvLINERingBuf == null)
            {
                LogWrite("RF recvLINERingBuf == null");
                Array.Resize(ref recvLINERingBuf, recvLINERingBufWIxMax);
                for (int ix = 0; ix < recvLINERingBufWIxMax; ix++)
                    recvLINERingBuf[ix] = "";
            }
            else if (recvLINERingBuf.Length != recvLINERingBufWIxMax)
            {
                LogWrite("RF recvLINERingBuf.Length != recvLINERingBufWIxMax");
                int oix = recvLINERingBuf.Length;
                Array.Resize(ref recvLINERingBuf, recvLINERingBufWIxMax);
                for (int ix = oix; ix < recvLINERingBufWIxMax; ix++)
                    recvLINERingBuf[ix] = "";
            }
            LogWrite("RF recvLINERingBuf 初期化完了 recvLINERingBuf.Length=" + recvLINERingBuf.Length.ToString());

            if (meltalixMenu.portList == null)
            {
                WindowState = FormWindowState.Minimized;
                LogWrite("RF portList == null => Visible=false 403");
                Visible = false;
            }
            else if (meltalixMenu.portList.Length == 0)
            {
                WindowState = FormWindowState.Minimized;
                LogWrite("RF portList.Length == 0 => Visible=false 407");
                Visible = false;
            }
            // 　(リングバッファ) ここまで  2024.03.11

            if (meltalixMenu.RFGWstat > StatRet2Caller)
            {
                // Port list setup runs only while meltalixMenu.RFGWstat is above StatRet2Caller. The
                // list is cleared first so repeated runs do not add the ports twice.
                COM_comboBox.Items.Clear();

                // With no ports, the combo box is blanked, the form is hidden, the guide message
                // is shown, timer1 is set to 500 ms and RFGWstat drops to StatPreparing.
                if (meltalixMenu.portList == null)
                {
                    LogWrite("RF portList:NULL!!!");
                    COM_comboBox.Text = "";
                    WindowState = FormWindowState.Minimized;
                    LogWrite("RF Visible=false 426");
                    Visible = false;
                    LogWrite("RF Calling showGuide1Message frm Do_Init_Processes portList null");
                    if (meltalixMenu.RFGWstat > StatRet2Caller)
                    {
                        LogWrite("RF Calling showGuide1Message from Do_Init_Processes portList null 404");
                        showGuide1Message1();
                    }
                    timer1.Interval = 500;
                    meltalixMenu.RFGWstat = StatPreparing;
                }
                else if (meltalixMenu.portList.Length == 0)
                {
                    LogWrite("RF portList:NULL!!! (Length=0)");
                    COM_comboBox.Text = "";
                    WindowState = FormWindowState.Minimized;
                    LogWrite("RF Visible=false 444");
                    Visible = false;
                    LogWrite("RF Calling showGuide1Message frm Do_Init_Processes portList.Length = 0");
                    if (meltalixMenu.RFGWstat > StatRet2Caller)
                    {
                        LogWrite("RF Calling showGuide1Message frm Do_Init_Processes portList.Length = 0 421");
                        showGuide1Message1();
                    }
                    timer1.Interval = 500;
                    meltalixMenu.RFGWstat = StatPreparing;
                }
                else if ((meltalixMenu.portList.Length == 1) && (COM_comboBox.Text == ""))
                {
                    LogWrite("RF (meltalixMenu.portList.Length == 1) && (COM_comboBox.Text == '')");
                    COM_comboBox.Text = meltalixMenu.portList[0];
                    COM_comboBox.Items.Add(meltalixMenu.portList[0]);
                    Go_WorkingState();
                    LogTrace("RF At start set (some)" + COM_comboBox.Text);
                }
                else if (meltalixMenu.portList.Length != 0)
                {
                    LogWrite("RF meltalixMenu.portList.Length > 0");
                    // When candidatePorts is null the combo text is left as it was. An empty
                    // candidatePorts falls back to the first entry of portList.
                    if (candidatePorts != null)
                    {
                        if (candidatePorts.Length != 0)
                        {
                            COM_comboBox.Text = candidatePorts[0];
                        }
                        else
                            COM_comboBox.Text = meltalixMenu.portList[0];
                    }

                    // Items were cleared above, so this loop lists each port exactly once even
                    // when initialization runs again.
                    for (int ix = 0; ix < meltalixMenu.portList.Length; ix++)
                    {
                        COM_comboBox.Items.Add(meltalixMenu.portList[ix]);
                    }
                    Go_WorkingState();
                    LogTrace("At start set (some)" + COM_comboBox.Text);
                }
                // timer1 is enabled in every branch of the port-list setup, including the no-port
                // case where its interval was just set to 500 ms.
                timer1.Enabled = true;
                LogWrite("RF Do_Init_Processes:Timer1 start!");
                // This forces the simple layout and sets inSimpleMode to true at the end of setup,
                // even if Go_WorkingState had just applied the enhanced layout.
                go_simple();
                // The log label is shown only when MyDebugON is set.
                labelLog.Visible = MyDebugON;

            }
            LogWrite("RF END of Do_Init_Processes");
        }

        /// <summary>
        /// Reads meltalix.ini from the current working directory using Shift-JIS. Every line
        /// between a start marker ([SIOOKstrs] or [RFGW]) and an end marker ([EndOfSIOOKstrs] or
        /// [EndOfRFGW]) is appended to chkSIOOKstrs. Markers are matched exactly, so a marker line
        /// with extra spaces is read as data. Either end marker closes either kind of section.
        /// </summary>
        private void ReadIni()
        {
            bool sw = false;
            string filepath = ".\\meltalix.ini";

            try
            {
                using (StreamReader reader = new StreamReader(filepath, Encoding.GetEncoding("shift_jis")))
                {
                    string line = "";
                    while ((line = reader.ReadLine()) != null)
                    {
                        if ((line == "[SIOOKstrs]") || (line == "[RFGW]")) sw = true;
                        else if ((line == "[EndOfSIOOKstrs]") || (line == "[EndOfRFGW]")) sw = false;
                        else
                            if (sw)
                            {
                                // A one-element array holding "" has its slot reused rather than
                                // grown. For example, starting from {""}, reading "A" gives {"A"},
                                // and then reading "B" resizes the array to 2 and gives {"A","B"}.
                                int cnt = chkSIOOKstrs.Length;
                                if ((cnt > 1) || (chkSIOOKstrs[0] != ""))
                                {
                                    Array.Resize(ref chkSIOOKstrs, chkSIOOKstrs.Length + 1);
                                    cnt++;
                                }
                                chkSIOOKstrs[cnt - 1] = line;
                            }
                    }

                }
            }
            catch (Exception ex)
            {
                ELogWrite("RF ReadIn:" + ex.Message);
            }

        }

        /// <summary>
        /// Only sets request flags on meltalixMenu (each Guide show flag together with a CallG or
        /// HideG flag). Both guides are requested hidden when the port is closed or the form is in
        /// enhanced mode.
        /// </summary>
        private void Guide2Guide3()
        {
            LogWrite("RF Guide2Guide3 Entry");
            try
            {
                if (serialPort1.IsOpen)
                {
                    if (inSimpleMode)
                    {
                        // LAN selected shows Guide3 and hides Guide2. Otherwise Guide3 is hidden
                        // and Guide2 is requested only when meltalixMenu.RF_Lora equals 3; for other
                        // values Guide2 is left as it was.
                        if (LANradioButton.Checked)
                        {
                            LogWrite("RF Guide2Guide3 offon");
                            meltalixMenu.Guide2_show = false;
                            meltalixMenu.HideG2 = true;
                            meltalixMenu.Guide3_show = true;
                            meltalixMenu.CallG3 = true;
                        }
                        else
                        {
                            LogWrite("RF Guide2Guide3 onoff");
                            meltalixMenu.Guide3_show = false;
                            meltalixMenu.HideG3 = true;
                            if (meltalixMenu.RF_Lora == 3)
                                meltalixMenu.Guide2_show = true;
                            if (meltalixMenu.RF_Lora == 3)
                                meltalixMenu.CallG2 = true;
                        }
                    }
                    else
                    {
                        LogWrite("RF Guide2Guide3 offoff");
                        meltalixMenu.Guide2_show = false;
                        meltalixMenu.HideG2 = true;
                        meltalixMenu.Guide3_show = false;
                        meltalixMenu.HideG3 = true;
                    }

                }
                else
                {
                    LogWrite("RF Guide2Guide3 offoff (Status:SIO close)");
                    meltalixMenu.Guide2_show = false;
                    meltalixMenu.HideG2 = true;
                    meltalixMenu.Guide3_show = false;
                    meltalixMenu.HideG3 = true;
                }
            }
            catch (Exception ex)
            {
                ELogWrite("RF simple_button_onoffs:" + ex.Message);
            }
        }

        /// <summary>
        /// The WiFi group's Enabled state follows only the WIFI radio button, not the port. Its get
        /// and set buttons, and the WiFi/LAN buttons, follow whether serialPort1 is open.
        /// Guide2Guide3 is called on both branches, so the guide requests are refreshed after every
        /// call.
        /// </summary>
        private void simple_button_onoffs()
        {
            WatchInOut("simple_button_onoffs");
            onoffsw = serialPort1.IsOpen;
            LogWrite("RF simple_button_onoffs:" + onoffsw.ToString() +
                    " WIFIradioButton:" + WIFIradioButton.Checked.ToString());
            //  "　WiFi設定"の表示制御　＋　Guide2,3表示制御   2024.06.21

            if (WIFIradioButton.Checked == false)
            {
                WiFi_groupBox.Enabled = false;
                LogWrite("RF G2G3 called by simple_button_onoffs WiFi F");
                Guide2Guide3();
            }
            else
            {
                WiFi_groupBox.Enabled = true;
                LogWrite("RF simple_button_onoffs : WiFi_groupBox.Enabled = true");
                LogWrite("RF G2G3 called by simple_button_onoffs WiFi T");
                Guide2Guide3();
            }
            // Because these buttons are disabled while the port is closed, the WiFi and
            // transmission-method commands cannot be issued until the port opens.
            getWiFiParam_button.Enabled = onoffsw;
            setWiFiParam_button.Enabled = onoffsw;
            get_wifi_or_lan_button.Enabled = onoffsw;
            set_wifi_or_lan_button.Enabled = onoffsw;

            LogWrite("RF End of simple_button_onoffs");
        }

        /// <summary>
        /// Controls visibility only, from !inSimpleMode, so it must run after inSimpleMode has been
        /// set. Enabled state is handled separately by onoffs, which means an enhanced group is
        /// usable only when it is visible and the port is open.
        /// </summary>
        private void enhanced_button_onoffs()
        {
            WatchInOut("enhanced_button_onoffs");
            onoffsw = !inSimpleMode;
            LogWrite("RF enhanced_button_onoffs:" + onoffsw.ToString());
            changePW.Visible = onoffsw;
            LowVoltageAlarm.Visible = onoffsw;
            Ack_groupBox.Visible = onoffsw;
            IP_port_groupBox.Visible = onoffsw;
            Xfer_Interval_groupBox.Visible = onoffsw;
            AutoReboot_groupBox.Visible = onoffsw;
            PowOffSendInterval_groupBox.Visible = onoffsw;
            RFgroupBox.Visible = onoffsw;
            Clear_Queue_groupBox.Visible = onoffsw;
            RF_restart_groupBox.Visible = onoffsw;
            Init_Tracker_groupBox.Visible = onoffsw;
            Protocol_groupBox.Visible = onoffsw;
            SetSensor_groupBox.Visible = onoffsw;
            Reboot_groupBox.Visible = onoffsw;
            groupBox1.Visible = onoffsw;
            get_all_settings_button.Visible = onoffsw;
            update_config_all_button.Visible = onoffsw;
            save_com_log_button.Visible = onoffsw;
            command_label.Visible = onoffsw;
            command_textBox.Visible = onoffsw;
            send_cmd_button.Visible = onoffsw;

            LogWrite("RF End of enhanced_button_onoffs");
        }

        /// <summary>
        /// Enables or disables the log, command and every settings group from serialPort1.IsOpen.
        /// This is independent of mode, so it has to be called again whenever the port opens or
        /// closes.
        /// </summary>
        private void onoffs()
        {
            onoffsw = serialPort1.IsOpen;
            LogWrite("RF onoffs:" + onoffsw.ToString());
            get_all_settings_button.Enabled = onoffsw;
            update_config_all_button.Enabled = onoffsw;
            save_com_log_button.Enabled = onoffsw;
            COMLOG_Clear_button.Enabled = onoffsw;
            pause_COMLOG_disp_button.Enabled = onoffsw;
            command_label.Enabled = onoffsw;
            command_textBox.Enabled = onoffsw;
            send_cmd_button.Enabled = onoffsw;
            ResetGWsettings_groupBox.Enabled = onoffsw;
            changePW.Enabled = onoffsw;
            LowVoltageAlarm.Enabled = onoffsw;
            Ack_groupBox.Enabled = onoffsw;
            IP_port_groupBox.Enabled = onoffsw;
            Xfer_Interval_groupBox.Enabled = onoffsw;
            AutoReboot_groupBox.Enabled = onoffsw;
            PowOffSendInterval_groupBox.Enabled = onoffsw;
            RFgroupBox.Enabled = onoffsw;
            Clear_Queue_groupBox.Enabled = onoffsw;
            RF_restart_groupBox.Enabled = onoffsw;
            Init_Tracker_groupBox.Enabled = onoffsw;
            Protocol_groupBox.Enabled = onoffsw;
            SetSensor_groupBox.Enabled = onoffsw;
            Reboot_groupBox.Enabled = onoffsw;
            groupBox1.Enabled = onoffsw;

            LogWrite("RF End of onoffs");
        }

        /// <summary>
        /// Sets fixed pixel positions for the simple layout. simple_button_onoffs runs before the
        /// repositioning. The later enhanced_button_onoffs call hides the enhanced-only groups
        /// because inSimpleMode is already true.
        /// </summary>
        private void go_simple()
        {
            LogWrite("RF go_simple");
            inSimpleMode = true;
            simple_button_onoffs();
            // The button text names the other mode, the one a click would switch to.
            simple_or_enhanced＿button.Text = " 詳細  設定";
            Top = 10;
            Left = 10;
            Width = SimpleModeWidth;
            Height = SimpleModeHeight;
            LogWrite("RF go_simple Width=" + Width.ToString() +" "+ Width.ToString());
            simple_or_enhanced＿button.Left = 300;
            Back2Menu_button.Left = 300;
            Ready_label.Top = 230;
            IMEI_label.Left = 10;
            IMEI_label.Top = 250;
            IMEI_value_label.Left = 54;
            IMEI_value_label.Top = 250;
            Version_label.Left = 10;
            Version_label.Top = 270;
            Version_value_label.Left = 48;
            Version_value_label.Top = 270;
            Cmd_OK_label.Left = 231;
            Cmd_OK_label.Top = 5;
            Cmd_NG_label.Left = 277;

            TransmissionMethod.Left = 39;
            TransmissionMethod.Top = 31;
            WiFi_groupBox.Left = 74;
            WiFi_groupBox.Top = 113;

            changePW.Left = 200;
            changePW.Top = 77;
            IP_port_groupBox.Left = 10;
            IP_port_groupBox.Top = 292;
            Protocol_groupBox.Left = 10;
            Protocol_groupBox.Top = 306;
            LowVoltageAlarm.Left = 212;
            LowVoltageAlarm.Top = 230;

            Xfer_Interval_groupBox.Left = 244;
            Xfer_Interval_groupBox.Top = 230;

            label23.Left = 246;
            label23.Top = 23;


            // onoffs runs before enhanced_button_onoffs, so Enabled and Visible are both settled
            // before Refresh repaints the window.
            onoffs();
            enhanced_button_onoffs();
            Refresh();
            LogWrite("RF End of go_simple");
        }

        /// <summary>
        /// Switching to enhanced mode first requests that both guide windows be hidden. The groups
        /// are made visible before they are moved, and the Enabled states are then set by onoffs.
        /// </summary>
        private void go_enhanced()
        {
            LogWrite("RF go_enhanced");
            inSimpleMode = false;
            meltalixMenu.HideG2 = true;
            meltalixMenu.HideG3 = true;
            enhanced_button_onoffs();
            simple_or_enhanced＿button.Text = " 簡易  設定";
            Width = EnhancedModeWidth;
            LogWrite("Width=" + Width.ToString());
            Height = EnhancedModeHeight;
            simple_or_enhanced＿button.Left = 436;
            Back2Menu_button.Left = 436;

            // ytop is the shared row for the status labels along the bottom of the enhanced
            // layout.
            int ytop = 475;
            Ready_label.Left = 5;
            Ready_label.Top = ytop;
            SupplyVoltage_label.Left = 135;
            SupplyVoltage_label.Top = ytop;
            SupplyVolValue_label.Left = 230;
            SupplyVolValue_label.Top = ytop;
            BatteryVoltage_label.Left = 295;
            BatteryVoltage_label.Top = ytop;
            BatteryVolValue_label.Left = 395;
            BatteryVolValue_label.Top = ytop;
            IMEI_label.Left = 475;
            IMEI_label.Top = ytop;
            IMEI_value_label.Left = 515;
            IMEI_value_label.Top = ytop;
            Version_label.Left = 715;
            Version_label.Top = ytop;
            Version_value_label.Left = 750;
            Version_value_label.Top = ytop;
            WiFiVer_label.Left = 920;
            WiFiVer_label.Top = ytop;
            WiFi_Version_label.Left = 980;
            WiFi_Version_label.Top = ytop;
            Cmd_OK_label.Left = 826;
            Cmd_OK_label.Top = 5;
            Cmd_NG_label.Left = 872;
            Cmd_NG_label.Top = 5;
            TransmissionMethod.Left = 500;
            TransmissionMethod.Top = 37;
            WiFi_groupBox.Left = 517;
            WiFi_groupBox.Top = 119;

            changePW.Left = 10;
            changePW.Top = 31;
            IP_port_groupBox.Left = 10;
            IP_port_groupBox.Top = 113;
            Protocol_groupBox.Left = 10;
            Protocol_groupBox.Top = 338;
            LowVoltageAlarm.Left = 209;
            LowVoltageAlarm.Top = 30;

            Xfer_Interval_groupBox.Left = 244;
            Xfer_Interval_groupBox.Top = 130;

            label23.Left = 389;
            label23.Top = 22;

            onoffs();
            // While the port is closed, timer1 is set to 500 ms and enabled.
            if (!serialPort1.IsOpen)
            {
                timer1.Interval = 500;
                timer1.Enabled = true;
            }
            Refresh();
            LogWrite("End of go_enhanced");
        }
        // ポートの名前一覧を取得
        public static string[] GetDeviceNames()
        {
            ArrayList deviceNameList = new ArrayList();
            Regex comPortRegex = new Regex("(COM[1-9][0-9]?[0-9]?)");
            using (ManagementClass mc = new ManagementClass("Win32_PnPEntity"))
            using (ManagementObjectCollection allObjs = mc.GetInstances())
            foreach (ManagementObject obj in allObjs)
            {
                object o;
                // Each ManagementObject is disposed right after its Name is read. Entries with no
                // Name are skipped.
                using (obj) o = obj.GetPropertyValue("Name");
                if (o == null)
                    continue;
                string deviceName = o.ToString();
                // IsMatch searches anywhere in the name, so the port may appear inside a longer
                // description.
                if (comPortRegex.IsMatch(deviceName))
                {
                    deviceNameList.Add(deviceName);
                }
            }

            if (deviceNameList.Count > 0)
            {
                string[] ret = new string[deviceNameList.Count];
                int ix = 0;
                foreach (Object deviceNameItem in deviceNameList)
                {
                    ret[ix++] = deviceNameItem.ToString();
                }
                return ret;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Restarts the title queue with the message for 2000 ms, then adds five blank/message
        /// pairs of 500 ms and 1500 ms, giving 12000 ms in total. Right after DispTTLB0 the read
        /// index is 0 and the write index is 1, so each following call goes to DispTTLBnx.
        /// </summary>
        private void DispTTLBblink(string dispstr)
        {
            DispTTLB0(dispstr, 2000);
            DispTTLB("", 500);
            DispTTLB(dispstr, 1500);
            DispTTLB("", 500);
            DispTTLB(dispstr, 1500);
            DispTTLB("", 500);
            DispTTLB(dispstr, 1500);
            DispTTLB("", 500);
            DispTTLB(dispstr, 1500);
            DispTTLB("", 500);
            DispTTLB(dispstr, 1500);
        }

        /// <summary>
        /// When the read index has caught up with the write index, the queue is treated as drained
        /// and restarted fresh. Otherwise the message goes to DispTTLBnx.
        /// </summary>
        private void DispTTLB(string dispstr, int dispinterval)
        {
            if (timer3arrayrix >= timer3arraywix)
                DispTTLB0(dispstr, dispinterval);
            else
                DispTTLBnx(dispstr, dispinterval);
        }

        /// <summary>
        /// Shows the message in the title bar immediately as ttldisp, five spaces, then the
        /// message. The queue is reset to this single entry (write index ends at 1, read index at
        /// 0) and timer3 is started with the given interval. An empty message leaves the title as
        /// ttldisp followed by the spaces.
        /// </summary>
        private void DispTTLB0(string disp0, int dispinterval)
        {
            LogWrite("RF DispTTLB0 " + disp0 + " " + dispinterval.ToString());
            this.Text = ttldisp + "     " + disp0;
            timer3arraywix = 0;
            timer3.Interval = dispinterval;
            // Resizing both arrays to length 1 discards any pending entries, so a new DispTTLB0
            // replaces the whole earlier sequence.
            Array.Resize(ref timer3intervals, 1);
            timer3intervals[timer3arraywix] = dispinterval;
            Array.Resize(ref timer3dispmsgs, 1);
            timer3dispmsgs[timer3arraywix++] = ttldisp + "     " + disp0;
            timer3arrayrix = 0;
            timer3.Enabled = true;
        }
    }
}

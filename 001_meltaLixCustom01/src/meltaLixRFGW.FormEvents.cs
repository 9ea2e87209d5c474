/*
 * Drives the gateway form's visibility from status values shared on meltalixMenu (MenuStat,
 * RFGWstat, showstatg1 to showstatg3, portList, RFGWReturning2Menu), mainly from a periodic timer
 * tick that shows, minimizes or hides the window. The tick and the VisibleChanged handler share
 * the thisShowStat flag. The tick sets the flag before calling Show, and VisibleChanged hides the
 * window whenever its visibility disagrees with the flag, so any Show that is not preceded by
 * setting thisShowStat is undone. SizeChanged pins the window to one of two fixed sizes, and most
 * other handlers only log.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO; // クラス File
using System.IO.Ports; // SerialPort
using System.ComponentModel.Design.Serialization;
using System.Reflection.Emit;
using System.Runtime.InteropServices.ComTypes;

namespace meltaLixCustom01 {
    public partial class meltaLixRFGW : Form {

        /// <summary>
        /// Runs once per timer7 interval and first logs the values it branches on, so each tick
        /// leaves a trace. All the state handling below runs only when RF_Lora equals 3; otherwise
        /// the tick just advances the counter and logs its end.
        /// </summary>
        private void timer7_Tick(object sender, EventArgs e) {

            LogWrite("RFGW ステート管理 T7 Width=" + this.Width.ToString()
                + " Interval=" + timer7.Interval.ToString()
                + " MenuStat=" + meltalixMenu.MenuStat.ToString()
                + " RFGWstat=" + meltalixMenu.RFGWstat.ToString()
                + " showstatg1=" + meltalixMenu.showstatg1.ToString()
                + " timer1.Enabled=" + timer1.Enabled.ToString());

            // T7counter cycles from 0 up to T7counterMAX-1 and wraps. For example, with
            // T7counterMAX 4 it goes 1, 2, 3, 0, so it never grows without bound on a long run.
            T7counter++;
            T7counter %= T7counterMAX;

            if (meltalixMenu.RF_Lora == 3)
            {
                // When either of the other two status values is StatWorking, the form is forced
                // back to normal and visible. thisShowStat is set so that VisibleChanged does not
                // hide it again.
                if ((meltalixMenu.showstatg2 == StatWorking) || (meltalixMenu.showstatg3 == StatWorking))//LoRA QRP のNo26 強制的に前に出す処置。←他のへやに出ていってもついていくのを防いでる
                {
                    LogWrite("RF T7 5000 G2orG3 is working => this.Show");
                    this.Show();
                    thisShowStat = true;
                    this.Visible = true;
                    WindowState = FormWindowState.Normal;
                }
                // Because this runs on every tick, timer1 is switched back on within one timer7
                // interval after anything turns it off, unless InTimer1 is set at that moment.
                if (!timer1.Enabled && !InTimer1) timer1.Enabled = true;

                // Calls set_read_the_IMEI only while portOKsw is true, Version_value_label is
                // empty and IsPortOKctrl is 0 or below or above 7. For IsPortOKctrl 1 through 7
                // the call is skipped. Because the condition is checked each tick, the call
                // repeats for as long as the label stays empty.
                if (portOKsw && Version_value_label.Text == "" && (IsPortOKctrl <= 0 || 7 < IsPortOKctrl))
                {
                    LogWrite("T7 Call 801");
                    set_read_the_IMEI(password);
                }



                if (meltalixMenu.showstatg1 == StatRet2Caller)
                {//Retをきっかけにする場合は自力でデフォルトに戻す
                    LogWrite("showstatg1 == StatRet2Caller");
                    // Both of the first two branches need no menu return in progress. The first
                    // catches a null port list and the second an empty one. In either case the
                    // form is hidden and minimized unless ToOpenQsw is set, and showGuide1Message1
                    // runs only when RFGWstat is above StatRet2Caller. A non-empty list, or a
                    // pending return, falls to the last branch.
                    if (meltalixMenu.portList == null && !meltalixMenu.RFGWReturning2Menu)
                    {
                        if (!ToOpenQsw)
                        {
                            this.Visible = false;
                            WindowState = FormWindowState.Minimized;
                            LogWrite("Calling showGuide1Message from timer7_Tick");
                            if (meltalixMenu.RFGWstat > StatRet2Caller)
                            {//不正ルートで実行されないように
                                showGuide1Message1();
                            }
                        }
                    }
                    else
                    if ((meltalixMenu.portList == null || meltalixMenu.portList.Length == 0) && !meltalixMenu.RFGWReturning2Menu)
                    {
                        if (!ToOpenQsw)
                        {
                            this.Visible = false;
                            WindowState = FormWindowState.Minimized;
                            LogWrite("Calling showGuide1Message from timer7_Tick");
                            if (meltalixMenu.RFGWstat > StatRet2Caller)
                            {//不正ルートで実行されないように
                                showGuide1Message1();
                            }
                        }
                    }
                    else
                    {

                        // Relies on the status constants being ordered. The form comes forward
                        // only when MenuStat is at most StatPreparing, RFGWstat is at least
                        // StatPreparing and RFGWReturning2Menu is false.
                        if (meltalixMenu.MenuStat <= StatPreparing
                            && meltalixMenu.RFGWstat >= StatPreparing
                            && !meltalixMenu.RFGWReturning2Menu)
                        {
                            // メニューに戻ってくるときに前に持ってくる

                            LogWrite("this.Show(); at RFGW 4188");
                            WindowState = FormWindowState.Normal;
                            ShowInTaskbar = true;
                            // thisShowStat stops Show from being called again on every tick once
                            // the window is up. It is set before Show, which VisibleChanged checks.
                            if (!thisShowStat)
                            {
                                if (!ToOpenQsw)
                                {
                                    LogWrite("this.Show() 4652 Visible!?");
                                    thisShowStat = true;
                                    this.Show();
                                }
                            }
                            // Set again outside the ToOpenQsw check, so the flag is true even when
                            // Show was skipped. Later ticks then never call Show, and a later
                            // VisibleChanged treats the window as one that should be visible.
                            thisShowStat = true;
                        }
                    }
                }
                else if (meltalixMenu.showstatg1 == StatRet2Menu)
                {//自力でクリア      RettoDefaultWait処理直後であるためにWaitが立つ
                    // Moves both RFGWstat and showstatg1 to StatRet2Caller and sets
                    // RFGWReturning2Menu before CloseIsHide. The next tick therefore takes the
                    // StatRet2Caller branch with the return flag set and does not bring the form
                    // back.
                    LogWrite("showstatg1 == StatRet2Menu => Caller");
                    meltalixMenu.RFGWReturning2Menu = true;
                    meltalixMenu.RFGWstat = StatRet2Caller;
                    meltalixMenu.showstatg1 = StatRet2Caller;// 戻り先は一箇所で
                    LogWrite("RF 4740 showstatg1 = StatRet2Caller");
                    CloseIsHide();
                }
                else if (meltalixMenu.MenuStat == StatPreparing && meltalixMenu.showstatg1 <= StatPreparing)
                {
                    // While the port is not OK, the connect button gets the off image. The form is
                    // shown only when showstatg1 is still below StatPreparing and portList is
                    // non-null and non-empty, and Show is guarded by thisShowStat as elsewhere.
                    if (meltalixMenu.RFGWstat >= StatPreparing && !meltalixMenu.RFGWReturning2Menu)
                    {
                        if (!portOKsw) connect_button.BackgroundImage = global::meltaLixCustom01.Properties.Resources.QbuttonOff;
                        if (meltalixMenu.showstatg1 < StatPreparing)
                        {
                            if (meltalixMenu.portList != null)
                            {
                                if (meltalixMenu.portList.Length != 0)
                                {
                                    WindowState = FormWindowState.Normal;
                                    ShowInTaskbar = true;
                                    if (!thisShowStat) { thisShowStat = true; this.Show(); }
                                    LogWrite("this.Show(); at RFGW 4234");
                                }
                            }
                        }
                    }
                }
            }
            // Logged on every tick, whatever RF_Lora is, so each tick's end is traceable.
            LogWrite("END of T7tick " + this.Width.ToString() + " " + WindowState.ToString() + " " + ShowInTaskbar.ToString());
        }

        private void meltaLixRFGW_ResizeBegin(object sender, EventArgs e)
        {
            LogWrite("--- meltaLixRFGW_ResizeBegin ---");
        }

        private void meltaLixRFGW_MouseClick(object sender, MouseEventArgs e)
        {
            LogWrite("--- meltaLixRFGW_MouseClick --- " + e.Location.ToString());
        }

        private void meltaLixRFGW_MouseHover(object sender, EventArgs e) {
        }

        private void meltaLixRFGW_MouseMove(object sender, MouseEventArgs e)
        {
            // Logs only when the pointer is within the top three pixels of the client area.
            if (e.Y < 3) LogWrite("-!!!- " + this.Text);
        }

        private void meltaLixRFGW_MouseDown(object sender, MouseEventArgs e)
        {
            LogWrite("!!! " + this.Text);
        }

        private void button2_Click(object sender, EventArgs e) {
            // Starting from 0, dbgwk alternates between 1 and 0. The first click toggles
            // ShowInTaskbar, the second toggles ShowIcon, and the cycle then repeats.
            dbgwk++;
            if (dbgwk == 1) ShowInTaskbar = !ShowInTaskbar; else ShowIcon = !ShowIcon;
            dbgwk %= 2;
        }

        private void COM_comboBox_Enter(object sender, EventArgs e)
        {
            LogWrite("Enter!!!!");
        }

        private void meltaLixRFGW_Shown(object sender, EventArgs e)
        {
            LogWrite("meltaLixRFGW_Shown");
        }

        private void meltaLixRFGW_SizeChanged(object sender, EventArgs e)
        {
            LogWrite("meltaLixRFGW_SizeChanged");
            LogWrite("RF SizeChanged Size=" + this.Size.ToString() +
                " Visible = " + this.Visible.ToString() +
                " RFStat =" + meltalixMenu.RFGWstat.ToString() +
                " RFGWReturning2Menu=" + meltalixMenu.RFGWReturning2Menu.ToString() +
                " showstatg1=" + meltalixMenu.showstatg1.ToString() +
                " showstatg2=" + meltalixMenu.showstatg2.ToString() +
                " showstatg3=" + meltalixMenu.showstatg3.ToString());
            // Restores one of two fixed size pairs after any size change, so a resize has no
            // lasting effect. Assigning Width and Height here can raise SizeChanged again, but
            // that nested call assigns the same values and the size stays put.
            if (this.inSimpleMode)
            {
                this.Width = SimpleModeWidth;
                this.Height = SimpleModeHeight;
            }
            else
            {
                this.Width = EnhancedModeWidth;
                this.Height = EnhancedModeHeight;
            }
        }

        private void meltaLixRFGW_Leave(object sender, EventArgs e)
        {
            LogWrite("meltaLixRFGW_Leave");
        }

        private void meltaLixRFGW_Resize(object sender, EventArgs e)
        {
            LogWrite("meltaLixRFGW_ReSize");
        }

        private void meltaLixRFGW_VisibleChanged(object sender, EventArgs e)
        {
            LogWrite("meltaLixRFGW_VisibleChanged");
            LogWrite("RF VisibleChanged Size=" + this.Size.ToString() +
                " Visible = " + this.Visible.ToString() +
                " RFStat =" + meltalixMenu.RFGWstat.ToString() +
                " RFGWReturning2Menu=" + meltalixMenu.RFGWReturning2Menu.ToString() +
                " showstatg1=" + meltalixMenu.showstatg1.ToString() +
                " showstatg2=" + meltalixMenu.showstatg2.ToString() +
                " showstatg3=" + meltalixMenu.showstatg3.ToString());

            // On a mismatch, the form is shown again only when portList is non-null and non-empty,
            // thisShowStat is true and no menu return is pending. Every other mismatch hides it.
            // Either call brings Visible into line with thisShowStat, so any nested VisibleChanged
            // finds them equal and does nothing.
            if (this.Visible != thisShowStat)
            {//勝手に現れたときは隠す
                if (meltalixMenu.portList != null)
                {
                    if (meltalixMenu.portList.Length != 0)
                    {
                        if (thisShowStat && !meltalixMenu.RFGWReturning2Menu)
                            this.Show();
                        else this.Hide();
                    }
                    else
                        this.Hide();
                }
                else this.Hide();
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            send("#DU");
            RsltWaitF = true;
        }

        private void button1_Click_1(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージドリソースを破棄する場合は true、破棄しない場合は false。</param>
        protected override void Dispose(bool disposing) {
            // Disposes the designer's components container only on the disposing path, then lets
            // the base Form release its own resources.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

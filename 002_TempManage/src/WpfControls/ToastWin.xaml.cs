/*
 * Shows a small window with a message and closes it by itself after three seconds. Show creates
 * the window and a one-shot timer; because the timer's Elapsed handler runs off the UI thread, it
 * hands the Close call to the window's Dispatcher. Errors while opening or closing are swallowed.
 */
using System;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Effects;
using TempManage.Utils;

namespace TempManage.WpfControls
{
    /// <summary>
    /// ToastWin.xaml 的交互逻辑
    /// </summary>
    public partial class ToastWin : System.Windows.Window
    {
        public ToastWin()
        {
            InitializeComponent();
        }

        public static void Show(string messgae)
        {
            try
            {
                ToastWin toast = new ToastWin();
                toast.labMsg.Text = messgae;
                // The interval is in milliseconds: 3 * 1000 gives three seconds.
                System.Timers.Timer closeTimer = new System.Timers.Timer(3 * 1000);
                closeTimer.Enabled = true; //是否执行System.Timers.Timer.Elapsed事件；
                // Fires once; the timer is released when it has.
                closeTimer.AutoReset = false;
                closeTimer.Elapsed += (sender, e) =>
                {
                    closeTimer.Dispose();
                    if (toast == null) return;
                    // Close must run on the thread that owns the window, hence the dispatcher
                    // call.
                    toast.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            toast.Close();
                        }
                        catch (Exception ex)
                        {
                        }
                    }));
                };
                closeTimer.Start();
                // Show is non-modal, so the caller goes on at once while the toast stays open.
                toast.Show();
            }
            catch (Exception ex)
            {

            }
        }
    }
}

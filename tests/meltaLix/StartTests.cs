/*
 * Start puts the static meltalixMenu fields into the preparing state, builds and shows a
 * meltaLixRFGW form, pumps queued messages once, and returns the form; ConnectTests uses it as
 * well. Because these fields are static and shared, each call resets them before the form reads
 * them. The theory checks the layout with and without a port, and the fact checks that timer7
 * re-shows a hidden form.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using meltaLixCustom01;
using Xunit;

namespace Tests.MeltaLix
{
    public class StartTests
    {
        // The start as Main sets it up (RF gateway mode, menu and form preparing), then shown as
        // Application.Run shows it. With one port, the form opens that port by itself.
        internal static meltaLixRFGW Start(string port)
        {
            // A null port leaves portList null, and the form then stays hidden and minimized with
            // an empty port list.
            meltalixMenu.portList = port == null ? null : new[] { port };
            meltalixMenu.RF_Lora = 3;
            meltalixMenu.MenuStat = meltaLixRFGW.StatPreparing;
            meltalixMenu.RFGWstat = meltaLixRFGW.StatPreparing;
            meltalixMenu.RFGWReturning2Menu = false;
            meltalixMenu.showstatg1 = 0;
            var form = new meltaLixRFGW();
            form.Show();
            // Lets messages queued by Show run before the form is handed back.
            Application.DoEvents();
            return form;
        }

        [Theory]
        [InlineData("/dev/ttyUSB9")]
        [InlineData(null)]
        public void StartShowsSimpleLayoutOnlyWithAPort(string port)
        {
            using (var form = Start(port))
            {
                var combo = (ComboBox)typeof(meltaLixRFGW)
                    .GetField("COM_comboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                if (port == null)
                {
                    Assert.False(form.Visible);
                    Assert.Equal(FormWindowState.Minimized, form.WindowState);
                    Assert.Empty(combo.Items);
                }
                else
                {
                    Assert.True(form.Visible);
                    Assert.True(form.inSimpleMode);
                    Assert.Equal(form.SimpleModeWidth, form.Width);
                    Assert.Equal(port, combo.Text);
                    Assert.Equal(new object[] { port }, combo.Items.Cast<object>());
                    // With a port, startup moves the gateway state from preparing to working.
                    Assert.Equal(meltaLixRFGW.StatWorking, meltalixMenu.RFGWstat);
                }
                form.Close();
            }
        }

        // Back in the menu's preparing state, the hidden window is shown again by timer7 and
        // VisibleChanged keeps it shown.
        [Fact]
        public void PreparingTickShowsTheHiddenWindowAgain()
        {
            using (var form = Start("/dev/ttyUSB9"))
            {
                const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
                // CloseIsHide hides the window without closing it, so the form object stays
                // usable.
                typeof(meltaLixRFGW).GetMethod("CloseIsHide", Private).Invoke(form, null);
                Assert.False(form.Visible);

                // The tick handler is called directly with a null sender; DoEvents then lets the
                // show take effect before Visible is checked.
                typeof(meltaLixRFGW).GetMethod("timer7_Tick", Private).Invoke(form, new object[] { null, EventArgs.Empty });
                Application.DoEvents();
                Assert.True(form.Visible);
                form.Close();
            }
        }
    }
}

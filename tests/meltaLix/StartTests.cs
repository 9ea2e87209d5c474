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
        // Application.Run shows it.
        [Theory]
        [InlineData("/dev/ttyUSB9")]
        [InlineData(null)]
        public void StartShowsSimpleLayoutOnlyWithAPort(string port)
        {
            meltalixMenu.portList = port == null ? null : new[] { port };
            meltalixMenu.RF_Lora = 3;
            meltalixMenu.MenuStat = meltaLixRFGW.StatPreparing;
            meltalixMenu.RFGWstat = meltaLixRFGW.StatPreparing;
            meltalixMenu.RFGWReturning2Menu = false;
            meltalixMenu.showstatg1 = 0;
            using (var form = new meltaLixRFGW())
            {
                form.Show();
                Application.DoEvents();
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
                    Assert.Equal(meltaLixRFGW.StatWorking, meltalixMenu.RFGWstat);
                }
                form.Close();
            }
        }
    }
}

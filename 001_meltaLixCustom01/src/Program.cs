using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace meltaLixCustom01
{
    static class Program
    {
        /// <summary>
        /// Starts the RF gateway form as the menu would: the machine's serial ports, RF gateway
        /// mode (RF_Lora 3), menu and form preparing.
        /// </summary>
        [STAThread]
        static void Main()
        {
            meltalixMenu.portList = SerialPort.GetPortNames();
            meltalixMenu.RF_Lora = 3;
            meltalixMenu.MenuStat = meltaLixRFGW.StatPreparing;
            meltalixMenu.RFGWstat = meltaLixRFGW.StatPreparing;
            Application.Run(new meltaLixRFGW());
        }
    }
}

namespace meltaLixCustom01
{
    /// <summary>
    /// State shared between the menu and the RF gateway form: the ports found, the states
    /// (meltaLixRFGW.Stat*) and the show/hide requests for the guides.
    /// </summary>
    public static class meltalixMenu
    {
        public static string[] portList;
        public static int RFGWstat;
        public static int MenuStat;
        public static int showstatg1;
        public static int showstatg2;
        public static int showstatg3;
        public static bool RFGWReturning2Menu;
        public static int RF_Lora;
        public static bool Guide2_show;
        public static bool Guide3_show;
        public static bool CallG2;
        public static bool CallG3;
        public static bool HideG2;
        public static bool HideG3;
    }
}

namespace TempManage.Model
{
    /// <summary>
    /// Application preferences.
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// 时间 日期格式 0:yyyy-MM-dd HH:mm:ss 1:dd-MM-yyyy HH:mm:ss 2:MM-dd-yyyy HH:mm:ss
        /// </summary>
        public int DateTimeFormat { get; set; }
        /// <summary>
        /// 邮箱账号
        /// </summary>
        public string MailName { get; set; }

        /// <summary>
        /// 邮箱密码
        /// </summary>
        public string MailPassword { get; set; }

        /// <summary>
        /// 邮箱SMTP
        /// </summary>
        public string MailSMTP { get; set; }

        /// <summary>
        /// 邮箱ssl设置
        /// </summary>
        public bool MailSSL { get; set; }

        /// <summary>
        /// 邮箱端口
        /// </summary>
        public int MailPort { get; set; }

        /// <summary>
        /// Http 静态引用
        /// </summary>
        public string HttpUrl { get; set; }

        /// <summary>
        /// Logo
        /// </summary>
        public string Logo { get; set; }

        /// <summary>
        /// WEB 后台刷新地址
        /// </summary>
        public string WebUrl { get; set; }

        /// <summary>
        /// 软件语言
        /// </summary>
        public string SysLanguage { get; set; }

        /// <summary>
        /// 多通道绘制颜色
        /// </summary>
        public string[] MultChartColor { get; set; }

        /// <summary>
        /// FDA
        /// </summary>
        public bool FDA { get; set; }

        public Setting()
        {
            DateTimeFormat = 0;
            MailName = "";
            MailSMTP = "";
            MailSSL = true;
            // MailPort starts at -1, which is not a usable port. MailPassword is left null while
            // the other mail strings start empty.
            MailPort = -1;
            HttpUrl = "";
            Logo = "";
            WebUrl = "https://www.recorder-portal.example";
            SysLanguage = "en-US";
            // Five default colours as hex RGB strings, kept in this order.
            MultChartColor = new string[] { "#000000", "#0000FF", "#9932CC", "#DAA520", "#008000" };
            FDA = false;
        }

    }
}

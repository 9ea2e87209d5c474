/*
 * On startup, makes sure the OutPut, DB, Temp and Logs folders exist under the current working
 * directory, then sets the application's culture code. The code is stored on the engine and also
 * applied to the startup thread.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;

namespace TempManage
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Any failure while creating folders is swallowed, so startup goes on even when a
            // folder could not be made.
            try
            {
                // 初始化文件夹
                if (!Directory.Exists(Directory.GetCurrentDirectory() + "\\OutPut\\"))
                    Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\OutPut\\");
                if (!Directory.Exists(Directory.GetCurrentDirectory() + "\\DB\\"))
                    Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\DB\\");
                if (!Directory.Exists(Directory.GetCurrentDirectory() + "\\Temp\\"))
                    Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\Temp\\");
                if (!Directory.Exists(Directory.GetCurrentDirectory() + "\\Logs\\"))
                    Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\Logs\\");
            }
            catch (Exception)
            {
            }

            //设置语言为日文
            string cul = "ja";
            // Stores the culture code on the engine's static AppLanguage, so it matches the thread
            // cultures set next.
            TempManage.Engine.AppServer.AppLanguage = cul;
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(cul);
            // CurrentCulture governs number and date formatting, and CurrentUICulture governs
            // resource lookup; both are set here only for the current thread.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(cul);
        }
    }
}

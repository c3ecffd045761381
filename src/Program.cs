using System;
using System.Configuration;
using System.Windows.Forms;

namespace Updator
{
    static class Program
    {
        // The settings live in App.config (Updator.exe.config beside the program).
        public static string Mysqlserver = ConfigurationManager.AppSettings["Mysqlserver"];
        public static string appID = ConfigurationManager.AppSettings["appID"];
        public static string acno = ConfigurationManager.AppSettings["acno"];
        public static string DatabaseFilePassword = ConfigurationManager.AppSettings["DatabaseFilePassword"];

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}

using System;
using System.Windows.Forms;
using System.Net.Sockets;

namespace SolsaBex
{
    // ** this stores the misc globals
    class CApp
    {
        public CApp()
        {
        }

        public static int iTraceLog = 2;
        public static int iHeartbeatInterval = 10;  // minutes how often to do heartbeats
        public static int iHeartbeatMinuteTick = 0; // minutes since last heartbeat
    }

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The files are read and written by bare name, so they are kept in the program's
            // folder also when it is started from elsewhere, as at logon through the Run key.
            Environment.CurrentDirectory = Application.StartupPath;
            // Form1 is the startup form, and the application exits when it closes.
            Application.Run(new Form1());
        }

    }

}

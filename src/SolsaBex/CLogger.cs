using System;
using System.IO;



namespace SolsaBex
{
    public class CLogger
    {
        // the filename a.txt  you need to create a filename with a complete directory path
        private string m_sFilename;
        private string m_sErrorLogFilename;

        // Trace levels: a message is written when its level is at or below the trace setting.
        public const int LOGLEVEL1 = 1;
        public const int LOGLEVEL2 = 2;
        public const int LOGLEVEL3 = 3;
        public const int LOGLEVEL4 = 4;
        public const int LOGLEVEL5 = 5;
        public const int LOGLEVEL6 = 6;
        public const int LOGLEVEL7 = 7;

        public CLogger()
        {
            // default filename
            m_sFilename = "CLogger.log";
            m_sErrorLogFilename = "ClogError.log";
        }

        //Set Log file name
        public void SetLogFilename(string sFilename)
        {
            m_sFilename = sFilename;
        }

        public string GetLogFilename()
        {
            return m_sFilename;
        }

        //***************************************************************
        // **** USE THIS TO LOG
        public void Log(string s)
        {
            try
            {
                // AppendText creates the file if it is missing. A name without a path resolves
                // against the current working directory.
                TextWriter tw = File.AppendText(m_sFilename);

                tw.WriteLine(s);
                tw.Close();
            }
            catch (Exception e)
            {
                // A failed write to the main log is recorded in the separate error log with the
                // original message.
                ErrorLog("CLogger Error: msg= " + s + " Error:" + e.Message);
            }
        }

        //*****************************************************************
        // Error log... called when the main log is not writable
        private void ErrorLog(string s)
        {
            // record local log time
            DateTime dtNOW;  //10/26/2011 1:10:13 AM
            dtNOW = DateTime.Now;
            // Both date and time strings follow the current culture, so the timestamp format
            // differs between machines.
            string sTime = dtNOW.ToShortDateString() + " " + dtNOW.ToLongTimeString();

            try
            {
                TextWriter tw = File.AppendText(m_sErrorLogFilename);

                tw.WriteLine(sTime + "\t" + s);
                tw.Close();
            }
            catch (Exception e)
            {
                // nothing more can be done here
                Console.WriteLine("ERROR: CLogger::ErrorLog:  with msg= " + s + " Error:" + e.Message);
            }
        }
    }
}

/*
 * Fetches a URL by HTTP GET and keeps the body as text for the caller. getHttpRsp clears the
 * stored response and error, then sends an HTTP/1.0 request with no keep-alive and a 20-second
 * timeout, and reads the whole body as UTF-8 into sResponse. A WebException makes it return false
 * and is written to the log file through Log. Callers call getHttpRsp first and then read
 * sResponse.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using SolsaBex;



namespace HttpObj
{
    public class CHttp
    {
        private string m_sURI = string.Empty;
        private string m_sResponse = string.Empty;
        private string m_sError = string.Empty;
        private CLogger m_oLog = new CLogger();

        public CHttp()
        {

        }

        /// <summary>
        /// Writes one line to WSMHttp.log: local date, time, sFrom, a tab, then the message; the
        /// file name is set again on every call.
        /// </summary>
        private void Log(string sFrom, string sMsg, int iOut)
        {
            String sFilename = "WSMHttp.log";
            DateTime oTime;
            String sDate;

            oTime = DateTime.Now;
            sDate = oTime.ToShortDateString() + " " + oTime.ToLongTimeString() + " ";
            String sTab = "\t";

            m_oLog.SetLogFilename(sFilename);
            m_oLog.Log(sDate + sFrom + sTab + sMsg);
        }

        public string sResponse
        {
            get { return m_sResponse; }
            set { m_sResponse = value; }
        }

        public string sError
        {
            get { return m_sError; }
            set { m_sError = value; }

        }

        /// <summary>
        /// Returns true only when a response body was read; the previous response is cleared first,
        /// so after a failure sResponse is empty.
        /// </summary>
        public Boolean getHttpRsp(String sURI)
        {
            Boolean bStatus = true;
            m_sError = string.Empty;
            m_sResponse = string.Empty;

            try
            {
                HttpWebRequest req = (HttpWebRequest) WebRequest.Create(sURI);
                // Allows at most two parallel connections to this host's service point.
                req.ServicePoint.ConnectionLimit = 2;
                req.KeepAlive = false;
                // A process-wide setting: every later request in the program also goes without the
                // Expect: 100-continue header.
                ServicePointManager.Expect100Continue = false;

                req.Method = "GET";
                req.ProtocolVersion = HttpVersion.Version10;
                Console.WriteLine("\nThe 'ProtocolVersion' of the protocol used is {0}",req.ProtocolVersion);
                // 20000 ms, so 20 seconds; running past it raises a WebException and the method
                // returns false.
                req.Timeout = 20000;
                req.Credentials = CredentialCache.DefaultCredentials;

                // GetResponse also throws a WebException on an error status such as 404 or 500, so
                // those end in the catch below as well.
                HttpWebResponse rsp = (HttpWebResponse) req.GetResponse();
                try
                {
                    Stream dataStream = rsp.GetResponseStream();
                    StreamReader reader = new StreamReader(dataStream, System.Text.Encoding.UTF8);
                    this.m_sResponse = reader.ReadToEnd();

                    Console.WriteLine(m_sResponse);
                    reader.Close();
                }
                finally
                {
                    // Clean up the streams and the response, also when the read fails.
                    rsp.Close();
                }

            }
            catch (WebException exc)
            {
                Console.WriteLine("CHTTP::getHttpRsp: Exception: " + exc.Message);
                Log("getHttpRsp", "    Exception: " + exc.Message, CLogger.LOGLEVEL6);
                bStatus = false;
            }
            // Only WebException is caught; an exception of any other type, for example
            // UriFormatException from an unparsable URI, reaches the caller.
            return bStatus;
        }


    }
}

using System;
using System.Text;
using System.Net.NetworkInformation;
using System.IO;
using System.Net.Sockets;
using System.Net;


namespace SolsaBex
{
    // ** collection of network stuff
    // PING, raw HTTP GET, HTTP request
    class CNetTools
    {
        private string[] m_sReturnIPaddrs = new string[255];

        private string m_sResponse = string.Empty;
        private string m_sError = string.Empty;

        private int m_iReturnPtr; // next to fill in in list of ip addresses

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


        // ** call with the IP address i.e.  PingAddress("192.168.1.88");
        //

        public bool PingAddress(string sIPaddr)
        {
            Ping pingSender = new Ping();
            PingOptions options = new PingOptions();

            // Use a small Ttl value (local subnet only),
            // and change the fragmentation behavior.
            options.DontFragment = true;
            // With a TTL of 3, the packet is dropped after three hops.
            options.Ttl = 3;

            string sData = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa"; // 32 bytes of data
            byte[] buffer = Encoding.ASCII.GetBytes(sData);
            int timeout = 14; // num of ms to timeout at
            // Send can throw PingException. It is not caught here, so it reaches the scan loop in
            // the caller.
            PingReply reply;
            try
            {
                reply = pingSender.Send(sIPaddr, timeout, buffer, options);
            }
            finally
            {
                pingSender.Dispose();
            }
            // Only Success counts. TimedOut, unreachable and every other status return false.
            if (reply.Status == IPStatus.Success)
            {

                Console.WriteLine("Address: {0}", reply.Address.ToString());
                Console.WriteLine("RoundTrip time: {0}", reply.RoundtripTime);
                Console.WriteLine("Time to live: {0}", reply.Options.Ttl);
                Console.WriteLine("Don't fragment: {0}", reply.Options.DontFragment);
                Console.WriteLine("Buffer size: {0}", reply.Buffer.Length);
                return true;
            }
            return false;
        }


        // send the HTTP() request to the specific ip address
        // eg. TCPHttpCall("192.168.1.88", "index.htm");
        //
        public string TCPHttpCall(string sIPAddr, string sPage)
        {
            string sMsg = "";
            TcpClient client = new System.Net.Sockets.TcpClient();
            try
            {
                string sGetMsg = "GET /" + sPage + " HTTP/1.1\r\n";  // simple get request
                // HTTP/1.1 requires the Host header, and the empty line after it ends the request
                // headers. "Connection: close" has the host end the connection after its reply,
                // which ends the reading below.
                string sGetMsg2 = "Host: " + sIPAddr + "\r\nConnection: close\r\n\r\n";

                // The 200 ms limit covers the Read only; Connect waits for the system's own
                // connect timeout.
                client.ReceiveTimeout = 200;

                Console.WriteLine("Connecting.....");

                client.Connect(sIPAddr, 80);

                Console.WriteLine("Connected");

                Stream stm = client.GetStream();

                ASCIIEncoding asen = new ASCIIEncoding();
                sGetMsg = sGetMsg + sGetMsg2;
                Console.WriteLine(sGetMsg);
                byte[] ba = asen.GetBytes(sGetMsg);
                Console.WriteLine("Transmitting.....");

                stm.Write(ba, 0, ba.Length);

                byte[] bb = new byte[500];   // 500 bytes is enough to hold the version string
                // The version tag must be within the first 500 bytes of the reply.
                int k = ReadReply(stm, bb);

                client.Close();

                // Only the k bytes read are decoded.
                sMsg = Encoding.UTF8.GetString(bb, 0, k);

            }
            catch (Exception e)
            {
                // Any failure, including a refused connection, is logged and turns into an empty
                // return value.
                Console.WriteLine("TCPHTTPCall Error: " + e.StackTrace);
                client.Close();
            }

            return sMsg;
        }

        // Reads a reply, which can come in several pieces, until the host ends the connection or
        // the buffer is full, and returns the number of bytes read.
        public static int ReadReply(Stream stm, byte[] baBuffer)
        {
            int iCount = 0;
            int iRead;
            while (iCount < baBuffer.Length && (iRead = stm.Read(baBuffer, iCount, baBuffer.Length - iCount)) > 0)
            {
                iCount += iRead;
            }
            return iCount;
        }

        // MAKES HTTP request to the given URL and puts the page into sResponse
        /* 
         * REQUIRED:   - using System.Net;
         * RETURNS HTTP request fail as "false", with the reason in sError
         */
        public bool HTTPRequest(string sURL)
        {
            sResponse = "";
            sError = "";

            try
            {
                System.Net.WebRequest request;
                System.Net.WebResponse response;
                System.IO.Stream dataStream;
                System.IO.StreamReader reader;

                // Only WebException and UriFormatException are caught below. Other exceptions,
                // such as NotSupportedException for an unknown URI scheme, reach the caller.
                request = System.Net.WebRequest.Create(sURL);

                // Get the response.
                response = request.GetResponse();
                try
                {
                    // Get the stream containing content returned by the server.
                    dataStream = response.GetResponseStream();

                    // Open the stream using a StreamReader for easy access.
                    reader = new System.IO.StreamReader(dataStream, Encoding.UTF8);

                    // Read the content.
                    sResponse = reader.ReadToEnd();
                }
                finally
                {
                    // An open response holds one of the few connections allowed to the host, so
                    // it is closed also when the read fails.
                    response.Close();
                }
            }
            catch (System.Net.WebException ex)
            {
                // an error status from the host comes with a response, which is closed too
                if (ex.Response != null)
                {
                    ex.Response.Close();
                }
                sError = "CNetTools::getHttpRsp: WebException: " + ex.Message;
                Console.WriteLine(sError);
                return false;
            }
            catch (UriFormatException ex)
            {
                sError = "CNetTools::getHttpRsp: UriFormatException: " + ex.Message;
                Console.WriteLine(sError);
                return false;
            }

            return true;
        }

        // lists the collected return ip addresses
        private void PrintReturnIPList()
        {
            Console.WriteLine("----IP return List----");
            for (int i = 0; i < m_iReturnPtr; i++)
            {
                Console.WriteLine(m_sReturnIPaddrs[i]);
            }
            Console.WriteLine("----Done----");
        }

        public CNetTools()
        {

        }
    }
}

using System;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Text;


namespace SolsaBex
{
    class CUDPServer
    {
        private Thread m_tUdpThread;
        private Socket soUdp;
        

        private int m_iPort = 4040;
        private Form1.CallBack cbUDPRecv;
        private CLogger m_oLog = new CLogger();

        /// <summary>
        /// The callback runs on the receive thread, not on the thread that created this object.
        /// </summary>
        public CUDPServer(Form1.CallBack oCallback)
        {
            cbUDPRecv = new Form1.CallBack(oCallback);
        }

        void UDPReceive(string s, byte[] baRawData)
        {
            cbUDPRecv(s, baRawData);
        }


        public void UDPServerStart(int iPort)
        {
            m_iPort = iPort;
            // A new Thread is not a background thread, so it keeps the process alive until
            // UDPServerStop closes the socket.
            m_tUdpThread = new Thread(new ThreadStart(this.UDPServer));
            m_tUdpThread.Start();
        }

        /// <summary>
        /// soUdp exists only once the receive thread has created it. Before that it is null.
        /// </summary>
        public void UDPServerStop()
        {
            // Closing the socket ends the receive, and with it the thread. An abort here, under
            // Mono, could crash the whole program as the aborted thread ended.
            soUdp.Close();
        }

        private void UDPServer()
        {
            try
            {

                soUdp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                IPHostEntry hostEntry;
                try
                {
                    // A failed host lookup ends the thread before any bind.
                    hostEntry = Dns.GetHostByName(Dns.GetHostName());
                }
                catch (System.Exception)
                {
                    Console.WriteLine("CUDPServer: Error: Local Host not found");
                    soUdp.Close();
                    return;
                }

                // Listen on every address of this PC: the first address of the host name need
                // not be the one the device or a relaying copy sends to.
                IPEndPoint udpEp = new IPEndPoint(IPAddress.Any, m_iPort);
                soUdp.Bind(udpEp);

                while (true)
                {
                    // room for the largest datagram, so that none is cut short
                    byte[] baBuffer = new byte[65536];
                    // ReceiveFrom replaces epRemote with the sender's endpoint, so this initial
                    // address and port never reach the callback.
                    IPEndPoint iepRemote = new IPEndPoint(hostEntry.AddressList[0], m_iPort);
                    EndPoint epRemote = iepRemote;

                    // A zero-length datagram gives iLength 0, and an empty array is handed on.
                    int iLength = soUdp.ReceiveFrom(baBuffer, ref epRemote);
                    // only the bytes received are handed on
                    Array.Resize(ref baBuffer, iLength);
                    Console.WriteLine("Remote IP: " + epRemote);

                    // ASCII turns bytes above 127 into '?'. This text is only printed; the
                    // callback gets the raw bytes.
                    string sMsg = Encoding.ASCII.GetString(baBuffer);
                    Console.WriteLine("CUDPServer: Connected");
                    Console.WriteLine(sMsg);
                    // The first argument is the sender as "address:port" followed by a space.
                    UDPReceive(epRemote + " ", baBuffer);
                }
            }
            catch (SocketException e)
            {
                Console.WriteLine("CUDPServer: A Socket Exception has occurred!" + e.ToString());
                Log("CUDPServer:", "Rx Error:" + e.ToString(), CLogger.LOGLEVEL4);
                // also when the bind failed, as the port was in use
                soUdp.Close();
            }
            catch (ObjectDisposedException)
            {
                // the socket was closed by UDPServerStop between two receives
            }
        }

        public void Log(String sFrom, String sMsg, int iTrace)
        {
            String sTab = "\t";

            // Only messages with a level at or below CApp.iTraceLog are written.
            if (iTrace <= CApp.iTraceLog)
                m_oLog.Log(sFrom + sTab + sMsg);
        }

        
    }
}

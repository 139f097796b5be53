// Stand-in for the home-automation device, which can't be had here. It is not the
// device: it keeps nine sensor channels and its labels in memory and serves the device's HTTP
// side as the program uses it (index.htm, auto.html, label.spi, rfs.spi) on 127.0.0.1, and sends
// each line typed on its standard input as one UDP datagram to its event target, loopback only.
// Usage: mono DeviceStub.exe [http port, 80 when not given]
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStub
{
    class Channel
    {
        public string sName = "", sID = "", sAlarmHouse = "A", sAlarmUnit, sAlarmCommand = "2", sNormHouse = "A", sNormUnit, sNormCommand = "3";
        public int iAlertTrigger = 1;
    }

    static class Program
    {
        const string VERSION = "4.00.01-stub";
        static readonly Channel[] m_aChannels = new Channel[10];
        static readonly Dictionary<string, string> m_oLabels = new Dictionary<string, string>();
        static IPEndPoint m_oEventTarget = new IPEndPoint(IPAddress.Loopback, 4041);
        static readonly object m_oLock = new object();

        static void Main(string[] args)
        {
            int iPort = args.Length > 0 ? int.Parse(args[0]) : 80;
            for (int i = 1; i <= 9; i++)
            {
                m_aChannels[i] = new Channel { sName = "Sensor " + i, sAlarmUnit = i.ToString(), sNormUnit = i.ToString() };
            }
            TcpListener oListener = new TcpListener(IPAddress.Loopback, iPort);
            oListener.Start();
            Console.WriteLine("device stand-in: HTTP on 127.0.0.1:" + iPort + ", events to " + m_oEventTarget);
            new Thread(SendTypedLines) { IsBackground = true }.Start();
            while (true)
            {
                using (TcpClient oClient = oListener.AcceptTcpClient())
                {
                    try { Serve(oClient.GetStream()); }
                    catch (Exception ex) { Console.WriteLine("request failed: " + ex.Message); }
                }
            }
        }

        static void Serve(NetworkStream oStream)
        {
            oStream.ReadTimeout = 5000;
            StringBuilder sbRequest = new StringBuilder();
            byte[] baBuf = new byte[2048];
            while (sbRequest.ToString().IndexOf("\r\n\r\n", StringComparison.Ordinal) < 0)
            {
                int iRead = oStream.Read(baBuf, 0, baBuf.Length);
                if (iRead <= 0) break;
                sbRequest.Append(Encoding.ASCII.GetString(baBuf, 0, iRead));
            }
            string sLine = sbRequest.ToString().Split('\n')[0].Trim();
            Console.WriteLine("request: " + sLine);
            string[] saParts = sLine.Split(' ');
            string sTarget = saParts.Length > 1 ? saParts[1] : "/";
            int iQuery = sTarget.IndexOf('?');
            string sPath = iQuery < 0 ? sTarget : sTarget.Substring(0, iQuery);
            Dictionary<string, string> oQuery = ParseQuery(iQuery < 0 ? "" : sTarget.Substring(iQuery + 1));

            string sBody;
            string sStatus = "200 OK";
            lock (m_oLock)
            {
                if (sPath.Equals("/index.htm") || sPath.Equals("/"))
                    sBody = "<html><body><h1>Device</h1><version>" + VERSION + "</version></body></html>";
                else if (sPath.Equals("/auto.html"))
                    sBody = SensorPage();
                else if (sPath.Equals("/label.spi"))
                    sBody = Labels(oQuery);
                else if (sPath.Equals("/rfs.spi"))
                    sBody = Register(oQuery);
                else
                {
                    sStatus = "404 Not Found";
                    sBody = "<html><body>not found</body></html>";
                }
            }
            byte[] baBody = Encoding.ASCII.GetBytes(sBody);
            byte[] baReply = Encoding.ASCII.GetBytes("HTTP/1.0 " + sStatus + "\r\nContent-Type: text/html\r\nContent-Length: " +
                baBody.Length + "\r\nConnection: close\r\n\r\n" + sBody);
            oStream.Write(baReply, 0, baReply.Length);   // one write, as the device does
        }

        static Dictionary<string, string> ParseQuery(string sQuery)
        {
            Dictionary<string, string> oQuery = new Dictionary<string, string>();
            foreach (string sPair in sQuery.Split('&'))
            {
                int iEq = sPair.IndexOf('=');
                if (iEq > 0)
                    oQuery[sPair.Substring(0, iEq)] = Uri.UnescapeDataString(sPair.Substring(iEq + 1).Replace('+', ' '));
            }
            return oQuery;
        }

        static string Get(Dictionary<string, string> oQuery, string sKey)
        {
            string sValue;
            return oQuery.TryGetValue(sKey, out sValue) ? sValue : "";
        }

        // per channel n: "n.</td>" then the eight cells the program reads, then the sensor ID
        static string SensorPage()
        {
            StringBuilder sb = new StringBuilder("<html><body><table>\r\n");
            for (int i = 1; i <= 9; i++)
            {
                Channel c = m_aChannels[i];
                sb.Append("<tr><td>" + i + ".</td>");
                foreach (string sCell in new[] { c.sName, c.sAlarmHouse, c.sAlarmUnit, c.sAlarmCommand, c.iAlertTrigger.ToString(),
                    c.sNormHouse, c.sNormUnit, c.sNormCommand })
                {
                    sb.Append("<td>&nbsp; " + sCell + "</td>");
                }
                sb.Append("<td>ID " + c.sID + "</td></tr>\r\n");
            }
            return sb.Append("</table></body></html>").ToString();
        }

        static string Labels(Dictionary<string, string> oQuery)
        {
            string sEvent = Get(oQuery, "lbevent");
            if (sEvent.Equals("2"))
            {
                for (int i = 1; i <= 8; i++)
                {
                    string sName = Get(oQuery, "l" + i);
                    m_aChannels[i].sName = sName.Length > 12 ? sName.Substring(0, 12) : sName;
                }
                Console.WriteLine("sensor names set");
            }
            else if (sEvent.Equals("1") || sEvent.Equals("3"))
            {
                foreach (KeyValuePair<string, string> oPair in oQuery)
                    m_oLabels[(sEvent.Equals("1") ? "x10 " : "exp ") + oPair.Key] = oPair.Value;
                Console.WriteLine((sEvent.Equals("1") ? "X10" : "expansion") + " labels stored");
            }
            if (Get(oQuery, "ipevent").Equals("3"))
            {
                IPAddress oIP = IPAddress.Parse(Get(oQuery, "ip1") + "." + Get(oQuery, "ip2") + "." + Get(oQuery, "ip3") + "." + Get(oQuery, "ip4"));
                m_oEventTarget = new IPEndPoint(oIP, int.Parse(Get(oQuery, "u08")) * 256 + int.Parse(Get(oQuery, "u07")));
                Console.WriteLine("event target set to " + m_oEventTarget);
            }
            return "<html><body>OK</body></html>";
        }

        // rfs.spi?u04=<100+channel>&u05=<sensor id in decimal>&rf3event=2
        static string Register(Dictionary<string, string> oQuery)
        {
            if (Get(oQuery, "rf3event").Equals("2"))
            {
                int iCh = int.Parse(Get(oQuery, "u04")) - 100;
                m_aChannels[iCh].sID = int.Parse(Get(oQuery, "u05")).ToString("X2");
                Console.WriteLine("channel " + iCh + " registered with sensor ID " + m_aChannels[iCh].sID);
            }
            return "<html><body>OK</body></html>";
        }

        static void SendTypedLines()
        {
            UdpClient oUdp = new UdpClient();
            string sLine;
            while ((sLine = Console.ReadLine()) != null)
            {
                IPEndPoint oTarget;
                lock (m_oLock) { oTarget = m_oEventTarget; }
                if (!IPAddress.IsLoopback(oTarget.Address))
                {
                    Console.WriteLine("not sent: " + oTarget.Address + " is not a loopback address");
                    continue;
                }
                byte[] baLine = Encoding.ASCII.GetBytes(sLine);
                oUdp.Send(baLine, baLine.Length, oTarget);
                Console.WriteLine("sent to " + oTarget + ": " + sLine);
            }
        }
    }
}

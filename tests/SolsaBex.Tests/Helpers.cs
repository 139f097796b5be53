/*
 * Provides the fixtures the Form1 tests share. Reflection helpers reach the form's private fields
 * and handlers, and a host starts Form1 in a throwaway working folder and waits until its UDP
 * socket is bound. Loopback HTTP and mail servers answer the program on background threads and
 * record what arrived. Tests create a FormHost, push UDP messages with Send and poll with Wait
 * until the form shows the result. Disposing the servers stops their listeners and joins their
 * threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using SolsaBex;
using Xunit;

namespace SolsaBex.Tests
{
    // Form1 binds the UDP port and changes the working directory: its tests run one at a time.
    [CollectionDefinition("Form1", DisableParallelization = true)]
    public class Form1Collection { }

    /// <summary>
    /// Extension methods that reach instance members by name. The flags cover public and non-public
    /// instance members but not statics. GetField or GetMethod returns null for a name it does not
    /// find, and the call then throws NullReferenceException.
    /// </summary>
    static class Reflect
    {
        const BindingFlags ALL = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        public static T Get<T>(this object o, string sName) => (T)o.GetType().GetField(sName, ALL).GetValue(o);
        public static void Set(this object o, string sName, object oValue) => o.GetType().GetField(sName, ALL).SetValue(o, oValue);
        public static object Call(this object o, string sName, params object[] aArgs) => o.GetType().GetMethod(sName, ALL).Invoke(o, aArgs);
        /// <summary>
        /// Calls a handler with a null sender and empty event arguments, the shape of an (object,
        /// EventArgs) click handler.
        /// </summary>
        public static void Handle(this object o, string sHandler) => o.Call(sHandler, null, EventArgs.Empty);
    }

    /// <summary>
    /// Starts Form1 as the program does, in a temporary folder holding the shipped data files,
    /// listening on PORT; closing it stops its UDP thread.
    /// </summary>
    sealed class FormHost : IDisposable
    {
        public const int PORT = 4141;
        /// <summary>
        /// A new GUID per host keeps two hosts from sharing a folder.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "device-program-" + Guid.NewGuid().ToString("N"));
        public Form1 Form;
        readonly string m_sOldDir = Environment.CurrentDirectory;

        public FormHost(string sAppConf = "")
        {
            // The data files are copied from the test assembly's own folder; File.Copy throws if
            // any of the three is absent there.
            string sBin = Path.GetDirectoryName(new Uri(typeof(FormHost).Assembly.CodeBase).LocalPath);
            Directory.CreateDirectory(Dir);
            foreach (string sFile in new[] { "sensors.conf", "labels.conf", "app.conf" })
                File.Copy(Path.Combine(sBin, sFile), Path.Combine(Dir, sFile));
            // The port line and any extra settings are appended after the copied app.conf lines,
            // so the form listens on PORT.
            File.AppendAllText(Path.Combine(Dir, "app.conf"), "udpserverport=" + PORT + "\n" + sAppConf);
            // The working directory moves before the form starts, so the form reads and writes its
            // data files inside Dir.
            Environment.CurrentDirectory = Dir;
            Form = Start();
        }

        static Form1 Start()
        {
            Form1 oForm = new Form1();
            oForm.Show();
            object oServer = oForm.Get<object>("m_oUDPServer");
            // Start returns only once the UDP server's socket is bound, so a Send right after it
            // reaches a listener; a socket still null while starting just reads as not done.
            Wait(() => oServer.Get<Socket>("soUdp") != null && oServer.Get<Socket>("soUdp").IsBound);
            return oForm;
        }

        // closing the window closes the UDP socket, which ends the UDP thread
        void Close()
        {
            // The thread is fetched before closing, while the form and its server still exist.
            Thread oUdpThread = Form.Get<object>("m_oUDPServer").Get<Thread>("m_tUdpThread");
            Form.Close();
            Form.Dispose();
            // Join returns false if the thread still runs after 5 seconds, and the assert then
            // fails the test.
            Assert.True(oUdpThread.Join(5000), "the UDP thread did not end");
        }

        public void Restart()
        {
            // The new form starts in the same Dir and reads the files the old one wrote.
            Close();
            Form = Start();
        }

        public CSensors Sensors => Form.Get<CSensors>("m_oSensors");

        public string Read(string sName)
        {
            // FileNotFoundException is an IOException too, so a file not yet created also reads as
            // empty and a Wait on it keeps polling.
            try { return File.ReadAllText(Path.Combine(Dir, sName)); }
            catch (IOException) { return ""; }   // still being written
        }

        /// <summary>
        /// Each call uses a new UDP client and sends the ASCII bytes of the text as one datagram to
        /// loopback.
        /// </summary>
        public static void Send(string sMsg, int iPort = PORT)
        {
            using (UdpClient oUdp = new UdpClient())
            {
                byte[] ba = Encoding.ASCII.GetBytes(sMsg);
                oUdp.Send(ba, ba.Length, "127.0.0.1", iPort);
            }
        }

        public static void Wait(Func<bool> fDone)
        {
            // Polls every 20 ms for up to 10 seconds; after the deadline the assert fails the test
            // with timed out.
            DateTime dtEnd = DateTime.Now.AddSeconds(10);
            while (!Done(fDone))
            {
                Assert.True(DateTime.Now < dtEnd, "timed out");
                Thread.Sleep(20);
            }
        }

        // the program fills a list row after inserting it, so a row can lack its later columns
        static bool Done(Func<bool> fDone)
        {
            try { return fDone(); }
            catch (ArgumentOutOfRangeException) { return false; }
        }

        public void Dispose()
        {
            Close();
            // The old working directory is restored first, so the process is no longer working
            // inside the folder it removes.
            Environment.CurrentDirectory = m_sOldDir;
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// Answers HTTP requests on 127.0.0.1:80 with the given page in one write, as the device
    /// does, or with the page a moment after the headers, and keeps their request lines.
    /// </summary>
    sealed class RequestServer : IDisposable
    {
        /// <summary>
        /// The port is fixed at 80, so only one RequestServer can listen at a time, and the form
        /// must call that port.
        /// </summary>
        readonly TcpListener m_oListener = new TcpListener(IPAddress.Loopback, 80);
        readonly Thread m_oThread;
        public readonly List<string> RequestLines = new List<string>();
        public string RequestLine => RequestLines[0];

        public RequestServer(string sPage, int iRequests = 1, bool bInTwoPieces = false)
        {
            m_oListener.Start();
            m_oThread = new Thread(() =>
            {
                try
                {
                    // Takes iRequests connections one after another, one request each, and then
                    // the thread ends.
                    for (int i = 0; i < iRequests; i++)
                    using (TcpClient oClient = m_oListener.AcceptTcpClient())
                    {
                        NetworkStream oStream = oClient.GetStream();
                        StreamReader oReader = new StreamReader(oStream, Encoding.ASCII);
                        // The request line is recorded before the reply is written, so once a
                        // client has its reply the line is in RequestLines.
                        RequestLines.Add(oReader.ReadLine());
                        // Skips the header lines up to the blank one; at end of stream ReadLine
                        // gives null, which also ends the loop.
                        while (oReader.ReadLine()?.Length > 0) { }
                        // Content-Length counts characters, which equal bytes in ASCII: the page
                        // <html>OK</html> gives 15.
                        string sReply = "HTTP/1.0 200 OK\r\nContent-Length: " + sPage.Length + "\r\nConnection: close\r\n\r\n";
                        // In two pieces the headers go first and the page alone follows 200 ms
                        // later, so a reader that stops after its first read misses the page.
                        if (bInTwoPieces)
                        {
                            oStream.Write(Encoding.ASCII.GetBytes(sReply), 0, sReply.Length);
                            Thread.Sleep(200);
                            sReply = "";
                        }
                        byte[] ba = Encoding.ASCII.GetBytes(sReply + sPage);
                        oStream.Write(ba, 0, ba.Length);
                    }
                }
                catch (Exception e) when (Stopped(e)) { }
            }) { IsBackground = true };
            m_oThread.Start();
        }

        // what a listener's thread meets once Dispose stops the listener (Mono throws
        // ObjectDisposedException), or when a client breaks off
        public static bool Stopped(Exception e) => e is SocketException || e is ObjectDisposedException || e is IOException;

        // waits for the requests, then stops waiting for any that did not come
        public void Dispose()
        {
            m_oThread.Join(5000);
            // Stopping the listener makes a pending AcceptTcpClient throw, which Stopped accepts,
            // so the second Join lets the thread end.
            m_oListener.Stop();
            m_oThread.Join(5000);
        }
    }

    /// <summary>
    /// A mail server on a free loopback port that takes every mail and keeps its text.
    /// </summary>
    sealed class MailServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Port reads after Start.
        /// </summary>
        readonly TcpListener m_oListener = new TcpListener(IPAddress.Loopback, 0);
        readonly Thread m_oThread;
        public readonly List<string> Mails = new List<string>();
        public int Port => ((IPEndPoint)m_oListener.LocalEndpoint).Port;

        public MailServer()
        {
            m_oListener.Start();
            m_oThread = new Thread(() =>
            {
                try
                {
                    // Serves one session at a time until Dispose stops the listener.
                    while (true)
                    {
                        using (TcpClient oClient = m_oListener.AcceptTcpClient())
                            Session(oClient.GetStream());
                    }
                }
                catch (Exception e) when (RequestServer.Stopped(e)) { }
            }) { IsBackground = true };
            m_oThread.Start();
        }

        void Session(NetworkStream oStream)
        {
            StreamReader oReader = new StreamReader(oStream, Encoding.ASCII);
            StreamWriter oWriter = new StreamWriter(oStream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
            oWriter.WriteLine("220 test mail server");
            string sLine;
            while ((sLine = oReader.ReadLine()) != null)
            {
                // The verb is the first four characters in upper case; shorter lines are compared
                // whole.
                string sVerb = sLine.Length >= 4 ? sLine.Substring(0, 4).ToUpperInvariant() : sLine;
                if (sVerb == "QUIT") { oWriter.WriteLine("221 bye"); return; }
                // Every command other than QUIT and DATA gets 250, so any sender and recipient are
                // accepted.
                if (sVerb != "DATA") { oWriter.WriteLine("250 ok"); continue; }
                oWriter.WriteLine("354 end with .");
                StringBuilder sbMail = new StringBuilder();
                // Body lines are kept until a line holding only a dot; if the client closes first,
                // what arrived is still stored.
                while ((sLine = oReader.ReadLine()) != null && sLine != ".")
                    sbMail.AppendLine(sLine);
                // Mails is locked because this thread adds to it while the test thread reads
                // Count.
                lock (Mails) Mails.Add(sbMail.ToString());
                oWriter.WriteLine("250 queued");
            }
        }

        public int Count { get { lock (Mails) return Mails.Count; } }

        public void Dispose()
        {
            m_oListener.Stop();
            m_oThread.Join(5000);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.Net.Sockets;            // tcpclient
using System.Net;                    // IP-address
using System.Net.NetworkInformation; // ping
using System.IO;                     // readers

namespace SolsaBex
{
    public partial class frmIPSearch : Form
    {
        /// <summary>
        /// Builds the controls only; NetworkInfo fills the address fields when cmdUpdateIPInfo is
        /// clicked.
        /// </summary>
        public frmIPSearch()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every Log call in this form ends here, so its text is discarded and the third argument
        /// is never read.
        /// </summary>
        public void Log(string sFrom, string sMsg, int iOut)
        {
            // do nothing
        }

        private void cmdUpdateIPInfo_Click(object sender, EventArgs e)
        {
            NetworkInfo();
            UpdateIPInfo();
        }

        // the PC's first IPv4 address that has a mask and is not loopback gives the network
        private void UpdateIPInfo()
        {
            foreach (NetworkInterface oNi in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation oUa in oNi.GetIPProperties().UnicastAddresses)
                {
                    if (oUa.Address.AddressFamily == AddressFamily.InterNetwork && oUa.IPv4Mask != null && !IPAddress.IsLoopback(oUa.Address))
                    {
                        byte[] baAddr = oUa.Address.GetAddressBytes();
                        byte[] baMask = oUa.IPv4Mask.GetAddressBytes();
                        for (int i = 0; i < 4; i++)
                        {
                            baAddr[i] &= baMask[i];
                        }
                        txtNetworkAddress.Text = new IPAddress(baAddr).ToString();
                        txtSubnetMask.Text = oUa.IPv4Mask.ToString();
                        return;
                    }
                }
            }
        }

        private void cmdNetFind_Click(object sender, EventArgs e)
        {
            string[] saNet = txtNetworkAddress.Text.Split('.');
            string sIP = "";
            string sMsg = "";
            string sVersion = "";
            string[] sAddrsFoundList = new string[20]; // max of 20 found
            int iFound = 0;

            if (saNet.Length < 3)
            {
                MessageBox.Show("No network address: press IP Info or enter one");
                return;
            }
            // the first three parts of the network address, so the device would be at ".1" to ".99"
            string sIPBase_Addr = saNet[0] + "." + saNet[1] + "." + saNet[2] + ".";

            // the logic here is to [loop thru possible ip's (1 to 99)]
            //                                             [ping it first]
            //                                             [if device found at IP, do HTTP Get "index.htm"]
            //                                             [ from that page get the WbIO code version number (unique ID)]
            //                                             [ if its a WebIO, add it to the found list]
            CNetTools netTools = new CNetTools();

            // progressBar1.Minimum is 1, so the bar is reset to 1; a Value of 0 would throw
            // ArgumentOutOfRangeException.
            progressBar1.Value = 1;
            progressBar1.Visible = true;
            txtWebIOIPList.Text = "";
            iFound = 0;

            // Only hosts .1 to .99 are probed, which keeps i inside the bar's range of 1 to 255.
            for (int i = 1; i < 100; i++)
            {
                progressBar1.Value = i;

                sIP = sIPBase_Addr + i.ToString();
                txtIPSearch.Text = sIP;
                // The scan runs on the UI thread and blocks between probes, so Refresh is needed
                // for each address to appear while scanning.
                txtIPSearch.Refresh();

                Console.WriteLine(sIP);
                // A host that does not answer costs the full ping timeout before the next address
                // is tried.
                if (netTools.PingAddress(sIP))
                {
                    Console.WriteLine("Ping reply at IP: " + sIP);

                    // An empty string comes back when the connection or the read fails, and it
                    // then fails the version check below.
                    sMsg = netTools.TCPHttpCall(sIP, "index.htm");

                    // check msg returned see if its from WebIO
                    if (getWebIOHttpVersion(sMsg, ref sVersion))
                    {
                        // sAddrsFoundList holds 20 entries, so iFound must stay below 20.
                        sAddrsFoundList[iFound++] = sIP; // save that WebIO was found (up to 20)
                        Console.WriteLine("WebIO found at IP: " + sIP);
                        // A multiline TextBox needs "\r\n" to start a new line; a bare "\n" stays
                        // on the same line.
                        txtWebIOIPList.Text = txtWebIOIPList.Text + "WebIO IP: " + sIP + "\r\n";
                        txtWebIOIPList.Refresh();
                    }
                }

            } // for i

            progressBar1.Visible = false;
        }

        // NEEDS: using System.Net.NetworkInformation;
        //
        // GATHERS up all of the IP info of the PC we are running on and writes it to the console
        // AND lists found PC interfaces (IP's) in a Listbox  
        // 
        private void NetworkInfo()
        {
            // ** Get the current PC IP
            txtLocalIPAddrs.Text = "";

            NetworkInterface[] oaInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            // When no interface is found, the method returns before the host lookup, leaving both
            // address fields unchanged.
            if ((oaInterfaces == null) || (oaInterfaces.Length < 1))
            {
                Console.WriteLine("  No network interfaces found.");
                return;
            }

            Console.WriteLine("  Number of interfaces .................... : {0}", oaInterfaces.Length);

            IPInterfaceProperties oIPProps;
            string sIPVersion;

            UnicastIPAddressInformationCollection oUnicastAddrs;
            GatewayIPAddressInformationCollection oGatewayAddrs;

            foreach (NetworkInterface oInterface in oaInterfaces)
            {
                // do whatever minimal information gathering we want
                oIPProps = oInterface.GetIPProperties();

                Console.WriteLine();
                Console.WriteLine(oInterface.Name);
                Console.WriteLine(oInterface.Description);
                // This prints a row of '=' as long as the description, as an underline.
                Console.WriteLine(string.Empty.PadLeft(oInterface.Description.Length, '='));
                Console.WriteLine("  Interface type .......................... : {0}", oInterface.NetworkInterfaceType);
                Console.WriteLine("  Physical Address ........................ : {0}", oInterface.GetPhysicalAddress().ToString());
                Console.WriteLine("  Adaptor ID .............................. : {0}", oInterface.Id);
               
                sIPVersion = "";
                if (oInterface.Supports(NetworkInterfaceComponent.IPv4))
                {
                    sIPVersion = "IPv4";
                }       

                if (oInterface.Supports(NetworkInterfaceComponent.IPv6))
                {
                    // The space is added only when IPv4 was already written, which gives "IPv4
                    // IPv6".
                    if (sIPVersion.Length > 0) sIPVersion += " ";
                    sIPVersion += "IPv6";
                }
                Console.WriteLine("  IP version .............................. : {0}", sIPVersion);

                oUnicastAddrs = oIPProps.UnicastAddresses;
                if (oUnicastAddrs != null)
                {
                    foreach (UnicastIPAddressInformation oUnicastAddr in oUnicastAddrs)
                    {
                        Console.WriteLine("  Unicast Address ......................... : {0}", oUnicastAddr.Address);
                        
                        
                        Console.WriteLine("     Subnet Mask  ......................... : {0}", oUnicastAddr.IPv4Mask);
                        
                        if (oUnicastAddr.IPv4Mask == null) 
                            Console.WriteLine("     No subnet defined");
                    }
                }

                oGatewayAddrs = oIPProps.GatewayAddresses;
                if (oGatewayAddrs != null)
                {
                    foreach (GatewayIPAddressInformation oGatewayAddr in oGatewayAddrs)
                    {
                        Console.WriteLine("  Gateway Address ......................... : {0}", oGatewayAddr.Address);
                    }
                }
                Console.WriteLine();
            }

            string strHostName = Dns.GetHostName();
            IPAddress[] arrIP;
            
            // The host lookup can return IPv4 and IPv6 addresses together, and all of them are
            // listed.
            arrIP = Dns.GetHostAddresses(strHostName);
            
            txtLocalIPAddrs.Text = "";
            for (int i = 0; i < arrIP.Length; i++)
            {                
                Console.WriteLine(arrIP[i].ToString());
                txtLocalIPAddrs.Text = txtLocalIPAddrs.Text + arrIP[i].ToString() + "\r\n";
                txtLocalIPAddrs.Refresh();
            }
            // The ListBox shows each IPAddress through its ToString.
            listLocalIPAddrs.Items.Clear();
            listLocalIPAddrs.Items.AddRange(arrIP);

        }

        private void button1_Click(object sender, EventArgs e)
        {
            string sVersion = string.Empty;

            HttpObj.CHttp httpObj = new HttpObj.CHttp();

            httpObj.getHttpRsp(txtURL.Text);
            Log("cmdURLconnect:", "RSP=" + httpObj.sResponse, CLogger.LOGLEVEL7);

            if (!getWebIOHttpVersion(httpObj.sResponse, ref sVersion))
            {
                Log("GoOnline:", "failed to find UserID in http rsp", CLogger.LOGLEVEL7);
                MessageBox.Show("Failed to find WebIO as URL");
                return;
            }

            txtWebIOversion.Text = sVersion;
        }

        // searches the http response for "<version>" and parses out the 14 characters that follow
        //
        private bool getWebIOHttpVersion(string sMsg, ref string sVersion)
        {
            sVersion = string.Empty;   // blank return string on failure to find version

            int iIndex = 0;

            Log("getWebIOHttpVersion:", "msg=" + sMsg,CLogger.LOGLEVEL7);

            // The match is case-sensitive, so "<VERSION>" is not found.
            iIndex = sMsg.IndexOf("<version>", 0);
            if (iIndex < 0)
            {
                Log("getWebIOHttpVersion:", "no Version in Http Rsp found", CLogger.LOGLEVEL7);
                return false;
            }
            
            // The offset 9 is the length of "<version>". For example, a tag at index 100 gives
            // Substring(109, 14). A shorter reply gives what follows the tag.
            sVersion = sMsg.Substring(iIndex + 9, Math.Min(14, sMsg.Length - iIndex - 9));
            
            Log("getWebIOHttpVersion:", "Version=" + sVersion, CLogger.LOGLEVEL7);

            return true;
        }
    }
}

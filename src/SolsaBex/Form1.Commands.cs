using System; 
using System.Windows.Forms; 
using System.IO; // for file trace stream
using System.Net.Sockets;

namespace SolsaBex
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public partial class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Writes the X10 and sensor labels to m_sLabelsConfFilename, replacing any file already
		/// there. Each line is "number;label" and X10 lines add ";house;unit". A combo box with no
		/// selection adds nothing after its ';', since concatenating a null object gives an empty
		/// string. A failure is logged, not thrown, so the caller doesn't learn of it.
		/// </summary>
		private void SaveLabelsToFile()
		{
			try {
				TextWriter sw = File.CreateText (m_sLabelsConfFilename);

				sw.WriteLine ("confversion=1.00");
				sw.WriteLine ("<x10labels>");
		
				sw.WriteLine ("1;" + txtLbX1.Text + ";" + comboLbH1.SelectedItem + ";" + comboLbU1.SelectedItem);
				sw.WriteLine ("2;" + txtLbX2.Text + ";" + comboLbH2.SelectedItem + ";" + comboLbU2.SelectedItem);
				sw.WriteLine ("3;" + txtLbX3.Text + ";" + comboLbH3.SelectedItem + ";" + comboLbU3.SelectedItem);
				sw.WriteLine ("4;" + txtLbX4.Text + ";" + comboLbH4.SelectedItem + ";" + comboLbU4.SelectedItem);
				sw.WriteLine ("5;" + txtLbX5.Text + ";" + comboLbH5.SelectedItem + ";" + comboLbU5.SelectedItem);
				sw.WriteLine ("6;" + txtLbX6.Text + ";" + comboLbH6.SelectedItem + ";" + comboLbU6.SelectedItem);
				sw.WriteLine ("7;" + txtLbX7.Text + ";" + comboLbH7.SelectedItem + ";" + comboLbU7.SelectedItem);
				sw.WriteLine ("8;" + txtLbX8.Text + ";" + comboLbH8.SelectedItem + ";" + comboLbU8.SelectedItem);

				sw.WriteLine ("</x10labels>");

				sw.WriteLine ("<sensorlabels>");
				sw.WriteLine ("1;" + txtLbCh1.Text);
				sw.WriteLine ("2;" + txtLbCh2.Text);
				sw.WriteLine ("3;" + txtLbCh3.Text);
				sw.WriteLine ("4;" + txtLbCh4.Text);
				sw.WriteLine ("5;" + txtLbCh5.Text);
				sw.WriteLine ("6;" + txtLbCh6.Text);
				sw.WriteLine ("7;" + txtLbCh7.Text);
				sw.WriteLine ("8;" + txtLbCh8.Text);
				sw.WriteLine ("</sensorlabels>");

				sw.Close ();
				Log ("SaveLabelsToFile:", m_sLabelsConfFilename, CLogger.LOGLEVEL2);
			} catch (Exception e) {
				Log ("SaveLabelsToFile:", "filename=" + m_sLabelsConfFilename + " error: " + e.Message, CLogger.LOGLEVEL1);
			}
		}

		/// <summary>
		/// Sends the eight sensor-channel labels to the device as l1 to l8, with lbevent=2. It
		/// stops before building the URL if PreConnectToWebIO finds no address. Otherwise a message
		/// box shows the result, and the device's response or the error text is logged either way.
		/// </summary>
		private void cmdSendRFLabels_Click(object sender, System.EventArgs e)
		{
			string sUrl = "";
			string sResult="";
			CNetTools oTool = new CNetTools();

			Log ("cmdSendRFLabels:", "start", CLogger.LOGLEVEL2);
			
			if (!PreConnectToWebIO ()) {
				return;
			}

			// each label is escaped, so that a space, '&' or '=' in it stays part of its value
			sUrl = "label.spi?" +
				"l1=" + Uri.EscapeDataString(txtLbCh1.Text) +
				"&l2=" + Uri.EscapeDataString(txtLbCh2.Text) +
				"&l3=" + Uri.EscapeDataString(txtLbCh3.Text) +
				"&l4=" + Uri.EscapeDataString(txtLbCh4.Text) +
				"&l5=" + Uri.EscapeDataString(txtLbCh5.Text) + 
				"&l6=" + Uri.EscapeDataString(txtLbCh6.Text) +
				"&l7=" + Uri.EscapeDataString(txtLbCh7.Text) +
				"&l8=" + Uri.EscapeDataString(txtLbCh8.Text) +
				"&lbevent=2";
			sUrl = "HTTP://" + g_sWebIOIPaddr + "/" + sUrl;
			Log ("cmdSendRFLabels:", "URL=" + sUrl, CLogger.LOGLEVEL3);
			if (oTool.HTTPRequest(sUrl)) {
				sResult=oTool.sResponse;
				MessageBox.Show("Labels Sent");
			} else {
				sResult=oTool.sError;
				MessageBox.Show("Failed to send RF Labels: " + sResult);
			}
			Log("cmdSendRFLabels:", "HTTP RSP=" + sResult, CLogger.LOGLEVEL3);
		}

		/// <summary>
		/// Sends the eight X10 labels with their house (h01 to h08) and unit (u01 to u08)
		/// selections, with lbevent=1. Only the label text is escaped. The combo values go into the
		/// query as they are, and an empty selection sends an empty value.
		/// </summary>
		private void cmdSendXLabels_Click(object sender, System.EventArgs e)
		{
			string sUrl = "";
			string sResult="";
			CNetTools oTool = new CNetTools();

			Log ("cmdSendxLabels:", "start", CLogger.LOGLEVEL2);

			if (!PreConnectToWebIO ()) {
				return;
			}

			// each label is escaped, so that a space, '&' or '=' in it stays part of its value
			sUrl = "label.spi?" +
				"l1=" + Uri.EscapeDataString(txtLbX1.Text) + "&h01=" + comboLbH1.SelectedItem + "&u01=" + comboLbU1.SelectedItem +
				"&l2=" + Uri.EscapeDataString(txtLbX2.Text) + "&h02=" + comboLbH2.SelectedItem + "&u02=" + comboLbU2.SelectedItem +
				"&l3=" + Uri.EscapeDataString(txtLbX3.Text) + "&h03=" + comboLbH3.SelectedItem + "&u03=" + comboLbU3.SelectedItem +
				"&l4=" + Uri.EscapeDataString(txtLbX4.Text) + "&h04=" + comboLbH4.SelectedItem + "&u04=" + comboLbU4.SelectedItem +
				"&l5=" + Uri.EscapeDataString(txtLbX5.Text) + "&h05=" + comboLbH5.SelectedItem + "&u05=" + comboLbU5.SelectedItem + 
				"&l6=" + Uri.EscapeDataString(txtLbX6.Text) + "&h06=" + comboLbH6.SelectedItem + "&u06=" + comboLbU6.SelectedItem +
				"&l7=" + Uri.EscapeDataString(txtLbX7.Text) + "&h07=" + comboLbH7.SelectedItem + "&u07=" + comboLbU7.SelectedItem +
				"&l8=" + Uri.EscapeDataString(txtLbX8.Text) + "&h08=" + comboLbH8.SelectedItem + "&u08=" + comboLbU8.SelectedItem +
				"&lbevent=1";
			sUrl = "HTTP://" + g_sWebIOIPaddr + "/" + sUrl;
			Log ("cmdSendXLabels:", "URL=" + sUrl, CLogger.LOGLEVEL3);
			if (oTool.HTTPRequest(sUrl)) {
				sResult=oTool.sResponse;
				MessageBox.Show("Labels Sent");
			} else {
				sResult=oTool.sError;
				MessageBox.Show("Failed to send X10 Labels: " + sResult);
			}
			Log("cmdSendxLabels:", "HTTP RSP=" + sResult, CLogger.LOGLEVEL3);
		}

		/// <summary>
		/// Clicking the column already sorted flips its order. Clicking any other column makes it
		/// the sort column and starts it ascending. Sort() then applies lvwColumnSorter, which
		/// holds this state between clicks.
		/// </summary>
		private void listViewSensorEvents_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Determine if clicked column is already the column that is being sorted.
			if ( e.Column == lvwColumnSorter.SortColumn ) {
				// Reverse the current sort direction for this column.
				if (lvwColumnSorter.Order == System.Windows.Forms.SortOrder.Ascending) {
					lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Descending;
				}
				else {
					lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Ascending;
				}
			}
			else {
				// Set the column number that is to be sorted; default to ascending.
				lvwColumnSorter.SortColumn = e.Column;
				lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Ascending;
			}

			// Perform the sort with these new sort options.
			this.listViewSensorEvents.Sort();		
		}

		/// <summary>
		/// Disables the open button before loading, and this handler doesn't enable it again,
		/// whatever LoadSensorLog returns.
		/// </summary>
		private void cmdSensorLogOpen_Click(object sender, System.EventArgs e)
		{
			cmdSensorLogOpen.Enabled = false;
			LoadSensorLog();
		}												  

		/// <summary>
		/// Fills listViewSensorEvents from m_sSensorLogFilename, one row for each comma-separated
		/// line, and returns false only on an IO error.
		/// </summary>
		public bool LoadSensorLog()
		{
			string sLine = string.Empty;

			// read lines and split

			string[] parts;
			// With at most 20 parts per split, a line with ten or more commas gives more than 9
			// parts and is skipped, like a line with fewer fields.
			char[]delim = {','}; 

			try
			{
				// An IO error, such as a missing file, is logged and gives false; the using closes
				// the file whatever happens.
				StreamReader sr = File.OpenText(m_sSensorLogFilename);  
				// The list is cleared only after the file opened, so a missing file leaves the
				// rows already shown in place.
				listViewSensorEvents.Items.Clear();
				using (sr)
				while ((sLine = sr.ReadLine()) != null) {
					// Empty lines and lines starting with '#' are skipped. For example
					// "a,b,c,d,e,f,g,h,i" gives nine parts and one row with image index 1, while
					// "a,b" gives two parts and no row.
					if (sLine.Length >= 1) {
						if (!(sLine.Substring(0,1).Equals("#"))) {
							parts = sLine.Split(delim,20);   
							if (parts.Length==9) {
								listViewSensorEvents.Items.AddRange(new ListViewItem[] {
									new ListViewItem(new string[] {parts[0],parts[1],parts[2],parts[3],parts[4],parts[5],parts[6],parts[7],parts[8]}, 1) } );
							}
						}
					}
				}
			}
			catch(IOException x) 
			{ 
				Log ("LoadSensorLog:", "Error: loading sensor log for file: " + m_sSensorLogFilename + " ERROR: " + x.Message, CLogger.LOGLEVEL1);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only a Yes answer clears the list and deletes the log file. File.Delete does not throw
		/// if the file is already gone, but a locked file or a denied access raises an exception
		/// here.
		/// </summary>
		private void cmdDeleteSensorLog_Click(object sender, System.EventArgs e)
		{
			DialogResult result = MessageBox.Show("Delete Sensor Log?", "WebIO Sensor Log", MessageBoxButtons.YesNo);
																					 
			switch (result){
				case DialogResult.Yes:
					listViewSensorEvents.Items.Clear();
					File.Delete(m_sSensorLogFilename);
					break;

				case DialogResult.No:
					break;
			} // switch
		}

		/// <summary>
		/// Sends the device the MAC, IP address and UDP port it should send its UDP messages to,
		/// checking each first. Any failed check shows a message and returns before any request is
		/// made.
		/// </summary>
		private void cmdSetupUDP_Click(object sender, System.EventArgs e)
		{
			string sMsg = "";
			string sResult="";
			string[] parts;
			// '.', ':' and '-' are all accepted in both the MAC and the IP, so "FF-FF-FF-FF-FF-FF"
			// splits as well as "FF:FF:FF:FF:FF:FF".
			char[]delim = {'.', ':', '-'};  // could support dot or colon delimiters
			string sMAC = txtUDPMAC.Text;
			string sMAC0="";
			string sMAC1="";
			string sMAC2="";
			string sMAC3="";
			string sMAC4="";
			string sMAC5="";
			int iMAC0 = 0x00;
			int iMAC1 = 0x00;
			int iMAC2 = 0x00;
			int iMAC3 = 0x00;
			int iMAC4 = 0x00;
			int iMAC5 = 0x00;
			string sIP = txtUDPIP.Text;
			string sIP1="";
			string sIP2="";
			string sIP3="";
			string sIP4="";
			string sPort = txtUDPPort.Text;
			int iPort = 0;
			string sPorthex="";
			string sPortMSB="";
			string sPortLSB="";
			int iPortMSB=0;
			int iPortLSB=0;
			CNetTools oTool = new CNetTools();

			Log ("cmdSetupUDP:", "start", CLogger.LOGLEVEL2);

			// validate MAC format
			parts = sMAC.Split (delim,20);  
			// Each of the six MAC parts is read as hex and later sent in decimal. For example "FF"
			// becomes 255 and "0a" becomes 10. Anything that isn't hex ends the handler through
			// the catch.
			if (parts.Length==6) {
				sMAC0 = parts[0];
				sMAC1 = parts[1];
				sMAC2 = parts[2];
				sMAC3 = parts[3];
				sMAC4 = parts[4];
				sMAC5 = parts[5];
				try {
					iMAC0 = Convert.ToInt32 (sMAC0,16);
					iMAC1 = Convert.ToInt32 (sMAC1,16);
					iMAC2 = Convert.ToInt32 (sMAC2,16);
					iMAC3 = Convert.ToInt32 (sMAC3,16);
					iMAC4 = Convert.ToInt32 (sMAC4,16);
					iMAC5 = Convert.ToInt32 (sMAC5,16);
				} catch (Exception) {
					MessageBox.Show("MAC address is in wrong format.  Format example: FF:FF:FF:FF:FF:FF");
					return;
				}
			} else {
				MessageBox.Show("MAC address is in wrong format.  Format example: FF:FF:FF:FF:FF:FF");
				return;
			}

			// validate IP format
			parts = sIP.Split (delim,20);  
			// Only the count of four parts is checked here. The parts themselves are sent as
			// typed.
			if (parts.Length==4) {
				sIP1 = parts[0];
				sIP2 = parts[1];
				sIP3 = parts[2];
				sIP4 = parts[3];
			} else {
				MessageBox.Show("IP address is in wrong format.  Format example: 255.255.255.255");
				return;
			}

			// validate Port
			if (!int.TryParse(sPort, out iPort) || iPort < 0 || iPort > 65535) {
				MessageBox.Show("UDP port is in wrong format.  It is a number from 0 to 65535");
				return;
			}
			// Splits the port into two bytes through a 4-digit hex string. For example 4041 gives
			// "0FC9", so the MSB is 0x0F = 15 and the LSB is 0xC9 = 201, and 15 * 256 + 201 =
			// 4041. The range check above keeps the string at four digits.
			sPorthex = iPort.ToString("X4");
			sPortMSB = sPorthex.Substring(0,2);	// bytes right to left
			sPortLSB = sPorthex.Substring(2,2);
			iPortMSB = int.Parse(sPortMSB, System.Globalization.NumberStyles.HexNumber, null);
			iPortLSB = int.Parse(sPortLSB, System.Globalization.NumberStyles.HexNumber, null);

			// The LSB is sent as u07 and the MSB as u08, with ipevent=3.
			sMsg = "label.spi?" +
				"u01=" + iMAC0.ToString() +
				"&u02=" + iMAC1.ToString() +
				"&u03=" + iMAC2.ToString() +
				"&u04=" + iMAC3.ToString() +
				"&u05=" + iMAC4.ToString() + 
				"&u06=" + iMAC5.ToString() +
				"&ip1=" + sIP1 +
				"&ip2=" + sIP2 +
				"&ip3=" + sIP3 +
				"&ip4=" + sIP4 +
				"&u07=" + iPortLSB.ToString() +
				"&u08=" + iPortMSB.ToString() +
				"&ipevent=3";
			sMsg = "HTTP://" + g_sWebIOIPaddr + "/" + sMsg;
			Log ("cmdSendXLabels:", "URL=" + sMsg, CLogger.LOGLEVEL3);
			if (oTool.HTTPRequest(sMsg)) {
				sResult = oTool.sResponse;
				MessageBox.Show("Network Settings Sent");
			} else {
				sResult = oTool.sError;
				MessageBox.Show("Failed to send Network Settings: " + sResult);
			}

			// update local copy of settings
			SaveAppConfig();

			Log("cmdSendxLabels:", "HTTP RSP=" + sResult, CLogger.LOGLEVEL4);
		}

		/// <summary>
		/// Fills in the broadcast IP, the all-FF MAC and the port this program listens on
		/// (m_iUDPServerPort) as the defaults.
		/// </summary>
		private void cmdUDPDefaults_Click(object sender, System.EventArgs e)
		{
			txtUDPIP.Text = "255.255.255.255";
			txtUDPPort.Text = m_iUDPServerPort.ToString();
			txtUDPMAC.Text = "FF:FF:FF:FF:FF:FF";
		}

		/// <summary>
		/// Checks that the address typed in txtIP answers as the device. It opens a TCP connection
		/// to port 80, sends a raw GET for /index.htm, and looks for a "&lt;version&gt;" tag in the
		/// reply.
		/// </summary>
		private void cmdURLconnect_Click(object sender, System.EventArgs e)
		{
			string sWebVersion = string.Empty;

			txtWebIOversion.Text = "";
			// The client is created outside the try so that both paths can close it. The success
			// path closes it after reading, and the catch closes it on any exception.
			TcpClient tcpc = new TcpClient();
			// try to connect with http
			try
			{

				// HTTP/1.1 requires a Host header, and the empty line after it ends the request
				// headers. "Connection: close" has the device end the connection after its reply,
				// which ends the reading below.
				string sPage = "GET /index.htm HTTP/1.1\r\n";
				string sHost = "Host: " + txtIP.Text + "\r\nConnection: close\r\n\r\n";

				Console.WriteLine("Connecting.....");
				tcpc.Connect(txtIP.Text, 80);
				Console.WriteLine("Connected");

				sPage = sPage + sHost;

				Stream stm = tcpc.GetStream();
				System.Text.ASCIIEncoding asen= new System.Text.ASCIIEncoding();
				byte[] ba=asen.GetBytes(sPage);
				Console.WriteLine(sPage);
				
				Console.WriteLine("Transmitting.....");
				stm.Write(ba,0,ba.Length);
				
				byte[] bb=new byte[500]; // store / buffer the http response up to X chars
				// The reply is read whole up to 500 bytes, so the "<version>" tag is only found
				// within those bytes.
				int k=CNetTools.ReadReply(stm,bb);
				for(int i=0;i<k;i++) {
					Console.Write(Convert.ToChar(bb[i]));
				}
				tcpc.Close();
				// The reply is decoded from only the k bytes read, so the unused part of the
				// 500-byte buffer is left out of the text.
				string parsedResult = System.Text.Encoding.UTF8.GetString(bb,0,k);
				Log("cmdURLconnect:", "RSP=" + parsedResult, CLogger.LOGLEVEL4);

				// check if WebIO responded
				if (!(getWebIOHttpVersion (parsedResult, ref sWebVersion))) {
					Log ("cmdURLconnect:", "Failed to find WebIO as URL", CLogger.LOGLEVEL3);
					// A reply without the tag clears the stored address and the verified flag, so
					// PreConnectToWebIO then blocks label sends until an address is set again.
					g_sWebIOIPaddr = "";
					g_bWebIOIPVerified = false;
					MessageBox.Show ("Failed to find WebIO as URL");
				} else {
					// update local IP address as setting
					UpdateOfWebIOIP (txtIP.Text, "", sWebVersion);
					SaveAppConfig();
				}
			}
			catch(Exception  x)
			{
				Console.WriteLine("Error..... " + x.StackTrace);
				tcpc.Close();
				// as when the page is not the device's
				g_sWebIOIPaddr = "";
				g_bWebIOIPVerified = false;
				MessageBox.Show ("Failed to connect to " + txtIP.Text + ": " + x.Message);
			}
		}

		/// <summary>
		/// Returns true when sMsg holds "&lt;version&gt;", with the text after the tag in sVersion.
		/// Otherwise it returns false with sVersion empty.
		/// </summary>
		private bool getWebIOHttpVersion(string sMsg, ref string sVersion)
		{
			sVersion = String.Empty;
			int iIndex = 0;
			Log ("getWebIOHttpVersion:", "msg=" + sMsg, CLogger.LOGLEVEL2);
			iIndex = sMsg.IndexOf ("<version>",0);
			if (iIndex < 0) {
				Log ("getWebIOHttpVersion:", "no Version in Http Rsp found", CLogger.LOGLEVEL3);
				return false;
			}

			// Takes 12 characters after the 9-character "<version>" tag, or what follows it in a
			// shorter reply.
			sVersion = sMsg.Substring (iIndex+9, Math.Min(12, sMsg.Length-iIndex-9));
			Log ("getWebIOHttpVersion:", "Version=" + sVersion, CLogger.LOGLEVEL3);
			return true;
		}

		/// <summary>
		/// The button text holds the state. "Find WebIO" starts a new listener on m_iUDPServerPort
		/// that reports to UDPReceiveDataCB, and any other text stops the listener stored in
		/// m_oUDPServer.
		/// </summary>
		private void cmdFindWebIO_Click(object sender, System.EventArgs e)
		{
			int iDefaultPort = 4041;
			string sUDPPorts = "";

			// The message names both ports only when the configured port differs from 4041. For
			// example, a configured port of 5000 gives "5000 or 4041".
			if (iDefaultPort == m_iUDPServerPort) {
				sUDPPorts = m_iUDPServerPort.ToString();
			} else {
				sUDPPorts = m_iUDPServerPort + " or " + iDefaultPort.ToString();
			}

			if (cmdFindWebIO.Text.Equals ("Find WebIO")) {
				Log ("cmdFindWebIO:", "start", CLogger.LOGLEVEL2);
				cmdFindWebIO.Text = "Stop Looking";
				txtIP.Text = "Waiting For WebIO...";
				m_oUDPServer = new CUDPServer(new CallBack(this.UDPReceiveDataCB));
				m_oUDPServer.UDPServerStart (m_iUDPServerPort);
				MessageBox.Show ("Reboot WebIO to transmit its IP address.\nNOTE: Windows or a Firewall may attempt to block UDP Port " + sUDPPorts + " used by WebIO to send it's IP address.\nPlease Allow access to this port listener before rebooting WebIO.");
			} else {
				Log ("cmdFindWebIO:", "stopped", CLogger.LOGLEVEL2);
				m_oUDPServer.UDPServerStop ();
				cmdFindWebIO.Text = "Find WebIO";
			}
		}
														
		/// <summary>
		/// Returns false, after a message, only when no address is stored. An address that is not
		/// verified only brings a warning, and the command still goes ahead.
		/// </summary>
		bool PreConnectToWebIO ()
		{
			if (g_sWebIOIPaddr.Equals ("")) {
				MessageBox.Show ("No IP address for WebIO");
				return false;
			}

			if (!g_bWebIOIPVerified)
			{
				MessageBox.Show ("IP address for WebIO not verified.  If IP address is wrong, first find Your WebIO IP address and enter it on the Connection page and verify");
			}
			return true;
		}

		/// <summary>
		/// Copies the checkbox state into m_bRelayOn.
		/// </summary>
		private void checkBoxRelayOn_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBoxRelayOn.Checked)
				m_bRelayOn = true;
			else
				m_bRelayOn = false;
		}

		/// <summary>
		/// Sends the ASCII text "AR Relay Test" through UDPSendRaw.
		/// </summary>
		private void cmdRelayTest_Click(object sender, System.EventArgs e)
		{
			byte[] bytes = System.Text.Encoding.ASCII.GetBytes ("AR Relay Test");
			UDPSendRaw (bytes);
			Log ("cmdRelayTest:", "sent", CLogger.LOGLEVEL2);
		}

		/// <summary>
		/// Saves the settings, then applies the heartbeat interval and timer state to the running
		/// timer.
		/// </summary>
		private void cmdSaveRelay_Click(object sender, System.EventArgs e)
		{
			SaveAppConfig();
			// the saved interval counts from now on, as LoadAppConfig applies it at start
			try {
				// If the text isn't a whole number, the previous interval stays in use.
				CApp.iHeartbeatInterval = int.Parse(txtHeartInterval.Text);
			} catch {
			}
			if (checkBoxHeartbeat.Checked) {
				// The timer always ticks once a minute. The interval from txtHeartInterval is
				// counted in ticks by timerHeartBeat_Tick.
				timerHeartBeat.Interval = 60000;  // 1 minute
				timerHeartBeat.Enabled = true;
			}
			else
			{
				lbHeartDT.Text = "NA";
				timerHeartBeat.Enabled = false;
			}
		}

		/// <summary>
		/// Counts minute ticks and sends "Heartbeat" over UDP when the count reaches
		/// CApp.iHeartbeatInterval, then starts the count again. With an interval of 5 it sends on
		/// every fifth tick, so every 5 minutes. With an interval of 1 or less it sends on every
		/// tick.
		/// </summary>
		private void timerHeartBeat_Tick(object sender, System.EventArgs e)
		{
			CApp.iHeartbeatMinuteTick++;
			if (CApp.iHeartbeatMinuteTick >= CApp.iHeartbeatInterval) {
				CApp.iHeartbeatMinuteTick = 0;  // reset interval tick
				byte[] bytes = System.Text.Encoding.ASCII.GetBytes ("Heartbeat");
				UDPSendRaw (bytes);
				Log ("timerHeartBeat:", "sent", CLogger.LOGLEVEL4);
			}
		}

		/// <summary>
		/// Registers the sensor ID typed for the channel chosen in comboBoxRegCh. With no channel
		/// chosen, SelectedIndex is -1 and iCh is 0, so no text box matches, sID stays empty and
		/// the "No sensor ID" message shows.
		/// </summary>
		private void cmdRegS1_Click(object sender, System.EventArgs e)
		{
			string sCh = "";
			string sChID = "";
			string sID = "";
			string sIDdec="";
			int iCh = 0;
			int iChID=0;
			int iIDdec=0;
			bool bID=false;

			Log ("cmdRegS1:", "start", CLogger.LOGLEVEL2);

			iCh = comboBoxRegCh.SelectedIndex + 1;
			sCh = iCh.ToString();
			// For example channel 3 gives the id "103".
			iChID = iCh + 100;
			sChID = iChID.ToString ();	// label ids are 100 + ch
			// get ID from ch specific textbox
			if (iCh==1) sID = txtS1ID.Text;
			else if (iCh==2) sID = txtS2ID.Text;
			else if (iCh==3) sID = txtS3ID.Text;
			else if (iCh==4) sID = txtS4ID.Text;
			else if (iCh==5) sID = txtS5ID.Text;
			else if (iCh==6) sID = txtS6ID.Text;
			else if (iCh==7) sID = txtS7ID.Text;
			else if (iCh==8) sID = txtS8ID.Text;

			// with RegID test for nulls and format
			if (sID.Equals ("")) {
				MessageBox.Show("No sensor ID defined.  A sensor ID is required to register a sensor to a WebIO sensor channel. To aquire a sensors ID, activate the sensor and refresh the WebIO Sensor Admin webpage to capture the sensors ID.  Then enter the ID into the ID column of the desired channel on the SolsaBex Sensors Registration page.") ;
				bID=false;
			}

			iIDdec=0x00;
			try
			{
				// The ID is read as hex and sent in decimal, so "1A" becomes "26". An 8-digit
				// value such as "FFFFFFFF" parses to -1 as an int, and the lower bound then
				// rejects it.
				iIDdec = int.Parse (sID, System.Globalization.NumberStyles.AllowHexSpecifier);
				if ((iIDdec >= 0x00) && (iIDdec <= 0xFF)) {
					sIDdec = iIDdec.ToString ();
					bID = true;
				} else {
					MessageBox.Show ("ID: " + sID + " of sensor channel #" + sCh + " is invalid or out of range hex 00-FF");
				}
			}
			catch
			{
				bID=false;
				MessageBox.Show("ID: " + sID + " of sensor channel #" + sCh + " is invalid or out of range hex 00-FF");
			}

			if (bID) {
				if (WebIORegSensor (sChID, sIDdec)) {
					MessageBox.Show ("registration of Sensor ID:" + sID + " for Ch# " + sCh + " sent");
				} else {
					MessageBox.Show ("Failed to send the registration of Sensor ID:" + sID + " for Ch# " + sCh);
				}
			}
		}

		/// <summary>
		/// Sends the channel id as u04 and the decimal sensor ID as u05 to rfs.spi with rf3event=2.
		/// It returns whether HTTPRequest succeeded and logs the response or error.
		/// </summary>
		bool WebIORegSensor (string sCh, string sIDdec)
		{
			string sMsg = "";
			string sResult="";
			CNetTools oTool = new CNetTools();

			Log ("WebIORegSensor:", "Ch:" + sCh + ", ID:" + sIDdec, CLogger.LOGLEVEL2);
			sMsg = "rfs.spi?" +
				"u04=" + sCh +
				"&u05=" + sIDdec +
				"&rf3event=2";
			sMsg = "HTTP://" + g_sWebIOIPaddr + "/" + sMsg;
			Log ("WebIORegSensor:", "URL=" + sMsg, CLogger.LOGLEVEL3);
			bool bSent = oTool.HTTPRequest(sMsg);
			if (bSent) {
				sResult=oTool.sResponse;
			} else {
				sResult=oTool.sError;
			}
			Log("WebIORegSensor:", "HTTP RSP=" + sResult, CLogger.LOGLEVEL4);
			return bSent;
		}

		/// <summary>
		/// Writes the eight ID boxes into m_oaSensors, using entries 1 to 8 for channels 1 to 8. It
		/// then saves the sensor table and reloads the sensors, so the program uses the new IDs.
		/// </summary>
		private void cmdSaveSensorReg_Click(object sender, System.EventArgs e)
		{
			// update current global from fields
			m_oSensors.m_oaSensors[1].sSensorID = txtS1ID.Text;
			m_oSensors.m_oaSensors[2].sSensorID = txtS2ID.Text;
			m_oSensors.m_oaSensors[3].sSensorID = txtS3ID.Text;
			m_oSensors.m_oaSensors[4].sSensorID = txtS4ID.Text;
			m_oSensors.m_oaSensors[5].sSensorID = txtS5ID.Text;
			m_oSensors.m_oaSensors[6].sSensorID = txtS6ID.Text;
			m_oSensors.m_oaSensors[7].sSensorID = txtS7ID.Text;
			m_oSensors.m_oaSensors[8].sSensorID = txtS8ID.Text;

			// save config
			SaveSensorTableToFile();

			// relaod
			ReloadSensors (); // full reload as no register in memory yet.

			// message box saved
			MessageBox.Show ("Saved");
		}

		/// <summary>
		/// The labels are written to the local file first, so they are saved even when
		/// cmdSendEXPLabels stops because no address is stored.
		/// </summary>
		private void cmdExpLabels_Click(object sender, System.EventArgs e)
		{
			SaveExpLabelsToFile(); 
			cmdSendEXPLabels();
		}
																
		/// <summary>
		/// Writes the four relay labels ("number;label") and the four input labels
		/// ("number;label;house;unit") to m_sExpLabelsConfFilename, replacing any file already
		/// there. Errors are logged only.
		/// </summary>
		private void SaveExpLabelsToFile()
		{
			try {
				TextWriter sw = File.CreateText (m_sExpLabelsConfFilename);

				sw.WriteLine ("confversion=1.00");
				sw.WriteLine ("<relaylabels>");
				sw.WriteLine ("1;" + txtExpR1Label.Text);
				sw.WriteLine ("2;" + txtExpR2Label.Text);
				sw.WriteLine ("3;" + txtExpR3Label.Text);
				sw.WriteLine ("4;" + txtExpR4Label.Text);
				sw.WriteLine ("</relaylabels>");

				sw.WriteLine ("<inputlabels>");
				sw.WriteLine ("1;" + txtExpIn1Label.Text + ";" + comboIn1House.SelectedItem + ";" + comboIn1Unit.SelectedItem);
				sw.WriteLine ("2;" + txtExpIn2Label.Text + ";" + comboIn2House.SelectedItem + ";" + comboIn2Unit.SelectedItem);
				sw.WriteLine ("3;" + txtExpIn3Label.Text + ";" + comboIn3House.SelectedItem + ";" + comboIn3Unit.SelectedItem);
				sw.WriteLine ("4;" + txtExpIn4Label.Text + ";" + comboIn4House.SelectedItem + ";" + comboIn4Unit.SelectedItem);
				sw.WriteLine ("</explabels>");

				sw.Close ();
				Log ("SaveExpLabelsToFile:", m_sExpLabelsConfFilename, CLogger.LOGLEVEL2);
			} catch (Exception e) {
				Log ("SaveExpLabelsToFile:", "filename=" + m_sExpLabelsConfFilename + " error: " + e.Message, CLogger.LOGLEVEL1);
			}
		}

		/// <summary>
		/// Sends the expansion labels: relays 1 to 4 as l1 to l4 and inputs 1 to 4 as l5 to l8,
		/// with each input's house and unit as h01 to h04 and u01 to u04.
		/// </summary>
		private void cmdSendEXPLabels ()
		{
			string sUrl = "";
			string sResult="";
			CNetTools oTool = new CNetTools();

			Log ("cmdSendExpLabels:", "start", CLogger.LOGLEVEL2);

			if (!PreConnectToWebIO ()) {
				return;
			}

			// lbevent selects which label set the device updates: 1 for X10, 2 for sensors, 3 for
			// expansion relays and inputs.
			// each label is escaped, so that a space, '&' or '=' in it stays part of its value
			sUrl = "label.spi?" +
				"l1=" + Uri.EscapeDataString(txtExpR1Label.Text) +
				"&l2=" + Uri.EscapeDataString(txtExpR2Label.Text) +
				"&l3=" + Uri.EscapeDataString(txtExpR3Label.Text) +
				"&l4=" + Uri.EscapeDataString(txtExpR4Label.Text) +
				"&l5=" + Uri.EscapeDataString(txtExpIn1Label.Text) + 
				"&l6=" + Uri.EscapeDataString(txtExpIn2Label.Text) +
				"&l7=" + Uri.EscapeDataString(txtExpIn3Label.Text) +
				"&l8=" + Uri.EscapeDataString(txtExpIn4Label.Text) +
				"&lbevent=3" +
				"&h01=" + comboIn1House.SelectedItem + "&u01=" + comboIn1Unit.SelectedItem +
				"&h02=" + comboIn2House.SelectedItem + "&u02=" + comboIn2Unit.SelectedItem +
				"&h03=" + comboIn3House.SelectedItem + "&u03=" + comboIn3Unit.SelectedItem +
				"&h04=" + comboIn4House.SelectedItem + "&u04=" + comboIn4Unit.SelectedItem;
			sUrl = "HTTP://" + g_sWebIOIPaddr + "/" + sUrl;
			Log ("cmdSendRFLabels:", "URL=" + sUrl, CLogger.LOGLEVEL3);
			if (oTool.HTTPRequest(sUrl)) {
				sResult=oTool.sResponse;
				MessageBox.Show("Exp Labels Sent");
			} else {
				sResult=oTool.sError;
				MessageBox.Show("Failed to send Exp Labels: " + sResult);
			}
			Log("cmdSendExpLabels:", "HTTP RSP=" + sResult, CLogger.LOGLEVEL3);
		}

		/// <summary>
		/// Shows the notification settings of the chosen sensor, whose entry in m_oaSensors is its
		/// index plus one. With nothing chosen, iCh is 0 and the fields are left as they are. A box
		/// is ticked only when its stored flag is exactly 1.
		/// </summary>
		private void comboBoxSensors_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int iCh = comboBoxSensors.SelectedIndex + 1;
			if (iCh < 1) {
				return;
			}
			txtNotifyEmail.Text = m_oSensors.m_oaSensors[iCh].sEmailAddr;
			checkNotifyAlert.Checked = m_oSensors.m_oaSensors[iCh].iNotifyAlert == 1;
			checkLockMode.Checked = m_oSensors.m_oaSensors[iCh].iLockModeOnly == 1;
			checkStateChange.Checked = m_oSensors.m_oaSensors[iCh].iStateChangeOnly == 1;
			checkRate.Checked = m_oSensors.m_oaSensors[iCh].iWithinHour == 1;
			checkNotifyNormal.Checked = m_oSensors.m_oaSensors[iCh].iNotifyNormal == 1;
		}

		/// <summary>
		/// The reverse of comboBoxSensors_SelectedIndexChanged. It stores each box as 1 or 0 in the
		/// chosen sensor's entry and saves the sensor table.
		/// </summary>
		private void cmdNotifySave_Click(object sender, System.EventArgs e)
		{
			int iCh = comboBoxSensors.SelectedIndex + 1;
			if (iCh < 1) {
				MessageBox.Show("No sensor selected");
				return;
			}
			m_oSensors.m_oaSensors[iCh].sEmailAddr = txtNotifyEmail.Text;
			m_oSensors.m_oaSensors[iCh].iNotifyAlert = checkNotifyAlert.Checked ? 1 : 0;
			m_oSensors.m_oaSensors[iCh].iLockModeOnly = checkLockMode.Checked ? 1 : 0;
			m_oSensors.m_oaSensors[iCh].iStateChangeOnly = checkStateChange.Checked ? 1 : 0;
			m_oSensors.m_oaSensors[iCh].iWithinHour = checkRate.Checked ? 1 : 0;
			m_oSensors.m_oaSensors[iCh].iNotifyNormal = checkNotifyNormal.Checked ? 1 : 0;
			SaveSensorTableToFile();
		}

		/// <summary>
		/// Sends a test mail to the address in the box. An empty string from SendEmail counts as
		/// success, and any other text is shown as the error.
		/// </summary>
		private void cmdTestNotify_Click(object sender, System.EventArgs e)
		{
			if (txtNotifyEmail.Text.Equals("")) {
				MessageBox.Show("No email address to send the test notification to");
				return;
			}
			string sError = SendEmail(txtNotifyEmail.Text, "Test Notification", "This is a test notification.");
			if (sError.Length == 0) {
				MessageBox.Show("Test notification sent to " + txtNotifyEmail.Text);
			} else {
				MessageBox.Show("Test notification failed: " + sError);
			}
		}

		/// <summary>
		/// The only failure reported here is a password mismatch. A failed file write is only
		/// logged inside SaveAccountConf.
		/// </summary>
		private void cmdAccountSave_Click(object sender, System.EventArgs e)
		{
			if (!SaveAccountConf()) {
				MessageBox.Show("The two passwords are not the same. The account is not saved.");
			}
		}

		/// <summary>
		/// Takes the account fields into the globals and writes them in the layout LoadAccountConf
		/// reads, the password encoded. Returns false, saving nothing, when the passwords differ.
		/// </summary>
		private bool SaveAccountConf()
		{
			if (!txtAccountPwd.Text.Equals(txtPwd2.Text)) {
				return false;
			}
			g_sAccountEmailAddr = txtAccountEmailAddr.Text;
			g_sAccountEmailPwd = txtAccountPwd.Text;
			g_sEMailServer = txtAccountEmailServer.Text;
			// The port is parsed before the try, so text that isn't a whole number throws out of
			// this method.
			g_iEMailPort = int.Parse(txtAccountEmailServerPort.Text);
			try {
				TextWriter sw = File.CreateText (m_sAccountConfFilename);
				sw.WriteLine ("confversion=1.00");
				sw.WriteLine ("<accountconf>");
				sw.WriteLine ("AEA," + g_sAccountEmailAddr);
				sw.WriteLine ("AEP," + new Ctavcrypt().tcrypt(g_sAccountEmailPwd));
				sw.WriteLine ("AES," + g_sEMailServer);
				sw.WriteLine ("AESP," + g_iEMailPort);
				sw.WriteLine ("</accountconf>");
				sw.Close ();
				Log ("SaveAccountConf:", m_sAccountConfFilename, CLogger.LOGLEVEL2);
			} catch (Exception ex) {
				Log ("SaveAccountConf:", "filename=" + m_sAccountConfFilename + " error: " + ex.Message, CLogger.LOGLEVEL1);
			}
			return true;
		}

		/// <summary>
		/// Shows the password as tcrypt encodes it, and whether tdecrypt of that text gives back
		/// the typed password.
		/// </summary>
		private void cmdTestTEncrypt_Click(object sender, System.EventArgs e)
		{
			Ctavcrypt oCrypt = new Ctavcrypt();
			string sEncoded = oCrypt.tcrypt(txtAccountPwd.Text);
			MessageBox.Show("tEncrypt: " + sEncoded + "\nDecoded gives the password back: " + oCrypt.tdecrypt(sEncoded).Equals(txtAccountPwd.Text));
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposing is true on an explicit Dispose call, and then the designer's components
			// container is disposed too. The base call runs in both cases.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
    }
}

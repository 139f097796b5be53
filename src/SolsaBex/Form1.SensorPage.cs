/*
 * Reads a table of nine sensor channels from the device's web page and keeps it in m_oSensors. The
 * fetch handler sends a raw GET over a socket, reads the reply into a fixed buffer and hands the
 * decoded text to the parser. The parser walks the page with string searches and writes each
 * channel's name, house, unit, command and trigger fields directly into m_oSensors. Only after a
 * successful parse does the handler turn the command numbers into names, pass the table to the log
 * and display methods, and enable saving. The save handlers write the table out and call
 * ReloadSensors; the label handler first copies eight label boxes into the sensor names.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Microsoft.Win32;

namespace SolsaBex {
	public partial class Form1 : System.Windows.Forms.Form {

	    /// <summary>
	    /// Fetches the device's sensor page over a raw HTTP/1.1 request on port 80, parses it into
	    /// m_oSensors, and then fills in the readable command names. The button is disabled while
	    /// this runs and enabled again at the end.
	    /// </summary>
	    private void cmdSensors_Click(object sender, System.EventArgs e)
	    {
	        int iValue = 0;
	        int iCommandValue = 0;
            string sCommandName = "";
            cmdSensors.Enabled = false;
			// Created before the try so that the catch can close it when connecting, writing,
			// reading or parsing throws.
			TcpClient oTcpClient = new TcpClient();
			try
			{
				// The request line asks for /auto.html. The headers are appended below, and the
				// whole request goes out as ASCII bytes in a single write.
				String sGet = "GET /auto.html HTTP/1.1\r\n";
				// HTTP/1.1 requires a Host header; the blank line after it ends the request
				// headers. "Connection: close" has the device end the connection after its reply,
				// which ends the reading below.
				String sHost = "Host: " + txtIP.Text + "\r\nConnection: close\r\n\r\n";
                Console.WriteLine("Connecting.....");
				// Connect is synchronous, so the click handler waits here until the device accepts
				// or refuses. A refusal or timeout throws and lands in the catch.
				oTcpClient.Connect(txtIP.Text, 80);
                Console.WriteLine("Connected");
				Stream oStream = oTcpClient.GetStream();
				ASCIIEncoding oAsciiEncoding = new ASCIIEncoding();
				sGet = sGet + sHost;
                Console.WriteLine(sGet);
				// ASCIIEncoding turns any non-ASCII character in the IP box into '?' in the Host
				// header.
				Byte[] obGet = oAsciiEncoding.GetBytes(sGet);
                Console.WriteLine("Transmitting.....");
				oStream.Write(obGet, 0, obGet.Length);
				// The reply is read whole up to 4800 bytes. Channels past that are missing from the
				// text parsed.
				Byte[] oRead = new Byte[4800];
				// The return value is used as the count of valid bytes in oRead. Only that many
				// bytes are echoed and decoded below, so stale zeros past it are ignored.
				int iBytes = CNetTools.ReadReply(oStream, oRead);
				for (int i = 0; i < iBytes; i++)
				{
					// Each byte is echoed as one char, so the console shows the raw reply with its
					// HTTP headers. The decoded text handed to the parser also includes those
					// headers.
					Console.Write(Convert.ToChar(oRead[i]));
				}

				// The connection is closed as soon as the reply is in the buffer, so parsing does
				// not keep the socket open.
				oTcpClient.Close();

				// Only the iBytes read are decoded.
				String sParse = System.Text.Encoding.UTF8.GetString(oRead, 0, iBytes);
				// An exception thrown inside the parser reaches the catch below. Examples are a
				// FormatException from a trigger cell that is not a number, or an
				// ArgumentOutOfRangeException from a cell window without "</" or one running past
				// the end of the text.
				bool bParsed = ParseHTMLforSensors(sParse);
                // A false result can come after some channels were already written into
                // m_oSensors. The table can then hold new values for early channels and old values
                // for later ones.
                if(!bParsed)
                {
                    Log("cmdSensors:", "failed to find Sensors from WebIO", CLogger.LOGLEVEL2);
                    MessageBox.Show("Failed to find WebIO Sensors");                   
                }
                else
                {
                    Log("cmdSensors:", "Captured Sensors via HTML from WebIO", CLogger.LOGLEVEL2);
                    // iValue marks success, because the sensor post-processing below runs outside
                    // the try. The parse has checked that its command fields are numbers.
                    iValue = 1;
                }
			}
			catch(Exception oException)
			{
                Console.WriteLine("Error..... " + oException.StackTrace);
                Log("cmdSensors:", "Error capture sensors via html: " + oException.StackTrace, CLogger.LOGLEVEL1);		
                oTcpClient.Close();
                // The user sees only the exception message; the stack trace goes to the console
                // and the log.
                MessageBox.Show("Failed to read the Sensors: " + oException.Message);
			}
        
            // When the fetch or parse failed, the names, table, combo box and save button are left
            // untouched, and only the fetch button is enabled again.
            if(iValue==1)
            {
                // Sensors are indexed from 1 up to getMaxSensors inclusive, so index 0 is never
                // used. Both command fields hold integers, as the parse checked.
                for(int i=1; i <= m_oSensors.getMaxSensors(); i++)
                {
			        // Each number goes through ConvertCommandToName. A number with no entry there,
			        // such as 8, gets a single-space name rather than an error.
			        iCommandValue = int.Parse(m_oSensors.m_oaSensors[i].sAlarmCommand);
				    sCommandName = ConvertCommandToName(iCommandValue);
				    m_oSensors.m_oaSensors[i].sAlarmCommandName = sCommandName;
				    iCommandValue = int.Parse(m_oSensors.m_oaSensors[i].sNormCommand);
			        sCommandName = ConvertCommandToName(iCommandValue);
				    m_oSensors.m_oaSensors[i].sNormCommandName = sCommandName;
                }
                // Logging, the table and the combo box all read the same m_oSensors state, after
                // both command names of every channel have been filled in.
                LogSensorTable();		
                PopulateSensorTable();
			    PopulateSensorComboBox();
                // Saving is offered only after a successful fetch. The save handler disables this
                // button again once it has written the table.
                cmdSaveSensors.Enabled = true;
            }
            // Reached after both success and failure, because the catch takes every Exception type
            // and does not rethrow.
            cmdSensors.Enabled = true;
	    }
	    /// <summary>
	    /// Writes the current m_oSensors table through SaveSensorTableToFile, then relabels and
	    /// disables its own button, and calls ReloadSensors last. A later successful fetch enables
	    /// the button again.
	    /// </summary>
	    private void cmdSaveSensors_Click(object sender, System.EventArgs e)
	    {
            SaveSensorTableToFile();
            cmdSaveSensors.Text = "Sensors Saved";
            cmdSaveSensors.Enabled = false;
            ReloadSensors();
	    }
	    /// <summary>
	    /// Reads channels 1 to 9 in page order with IndexOf. For each channel it finds the
	    /// "N.&lt;/td" marker, then eight "&gt;&amp;nbsp;" cells in this fixed order: name, alarm
	    /// house, alarm unit, alarm command, alert trigger, normal house, normal unit, normal
	    /// command. It returns false when a channel marker is missing, when the final search falls
	    /// back before channel 9's marker, or when a command field is not an integer. Malformed
	    /// cells throw rather than return false.
	    /// </summary>
	    private bool ParseHTMLforSensors(String shtml)
	    {
		    String sTemp = String.Empty;
		    String sValue = String.Empty;

		    // iIndex is the position of the last ">&nbsp;" found, and each next search starts one
		    // past it. iLastIndex holds the position of the current channel's marker.
		    int iIndex = 0;
		    int iLastIndex = 0;
            
            Log("ParseSensors:", "start", CLogger.LOGLEVEL1);

			// Channel 1 is located by the text "1.</td>"; a page without it is not the sensor page.
			iLastIndex = shtml.IndexOf("1.</td>", 0);
			// Returning here leaves m_oSensors as it was, since nothing has been written yet.
			if (iLastIndex < 0)
			{
				return false;
			}
			// The channel number is set before any cell is read, so it is recorded even if the
			// cells that follow are missing.
			m_oSensors.m_oaSensors[1].iChannel = 1;
			// The search starts just past the marker's first character, so the first ">&nbsp;"
			// after the marker is taken as the name cell.
			iIndex = shtml.IndexOf(">&nbsp;", iLastIndex+1);
			// When no cell is found, IndexOf returns -1 and the field keeps its old value. The
			// next search then starts at -1 + 1 = 0, back at the top of the page.
			if(iIndex>0)
			{
				// The 8 skipped characters are the 7 of ">&nbsp;" plus one more. The name window
				// is 14 characters and every other field uses 6, so a value plus its closing "</"
				// must fit in that window. If "</" is not in it, iEnd is -1 and Substring throws.
				sTemp = shtml.Substring(iIndex + 8, 14);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[1].sName = sValue;
				Console.WriteLine("Sensor1 name=" + sValue);
			}

			// Worked example: with '>' at 100, characters 101 to 106 are "&nbsp;", 107 is skipped,
			// and the six-character window covers 108 to 113. For the text "12</td" there, iEnd is
			// 2 and the value is "12".
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				// In a six-character window a value can be at most 4 characters, since "</" takes
				// the last two. A 5-character value leaves only "<" in the window and Substring(0,
				// -1) throws.
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[1].sAlarmHouse = sValue;
				Console.WriteLine("Sensor1 AH=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[1].sAlarmUnit = sValue;
				Console.WriteLine("Sensor1 AU=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				// The alarm command stays text here. It is checked as an integer at the end of the
				// parse and turned into a name only by the fetch handler.
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[1].sAlarmCommand = sValue;
				Console.WriteLine("Sensor1 AC=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
                // Only the integer 1 sets the trigger; 0 or any other integer clears it. int.Parse
                // accepts surrounding spaces, such as " 1", but throws FormatException on anything
                // else, and that exception leaves the parser.
                if(int.Parse(sValue)==1)
                {
                    m_oSensors.m_oaSensors[1].bAlertTrigger = true;
                }
                else
                {
				    m_oSensors.m_oaSensors[1].bAlertTrigger = false;
                }
				Console.WriteLine("AT=" + m_oSensors.m_oaSensors[1].bAlertTrigger);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				// The normal house, unit and command follow the trigger in the same layout as the
				// alarm fields, each in its own six-character window.
				m_oSensors.m_oaSensors[1].sNormHouse = sValue;
				Console.WriteLine("Sensor1 NC=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[1].sNormUnit = sValue;
				Console.WriteLine("Sensor1 NU=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[1].sNormCommand = sValue;
				Console.WriteLine("Sensor1 NC=" + sValue);
			}

			// The next marker is searched from 14 characters past the last cell found, so that
			// cell's own text is passed over first. Example: a last cell at 900 starts the search
			// at 914; a last cell not found (-1) starts it at 13.
			iLastIndex = shtml.IndexOf("2.</td>", iIndex+14);
			// a page that lacks this channel is not the whole sensor page
			if (iLastIndex < 0) return false;
			m_oSensors.m_oaSensors[2].iChannel = 2;
			iIndex = shtml.IndexOf(">&nbsp;", iLastIndex+1);
			if(iIndex>0)
			{
				// A name of up to 12 characters fits, because 12 plus the 2 of "</" fills the
				// 14-character window. A 13-character name leaves only "<" in the window and
				// throws.
				sTemp = shtml.Substring(iIndex + 8, 14);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[2].sName = sValue;
				Console.WriteLine("Sensor2 Name=" + sValue);
			}

			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[2].sAlarmHouse = sValue;
				Console.WriteLine("AH=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[2].sAlarmUnit = sValue;
				Console.WriteLine("AU=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[2].sAlarmCommand = sValue;
				Console.WriteLine("AC=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
                // Same rule as for channel 1: only "1" turns the trigger on, and a cell that is
                // not a number throws.
                if(int.Parse(sValue)==1)
                {
                    m_oSensors.m_oaSensors[2].bAlertTrigger = true;
                }
                else
                {
				    m_oSensors.m_oaSensors[2].bAlertTrigger = false;
                }
				Console.WriteLine("AT=" + m_oSensors.m_oaSensors[2].bAlertTrigger);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[2].sNormHouse = sValue;
				Console.WriteLine("NH=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[2].sNormUnit = sValue;
				Console.WriteLine("NU=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[2].sNormCommand = sValue;
				Console.WriteLine("NC=" + sValue);
			}

			// Each channel repeats the same eight-cell walk. Because all of them share iIndex, one
			// missing cell shifts every later read of that channel onto earlier cells of the page.
			iLastIndex = shtml.IndexOf("3.</td>", iIndex+14);
			if (iLastIndex < 0) return false;
			m_oSensors.m_oaSensors[3].iChannel = 3;
			iIndex = shtml.IndexOf(">&nbsp;", iLastIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 14);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[3].sName = sValue;
				Console.WriteLine("Sensor3 name=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[3].sAlarmHouse = sValue;
				Console.WriteLine("AH=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[3].sAlarmUnit = sValue;
				Console.WriteLine("AU=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[3].sAlarmCommand = sValue;
				Console.WriteLine("AC=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
                if(int.Parse(sValue)==1)
                {
                    m_oSensors.m_oaSensors[3].bAlertTrigger = true;
                }
                else
                {
				    m_oSensors.m_oaSensors[3].bAlertTrigger = false;
                }
				Console.WriteLine("AT=" + m_oSensors.m_oaSensors[3].bAlertTrigger);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[3].sNormHouse = sValue;
				Console.WriteLine("NC=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[3].sNormUnit = sValue;
				Console.WriteLine("NU=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[3].sNormCommand = sValue;
				Console.WriteLine("NC=" + sValue);
			}

			// Channel 4 follows the same marker-then-eight-cells pattern, starting 14 characters
			// past channel 3's last cell.
			iLastIndex = shtml.IndexOf("4.</td>", iIndex+14);
			if (iLastIndex < 0) return false;
			m_oSensors.m_oaSensors[4].iChannel = 4;
			iIndex = shtml.IndexOf(">&nbsp;", iLastIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 14);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[4].sName = sValue;
				Console.WriteLine("Sensor4 Name=" + sValue);
			}

			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[4].sAlarmHouse = sValue;
				Console.WriteLine("AH=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[4].sAlarmUnit = sValue;
				Console.WriteLine("AU=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[4].sAlarmCommand = sValue;
				Console.WriteLine("AC=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
                if(int.Parse(sValue)==1)
                {
                    m_oSensors.m_oaSensors[4].bAlertTrigger = true;
                }
                else
                {
				    m_oSensors.m_oaSensors[4].bAlertTrigger = false;
                }
				Console.WriteLine("AT=" + m_oSensors.m_oaSensors[4].bAlertTrigger);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[4].sNormHouse = sValue;
				Console.WriteLine("NH=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[4].sNormUnit = sValue;
				Console.WriteLine("NU=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[4].sNormCommand = sValue;
				Console.WriteLine("NC=" + sValue);
			}

			// A missing channel 5 marker ends the parse with channels 1 to 4 already overwritten.
			iLastIndex = shtml.IndexOf("5.</td>", iIndex+14);
			if (iLastIndex < 0) return false;
			m_oSensors.m_oaSensors[5].iChannel = 5;
			iIndex = shtml.IndexOf(">&nbsp;", iLastIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 14);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[5].sName = sValue;
				Console.WriteLine("S5 name=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[5].sAlarmHouse = sValue;
				Console.WriteLine("AH=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[5].sAlarmUnit = sValue;
				Console.WriteLine("AU=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[5].sAlarmCommand = sValue;
				Console.WriteLine("AC=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
                if(int.Parse(sValue)==1)
                {
                    m_oSensors.m_oaSensors[5].bAlertTrigger = true;
                }
                else
                {
				    m_oSensors.m_oaSensors[5].bAlertTrigger = false;
                }
				Console.WriteLine("AT=" + m_oSensors.m_oaSensors[5].bAlertTrigger);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[5].sNormHouse = sValue;
				Console.WriteLine("NC=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[5].sNormUnit = sValue;
				Console.WriteLine("NU=" + sValue);
			}
			iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
			if(iIndex>0)
			{
				sTemp = shtml.Substring(iIndex + 8, 6);
				int iEnd = sTemp.IndexOf("</", 0);
				sValue = sTemp.Substring(0, iEnd);
				m_oSensors.m_oaSensors[5].sNormCommand = sValue;
				Console.WriteLine("NC=" + sValue);
			}

				// From channel 6 on, the marker is searched without its closing '>', so "6.</td"
				// matches whatever character follows it.
				iLastIndex = shtml.IndexOf("6.</td", iIndex+14);
				if (iLastIndex < 0) return false;
				m_oSensors.m_oaSensors[6].iChannel = 6;
				iIndex = shtml.IndexOf(">&nbsp;", iLastIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 14);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[6].sName = sValue;
					Console.WriteLine("Sensor6 Name=" + sValue);
				}

				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[6].sAlarmHouse = sValue;
					Console.WriteLine("AH=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[6].sAlarmUnit = sValue;
					Console.WriteLine("AU=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[6].sAlarmCommand = sValue;
					Console.WriteLine("AC=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
                    if(int.Parse(sValue)==1)
                    {
                        m_oSensors.m_oaSensors[6].bAlertTrigger = true;
                    }
                    else
                    {
				        m_oSensors.m_oaSensors[6].bAlertTrigger = false;
                    }
				    Console.WriteLine("AT=" + m_oSensors.m_oaSensors[6].bAlertTrigger);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[6].sNormHouse = sValue;
					Console.WriteLine("NH=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[6].sNormUnit = sValue;
					Console.WriteLine("NU=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[6].sNormCommand = sValue;
					Console.WriteLine("NC=" + sValue);
				}

				// Channel 7 is read exactly like channel 6, its search starting 14 characters past
				// channel 6's last cell.
				iLastIndex = shtml.IndexOf("7.</td", iIndex+14);
				if (iLastIndex < 0) return false;
				m_oSensors.m_oaSensors[7].iChannel = 7;
				iIndex = shtml.IndexOf(">&nbsp;", iLastIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 14);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[7].sName = sValue;
					Console.WriteLine("S7 name=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[7].sAlarmHouse = sValue;
					Console.WriteLine("AH=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[7].sAlarmUnit = sValue;
					Console.WriteLine("AU=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[7].sAlarmCommand = sValue;
					Console.WriteLine("AC=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
                    if(int.Parse(sValue)==1)
                    {
                        m_oSensors.m_oaSensors[7].bAlertTrigger = true;
                    }
                    else
                    {
				        m_oSensors.m_oaSensors[7].bAlertTrigger = false;
                    }
				    Console.WriteLine("AT=" + m_oSensors.m_oaSensors[7].bAlertTrigger);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[7].sNormHouse = sValue;
					Console.WriteLine("NC=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[7].sNormUnit = sValue;
					Console.WriteLine("NU=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[7].sNormCommand = sValue;
					Console.WriteLine("NC=" + sValue);
				}

				// Channel 8 repeats the pattern. The label handler also writes channel 8's name,
				// but not channel 9's.
				iLastIndex = shtml.IndexOf("8.</td", iIndex+14);
				if (iLastIndex < 0) return false;
				m_oSensors.m_oaSensors[8].iChannel = 8;
				iIndex = shtml.IndexOf(">&nbsp;", iLastIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 14);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[8].sName = sValue;
					Console.WriteLine("Sensor8 Name=" + sValue);
				}

				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[8].sAlarmHouse = sValue;
					Console.WriteLine("AH=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[8].sAlarmUnit = sValue;
					Console.WriteLine("AU=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[8].sAlarmCommand = sValue;
					Console.WriteLine("AC=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
                    if(int.Parse(sValue)==1)
                    {
                        m_oSensors.m_oaSensors[8].bAlertTrigger = true;
                    }
                    else
                    {
				        m_oSensors.m_oaSensors[8].bAlertTrigger = false;
                    }
				    Console.WriteLine("AT=" + m_oSensors.m_oaSensors[8].bAlertTrigger);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[8].sNormHouse = sValue;
					Console.WriteLine("NH=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[8].sNormUnit = sValue;
					Console.WriteLine("NU=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[8].sNormCommand = sValue;
					Console.WriteLine("NC=" + sValue);
				}

				// Channel 9 is the last channel read, and its marker position is kept for the
				// final check below.
				iLastIndex = shtml.IndexOf("9.</td", iIndex+14);
				if (iLastIndex < 0) return false;
				m_oSensors.m_oaSensors[9].iChannel = 9;
				iIndex = shtml.IndexOf(">&nbsp;", iLastIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 14);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[9].sName = sValue;
                    Console.WriteLine("S9 name=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[9].sAlarmHouse = sValue;
					Console.WriteLine("AH=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[9].sAlarmUnit = sValue;
					Console.WriteLine("AU=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[9].sAlarmCommand = sValue;
					Console.WriteLine("AC=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					// For channel 9 the trigger cell is still located and cut, which advances
					// iIndex and throws if it lacks "</", but bAlertTrigger is set to false
					// whatever the cell holds.
					m_oSensors.m_oaSensors[9].bAlertTrigger = false;
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[9].sNormHouse = sValue;
					Console.WriteLine("NC=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[9].sNormUnit = sValue;
					Console.WriteLine("NU=" + sValue);
				}
				iIndex = shtml.IndexOf(">&nbsp;", iIndex+1);
				if(iIndex>0)
				{
					sTemp = shtml.Substring(iIndex + 8, 6);
					int iEnd = sTemp.IndexOf("</", 0);
					sValue = sTemp.Substring(0, iEnd);
					m_oSensors.m_oaSensors[9].sNormCommand = sValue;
					Console.WriteLine("NC=" + sValue);
				}
			// A missing cell sends the search back to the start of the page, before channel 9.
			if (iIndex < iLastIndex)
			{
				return false;
			}
			// The command names are looked up from the command numbers.
			int iCommand;
			// Both command strings of every channel 1 to 9 must pass int.TryParse, and one failure
			// makes the whole parse return false. The parsed value in iCommand is discarded. A
			// field that no cell set here keeps the value it held before the parse.
			for (int i = 1; i <= 9; i++)
			{
				if (!int.TryParse(m_oSensors.m_oaSensors[i].sAlarmCommand, out iCommand) || !int.TryParse(m_oSensors.m_oaSensors[i].sNormCommand, out iCommand))
				{
					return false;
				}
			}
			Log("ParseSensors:", "done", CLogger.LOGLEVEL1);
			return true;
	    }
        /// <summary>
        /// Maps a command number to display text through a chain of independent ifs. Each tests a
        /// different value, so at most one can match. A number with no entry, such as 8 or -1,
        /// returns a single space, never null or an empty string.
        /// </summary>
        private string ConvertCommandToName(int iCmdNumber)
        {
            string sCmdName = " ";

            if (iCmdNumber == 0)
            {
                sCmdName = "None";
            }
            if (iCmdNumber == 2)
            {
                sCmdName = "On";
            }
            if (iCmdNumber == 3)
            {
                sCmdName = "Off";
            }
            if (iCmdNumber == 21)
            {
                sCmdName = "On-Wait-Off";
            }
            if (iCmdNumber == 22)
            {
                sCmdName = "Off-Wait-On";
            }
            if (iCmdNumber == 4)
            {
                sCmdName = "Bright Up";
            }
            if (iCmdNumber == 5)
            {
                sCmdName = "Dim Down";
            }
            if (iCmdNumber == 1)
            {
                sCmdName = "All Units Off";
            }
            if (iCmdNumber == 6)
            {
                sCmdName = "All Lights On";
            }
            if (iCmdNumber == 7)
            {
                sCmdName = "All Lights Off";
            }
            if (iCmdNumber == 15)
            {
                sCmdName = "Query";
            }
            if (iCmdNumber == 65)
            {
                sCmdName = "A";
            }
            if (iCmdNumber == 66)
            {
                sCmdName = "B";
            }
            return sCmdName;
        }
        /// <summary>
        /// Runs SaveLabelsToFile first, then copies the eight label boxes into the names of
        /// channels 1 to 8; channel 9's name is not changed here. The sensor table is then written
        /// with those names, and ReloadSensors is called last.
        /// </summary>
        private void cmdSaveLabels_Click(object sender, System.EventArgs e)
        {
            SaveLabelsToFile();

            m_oSensors.m_oaSensors[1].sName = txtLbCh1.Text;
            m_oSensors.m_oaSensors[2].sName = txtLbCh2.Text;
            m_oSensors.m_oaSensors[3].sName = txtLbCh3.Text;
            m_oSensors.m_oaSensors[4].sName = txtLbCh4.Text;
            m_oSensors.m_oaSensors[5].sName = txtLbCh5.Text;
            m_oSensors.m_oaSensors[6].sName = txtLbCh6.Text;
            m_oSensors.m_oaSensors[7].sName = txtLbCh7.Text;
            m_oSensors.m_oaSensors[8].sName = txtLbCh8.Text;
            // Must come after the copies above, so that the table written here carries the new
            // names.
            SaveSensorTableToFile();
            ReloadSensors();
        }
	}
}

/*
 * Checks Form1's HTTP calls to the device against a RequestServer on loopback port 80. It covers
 * fetching and parsing the sensor table, reading the version, registering sensors, and the search
 * window reading a reply whose body arrives after a pause. Each test fills controls or fields by
 * reflection and runs a click handler or private method. It then compares the recorded request
 * lines and what the form shows.
 */
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace SolsaBex.Tests
{
    [Collection("Form1")]
    public class DeviceHttpTests
    {
        // the device's sensor table: per channel "n.</td>" and eight "&nbsp; value" cells
        static string SensorPage(int iChannels = 9, string sAlarmCommand5 = "21")
        {
            StringBuilder sb = new StringBuilder("<html><body><table>");
            for (int i = 1; i <= iChannels; i++)
            {
                sb.Append("<tr><td>" + i + ".</td>");
                // Eight cells per row: "Room n", "B", n, 21 (or sAlarmCommand5 on channel 5), 1,
                // "C", "1" followed by n, and 5; no ID cell follows.
                foreach (string sCell in new[] { "Room " + i, "B", i.ToString(), i == 5 ? sAlarmCommand5 : "21", "1", "C", "1" + i, "5" })
                    sb.Append("<td>&nbsp; " + sCell + "</td>");
                sb.Append("</tr>");
            }
            return sb.Append("</table></body></html>").ToString();
        }

        [Fact]
        public void UpdateSensors_FillsTheTableWithCommandNames()
        {
            using (FormHost oHost = new FormHost())
            using (RequestServer oDevice = new RequestServer(SensorPage()))
            {
                oHost.Form.Get<TextBox>("txtIP").Text = "127.0.0.1";
                oHost.Form.Handle("cmdSensors_Click");

                Assert.StartsWith("GET /auto.html ", oDevice.RequestLine);
                ListView oTable = oHost.Form.Get<ListView>("listView1");
                // Row index 2 is channel 3, with the channel number put first. The test expects
                // command 21 shown as On-Wait-Off, the 1 cell as True and command 5 as Dim Down;
                // the other cells pass through as text.
                Assert.Equal(new[] { "3", "Room 3", "B", "3", "On-Wait-Off", "True", "C", "13", "Dim Down" },
                    oTable.Items[2].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                Assert.Equal("Room 9", oTable.Items[8].SubItems[1].Text);
                // The button is expected to be enabled again once the handler returns.
                Assert.True(oHost.Form.Get<Button>("cmdSensors").Enabled);
            }
        }

        [Fact]
        public void SensorPageLackingAChannelOrACommandNumber_IsAFailure()
        {
            using (FormHost oHost = new FormHost())
            {
                oHost.Sensors.m_oaSensors[1].sName = "Hall";
                // ParseHTMLforSensors returns false for a page without numbered channel rows, and
                // the name set just before must survive that failure.
                Assert.False((bool)oHost.Form.Call("ParseHTMLforSensors", "<html><td>&nbsp; Other page</td></html>"));
                Assert.Equal("Hall", oHost.Sensors.m_oaSensors[1].sName);   // nothing changed
                // Eight rows instead of nine, or a non-numeric command cell on channel 5, must
                // also give false.
                Assert.False((bool)oHost.Form.Call("ParseHTMLforSensors", SensorPage(8)));
                Assert.False((bool)oHost.Form.Call("ParseHTMLforSensors", SensorPage(9, "On")));
            }
        }

        [Fact]
        public void TestAddress_ReadsTheVersion_AndKeepsTheAddress()
        {
            using (FormHost oHost = new FormHost())
            using (RequestServer oDevice = new RequestServer("<html><version>4.00.01-stub</version></html>"))
            {
                oHost.Form.Get<TextBox>("txtIP").Text = "127.0.0.1";
                // The version text from the reply goes to txtWebIOversion, and the address is both
                // kept in memory and written as a wip= line into app.conf in the host's temporary
                // folder.
                oHost.Form.Handle("cmdURLconnect_Click");

                Assert.StartsWith("GET /index.htm ", oDevice.RequestLine);
                Assert.Equal("4.00.01-stub", oHost.Form.Get<TextBox>("txtWebIOversion").Text);
                Assert.Equal("127.0.0.1", oHost.Form.g_sWebIOIPaddr);
                Assert.Contains("wip=127.0.0.1", oHost.Read("app.conf"));
            }
        }

        [Fact]
        public void RegisterSensor_SendsTheChannelLabelAndTheID_EachTime()
        {
            using (FormHost oHost = new FormHost())
            using (RequestServer oDevice = new RequestServer("<html>OK</html>", 3))
            {
                oHost.Form.g_sWebIOIPaddr = "127.0.0.1";
                for (int i = 1; i <= 3; i++)
                    oHost.Form.Call("WebIORegSensor", (100 + i).ToString(), "26");
                // The third call passes 103 and 26, and both appear as given in the query,
                // followed by rf3event=2.
                Assert.StartsWith("GET /rfs.spi?u04=103&u05=26&rf3event=2 HTTP/", oDevice.RequestLines[2]);
            }
        }

        [Fact]
        public void Search_ReadsAReplySentInTwoPieces_AndAShortVersion()
        {
            // Two requests: one for the direct TCPHttpCall and one for the search window's button.
            // Each reply sends the headers, pauses 200 ms, then sends the page.
            using (RequestServer oDevice = new RequestServer("<html><version>4.01", 2, bInTwoPieces: true))
            using (frmIPSearch oSearch = new frmIPSearch())
            {
                string sReply = new CNetTools().TCPHttpCall("127.0.0.1", "index.htm");
                // The returned text holds the status line and, after the blank line, the page from
                // the second piece, so the call reads past the first piece.
                Assert.StartsWith("HTTP/1.0 200 OK", sReply);
                Assert.EndsWith("\r\n\r\n<html><version>4.01", sReply);

                oSearch.Get<TextBox>("txtURL").Text = "http://127.0.0.1/index.htm";
                oSearch.Handle("button1_Click");
                // The version is taken even though the page ends without a closing version tag.
                Assert.Equal("4.01", oSearch.Get<TextBox>("txtWebIOversion").Text);
            }
        }
    }
}

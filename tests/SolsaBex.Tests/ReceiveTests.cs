/*
 * Sends UDP messages to a started Form1 and checks what each kind produces. Sensor events add a
 * row to the events list, a row to the sensor log list and a line to SensorEvent.log. Address
 * messages set and save the device address, and heartbeats and other text get rows of their own.
 * Rows are read from index 0, the newest, after each test waits for the counts or state it
 * expects.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SolsaBex;
using Xunit;

namespace SolsaBex.Tests
{
    [Collection("Form1")]
    public class ReceiveTests
    {
        [Fact]
        public void Start_ShowsTheNineChannelsAndTheStartupRow()
        {
            using (FormHost oHost = new FormHost())
            {
                // The sensor table starts with nine rows, and the only event row is the startup
                // row.
                Assert.Equal(9, oHost.Form.Get<ListView>("listView1").Items.Count);
                ListView oEvents = oHost.Form.Get<ListView>("listViewEvents");
                Assert.Equal(new[] { "app", "startup" }, new[] { oEvents.Items[0].SubItems[1].Text, oEvents.Items[0].SubItems[3].Text });
            }
        }

        [Fact]
        public void SensorEvent_AddsEventsRowSensorLogRowAndLogLine()
        {
            // The log file lies beside the program, not in the host's temporary folder, so it is
            // deleted first to hold only this test's line.
            string sLogFile = Path.Combine(Application.StartupPath, "SensorEvent.log");
            File.Delete(sLogFile);
            using (FormHost oHost = new FormHost())
            {
                oHost.Sensors.m_oaSensors[2].sName = "Garage";
                ListView oLog = oHost.Form.Get<ListView>("listViewSensorEvents");
                ListView oEvents = oHost.Form.Get<ListView>("listViewEvents");
                // A trailing CRLF on the message must not stop it from being parsed.
                FormHost.Send("SE,00:11,2,1A,1,0,2026-12-13 10:40:00\r\n");
                FormHost.Wait(() => oHost.Sensors.m_oaSensors[2].sState == "Alert");   // set after the rows

                Assert.Equal(new[] { "2", "Garage", "Alert" }, oLog.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Take(3).Select(s => s.Text));
                ListViewItem oRow = oEvents.Items[0];
                Assert.Equal(new[] { "Sensor", "Garage", "Ch:2, Alert" }, new[] { oRow.SubItems[1].Text, oRow.SubItems[2].Text, oRow.SubItems[3].Text });
                // The expected log fields are channel, name, state, then False and the reason
                // Alert notify off, since no notify flag is set, then the message's second and
                // last fields.
                Assert.Contains(",2,Garage,Alert,False,Alert notify off,00:11,2026-12-13 10:40:00,", File.ReadAllText(sLogFile));
                Assert.Equal("Alert", oHost.Sensors.m_oaSensors[2].sState);
            }
        }

        [Fact]
        public void UnregisteredSensor_IsShownByItsID()
        {
            using (FormHost oHost = new FormHost())
            {
                ListView oLog = oHost.Form.Get<ListView>("listViewSensorEvents");
                ListView oEvents = oHost.Form.Get<ListView>("listViewEvents");
                // Channel 0 marks an unregistered sensor, which the log names by the message's
                // fourth field.
                FormHost.Send("SE,00:11,0,3B,1,0,2026-12-13 10:41:00");
                // Two event rows: startup and this event; the wait also needs the newest row's
                // fourth column filled.
                FormHost.Wait(() => oLog.Items.Count == 1 && oEvents.Items.Count == 2 && oEvents.Items[0].SubItems.Count == 4);
                Assert.Equal("ID 3B", oLog.Items[0].SubItems[2].Text);
                Assert.Equal("Sensor not registered", oLog.Items[0].SubItems[5].Text);
            }
        }

        [Fact]
        public void AddressMessage_MakesItTheDeviceAddress_VerifiedAcrossARestart()
        {
            using (FormHost oHost = new FormHost())
            {
                // The address message carries the address and the version; the wip= line in
                // app.conf shows the address has been saved.
                FormHost.Send("IP,127.0.0.1,00:11,4.00.01-stub");
                FormHost.Wait(() => oHost.Read("app.conf").Contains("wip=127.0.0.1"));
                Assert.Equal("127.0.0.1", oHost.Form.Get<Label>("lbWebIOIP").Text);
                Assert.Equal("4.00.01-stub", oHost.Form.Get<TextBox>("txtWebIOversion").Text);

                oHost.Restart();
                // After the restart the saved address is read back and counted as verified.
                Assert.Equal("127.0.0.1", oHost.Form.g_sWebIOIPaddr);
                Assert.True(oHost.Form.g_bWebIOIPVerified);
            }
        }

        [Fact]
        public void HeartbeatAndOtherMessages_AreShown_AfterAMalformedEvent()
        {
            using (FormHost oHost = new FormHost())
            {
                ListView oEvents = oHost.Form.Get<ListView>("listViewEvents");
                // The channel field is not a number. The wait below for four rows (startup,
                // heartbeat and two messages) shows that this event added no row.
                FormHost.Send("SE,00:11,two,1A,1,0,2026-12-13 10:40:00");
                FormHost.Send("Heartbeat");
                FormHost.Send("AR Relay Test");
                string sLong = "AR Relay Test " + new string('.', 300);
                FormHost.Send(sLong);
                FormHost.Wait(() => oEvents.Items.Count == 4 && oEvents.Items[0].SubItems.Count == 4);

                // 14 plus 300 gives 314 characters, and the whole text must appear uncut.
                Assert.Equal(sLong, oEvents.Items[0].SubItems[3].Text);   // longer than 256 bytes
                Assert.Equal(new[] { "Message", "AR Relay Test" }, new[] { oEvents.Items[1].SubItems[1].Text, oEvents.Items[1].SubItems[3].Text });
                // A message row's source column starts with the sender's address followed by a
                // colon.
                Assert.StartsWith("127.0.0.1:", oEvents.Items[1].SubItems[2].Text);
                Assert.Equal("Heartbeat", oEvents.Items[2].SubItems[1].Text);
                // The heartbeat must replace the NA shown in lbHeartDT.
                Assert.NotEqual("NA", oHost.Form.Get<Label>("lbHeartDT").Text);
            }
        }
    }
}

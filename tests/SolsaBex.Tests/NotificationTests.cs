/*
 * Exercises e-mail notification on sensor events. A MailServer on a free loopback port plays the
 * mail host, sensor events arrive as UDP messages, and notify settings are set through the form's
 * controls or directly on the CSensors channel records. The rule test calls CheckNotification
 * directly to walk each reason a mail is withheld. The last test checks that saved channel
 * settings are read back after the form restarts.
 */
using System;
using System.Windows.Forms;
using SolsaBex;
using Xunit;

namespace SolsaBex.Tests
{
    [Collection("Form1")]
    public class NotificationTests
    {
        /// <summary>
        /// The form's mail host and port are private fields, so they are set by reflection; the
        /// port comes from the MailServer because the system picks it.
        /// </summary>
        static void UseMailServer(Form1 oForm, MailServer oMail)
        {
            oForm.Set("g_sEMailServer", "127.0.0.1");
            oForm.Set("g_iEMailPort", oMail.Port);
        }

        [Fact]
        public void AlertOnANotifyingChannel_IsMailedWithTheSensorName_OnlyOnStateChange()
        {
            using (MailServer oMail = new MailServer())
            using (FormHost oHost = new FormHost())
            {
                UseMailServer(oHost.Form, oMail);
                oHost.Sensors.m_oaSensors[3].sName = "Porch";
                // Index 2 selects channel 3, the channel named Porch that the event below uses,
                // and the save handler stores the email and the alert and state-change boxes for
                // it.
                oHost.Form.Get<ComboBox>("comboBoxSensors").SelectedIndex = 2;
                oHost.Form.Get<TextBox>("txtNotifyEmail").Text = "owner@example.com";
                oHost.Form.Get<CheckBox>("checkNotifyAlert").Checked = true;
                oHost.Form.Get<CheckBox>("checkStateChange").Checked = true;
                oHost.Form.Handle("cmdNotifySave_Click");
                ListView oLog = oHost.Form.Get<ListView>("listViewSensorEvents");
                ListView oEvents = oHost.Form.Get<ListView>("listViewEvents");

                FormHost.Send("SE,00:11,3,2C,1,0,2026-12-13 10:40:00");
                // The assertions below rely on the mail having gone out before the state is set.
                FormHost.Wait(() => oHost.Sensors.m_oaSensors[3].sState == "Alert");   // set after the rows
                Assert.Equal(1, oMail.Count);
                Assert.Contains("Porch", oMail.Mails[0]);
                Assert.Contains("owner@example.com", oMail.Mails[0]);
                ListViewItem oRow = oEvents.Items[0];
                // Row 0 is the newest: the Email row, whose text names the recipient.
                Assert.Equal(new[] { "Email", "Sent to owner@example.com" }, new[] { oRow.SubItems[1].Text, oRow.SubItems[3].Text });

                FormHost.Send("SE,00:11,3,2C,1,0,2026-12-13 10:41:00");
                // A second alert on a channel already in Alert gives 4 event rows and 2 log rows.
                // The event rows are startup, then sensor and email for the first event, then
                // sensor for this one. With state-change-only set, no second mail goes out.
                FormHost.Wait(() => oLog.Items.Count == 2 && oEvents.Items.Count == 4 && oEvents.Items[0].SubItems.Count == 4);
                // Column 5 of the sensor log holds the reason a mail was withheld.
                Assert.Equal("No state change", oLog.Items[1].SubItems[5].Text);
                Assert.Equal(1, oMail.Count);
            }
        }

        [Fact]
        public void FailedMail_IsShownAsAnEmailRow()
        {
            using (FormHost oHost = new FormHost())
            {
                // The server is started only to get a free port and then stopped, so the mail to
                // that port cannot be delivered.
                MailServer oClosed = new MailServer();
                UseMailServer(oHost.Form, oClosed);
                oClosed.Dispose();
                // Normal notification for channel 1 is turned on directly in the channel record
                // rather than through the save button; code 0 in the message gives the Normal
                // state.
                oHost.Sensors.m_oaSensors[1].iNotifyNormal = 1;
                oHost.Sensors.m_oaSensors[1].sEmailAddr = "owner@example.com";
                ListView oEvents = oHost.Form.Get<ListView>("listViewEvents");

                FormHost.Send("SE,00:11,1,1A,0,0,2026-12-13 10:40:00");
                FormHost.Wait(() => oHost.Sensors.m_oaSensors[1].sState == "Normal");   // set after the rows
                Assert.Equal("Email", oEvents.Items[0].SubItems[1].Text);
                Assert.StartsWith("Failed: ", oEvents.Items[0].SubItems[3].Text);
            }
        }

        [Fact]
        public void Rules_EachConditionStopsTheMail()
        {
            using (FormHost oHost = new FormHost())
            {
                CSensors oSensors = oHost.Sensors;
                CheckBox oNotifyOn = oHost.Form.Get<CheckBox>("checkNotifyOn");
                // Loads the channel and event code into the shared event record, asks
                // CheckNotification with the given lock flag and returns due or the reason. It
                // also checks that the reason is empty exactly when a mail is due.
                Func<int, int, bool, string> fDecide = (iCh, iCode, bLock) =>
                {
                    oSensors.m_oEvent.iChannel = iCh;
                    oSensors.m_oEvent.iEventCode = iCode;
                    bool bDue = (bool)oHost.Form.Call("CheckNotification", bLock);
                    Assert.Equal(bDue, oSensors.m_oEvent.sNotifyFailReason == "");
                    return bDue ? "due" : oSensors.m_oEvent.sNotifyFailReason;
                };

                // Settings pile up through the test: each flag set below stays set, so every later
                // due case must meet all earlier conditions. That is why those cases pass the lock
                // flag true and reset the state to Normal.
                Assert.Equal("Alert notify off", fDecide(5, 1, true));
                oSensors.m_oaSensors[5].iNotifyAlert = 1;
                Assert.Equal("due", fDecide(5, 1, false));
                // Channel 0 is refused as not registered even though channel 5 has alert
                // notification on. The unchecked notify box below overrides the channel's own
                // settings.
                Assert.Equal("Sensor not registered", fDecide(0, 1, true));
                oNotifyOn.Checked = false;
                Assert.Equal("Notification disabled", fDecide(5, 1, true));
                oNotifyOn.Checked = true;

                oSensors.m_oaSensors[5].iLockModeOnly = 1;
                Assert.Equal("Not in lock mode", fDecide(5, 1, false));
                Assert.Equal("due", fDecide(5, 1, true));

                oSensors.m_oaSensors[5].iStateChangeOnly = 1;
                oSensors.m_oaSensors[5].sState = "Alert";
                // With state-change-only, an alert on a channel whose state is already Alert is
                // withheld.
                Assert.Equal("No state change", fDecide(5, 1, true));
                oSensors.m_oaSensors[5].sState = "Normal";
                Assert.Equal("due", fDecide(5, 1, true));

                oSensors.m_oaSensors[5].iWithinHour = 1;
                // With the within-hour rule, a last alert mail 59 minutes ago blocks the mail, and
                // one 61 minutes ago lets it through.
                oSensors.m_oaSensors[5].dtLastAlertEmail = DateTime.Now.AddMinutes(-59);
                Assert.Equal("Sent within the hour", fDecide(5, 1, true));
                oSensors.m_oaSensors[5].dtLastAlertEmail = DateTime.Now.AddMinutes(-61);
                Assert.Equal("due", fDecide(5, 1, true));

                // Code 0 is checked against the channel's normal flag, apart from the alert flag
                // set earlier. With it on, the test expects due even with the lock flag false.
                Assert.Equal("Normal notify off", fDecide(5, 0, true));
                oSensors.m_oaSensors[5].iNotifyNormal = 1;
                Assert.Equal("due", fDecide(5, 0, false));
            }
        }

        [Fact]
        public void ChannelSettings_SurviveSaveAndRestart()
        {
            using (FormHost oHost = new FormHost())
            {
                // Index 3 selects the fourth channel. After the restart the same index is selected
                // again so that channel's saved values are shown in the controls.
                oHost.Form.Get<ComboBox>("comboBoxSensors").SelectedIndex = 3;
                oHost.Form.Get<TextBox>("txtNotifyEmail").Text = "four@example.com";
                oHost.Form.Get<CheckBox>("checkNotifyNormal").Checked = true;
                oHost.Form.Get<CheckBox>("checkRate").Checked = true;
                oHost.Form.Handle("cmdNotifySave_Click");

                // Restart closes the form and starts a new one in the same temporary folder, so
                // only what the save wrote to its files survives.
                oHost.Restart();
                oHost.Form.Get<ComboBox>("comboBoxSensors").SelectedIndex = 3;
                Assert.Equal("four@example.com", oHost.Form.Get<TextBox>("txtNotifyEmail").Text);
                Assert.True(oHost.Form.Get<CheckBox>("checkNotifyNormal").Checked);
                Assert.True(oHost.Form.Get<CheckBox>("checkRate").Checked);
                Assert.False(oHost.Form.Get<CheckBox>("checkNotifyAlert").Checked);
            }
        }
    }
}

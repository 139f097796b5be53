/*
 * Exercises the settings behaviour of Form1 and frmIPSearch. Each test sets controls by name,
 * calls private methods or event handlers by name, then checks the result in one of several
 * places: the files in the host folder, UDP traffic on a loopback socket, the current-user Run
 * registry key, or the form's state after Restart. Putting the class in the named xUnit collection
 * stops these tests running in parallel with the other tests in that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using SolsaBex;
using Xunit;

namespace SolsaBex.Tests
{
    [Collection("Form1")]
    public class SettingsTests
    {
        [Fact]
        public void AccountSave_LoadsBackTheSamePassword_WithASpace_AlsoWhenItsEncodingHoldsCommaOrEquals()
        {
            using (FormHost oHost = new FormHost())
            {
                Form1 oForm = oHost.Form;
                oForm.Get<TextBox>("txtAccountEmailAddr").Text = "sender@example.com";
                oForm.Get<TextBox>("txtAccountEmailServer").Text = "127.0.0.1";
                oForm.Get<TextBox>("txtAccountEmailServerPort").Text = "2525";
                string sPassword = "";
                // The loop tries passwords with a rising suffix until the saved AEP line holds a
                // comma or equals sign. The search starts at index 4, so it skips the "AEP,"
                // prefix and only looks in the encoded value. For example, if "Pa55, w=rd0"
                // encodes without either character, the loop saves "Pa55, w=rd1" next. sPassword
                // always ends as the last value that was saved.
                for (int i = 0; !oHost.Read("account.conf").Split('\n').Any(s => s.StartsWith("AEP,") && s.IndexOfAny(",=".ToCharArray(), 4) > 0); i++)
                {
                    // The limit of 1000 attempts stops the test looping forever if no encoding
                    // ever contains those characters.
                    Assert.True(i < 1000, "no encoding with , or = came up");
                    sPassword = "Pa55, w=rd" + i;
                    oForm.Get<TextBox>("txtAccountPwd").Text = sPassword;
                    // Both boxes must match, because SaveAccountConf saves nothing when they
                    // differ.
                    oForm.Get<TextBox>("txtPwd2").Text = sPassword;
                    Assert.True((bool)oForm.Call("SaveAccountConf"));
                }
                // The plain password must not appear in the file, so what is stored is the encoded
                // form.
                Assert.DoesNotContain(sPassword, oHost.Read("account.conf"));

                // Restart rebuilds the form from the saved files, so these checks show that the
                // separator characters inside the encoding did not break how the line was read
                // back.
                oHost.Restart();
                Assert.Equal(sPassword, oHost.Form.Get<TextBox>("txtAccountPwd").Text);
                Assert.Equal("sender@example.com", oHost.Form.Get<TextBox>("txtAccountEmailAddr").Text);
                Assert.Equal("127.0.0.1", oHost.Form.Get<TextBox>("txtAccountEmailServer").Text);
                Assert.Equal("2525", oHost.Form.Get<TextBox>("txtAccountEmailServerPort").Text);
            }
            // a password saved in the earlier encoding reads as before
            Assert.Equal("Pa55~w0rd", new Ctavcrypt().tdecrypt(@"@@@@880000f\Xo+8kvAuo"));
        }

        [Fact]
        public void AccountSave_WithDifferentPasswords_SavesNothing()
        {
            using (FormHost oHost = new FormHost())
            {
                oHost.Form.Get<TextBox>("txtAccountPwd").Text = "one";
                oHost.Form.Get<TextBox>("txtPwd2").Text = "two";
                // A mismatch returns false, writes no account.conf, and leaves the in-memory
                // password at the value it held before.
                Assert.False((bool)oHost.Form.Call("SaveAccountConf"));
                Assert.False(File.Exists(Path.Combine(oHost.Dir, "account.conf")));
                Assert.Equal("pwd", oHost.Form.Get<string>("g_sAccountEmailPwd"));
            }
        }

        [Fact]
        public void Relay_SendsEachMessageOnWhenOn_AndNotWhenOff()
        {
            // Binding to port 0 lets the system pick a free port, which the test reads back to set
            // txtRelayPort.
            using (UdpClient oRelay = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (FormHost oHost = new FormHost())
            {
                // With the timeout, a relay that never sends fails after five seconds instead of
                // blocking the test.
                oRelay.Client.ReceiveTimeout = 5000;
                oHost.Form.Get<TextBox>("txtRelayURL").Text = "localhost";
                oHost.Form.Get<TextBox>("txtRelayPort").Text = ((IPEndPoint)oRelay.Client.LocalEndPoint).Port.ToString();
                CheckBox oRelayOn = oHost.Form.Get<CheckBox>("checkBoxRelayOn");
                ListView oEvents = oHost.Form.Get<ListView>("listViewEvents");

                oRelayOn.Checked = true;
                FormHost.Send("SE,00:11,2,1A,1,0,2026-12-13 10:40:00");
                IPEndPoint oFrom = null;
                Assert.Equal("SE,00:11,2,1A,1,0,2026-12-13 10:40:00", Encoding.ASCII.GetString(oRelay.Receive(ref oFrom)));

                oRelayOn.Checked = false;
                FormHost.Send("not relayed");
                // Waiting until "not relayed" shows as the first row proves the second message was
                // handled. Only then is the empty socket meaningful.
                FormHost.Wait(() => oEvents.Items.Count == 3 && oEvents.Items[0].SubItems[3].Text == "not relayed");
                // Available counts the bytes queued on the socket, so 0 means no datagram arrived.
                Assert.Equal(0, oRelay.Available);
            }
        }

        [Fact]
        public void Heartbeat_GoesOutAfterTheSavedNumberOfMinutes()
        {
            using (UdpClient oPeer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (FormHost oHost = new FormHost())
            {
                oHost.Form.Get<TextBox>("txtRelayURL").Text = "127.0.0.1";
                oHost.Form.Get<TextBox>("txtRelayPort").Text = ((IPEndPoint)oPeer.Client.LocalEndPoint).Port.ToString();
                oHost.Form.Get<CheckBox>("checkBoxHeartbeat").Checked = true;
                oHost.Form.Get<TextBox>("txtHeartInterval").Text = "3";
                // Saving the settings starts the heartbeat timer and writes the interval to
                // app.conf.
                oHost.Form.Handle("cmdSaveRelay_Click");
                Assert.True(oHost.Form.Get<Timer>("timerHeartBeat").Enabled);
                // Resetting the shared tick counter makes the count start from a known value.
                CApp.iHeartbeatMinuteTick = 0;

                // With an interval of 3, ticks one and two send nothing and tick three sends
                // "Heartbeat".
                oHost.Form.Handle("timerHeartBeat_Tick");
                oHost.Form.Handle("timerHeartBeat_Tick");
                // The pause gives a datagram sent too early time to arrive before the socket is
                // checked.
                System.Threading.Thread.Sleep(200);
                Assert.Equal(0, oPeer.Available);
                oHost.Form.Handle("timerHeartBeat_Tick");
                IPEndPoint oFrom = null;
                oPeer.Client.ReceiveTimeout = 5000;
                Assert.Equal("Heartbeat", Encoding.ASCII.GetString(oPeer.Receive(ref oFrom)));
                Assert.Contains("heartinterval=3", oHost.Read("app.conf"));
            }
        }

        [Fact]
        public void NetworkChoice_IsKeptAcrossARestart()
        {
            using (FormHost oHost = new FormHost("wconnecttype=0\n"))
            {
                RadioButton oUDP = oHost.Form.Get<RadioButton>("radioUDP");
                // Going from false to true is a real change, so the radio button's change handling
                // runs even if it started checked.
                oUDP.Checked = false;
                oUDP.Checked = true;
                Assert.Contains("wconnecttype=2", oHost.Read("app.conf"));

                // After the restart, the saved wconnecttype=2 must select UDP, tick the matching
                // radio button and start listening.
                oHost.Restart();
                Assert.Equal(2, oHost.Form.g_iConnectType);
                Assert.True(oHost.Form.Get<RadioButton>("radioUDP").Checked);
                Assert.StartsWith("Listening on UDP port", oHost.Form.Get<Label>("lbConnectStatus").Text);
            }
        }

        [Fact]
        public void StartupCheckbox_ShowsTheRunKeyAtStart_AndRemoveClearsIt()
        {
            // CreateSubKey opens the Run key, creating it if needed, with write access, so the
            // test can set the value and the form can remove it.
            using (RegistryKey oRun = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"))
            {
                oRun.SetValue("KEWebIOv4", "SolsaBex.exe");
                using (FormHost oHost = new FormHost())
                {
                    CheckBox oCurrentUser = oHost.Form.Get<CheckBox>("checkBoxStartupCurUser");
                    Assert.True(oCurrentUser.Checked);
                    // The remove handler must both delete the Run value and untick the box.
                    oHost.Form.Handle("cmdStartupNot_Click");
                    Assert.False(oCurrentUser.Checked);
                    Assert.Null(oRun.GetValue("KEWebIOv4"));
                }
            }
        }

        [Fact]
        public void IPInfo_GivesTheNetworkOfTheFirstNonLoopbackAddress()
        {
            using (frmIPSearch oSearch = new frmIPSearch())
            {
                oSearch.Call("UpdateIPInfo");
                IPAddress oNetwork = IPAddress.Parse(oSearch.Get<TextBox>("txtNetworkAddress").Text);
                IPAddress oMask = IPAddress.Parse(oSearch.Get<TextBox>("txtSubnetMask").Text);
                Assert.False(IPAddress.IsLoopback(oNetwork));
                byte[] baNet = oNetwork.GetAddressBytes(), baMask = oMask.GetAddressBytes();
                Assert.Equal(baNet, baNet.Select((b, i) => (byte)(b & baMask[i])).ToArray());
                // An all-zero mask would make any network pass the check above, so it is ruled
                // out.
                Assert.NotEqual(new byte[] { 0, 0, 0, 0 }, baMask);
            }
        }
    }
}

/*
 * Main window of a sensor monitor. Comma-separated text messages arrive either from CUDPServer
 * through UDPReceiveDataCB or from the serial port through serialPort1_DataReceived, and both
 * paths end in ProcessMessage. ProcessMessage can forward the raw text over UDP, then sends it to
 * a sensor event handler, a device address update, a heartbeat display or a plain message row. A
 * sensor event is built in the shared m_oSensors.m_oEvent, which CheckNotification, SendEmail,
 * DisplaySensorEvent and DisplayEvent then read in that order. The constructor rotates the log and
 * loads the config files before it starts the UDP listener and selects the saved connection.
 * Registry handlers add or remove a Run entry so the program starts at logon.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Net.Mail;
using System.Threading;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace SolsaBex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Used to build the main log names: the constructor writes to this name plus ".log" and
        /// keeps one backup with "_1.log".
        /// </summary>
        public string m_sAppName = "SolsaBex";
        public string m_sAppVersion = "0.18";               // app version 
        public string m_sAppConfigFilename = "app.conf";    // app config file
        public string m_sSensorConfFilename = "sensors.conf"; // sensor config file
        public string m_sSensorLogFilename = "SensorEvent.log"; // Sensor Event Log
        public string m_sAccountConfFilename = "account.conf";  // account conf
        public string m_sLabelsConfFilename = "labels.conf";  // channel labels
        public string m_sExpLabelsConfFilename = "explabels.conf"; // expansion board labels
        /// <summary>
        /// Set by the constructor to Application.StartupPath, where the logs are created.
        /// </summary>
        public string m_sFilepath = "";                     // app filepath

        /// <summary>
        /// SendEmail reads these four fields for the sender address, the SMTP credentials, the host
        /// and the port.
        /// </summary>
        private string g_sAccountEmailAddr = "email@gmail.com";
        private string g_sAccountEmailPwd = "pwd";
        private string g_sEMailServer = "smtp.gmail.com";
        private int g_iEMailPort = 587;

        /// <summary>
        /// Set by UpdateOfWebIOIP when an "IP" message arrives, and saved by SaveAppConfig as
        /// "wip".
        /// </summary>
        public string g_sWebIOIPaddr = "";

        //////////
        // These are now in the app config file 
        // change these here and then do a save
        // and they should be set next time app is started

        // 0 = None, 1 = Serial, 2 = UDP
        public int g_iConnectType = 1;
        ////////


        ///////
        public int g_iTraceLog = 2;
        /// <summary>
        /// Main trace log, rotated to a single "_1" backup at startup; Log decides what reaches it.
        /// </summary>
        CLogger m_oLog = new CLogger();
        /// <summary>
        /// Receives one comma-separated line per sensor event from DisplaySensorEvent.
        /// </summary>
        CLogger m_oSensorLog = new CLogger();
        /// <summary>
        /// Only Display changes this counter, which wraps back to zero after 14000.
        /// </summary>
        int g_iTxtOuputLineCount = 0;
        int g_iEventOuputLineCount = 0;
        /// <summary>
        /// Set true by UpdateOfWebIOIP and saved as "wipverified".
        /// </summary>
        public bool g_bWebIOIPVerified = false;     // has IP of WebIO been verified
        /// <summary>
        /// Created in the constructor. m_oEvent holds the single event being processed, and
        /// m_oaSensors is indexed by channel number, with channels 1 to 9 in use.
        /// </summary>
        CSensors m_oSensors;
        /// <summary>
        /// Attached to listViewSensorEvents in the constructor before any row is added.
        /// </summary>
        private CListViewColumnSorter lvwColumnSorter;
        /// <summary>
        /// When true, ProcessMessage forwards every incoming message through UDPSendRaw before
        /// parsing it; saved as "relayon".
        /// </summary>
        public bool m_bRelayOn;

        // UDP variables
        private int m_iUDPServerPort = 4041;
        /// <summary>
        /// Started by StartUDPServer with UDPReceiveDataCB as its callback, and stopped in
        /// Form1_FormClosing.
        /// </summary>
        CUDPServer m_oUDPServer;
        /// <summary>
        /// Created by initUDPClient; only UDPSendRaw sends through it.
        /// </summary>
        private UdpClient udpClient;
        private string m_sSerialRx = "";    // serial text not yet ended by a newline

        // controls
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Opened by radioSerial_CheckedChanged and closed by radioUDP_CheckedChanged or on form
        /// close; its DataReceived handler assembles lines.
        /// </summary>
        private SerialPort serialPort1;
        private TabControl tabs;
        private TabPage tabEvents;
        private TabPage tabConnect;
        private Label label2;
        private TextBox txtComPort;
        private Label label61;
        private TextBox txtBaudrate;
        private TabPage tabNotification;
        private TabPage tabSensors;
        private TextBox txtWebIOversion;
        private Label label3;
        private Button cmdURLconnect;
        private Label label1;
        private TextBox txtIP;
        private ComboBox comboBoxSensors;
        private Label label4;
        private Label label5;
        private TextBox txtNotifyEmail;
        private CheckBox checkNotifyAlert;
        private CheckBox checkLockMode;
        private CheckBox checkRate;
        private CheckBox checkStateChange;
        private Button cmdNotifySave;
        private CheckBox checkNotifyNormal;
        private Button cmdTestNotify;
        private TabPage tabSettings;
        private TextBox txtAccountEmailAddr;
        private Label label7;
        private Label label6;
        private TextBox txtAccountPwd;
        private TextBox txtAccountEmailServer;
        private Label label8;
        private TextBox txtAccountEmailServerPort;
        private Label label9;
        private Button cmdAccountSave;
        private Button cmdTestTEncrypt;
        private TextBox txtPwd2;
        private Label label11;
        private Label label12;
        private Label label13;
        private Button cmdFindWebIO;
        private TabPage tabLabels;
        private Label label20;
        private Label label28;
        private Label label27;
        private Label label26;
        private Label label25;
        private Label label24;
        private Label label23;
        private Label label22;
        private TextBox txtLbCh8;
        private TextBox txtLbCh7;
        private TextBox txtLbCh6;
        private TextBox txtLbCh5;
        private TextBox txtLbCh4;
        private TextBox txtLbCh3;
        private TextBox txtLbCh2;
        private TextBox txtLbCh1;
        private Label label21;
        private Button cmdSaveLabels;
        private Label label29;
        private Label label30;
        private Label label31;
        private Label label32;
        private Label label33;
        private Label label34;
        private Label label35;
        private Label label36;
        private Label label37;
        private TextBox txtLbX8;
        private TextBox txtLbX7;
        private TextBox txtLbX6;
        private TextBox txtLbX5;
        private TextBox txtLbX4;
        private TextBox txtLbX3;
        private TextBox txtLbX2;
        private TextBox txtLbX1;
        private ComboBox comboLbU1;
        private Label label38;
        private ComboBox comboLbH1;
        private ComboBox comboLbU2;
        private ComboBox comboLbH2;
        private ComboBox comboLbU8;
        private ComboBox comboLbH8;
        private ComboBox comboLbU7;
        private ComboBox comboLbH7;
        private ComboBox comboLbU6;
        private ComboBox comboLbH6;
        private ComboBox comboLbU5;
        private ComboBox comboLbH5;
        private ComboBox comboLbU4;
        private ComboBox comboLbH4;
        private ComboBox comboLbU3;
        private ComboBox comboLbH3;
        private Button cmdSendRFLabels;
        private Button cmdSendXLabels;
        private TextBox textBox1;
        private TextBox textBox3;
        private TextBox textBox2;
        private NotifyIcon notifyIconWebIO;
        private ListView listViewEvents;
        private ColumnHeader columnHeader16;
        private ColumnHeader columnHeader17;
        private ColumnHeader columnHeader18;
        private TabPage tabSensorLog;
        private ListView listViewSensorEvents;
        private ColumnHeader columnHeader10;
        private ColumnHeader columnHeader11;
        private ColumnHeader columnHeader12;
        private ColumnHeader columnHeader13;
        private ColumnHeader columnHeader14;
        private ColumnHeader columnHeader15;
        private ColumnHeader columnHeader19;
        private Button cmdSensorLogOpen;
        private Button cmdDeleteSensorLog;
        private Button cmdSetupUDP;
        private TextBox textBox4;
        private TextBox txtUDPPort;
        private TextBox txtUDPMAC;
        private TextBox txtUDPIP;
        private Label label18;
        private Label label17;
        private Label label16;
        private TextBox textBox5;
        private TextBox textBox6;
        private TabControl tabConnections;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private TextBox textBox7;
        private Button cmdUDPDefaults;
        private Button cmdUDPKEsettings;
        private ColumnHeader columnHeader22;
        private ColumnHeader columnHeader20;
        private ColumnHeader columnHeader21;
        private Label lbConnectStatus;
        private Label label39;
        private RadioButton radioSerial;
        private RadioButton radioUDP;
        private Label label14;
        private Label label15;
        private Label lbWebIOIP;
        private Label label44;
        private TabPage tabAppSettings;
        private GroupBox groupBox1;
        private CheckBox checkBoxStartupCurUser;
        private Button cmdStartupNot;
        private CheckBox checkBoxStartup;
        private TextBox textBox9;
        private Button cmdStartup;
        private Label label40;
        private Label label41;
        private GroupBox groupBox3;
        private Label label42;
        private GroupBox groupBox2;
        private Label lbPath;
        private Label label19;
        private Label label43;
        private PictureBox pictureBox2;
        private Label label45;
        private CheckBox checkNotifyOn;
        private Button cmdLabelNormal;
        private Button cmdHeadAlert;
        private ListView listView1;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader9;
        private ColumnHeader columnHeader6;
        private ColumnHeader columnHeader7;
        private ColumnHeader columnHeader8;
        private Button cmdSaveSensors;
        private Button cmdSensors;
        private TabPage tabSensorReg;
        private Label label54;
        private TextBox txtS8N;
        private TextBox txtS7N;
        private TextBox txtS6N;
        private TextBox txtS5N;
        private TextBox txtS4N;
        private TextBox txtS3N;
        private TextBox txtS2N;
        private TextBox txtS1N;
        private Label label46;
        private Label label47;
        private Label label48;
        private Label label49;
        private Label label50;
        private Label label51;
        private Label label52;
        private Label label53;
        private TextBox txtS1ID;
        private TextBox txtS8ID;
        private TextBox txtS7ID;
        private TextBox txtS6ID;
        private TextBox txtS5ID;
        private TextBox txtS4ID;
        private TextBox txtS3ID;
        private TextBox txtS2ID;
        private Label label56;
        private Label label55;
        private Button cmdSaveSensorReg;
        private GroupBox groupBox4;
        private Label label57;
        private ComboBox comboBoxRegCh;
        private Button cmdRegS1;
        private TextBox textBox10;
        private TextBox textBox11;
        private TextBox textBox12;
        private TextBox textBox13;
        private TextBox textBox14;
        private TabPage tabExp;
        private Label label58;
        private Label label59;
        private Label label60;
        private Label label62;
        private Label label63;
        private Label label64;
        private Label label65;
        private TextBox txtExpIn4Label;
        private TextBox txtExpIn3Label;
        private TextBox txtExpIn2Label;
        private TextBox txtExpIn1Label;
        private TextBox txtExpR4Label;
        private TextBox txtExpR3Label;
        private TextBox txtExpR2Label;
        private TextBox txtExpR1Label;
        private Label label66;
        private Label label67;
        private Label label10;
        private Button cmdExpLabels;
        private ComboBox comboIn4Unit;
        private ComboBox comboIn4House;
        private ComboBox comboIn3Unit;
        private ComboBox comboIn3House;
        private ComboBox comboIn2Unit;
        private ComboBox comboIn2House;
        private ComboBox comboIn1Unit;
        private Label label68;
        private ComboBox comboIn1House;
        private TabPage tabPage3;
        private TextBox txtRelayURL;
        private Label label69;
        private TextBox txtRelayPort;
        private Label label70;
        private TextBox textBox15;
        private Button cmdRelayTest;
        private CheckBox checkBoxRelayOn;
        private Button cmdSaveRelay;
        private TextBox textBox16;
        private Label label71;
        /// <summary>
        /// Saved as "heartinterval"; the constructor sets the timer period to one minute without
        /// reading this box.
        /// </summary>
        private TextBox txtHeartInterval;
        private CheckBox checkBoxHeartbeat;
        /// <summary>
        /// The constructor enables this timer only when checkBoxHeartbeat is checked.
        /// </summary>
        private System.Windows.Forms.Timer timerHeartBeat;
        private Label lbHeart;
        /// <summary>
        /// Shows "NA" until ProcessMessage stamps it with the receive time of a "Heartbeat"
        /// message.
        /// </summary>
        private Label lbHeartDT;
        private TextBox textBox17;
        private TextBox textBox8;
        private Button cmdIPSearch;

        public Form1()
        {
            InitializeComponent();
            // Lets handlers that run off the UI thread set control properties directly, for
            // example ProcessMessage when it is called from the serial DataReceived event, which
            // SerialPort raises on a secondary thread.
            CheckForIllegalCrossThreadCalls = false;
            Text = "GarnoTro - SolsaBex " + m_sAppVersion;
            m_sFilepath = Application.StartupPath;
            lbPath.Text = m_sFilepath;

            // delete old and move current
            try
            {
                // File.Delete does not throw when the backup is absent, but File.Move throws when
                // there is no current log yet, as on a first run; that failure is only written to
                // the console.
                File.Delete(m_sFilepath + "\\" + m_sAppName + "_1.log");
                File.Move(m_sFilepath + "\\" + m_sAppName + ".log", Application.StartupPath + "\\" + m_sAppName + "_1.log");
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: delete and move logfile: "+ex.Message);
            }
            // create new
            m_oLog.SetLogFilename(Application.StartupPath + "\\" + m_sAppName + ".log");

            // These header lines reach the log only when LOGLEVEL2 is at or below g_iTraceLog,
            // which still holds its field default here because LoadAppConfig runs later.
            Log("", "================ " + m_sAppName + " Start ================", CLogger.LOGLEVEL2);
            DateTime theTime = DateTime.Now;
            Log("", "Date: \t" + theTime.ToShortDateString() + " " + theTime.ToLongTimeString(), CLogger.LOGLEVEL2);
            Log("", "App Version: \t" + m_sAppVersion, CLogger.LOGLEVEL2);

            // Sensor Log file
            m_oSensorLog.SetLogFilename(Application.StartupPath + "\\" + m_sSensorLogFilename);
            // The sorter is installed before any rows exist, so every sensor event added later is
            // ordered by it.
            lvwColumnSorter = new CListViewColumnSorter();
            this.listViewSensorEvents.ListViewItemSorter = lvwColumnSorter;

            // load app config
            LoadAppConfig();
            
            // Sensors are created after the app config is loaded. The populate calls run only when
            // the sensor file loads; otherwise the user is told, and the tables keep whatever
            // CSensors sets up.
            m_oSensors = new CSensors();
            if (LoadSensorConf() == true)
            {
                PopulateSensorTable();  // needed before combobox populate
                PopulateSensorComboBox();
                PopulateSensorReg();
                PopulateRegSensorChCombo();
                PopulateSensorLabels();
            }
            else
            {
                MessageBox.Show("Sensor config file not loaded");
            }

            // Account settings are loaded before any message can arrive, because the UDP listener
            // starts further down.
            LoadAccountConf();

            // load lable conf
            PopulateLabelComboBoxes();
            // The label combo boxes are filled before the labels file is read, and a failed read
            // only raises a message box.
            if (LoadLabelsConf() == false)
            {
                MessageBox.Show("Labels config file not loaded");
            }

            // load expansion board labels
            PopulateExpInputComboBoxes();
            LoadExpLabelsConf();
            // Sets the two startup checkboxes from the registry before the form is shown.
            StartupState();
            // Adds the first row to the events list, stamped with the current time because the
            // type is neither "Sensor" nor "Email".
            DisplayEvent("app", "", "startup");
            // The argument is the balloon timeout in milliseconds.
            notifyIconWebIO.ShowBalloonTip(1);

            this.textBox11.Text = "A sensor ID is required to register a sensor to a WebIO sensor channel. To aquire a sensors ID, activate the sensor and either refresh the WebIO Sensor Admin webpage to capture the sensors ID or find the sensors ID on the SolsaBex Event Page (the sensor will have a channel=0) Then enter the sensor ID into the ID column of the desired channel. Then select the Channel/Sensor to register (dropdown list above) and press the Register button.Note: Registering a sensor can also be performed by WebIO.";

            // The UDP listener starts whatever the connection type is; choosing serial later opens
            // the port but does not stop this listener.
            StartUDPServer();
            // Creates the client that relayed messages are sent through.
            initUDPClient();
            // The saved connection type checks its radio button, which connects as a click would.
            if (g_iConnectType == 1) { radioSerial.Checked = true; }
            else if (g_iConnectType == 2) { radioUDP.Checked = true; }

            // Shows "NA" until the first heartbeat message updates it.
            this.lbHeartDT.Text = "NA";
            timerHeartBeat.Enabled = false;
            if (checkBoxHeartbeat.Checked == true)
            {
                // The period is fixed at 60000 ms here instead of being read from
                // txtHeartInterval.
                timerHeartBeat.Interval = 60000; // 1 min
                timerHeartBeat.Enabled = true;
            }
        }

        // ========================================
        public void Log(string sFrom, string sMsg, int iTrace)
        {
            // Tab placed between the source and the message, so each log line reads
            // "from<TAB>message".
            string s = "\t";

            // A message is written when its level does not exceed g_iTraceLog, so a higher setting
            // logs more: with g_iTraceLog = 2, a level 4 message fails 4 <= 2 and is dropped.
            if (iTrace <= g_iTraceLog)
            {
                m_oLog.Log(sFrom + s + sMsg);
            }
        }

        /// <summary>
        /// Only counts lines, and only when tracing is at LOGLEVEL4 or above. The 14001st counted
        /// call pushes the counter to 14001, which is over 14000, so it goes back to 0.
        /// </summary>
        void Display(string msg)
        {
            if (this.g_iTraceLog >= CLogger.LOGLEVEL4)
            {
                g_iTxtOuputLineCount++;
                if (g_iTxtOuputLineCount > 14000)
                { g_iTxtOuputLineCount = 0; }
            }
        }

        /// <summary>
        /// Reads every field from m_oSensors.m_oEvent, so it must run after ProcessSensorEvent has
        /// filled the event and CheckNotification has set bDoNotification and sNotifyFailReason.
        /// </summary>
        private void DisplaySensorEvent()
        {
            string s = "";

            // log sensor log window
            ListViewItem[] rows = { new ListViewItem(
            new string[]{
                m_oSensors.m_oEvent.sDateTimeReceive,
                m_oSensors.m_oEvent.iChannel.ToString(),
                m_oSensors.m_oEvent.sSensorName,
                m_oSensors.m_oEvent.sName,
                m_oSensors.m_oEvent.bDoNotification.ToString(),
                m_oSensors.m_oEvent.sNotifyFailReason,
                m_oSensors.m_oEvent.sMACID,
                m_oSensors.m_oEvent.sDateTimeSensor,
                m_oSensors.m_oEvent.sDateTimeSort
            }, 1)};
            // Rows are appended at the end here, while DisplayEvent inserts at the top; the
            // attached column sorter can reorder them. The last column, sDateTimeSort, is in
            // "yyyy-MM-dd HH:mm:ss" form, so it sorts correctly as text.
            listViewSensorEvents.Items.AddRange(rows);

            // log to sensor event file
            // The file line uses the same field order as the list row, separated by commas with no
            // quoting, so a comma inside a field shifts the later columns.
            s = m_oSensors.m_oEvent.sDateTimeReceive + "," +
                m_oSensors.m_oEvent.iChannel.ToString() + "," +
                m_oSensors.m_oEvent.sSensorName + "," +
                m_oSensors.m_oEvent.sName + "," +
                m_oSensors.m_oEvent.bDoNotification.ToString() + "," +
                m_oSensors.m_oEvent.sNotifyFailReason + "," +
                m_oSensors.m_oEvent.sMACID + "," +
                m_oSensors.m_oEvent.sDateTimeSensor + "," +
                m_oSensors.m_oEvent.sDateTimeSort;
            // Writes the same nine fields as the list row, so the sensor log file and the list
            // window stay in step.
            m_oSensorLog.Log(s);
        }

        /// <summary>
        /// Adds a four-column row (time, type, device, message) at index 0, so the newest entry is
        /// always at the top.
        /// </summary>
        private void DisplayEvent(string sType, string sDevice, string sMsg)
        {
            DateTime theTime = DateTime.Now;
            string sDate = theTime.ToShortDateString() + " " + theTime.ToLongTimeString();

            if (sType.Equals("Sensor"))
            {
                // Sensor and Email rows take their time from m_oEvent.sDateTimeReceive rather than
                // sDate, so they match the sensor log; the device column shows the sensor name,
                // and sDevice is ignored.
                ListViewItem lvi = listViewEvents.Items.Insert(0, m_oSensors.m_oEvent.sDateTimeReceive);
                lvi.SubItems.Add("Sensor");
                lvi.SubItems.Add(m_oSensors.m_oEvent.sSensorName);
                // The caller's sMsg is replaced. For example, a notified Alert on channel 3 shows
                // "Ch:3, Alert, NOTIFY".
                sMsg = "Ch:" + m_oSensors.m_oEvent.iChannel + ", " + m_oSensors.m_oEvent.sName;
                if (m_oSensors.m_oEvent.bDoNotification == true)
                { sMsg += ", NOTIFY"; }
                lvi.SubItems.Add(sMsg);

            }
            else if (sType.Equals("Email"))
            {
                ListViewItem lvi = listViewEvents.Items.Insert(0, m_oSensors.m_oEvent.sDateTimeReceive);
                lvi.SubItems.Add("Email");
                lvi.SubItems.Add(m_oSensors.m_oEvent.sSensorName);
                lvi.SubItems.Add(sMsg);
            }
            else
            {
                // Every other type, such as "app", "Device", "Heartbeat" or "Message", is stamped
                // with the current time and shows sType and sDevice as given.
                ListViewItem lvi = listViewEvents.Items.Insert(0, sDate);
                lvi.SubItems.Add(sType);
                lvi.SubItems.Add(sDevice);
                lvi.SubItems.Add(sMsg);
            }
        }

        private void StartUDPServer()
        {
            // Sets UDPReceiveDataCB as the callback, so UDP datagrams enter the same
            // ProcessMessage path as serial lines.
            m_oUDPServer = new CUDPServer(new CallBack(this.UDPReceiveDataCB));
            m_oUDPServer.UDPServerStart(m_iUDPServerPort);
            // The radio button handlers overwrite this status text once a connection type is
            // selected.
            lbConnectStatus.Text = "Listening on UDP port " + m_iUDPServerPort;
            Log("StartUDPServer:", "port=" + m_iUDPServerPort, CLogger.LOGLEVEL2);
        }

        public void UDPReceiveDataCB(string sFrom, byte[] baRaw)
        {
            // ASCII decoding turns any byte above 127 into '?'; the sender text is trimmed before
            // it is logged and stored as the event IP.
            ProcessMessage(sFrom.Trim(), Encoding.ASCII.GetString(baRaw));
        }

        /// <summary>
        /// Handles one message from the UDP server or the serial line: relays it when relay is on,
        /// then acts on its kind (sensor event, device address, heartbeat, anything else).
        /// </summary>
        private void ProcessMessage(string sFrom, string sMsg)
        {
            // Trailing NUL characters are removed before the message is logged or relayed.
            sMsg = sMsg.TrimEnd('\0');
            Log("ProcessMessage:", sFrom + " " + sMsg, CLogger.LOGLEVEL4);
            if (m_bRelayOn)
            {
                // Relaying happens before CR/LF trimming and before parsing, so the forwarded text
                // keeps its line ending, and even messages that fail to parse are forwarded.
                UDPSendRaw(Encoding.ASCII.GetBytes(sMsg));
            }
            sMsg = sMsg.TrimEnd('\r', '\n');
            // For example, "SE,m,3,s,1,0,t" splits into 7 fields, which meets the minimum that
            // ProcessSensorEvent indexes up to sa[6].
            string[] sa = sMsg.Split(',');
            try
            {
                // The length checks guard the indexing. An "SE" message with only 6 fields, or an
                // "IP" message with 3, falls through to the plain "Message" row.
                if (sa[0].Equals("SE") && sa.Length >= 7)
                {
                    ProcessSensorEvent(sFrom, sa);
                }
                else if (sa[0].Equals("IP") && sa.Length >= 4)
                {
                    UpdateOfWebIOIP(sa[1], sa[2], sa[3]);
                    // The config is saved at once, so a reported address survives a restart.
                    SaveAppConfig();
                }
                else if (sMsg.Equals("Heartbeat"))
                {
                    lbHeartDT.Text = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
                    DisplayEvent("Heartbeat", sFrom, sMsg);
                }
                else
                {
                    DisplayEvent("Message", sFrom, sMsg);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the handlers is logged at LOGLEVEL1 and the message is
                // dropped; that includes a non-numeric channel or event code, a bad channel index
                // or a config write. m_oEvent may already be partly overwritten by then.
                Log("ProcessMessage:", "Error: " + sMsg + " " + ex.Message, CLogger.LOGLEVEL1);
            }
        }

        /// <summary>
        /// SE,device id,channel,sensor id,event code,lock,reading date time
        /// </summary>
        private void ProcessSensorEvent(string sFrom, string[] sa)
        {
            DateTime dtNow = DateTime.Now;
            // Throws FormatException for a non-numeric channel, which ProcessMessage catches.
            int iCh = int.Parse(sa[2]);
            // Channels 1 to 9 map to entries in m_oaSensors; any other value, such as the 0 sent
            // by an unregistered sensor, is handled without touching that array.
            bool bRegistered = iCh >= 1 && iCh <= 9;
            string sError = "";

            m_oSensors.m_oEvent.sDateTimeReceive = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString();
            m_oSensors.m_oEvent.sDateTimeSort = dtNow.ToString("yyyy-MM-dd HH:mm:ss");
            m_oSensors.m_oEvent.sDateTimeSensor = sa[6];
            m_oSensors.m_oEvent.iChannel = iCh;
            m_oSensors.m_oEvent.sSensorID = sa[3];
            m_oSensors.m_oEvent.iEventCode = int.Parse(sa[4]);
            // Only event code 1 counts as an alert; 0, 2 or any other number becomes "Normal".
            m_oSensors.m_oEvent.sName = m_oSensors.m_oEvent.iEventCode == 1 ? "Alert" : "Normal";
            m_oSensors.m_oEvent.sMACID = sa[1];
            m_oSensors.m_oEvent.sIP = sFrom;
            // An unregistered sensor is named by its ID, for example "ID 1234", and has no e-mail
            // address.
            m_oSensors.m_oEvent.sSensorName = bRegistered ? m_oSensors.m_oaSensors[iCh].sName : "ID " + sa[3];
            m_oSensors.m_oEvent.sEventEmailAddr = bRegistered ? m_oSensors.m_oaSensors[iCh].sEmailAddr : "";

            // The lock flag counts as set only when that field is exactly "1".
            if (CheckNotification(sa[5].Equals("1")))
            {
                sError = SendEmail(m_oSensors.m_oEvent.sEventEmailAddr,
                    m_oSensors.m_oEvent.sSensorName + " " + m_oSensors.m_oEvent.sName,
                    "Sensor: " + m_oSensors.m_oEvent.sSensorName + "\r\nChannel: " + iCh +
                    "\r\nEvent: " + m_oSensors.m_oEvent.sName + "\r\nSensor time: " + sa[6] +
                    "\r\nReceived: " + m_oSensors.m_oEvent.sDateTimeReceive);
                // Only a successful alert mail moves dtLastAlertEmail, so a failed send does not
                // start the one-hour suppression window.
                if (sError.Length == 0 && m_oSensors.m_oEvent.iEventCode == 1)
                {
                    m_oSensors.m_oaSensors[iCh].dtLastAlertEmail = dtNow;
                }
            }
            // Display comes after CheckNotification, so the list row and the log line carry the
            // final notify flag and reason.
            DisplaySensorEvent();
            DisplayEvent("Sensor", sFrom, "");
            // The Email row appears only when a send was attempted, and it reports either the
            // address or the SMTP error.
            if (m_oSensors.m_oEvent.bDoNotification)
            {
                DisplayEvent("Email", m_oSensors.m_oEvent.sEventEmailAddr, sError.Length == 0 ?
                    "Sent to " + m_oSensors.m_oEvent.sEventEmailAddr : "Failed: " + sError);
            }
            if (bRegistered)
            {
                // State is stored after CheckNotification has run, so the state-change test there
                // compares against the previous event on this channel.
                m_oSensors.m_oaSensors[iCh].sState = m_oSensors.m_oEvent.sName;
            }
        }

        /// <summary>
        /// Decides whether the event in m_oEvent is e-mailed, keeping the reason when it is not.
        /// </summary>
        private bool CheckNotification(bool bLock)
        {
            // The checks run in order and the first one that fails sets the reason. An empty
            // reason means the event is sent.
            int iCh = m_oSensors.m_oEvent.iChannel;
            string sReason = "";

            if (!checkNotifyOn.Checked)
                sReason = "Notification disabled";
            else if (iCh < 1 || iCh > 9)
                sReason = "Sensor not registered";
            else if (m_oSensors.m_oEvent.iEventCode == 1)
            {
                // Alert events pass through four per-sensor filters, while Normal events only test
                // iNotifyNormal.
                CSensors.structSensor oSensor = m_oSensors.m_oaSensors[iCh];
                if (oSensor.iNotifyAlert != 1)
                    sReason = "Alert notify off";
                else if (oSensor.iLockModeOnly == 1 && !bLock)
                    sReason = "Not in lock mode";
                else if (oSensor.iStateChangeOnly == 1 && "Alert".Equals(oSensor.sState))
                    sReason = "No state change";
                else if (oSensor.iWithinHour == 1 && DateTime.Now - oSensor.dtLastAlertEmail < TimeSpan.FromHours(1))
                    sReason = "Sent within the hour";
            }
            else if (m_oSensors.m_oaSensors[iCh].iNotifyNormal != 1)
                sReason = "Normal notify off";

            // Both results are stored on the shared event for DisplaySensorEvent and DisplayEvent
            // to read.
            m_oSensors.m_oEvent.sNotifyFailReason = sReason;
            m_oSensors.m_oEvent.bDoNotification = sReason.Length == 0;
            return m_oSensors.m_oEvent.bDoNotification;
        }

        /// <summary>
        /// Sends one e-mail through the account of the Email Settings tab. EnableSsl comes from
        /// the program's config file. Returns the error, or "" when the mail went.
        /// </summary>
        private string SendEmail(string sTo, string sSubject, string sBody)
        {
            try
            {
                // A new client is built for each send from the current account fields, so changes
                // to those fields apply to the next mail.
                SmtpClient oSmtp = new SmtpClient(g_sEMailServer, g_iEMailPort);
                oSmtp.Credentials = new System.Net.NetworkCredential(g_sAccountEmailAddr, g_sAccountEmailPwd);
                // The account address is also used as the From address.
                oSmtp.Send(g_sAccountEmailAddr, sTo, sSubject, sBody);
                Log("SendEmail:", "sent to " + sTo, CLogger.LOGLEVEL2);
                return "";
            }
            catch (Exception ex)
            {
                Log("SendEmail:", "to " + sTo + " error: " + ex.Message, CLogger.LOGLEVEL1);
                // Callers treat an empty result as success; ProcessSensorEvent shows this text as
                // "Failed: " plus the message.
                return ex.Message;
            }
        }

        /// <summary>
        /// Handles the three fields of an "IP" message: address, MAC and version. ProcessMessage
        /// saves the config after this returns.
        /// </summary>
        private void UpdateOfWebIOIP(string sIP, string sMAC, string sVersion)
        {
            g_sWebIOIPaddr = sIP;
            g_bWebIOIPVerified = true;
            txtIP.Text = sIP;
            lbWebIOIP.Text = sIP;
            // An empty version field leaves the previously shown version unchanged.
            if (sVersion.Length > 0)
            {
                txtWebIOversion.Text = sVersion;
            }
            DisplayEvent("Device", sIP, "IP " + sIP + " " + sMAC + " " + sVersion);
            Log("UpdateOfWebIOIP:", sIP + " " + sMAC + " " + sVersion, CLogger.LOGLEVEL2);
        }

        private void initUDPClient()
        {
            // The client is left unconnected; each Send names its own host and port.
            udpClient = new UdpClient();
        }

        /// <summary>
        /// Sends the bytes as one datagram to the relay host and port.
        /// </summary>
        private void UDPSendRaw(byte[] baData)
        {
            try
            {
                // Host and port are read from the relay text boxes on every send. A non-numeric
                // port, an unresolvable host or a missing client ends in the catch below, and
                // nothing is resent.
                udpClient.Send(baData, baData.Length, txtRelayURL.Text, int.Parse(txtRelayPort.Text));
                Log("UDPSendRaw:", txtRelayURL.Text + ":" + txtRelayPort.Text, CLogger.LOGLEVEL4);
            }
            catch (Exception ex)
            {
                Log("UDPSendRaw:", "Error: " + ex.Message, CLogger.LOGLEVEL1);
            }
        }

        private void radioSerial_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged also fires when the button is unchecked, and that case is ignored.
            if (!radioSerial.Checked)
                return;
            g_iConnectType = 1;
            try
            {
                // Port name and baud rate are read from the text boxes; a bad baud value or a port
                // that fails to open is reported, and the status reads "Not Connected".
                serialPort1.PortName = txtComPort.Text;
                serialPort1.BaudRate = int.Parse(txtBaudrate.Text);
                serialPort1.Open();
                lbConnectStatus.Text = "Connected to serial port " + serialPort1.PortName;
            }
            catch (Exception ex)
            {
                lbConnectStatus.Text = "Not Connected";
                Log("radioSerial:", "Error: " + ex.Message, CLogger.LOGLEVEL1);
                MessageBox.Show("Serial port " + txtComPort.Text + " could not be opened: " + ex.Message);
            }
            // Saved even when opening failed, so serial stays the chosen connection at the next
            // start.
            SaveAppConfig();
        }

        private void radioUDP_CheckedChanged(object sender, EventArgs e)
        {
            if (!radioUDP.Checked)
                return;
            g_iConnectType = 2;
            // The UDP listener has been running since the constructor, so choosing UDP only closes
            // the serial port and updates the status.
            if (serialPort1.IsOpen)
            { serialPort1.Close(); }
            lbConnectStatus.Text = "Listening on UDP port " + m_iUDPServerPort;
            SaveAppConfig();
        }

        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // ReadExisting may return part of a line or several lines, so text is gathered here
            // until a newline arrives.
            m_sSerialRx += serialPort1.ReadExisting();
            int iEnd;
            // Each complete line is handled without its '\n', and the rest is kept. For example,
            // "SE,...\nHea" handles one line and keeps "Hea". A '\r' before the newline is removed
            // later by ProcessMessage.
            while ((iEnd = m_sSerialRx.IndexOf('\n')) >= 0)
            {
                ProcessMessage(serialPort1.PortName, m_sSerialRx.Substring(0, iEnd));
                m_sSerialRx = m_sSerialRx.Substring(iEnd + 1);
            }
        }

        private void cmdIPSearch_Click(object sender, EventArgs e)
        {
            // Each click opens another non-modal search window.
            new frmIPSearch().Show();
        }

        private void LogSensorTable()
        {
            int i = 0;

            // The header is at LOGLEVEL7 but the rows at LOGLEVEL3, so at trace levels between
            // those the rows are written without the header.
            Log("Sensor Table:", "--------", CLogger.LOGLEVEL7);

            // Walks channels 1 to 9, the same range ProcessSensorEvent treats as registered.
            for (i = 1; i < 10; i++)
            {
                Log(" CH " + i.ToString() + " ", m_oSensors.m_oaSensors[i].sName, CLogger.LOGLEVEL3);
                Log("   AH  ", m_oSensors.m_oaSensors[i].sAlarmHouse, CLogger.LOGLEVEL3);
                Log("   AU  ", m_oSensors.m_oaSensors[i].sAlarmUnit, CLogger.LOGLEVEL3);
                Log("   AC  ", m_oSensors.m_oaSensors[i].sAlarmCommand, CLogger.LOGLEVEL3);
                Log("   ACn ", m_oSensors.m_oaSensors[i].sAlarmCommandName, CLogger.LOGLEVEL3);
                Log("   AT  ", m_oSensors.m_oaSensors[i].bAlertTrigger.ToString(), CLogger.LOGLEVEL3);
                Log("   NH  ", m_oSensors.m_oaSensors[i].sNormHouse, CLogger.LOGLEVEL3);
                Log("   NU  ", m_oSensors.m_oaSensors[i].sNormUnit, CLogger.LOGLEVEL3);
                Log("   NC  ", m_oSensors.m_oaSensors[i].sNormCommand, CLogger.LOGLEVEL3);
                Log("   NCn ", m_oSensors.m_oaSensors[i].sNormCommandName, CLogger.LOGLEVEL3);
            }
        }

        /// <summary>
        /// Sets each startup checkbox from whether the Run value exists under LocalMachine or under
        /// CurrentUser. A key that cannot be opened for writing, which can happen for LocalMachine
        /// without elevation, ends in the catch and leaves that checkbox as it was.
        /// </summary>
        private void StartupState()
        {
            Log("StartupState", "start", CLogger.LOGLEVEL2);
            try
            {
                Microsoft.Win32.RegistryKey key;
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if (key.GetValue("KEWebIOv4") == null)
                {
                    checkBoxStartup.Checked = false;
                }
                else
                {
                    // set to startup
                    checkBoxStartup.Checked = true;
                    Log("StartupState", "LocalMachine=true", CLogger.LOGLEVEL3);
                }
                key.Close();
            }
            catch
            {
                Log("StartupState", "Failed LocalMachine", CLogger.LOGLEVEL3);
            }

            try
            {
                Microsoft.Win32.RegistryKey key;
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if (key.GetValue("KEWebIOv4") == null)
                {
                    checkBoxStartupCurUser.Checked = false;
                }
                else
                {
                    checkBoxStartupCurUser.Checked = true;
                    Log("StartupState", "CurrentUser=true", CLogger.LOGLEVEL3);
                }
                key.Close();
            }
            catch
            {
                Log("StartupState", "Failed CurrentUser", CLogger.LOGLEVEL3);
            }
        }
        /// <summary>
        /// Registers the executable path under LocalMachine and, if that throws, under CurrentUser;
        /// then it refreshes both checkboxes.
        /// </summary>
        private void cmdStartup_Click(object sender, EventArgs e)
        {
            Log("cmdStartup", "LocalMachine", CLogger.LOGLEVEL2);
            try
            {
                Microsoft.Win32.RegistryKey key;
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                key.SetValue("KEWebIOv4", Application.ExecutablePath);
                key.Close();
            }
            catch
            {
                MessageBox.Show("Error in access to Registry Key LocalMachine, trying CurrentUser");
                Log("cmdStartup", "Error it write to LocalMachine", CLogger.LOGLEVEL2);

                // failed so try and current user
                Microsoft.Win32.RegistryKey key;
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                key.SetValue("KEWebIOv4", Application.ExecutablePath);
                key.Close();
            }
            StartupState();
        }
        /// <summary>
        /// Removes the Run value from both hives. Passing false to DeleteValue means a missing
        /// value is not an error, and CurrentUser failures are ignored.
        /// </summary>
        private void cmdStartupNot_Click(object sender, EventArgs e)
        {
            Log("cmdStartupNot", "LocalMachine", CLogger.LOGLEVEL2);
            try
            {
                Microsoft.Win32.RegistryKey key;
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                key.DeleteValue("KEWebIOv4", false);
                key.Close();
            }
            catch
            {
                Log("cmdStartup", "Error it write to LocalMachine", CLogger.LOGLEVEL2);
            }
            try
            {
                Microsoft.Win32.RegistryKey key;
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                key.DeleteValue("KEWebIOv4", false);
                key.Close();
            }
            catch
            {
            }
            StartupState();
        }

        /// <summary>
        /// Click and double-click on the tray icon both restore and focus the form that
        /// Form1_Resize hid.
        /// </summary>
        private void notifyIconWebIO_Click(object sender, EventArgs e)
        {
            this.Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }
        private void notifyIconWebIO_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Minimizing hides the window, so only the tray icon remains until it is clicked.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            if (FormWindowState.Minimized == this.WindowState)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// The tray icon is hidden so it does not linger after exit; then the serial port is closed
        /// and the UDP server is stopped.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            notifyIconWebIO.Visible = false;
            if (serialPort1.IsOpen == true)
            { serialPort1.Close(); Log("Form1_FormClosing:", "Close Serial", CLogger.LOGLEVEL3); }
            Log("Form1_FormClosing:", "Close UDP Server", CLogger.LOGLEVEL3);
            m_oUDPServer.UDPServerStop();
        }


        /// <summary>
        /// Writes one key=value line per setting and replaces the whole file each time. Boolean
        /// values are written as "True" or "False".
        /// </summary>
        private void SaveAppConfig()
        {
            try
            {

                // The filename is relative, so it resolves against the current working directory,
                // which Main sets to m_sFilepath.
                TextWriter tw = File.CreateText(this.m_sAppConfigFilename);
                // The version line comes first, ahead of all settings.
                tw.WriteLine("confversion=1.00");
                tw.WriteLine("wip=" + this.g_sWebIOIPaddr);
                tw.WriteLine("wipverified=" + g_bWebIOIPVerified);
                tw.WriteLine("tracelog=" + g_iTraceLog);
                tw.WriteLine("wconnecttype=" + this.g_iConnectType);
                tw.WriteLine("udpserverport=" + this.m_iUDPServerPort);
                tw.WriteLine("udpip=" + this.txtUDPIP.Text);
                tw.WriteLine("udpport=" + this.txtUDPPort.Text);
                tw.WriteLine("udpmac=" + this.txtUDPMAC.Text);
                tw.WriteLine("relayon=" + this.m_bRelayOn);
                tw.WriteLine("relayurl=" + txtRelayURL.Text);
                tw.WriteLine("relayport=" + txtRelayPort.Text);
                tw.WriteLine("heartenabled=" + checkBoxHeartbeat.Checked);
                tw.WriteLine("heartinterval=" + txtHeartInterval.Text);

                // save close file
                tw.Close();

                Log("SaveAppConfig:", this.m_sAppConfigFilename, CLogger.LOGLEVEL2);
            }
            catch (Exception ex)
            {
                // A failed write is only logged, and the settings in memory stay unchanged.
                Log("SaveAppConfig:", "filename=" + this.m_sAppConfigFilename + " error: " + ex.Message, CLogger.LOGLEVEL1);
            }
        }
    }
}

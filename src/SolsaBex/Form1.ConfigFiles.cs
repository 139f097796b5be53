/*
 * Reads the app, sensor, account and label settings from text files into fields and form controls,
 * writes the sensor table back out, and fills the sensor views and the house/unit combo boxes.
 * Each loader reads line by line, skips empty lines and lines starting with '#' in the part it
 * parses, splits on ',' and '=' or on ';', and acts on the first piece as a key. The sensor,
 * account and label files are parsed only after a marker line; the app file has no marker.
 * m_oSensors.m_oaSensors is the shared state: LoadSensorConf fills it, SaveSensorTableToFile
 * writes it in the same key format, and the Populate methods copy it into the list view, combo
 * boxes and text boxes, which is why ReloadSensors calls them after loading.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Security.Cryptography;

namespace SolsaBex
{
	public partial class Form1 : Form
	{

		/// <summary>
		/// Applies each key=value line of m_sAppConfigFilename to its field, CApp static or control
		/// as soon as it is read, so a later line for the same key overwrites an earlier one, and
		/// unknown keys are ignored. Only a missing file is caught; any other exception, such as
		/// int.Parse on a non-number for tracelog, leaves the method with the lines before it
		/// already applied.
		/// </summary>
		private void LoadAppConfig()
		{
			string sLine = string.Empty;
			string[] sa;
			char[] delimiterChars = {
				',',
				'='
			};
			int nInterval = 0;
			Log("LoadAppConfig:", "start", CLogger.LOGLEVEL2);
			try {
				// File.OpenText throws FileNotFoundException for a missing file, which is the one
				// case the catch below handles.
				StreamReader appConfigFile = File.OpenText(m_sAppConfigFilename);
				// the using closes the file also when a line fails to parse
				using (appConfigFile)
				while ((sLine = appConfigFile.ReadLine()) != null) {
					// There is no section marker in this file, so parsing starts at its first
					// line.
					if (sLine.Length >= 1 && !sLine.Substring(0, 1).Equals("#")) {
						// Splitting on both ',' and '=' makes 'tracelog=3' and 'tracelog,3' give
						// the same pieces, ["tracelog","3"]; the count of 20 caps the number of
						// pieces, with any remainder left in the last one.
						sa = sLine.Split(delimiterChars, 20);
						if (sa.Length > 0) {
							if (sa[0].Equals("wip")) {
								g_sWebIOIPaddr = sa[1];
								txtIP.Text = g_sWebIOIPaddr;
								Log("  wip=", g_sWebIOIPaddr, CLogger.LOGLEVEL7);
							} else if (sa[0].Equals("wipverified")) {
								// Compared ignoring case, so 'TRUE' and 'True' both give true; any
								// other text, such as 'yes', gives false.
								g_bWebIOIPVerified = sa[1].Equals("true", StringComparison.CurrentCultureIgnoreCase);
								Log("  wipverified=", g_bWebIOIPVerified.ToString(), CLogger.LOGLEVEL3);
							} else if (sa[0].Equals("tracelog")) {
								g_iTraceLog = int.Parse(sa[1]);
								// The level is kept both in the form field and in the CApp static.
								CApp.iTraceLog = g_iTraceLog;
								Log("  TraceLog=", g_iTraceLog.ToString(), CLogger.LOGLEVEL3);
							} else if (sa[0].Equals("wconnecttype")) {
								g_iConnectType = int.Parse(sa[1]);
								Log("  wconnecttype=", g_iConnectType.ToString(), CLogger.LOGLEVEL3);
							} else if (sa[0].Equals("udpserverport")) {
								m_iUDPServerPort = int.Parse(sa[1]);
								Log("  udpserverport=", m_iUDPServerPort.ToString(), CLogger.LOGLEVEL3);
							} else if (sa[0].Equals("udpip")) {
								txtUDPIP.Text = sa[1];
								Log("  udpip=", txtUDPIP.Text, CLogger.LOGLEVEL3);
							} else if (sa[0].Equals("udpport")) {
								txtUDPPort.Text = sa[1];
								Log("  udpport=", txtUDPPort.Text, CLogger.LOGLEVEL3);
							} else if (sa[0].Equals("udpmac")) {
								txtUDPMAC.Text = sa[1];
								Log("  udpmac=", txtUDPMAC.Text, CLogger.LOGLEVEL3);
							} else if (sa[0].Equals("relayon")) {
								if (sa[1].Equals("true", StringComparison.CurrentCultureIgnoreCase)) {
									m_bRelayOn = true;
								} else {
									m_bRelayOn = false;
								}
								checkBoxRelayOn.Checked = m_bRelayOn;
								Log("  udprelay=", m_bRelayOn.ToString(), CLogger.LOGLEVEL3);
							} else if (sa[0].Equals("relayurl")) {
								txtRelayURL.Text = sa[1];
								Log("  relayurl=", txtRelayURL.Text, CLogger.LOGLEVEL3);
							} else if (sa[0].Equals("relayport")) {
								txtRelayPort.Text = sa[1];
								Log("  relayport=", txtRelayPort.Text, CLogger.LOGLEVEL3);
							} else if (sa[0].Equals("heartenabled")) {
								if (sa[1].Equals("true", StringComparison.CurrentCultureIgnoreCase)) {
									checkBoxHeartbeat.Checked = true;
								} else {
									checkBoxHeartbeat.Checked = false;
								}
								Log("  HeartEnabled=", checkBoxHeartbeat.Checked.ToString(), CLogger.LOGLEVEL3);
							} else if (sa[0].Equals("heartinterval")) {
								// Only this key guards its parse: on a non-number nInterval falls
								// back to the current CApp.iHeartbeatInterval, so
								// 'heartinterval=abc' leaves the interval unchanged but still
								// rewrites the text box with it.
								try {
									nInterval = int.Parse(sa[1]);
								} catch {
									nInterval = CApp.iHeartbeatInterval;
								}
								CApp.iHeartbeatInterval = nInterval;
								txtHeartInterval.Text = nInterval.ToString();
								Log("  HeartInterval=", CApp.iHeartbeatInterval.ToString(), CLogger.LOGLEVEL3);
							}
						}
					}
				}
			} catch (FileNotFoundException ex) {
				// Logged and swallowed, so the fields and controls keep whatever values they held
				// before the call.
				Log("LoadAppConfig:", "Error: load config faild for file: " + m_sAppConfigFilename + " ERROR: " + ex.Message, CLogger.LOGLEVEL1);
			}

		}

		/// <summary>
		/// Fills m_oSensors.m_oaSensors from m_sSensorConfFilename. Each 'CH' line moves to the
		/// next slot and the keys after it set fields of that slot. Returns false only when the
		/// file is missing; a file without the '&lt;sensorconf&gt;' marker still returns true with
		/// nothing changed.
		/// </summary>
		public bool LoadSensorConf()
		{
			string sLine = string.Empty;
			string[] sa;
			char[] delimiterChars = {
				',',
				'='
			};
			bool bFoundConfig = false;
			int nS = 0;
			// Starts at 0 and is raised by each CH line, so the first block lands in slot 1; keys
			// that come before the first CH line write to slot 0.
			int nSensor = 0;
			try {
				StreamReader SensorConfigFile = File.OpenText(m_sSensorConfFilename);
				// the using closes the file also when a line fails to parse
				using (SensorConfigFile)
				while ((sLine = SensorConfigFile.ReadLine()) != null) {
					// Until a line contains '<sensorconf>' anywhere in it, lines are only searched
					// for it, so '#' lines and other text ahead of the marker are ignored.
					if (bFoundConfig == false) {
						nS = sLine.IndexOf("<sensorconf>", 0);
						if (nS >= 0) {
							bFoundConfig = true;
						}
					} else if (sLine.Length >= 1 && !sLine.Substring(0, 1).Equals("#")) {
						sa = sLine.Split(delimiterChars, 20);
						if (sa.Length > 0) {
							if (sa[0].Equals("CH")) {
								// The number after CH is not read: the slot comes from counting CH
								// lines, so blocks must appear in channel order. A file saved by
								// SaveSensorTableToFile, whose CH lines run 1, 2, 3 and on, loads
								// back into the same slots.
								nSensor += 1;
								m_oSensors.m_oaSensors[nSensor].iChannel = nSensor;
							} else if (sa[0].Equals("ID")) {
								m_oSensors.m_oaSensors[nSensor].sSensorID = sa[1];
							} else if (sa[0].Equals("NAME")) {
								m_oSensors.m_oaSensors[nSensor].sName = sa[1];
							} else if (sa[0].Equals("AH")) {
								m_oSensors.m_oaSensors[nSensor].sAlarmHouse = sa[1];
							} else if (sa[0].Equals("AU")) {
								m_oSensors.m_oaSensors[nSensor].sAlarmUnit = sa[1];
							} else if (sa[0].Equals("AC")) {
								m_oSensors.m_oaSensors[nSensor].sAlarmCommand = sa[1];
							} else if (sa[0].Equals("ACN")) {
								m_oSensors.m_oaSensors[nSensor].sAlarmCommandName = sa[1];
							} else if (sa[0].Equals("AT")) {
								// Matched case-sensitively against the text SaveSensorTableToFile
								// writes for the bool: 'AT,True' sets true, while 'AT,true' sets
								// false.
								if (sa[1].IndexOf("True") >= 0) {
									m_oSensors.m_oaSensors[nSensor].bAlertTrigger = true;
								} else {
									m_oSensors.m_oaSensors[nSensor].bAlertTrigger = false;
								}
							} else if (sa[0].Equals("NH")) {
								m_oSensors.m_oaSensors[nSensor].sNormHouse = sa[1];
							} else if (sa[0].Equals("NU")) {
								m_oSensors.m_oaSensors[nSensor].sNormUnit = sa[1];
							} else if (sa[0].Equals("NC")) {
								m_oSensors.m_oaSensors[nSensor].sNormCommand = sa[1];
							} else if (sa[0].Equals("NCN")) {
								m_oSensors.m_oaSensors[nSensor].sNormCommandName = sa[1];
							} else if (sa[0].Equals("NOTIFYALERT")) {
								// This and the next four keys use int.Parse without a catch, so a
								// non-number ends the load by exception, leaving the slots read so
								// far filled.
								m_oSensors.m_oaSensors[nSensor].iNotifyAlert = int.Parse(sa[1]);
							} else if (sa[0].Equals("LOCKMODE")) {
								m_oSensors.m_oaSensors[nSensor].iLockModeOnly = int.Parse(sa[1]);
							} else if (sa[0].Equals("STATECHANGE")) {
								m_oSensors.m_oaSensors[nSensor].iStateChangeOnly = int.Parse(sa[1]);
							} else if (sa[0].Equals("INHOUR")) {
								m_oSensors.m_oaSensors[nSensor].iWithinHour = int.Parse(sa[1]);
							} else if (sa[0].Equals("NOTIFYNORMAL")) {
								m_oSensors.m_oaSensors[nSensor].iNotifyNormal = int.Parse(sa[1]);
							} else if (sa[0].Equals("EMAILADDR")) {
								m_oSensors.m_oaSensors[nSensor].sEmailAddr = sa[1];
							}
						}
					}
				}
			} catch (FileNotFoundException ex) {
				Log("LoadSensorConf:", "Error: load user config faild for file: " + m_sSensorConfFilename + " ERROR: " + ex.Message, CLogger.LOGLEVEL1);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reloads the sensor file, then refreshes every view built from it. The loader's result is
		/// not checked: when the file is missing the views are rebuilt from the sensor values
		/// already in memory. PopulateSensorLabels runs last and so overwrites the channel label
		/// text boxes that LoadLabelsConf may have set.
		/// </summary>
		private void ReloadSensors()
		{
			LoadSensorConf();
			PopulateSensorTable();
			PopulateSensorComboBox();
			PopulateSensorReg();
			PopulateRegSensorChCombo();
			PopulateSensorLabels();
		}

		/// <summary>
		/// Reads the mail account settings that follow the '&lt;accountconf&gt;' marker into global
		/// fields, then copies those fields into the account text boxes after the try, so the boxes
		/// are filled even when the file is missing, showing the values the fields already held.
		/// </summary>
		private void LoadAccountConf()
		{
			string sLine = string.Empty;
			string[] sa;
			char[] delimiterChars = {
				',',
				'='
			};
			bool bFoundConfig = false;
			int nS = 0;
			string sPwd = "";
			Ctavcrypt tavcrypt = new Ctavcrypt();

			try {
				StreamReader AccountConfigFile = File.OpenText(m_sAccountConfFilename);
				// the using closes the file also when a line fails to parse
				using (AccountConfigFile)
				while ((sLine = AccountConfigFile.ReadLine()) != null) {
					if (bFoundConfig == false) {
						nS = sLine.IndexOf("<accountconf>", 0);
						if (nS >= 0) {
							bFoundConfig = true;
						}
					} else if (sLine.Length >= 1 && !sLine.Substring(0, 1).Equals("#")) {
						// only the first , or = ends the key: an encoded password can hold both
						sa = sLine.Split(delimiterChars, 2);
						if (sa.Length > 0) {
							if (sa[0].Equals("AEA")) {
								g_sAccountEmailAddr = sa[1];
							} else if (sa[0].Equals("AEP")) {
								// A value starting with '@@@@' (nS == 0) is handed whole, prefix
								// included, to tdecrypt; any other value, including one with
								// '@@@@' further in, is used as the password as written.
								sPwd = sa[1];
								nS = sPwd.IndexOf("@@@@");
								if (nS == 0) {
									g_sAccountEmailPwd = tavcrypt.tdecrypt(sPwd);
								} else {
									g_sAccountEmailPwd = sPwd;
								}

							} else if (sa[0].Equals("AES")) {
								g_sEMailServer = sa[1];
							} else if (sa[0].Equals("AESP")) {
								// A non-number port ends the method by exception, before the text
								// boxes below are filled.
								g_iEMailPort = int.Parse(sa[1]);
							}
						}
					}
				}
			} catch (FileNotFoundException ex) {
				Log("LoadAccountConf:", "Error: load Account config failed for file: " + m_sAccountConfFilename + " ERROR: " + ex.Message, CLogger.LOGLEVEL1);
			}

			txtAccountEmailAddr.Text = g_sAccountEmailAddr;
			txtAccountPwd.Text = g_sAccountEmailPwd;
			txtPwd2.Text = g_sAccountEmailPwd;
			txtAccountEmailServer.Text = g_sEMailServer;
			txtAccountEmailServerPort.Text = g_iEMailPort.ToString();
		}

		/// <summary>
		/// Reads the X10 and sensor channel labels from m_sLabelsConfFilename. A line containing
		/// '&lt;x10labels&gt;' or '&lt;sensorlabels&gt;' switches the current section, so the
		/// sections may come in either order and lines before the first marker are ignored. Returns
		/// false only when the file is missing.
		/// </summary>
		private bool LoadLabelsConf()
		{
			string sLine = string.Empty;
			string[] sa;
			char[] sep = {
				';'
			};
			string sLType = "";
			int nS = 0;
			try {
				StreamReader LabelsConfigFile = File.OpenText(m_sLabelsConfFilename);
				// the using closes the file also when a line fails to parse
				using (LabelsConfigFile)
				while ((sLine = LabelsConfigFile.ReadLine()) != null) {
					// Unlike in the sensor and account files, '#' lines are skipped before the
					// marker search as well, so a commented-out marker does not switch sections.
					if (sLine.Length >= 1 && !sLine.Substring(0, 1).Equals("#")) {
						nS = sLine.IndexOf("<x10labels>", 0);
						if (nS >= 0) {
							sLType = "x10";
						} else {
							nS = sLine.IndexOf("<sensorlabels>", 0);
							if (nS >= 0) {
								sLType = "sensor";
							} else {
								if (sLType.Equals("x10")) {
									// Split on ';' only, so a label may contain ',' or '='. For
									// example '3;Porch;B;5' sets txtLbX3 to 'Porch', comboLbH3 to
									// 'B' and comboLbU3 to '5'; keys other than '1' to '8' are
									// ignored.
									sa = sLine.Split(sep, 20);
									if (sa.Length > 0) {
										if (sa[0].Equals("1")) {
											txtLbX1.Text = sa[1];
											// The house and unit strings are matched against the
											// entries PopulateLabelComboBoxes adds, 'A' to 'P' and
											// '1' to '16'; that method also resets these
											// selections, so it has to run before this loader for
											// the loaded choices to remain.
											comboLbH1.SelectedItem = sa[2];
											comboLbU1.SelectedItem = sa[3];
										} else if (sa[0].Equals("2")) {
											txtLbX2.Text = sa[1];
											comboLbH2.SelectedItem = sa[2];
											comboLbU2.SelectedItem = sa[3];
										} else if (sa[0].Equals("3")) {
											txtLbX3.Text = sa[1];
											comboLbH3.SelectedItem = sa[2];
											comboLbU3.SelectedItem = sa[3];
										} else if (sa[0].Equals("4")) {
											txtLbX4.Text = sa[1];
											comboLbH4.SelectedItem = sa[2];
											comboLbU4.SelectedItem = sa[3];
										} else if (sa[0].Equals("5")) {
											txtLbX5.Text = sa[1];
											comboLbH5.SelectedItem = sa[2];
											comboLbU5.SelectedItem = sa[3];
										} else if (sa[0].Equals("6")) {
											txtLbX6.Text = sa[1];
											comboLbH6.SelectedItem = sa[2];
											comboLbU6.SelectedItem = sa[3];
										} else if (sa[0].Equals("7")) {
											txtLbX7.Text = sa[1];
											comboLbH7.SelectedItem = sa[2];
											comboLbU7.SelectedItem = sa[3];
										} else if (sa[0].Equals("8")) {
											txtLbX8.Text = sa[1];
											comboLbH8.SelectedItem = sa[2];
											comboLbU8.SelectedItem = sa[3];
										}
									}
								}
								if (sLType.Equals("sensor")) {
									sa = sLine.Split(sep, 20);
									if (sa.Length > 0) {
										if (sa[0].Equals("1")) {
											// These are the same text boxes PopulateSensorLabels
											// fills from sensor names, so whichever runs later
											// decides what they show.
											txtLbCh1.Text = sa[1];
										} else if (sa[0].Equals("2")) {
											txtLbCh2.Text = sa[1];
										} else if (sa[0].Equals("3")) {
											txtLbCh3.Text = sa[1];
										} else if (sa[0].Equals("4")) {
											txtLbCh4.Text = sa[1];
										} else if (sa[0].Equals("5")) {
											txtLbCh5.Text = sa[1];
										} else if (sa[0].Equals("6")) {
											txtLbCh6.Text = sa[1];
										} else if (sa[0].Equals("7")) {
											txtLbCh7.Text = sa[1];
										} else if (sa[0].Equals("8")) {
											txtLbCh8.Text = sa[1];
										}
									}
								}
							}
						}
					}
				}
			} catch (FileNotFoundException ex) {
				Log("LoadLabelsConf:", "Error: load user labels failed for file: " + m_sLabelsConfFilename + " ERROR: " + ex.Message, CLogger.LOGLEVEL1);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Follows the same scheme as LoadLabelsConf for m_sExpLabelsConfFilename, with
		/// '&lt;relaylabels&gt;' and '&lt;inputlabels&gt;' sections for four relays and four
		/// inputs. Input lines carry label, house and unit, as in '2;Door; ;0'; relay lines carry
		/// only a label. Returns false only when the file is missing.
		/// </summary>
		private bool LoadExpLabelsConf()
		{
			string sLine = string.Empty;
			string[] sa;
			char[] sep = {
				';'
			};
			string sLType = "";
			int nS = 0;
			try {
				StreamReader LabelsConfigFile = File.OpenText(m_sExpLabelsConfFilename);
				// the using closes the file also when a line fails to parse
				using (LabelsConfigFile)
				while ((sLine = LabelsConfigFile.ReadLine()) != null) {
					if (sLine.Length >= 1 && !sLine.Substring(0, 1).Equals("#")) {
						nS = sLine.IndexOf("<relaylabels>", 0);
						if (nS >= 0) {
							sLType = "relay";
						} else {
							nS = sLine.IndexOf("<inputlabels>", 0);
							if (nS >= 0) {
								sLType = "input";
							} else {
								if (sLType.Equals("input")) {
									sa = sLine.Split(sep, 20);
									if (sa.Length > 0) {
										if (sa[0].Equals("1")) {
											txtExpIn1Label.Text = sa[1];
											// Besides 'A' to 'P' the house may be ' ' or 'R', and
											// the unit '0' to '16', matching the lists
											// PopulateExpInputComboBoxes builds.
											comboIn1House.SelectedItem = sa[2];
											comboIn1Unit.SelectedItem = sa[3];
										} else if (sa[0].Equals("2")) {
											txtExpIn2Label.Text = sa[1];
											comboIn2House.SelectedItem = sa[2];
											comboIn2Unit.SelectedItem = sa[3];
										} else if (sa[0].Equals("3")) {
											txtExpIn3Label.Text = sa[1];
											comboIn3House.SelectedItem = sa[2];
											comboIn3Unit.SelectedItem = sa[3];
										} else if (sa[0].Equals("4")) {
											txtExpIn4Label.Text = sa[1];
											comboIn4House.SelectedItem = sa[2];
											comboIn4Unit.SelectedItem = sa[3];
										}
									}
								}
								if (sLType.Equals("relay")) {
									sa = sLine.Split(sep, 20);
									if (sa.Length > 0) {
										if (sa[0].Equals("1")) {
											txtExpR1Label.Text = sa[1];
										} else if (sa[0].Equals("2")) {
											txtExpR2Label.Text = sa[1];
										} else if (sa[0].Equals("3")) {
											txtExpR3Label.Text = sa[1];
										} else if (sa[0].Equals("4")) {
											txtExpR4Label.Text = sa[1];
										}
									}
								}
							}
						}
					}
				}
			} catch (FileNotFoundException ex) {
				Log("LoadExpLabelsConf:", "Error: load user labels failed for file: " + m_sExpLabelsConfFilename + " ERROR: " + ex.Message, CLogger.LOGLEVEL1);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Rewrites m_sSensorConfFilename from scratch: a 'confversion' line, the
		/// '&lt;sensorconf&gt;' marker, one block per slot from 1 to getMaxSensors(), and a closing
		/// tag, all in the 'KEY,value' form LoadSensorConf reads. Any exception is logged and
		/// turned into false.
		/// </summary>
		private bool SaveSensorTableToFile()
		{
			try {
				TextWriter outFile = File.CreateText(m_sSensorConfFilename);
				// This line comes before the marker, so LoadSensorConf skips it; the closing tag
				// after the blocks likewise matches no key there.
				outFile.WriteLine("confversion=" + "1.00");
				outFile.WriteLine("<sensorconf>");
				int nI = 0;
				for (nI = 1; nI <= m_oSensors.getMaxSensors(); nI++) {
					// Each block opens with CH because the loader moves to a new slot on every CH
					// line; the keys after it may follow in any order.
					outFile.WriteLine("CH," + nI);
					outFile.WriteLine("ID," + m_oSensors.m_oaSensors[nI].sSensorID);
					outFile.WriteLine("NAME," + m_oSensors.m_oaSensors[nI].sName);
					outFile.WriteLine("AH," + m_oSensors.m_oaSensors[nI].sAlarmHouse);
					outFile.WriteLine("AU," + m_oSensors.m_oaSensors[nI].sAlarmUnit);
					outFile.WriteLine("AC," + m_oSensors.m_oaSensors[nI].sAlarmCommand);
					outFile.WriteLine("ACN," + m_oSensors.m_oaSensors[nI].sAlarmCommandName);
					// A bool concatenates as 'True' or 'False', the exact text the AT check in
					// LoadSensorConf looks for.
					outFile.WriteLine("AT," + m_oSensors.m_oaSensors[nI].bAlertTrigger);
					outFile.WriteLine("NH," + m_oSensors.m_oaSensors[nI].sNormHouse);
					outFile.WriteLine("NU," + m_oSensors.m_oaSensors[nI].sNormUnit);
					outFile.WriteLine("NC," + m_oSensors.m_oaSensors[nI].sNormCommand);
					outFile.WriteLine("NCN," + m_oSensors.m_oaSensors[nI].sNormCommandName);
					outFile.WriteLine("NOTIFYALERT," + m_oSensors.m_oaSensors[nI].iNotifyAlert);
					outFile.WriteLine("NOTIFYNORMAL," + m_oSensors.m_oaSensors[nI].iNotifyNormal);
					outFile.WriteLine("LOCKMODE," + m_oSensors.m_oaSensors[nI].iLockModeOnly);
					outFile.WriteLine("STATECHANGE," + m_oSensors.m_oaSensors[nI].iStateChangeOnly);
					outFile.WriteLine("INHOUR," + m_oSensors.m_oaSensors[nI].iWithinHour);
					outFile.WriteLine("EMAILADDR," + m_oSensors.m_oaSensors[nI].sEmailAddr);
				}
				outFile.WriteLine("</sensorconf>");
				outFile.Close();
				Log("SaveSensorConf:", m_sSensorConfFilename, CLogger.LOGLEVEL2);
			} catch (Exception ex) {
				Log("SaveSensorConf:", "filename=" + m_sSensorConfFilename + " error: " + ex.Message, CLogger.LOGLEVEL1);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Rebuilds listView1 with one row for each of slots 1 to 9, showing channel, name, and the
		/// alarm and normal house, unit and command name, with image index 1 on every row. The slot
		/// 9 row shows a blank in the trigger column instead of its bAlertTrigger value. The
		/// indexes up to 9 need m_oaSensors to hold at least ten entries.
		/// </summary>
		private void PopulateSensorTable()
		{
			int nIdx = 0;
			string sTrigger = "";

			Log("PopulateSensorTable:", "start", CLogger.LOGLEVEL2);
			listView1.Items.Clear();
			for (nIdx = 1; nIdx <= 9; nIdx++) {
				if (nIdx == 9) {
					sTrigger = " ";
				} else {
					sTrigger = Convert.ToString(m_oSensors.m_oaSensors[nIdx].bAlertTrigger);
				}
				listView1.Items.AddRange(new ListViewItem[] { 
					new ListViewItem(new string[] { 
						Convert.ToString(nIdx), 
						m_oSensors.m_oaSensors[nIdx].sName, 
						m_oSensors.m_oaSensors[nIdx].sAlarmHouse, 
						m_oSensors.m_oaSensors[nIdx].sAlarmUnit, 
						m_oSensors.m_oaSensors[nIdx].sAlarmCommandName, 
						sTrigger, 
						m_oSensors.m_oaSensors[nIdx].sNormHouse, 
						m_oSensors.m_oaSensors[nIdx].sNormUnit, 
						m_oSensors.m_oaSensors[nIdx].sNormCommandName }, 1)
				});
			}

			// format rows
			for (nIdx = 0; nIdx <= 7; nIdx++) {
				// Items are zero-based, so the rows for slots 1 to 8 alternate Beige and
				// Aquamarine starting with Beige at slot 1, and the slot 9 row, item 8, gets
				// LightSalmon.
				if (nIdx % 2 == 0) {
					this.listView1.Items[nIdx].BackColor = Color.Beige;
				} else {
					this.listView1.Items[nIdx].BackColor = Color.Aquamarine;
				}
			}
			this.listView1.Items[8].BackColor = Color.LightSalmon;
		}

		//.................................................................................................... 
		private void PopulateSensorComboBox()
		{
			// Lists slots 1 to 9 as 'n - name', so slot 3 appears as '3 - ' followed by its sName;
			// entries are added in slot order without sorting.
			int nI = 0;
			comboBoxSensors.Items.Clear();
			System.Collections.ArrayList unsortedSensors = new System.Collections.ArrayList();
			for (nI = 1; nI <= 9; nI++) {
				unsortedSensors.Add(nI + " - " + m_oSensors.m_oaSensors[nI].sName);
			}
			foreach (string str in unsortedSensors) {
				comboBoxSensors.Items.Add(str);
			}
		}

		//............................................................................
		private void PopulateSensorReg()
		{
			// Only slots 1 to 8 have name and ID boxes here; slot 9, which the table and the combo
			// boxes show, has none.
			txtS1N.Text = m_oSensors.m_oaSensors[1].sName;
			txtS2N.Text = m_oSensors.m_oaSensors[2].sName;
			txtS3N.Text = m_oSensors.m_oaSensors[3].sName;
			txtS4N.Text = m_oSensors.m_oaSensors[4].sName;
			txtS5N.Text = m_oSensors.m_oaSensors[5].sName;
			txtS6N.Text = m_oSensors.m_oaSensors[6].sName;
			txtS7N.Text = m_oSensors.m_oaSensors[7].sName;
			txtS8N.Text = m_oSensors.m_oaSensors[8].sName;

			txtS1ID.Text = m_oSensors.m_oaSensors[1].sSensorID;
			txtS2ID.Text = m_oSensors.m_oaSensors[2].sSensorID;
			txtS3ID.Text = m_oSensors.m_oaSensors[3].sSensorID;
			txtS4ID.Text = m_oSensors.m_oaSensors[4].sSensorID;
			txtS5ID.Text = m_oSensors.m_oaSensors[5].sSensorID;
			txtS6ID.Text = m_oSensors.m_oaSensors[6].sSensorID;
			txtS7ID.Text = m_oSensors.m_oaSensors[7].sSensorID;
			txtS8ID.Text = m_oSensors.m_oaSensors[8].sSensorID;

		}

		//.................................................................................................... 
		private void PopulateRegSensorChCombo()
		{
			// Builds the same nine 'n - name' entries as PopulateSensorComboBox, for
			// comboBoxRegCh.
			int nI = 0;
			comboBoxRegCh.Items.Clear();
			System.Collections.ArrayList unsortedSensors = new System.Collections.ArrayList();
			for (nI = 1; nI <= 9; nI++) {
				unsortedSensors.Add(nI + " - " + m_oSensors.m_oaSensors[nI].sName);
			}
			foreach (string str in unsortedSensors) {
				comboBoxRegCh.Items.Add(str);
			}
		}

		//.................................................................................................... 
		private void PopulateSensorLabels()
		{
			// Replaces any channel label text LoadLabelsConf set with the current sensor names.
			txtLbCh1.Text = m_oSensors.m_oaSensors[1].sName;
			txtLbCh2.Text = m_oSensors.m_oaSensors[2].sName;
			txtLbCh3.Text = m_oSensors.m_oaSensors[3].sName;
			txtLbCh4.Text = m_oSensors.m_oaSensors[4].sName;
			txtLbCh5.Text = m_oSensors.m_oaSensors[5].sName;
			txtLbCh6.Text = m_oSensors.m_oaSensors[6].sName;
			txtLbCh7.Text = m_oSensors.m_oaSensors[7].sName;
			txtLbCh8.Text = m_oSensors.m_oaSensors[8].sName;
		}


		//.................................................................................................... 
		private void PopulateLabelComboBoxes()
		{
			// Gives each of the eight X10 label rows a house list and a unit list, then preselects
			// house 'A' and unit n for row n, so row 5 starts at A/5. Each combo is cleared before
			// filling, so a repeat call does not duplicate entries, and any earlier selection is
			// replaced by these defaults.
			int nI = 0;
			comboLbH1.Items.Clear();
			System.Collections.ArrayList unsortedCodes = new System.Collections.ArrayList();
			//populate house code A-P
			for (nI = 0; nI <= 15; nI++) {
				unsortedCodes.Add(char.ConvertFromUtf32(65 + nI));
			}
			foreach (string str in unsortedCodes) {
				comboLbH1.Items.Add(str);
			}
			// add unit 1-16
			comboLbU1.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			// Units start at 1 here, while the expansion input lists start at 0.
			for (nI = 1; nI <= 16; nI++) {
				unsortedCodes.Add(nI.ToString());
			}
			foreach (string str in unsortedCodes) {
				comboLbU1.Items.Add(str);
			}

			comboLbH1.SelectedItem = "A";
			comboLbU1.SelectedItem = "1";

			// now for the other 7
			comboLbH2.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 0; nI <= 15; nI++) {
				unsortedCodes.Add(char.ConvertFromUtf32(65 + nI));
			}
			foreach (string str in unsortedCodes) {
				comboLbH2.Items.Add(str);
			}
			comboLbU2.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 1; nI <= 16; nI++) {
				unsortedCodes.Add(nI.ToString());
			}
			foreach (string str in unsortedCodes) {
				comboLbU2.Items.Add(str);
			}
			comboLbH2.SelectedItem = "A";
			comboLbU2.SelectedItem = "2";

			comboLbH3.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 0; nI <= 15; nI++) {
				unsortedCodes.Add(char.ConvertFromUtf32(65 + nI));
			}
			foreach (string str in unsortedCodes) {
				comboLbH3.Items.Add(str);
			}
			comboLbU3.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 1; nI <= 16; nI++) {
				unsortedCodes.Add(nI.ToString());
			}
			foreach (string str in unsortedCodes) {
				comboLbU3.Items.Add(str);
			}
			comboLbH3.SelectedItem = "A";
			comboLbU3.SelectedItem = "3";

			comboLbH4.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 0; nI <= 15; nI++) {
				unsortedCodes.Add(char.ConvertFromUtf32(65 + nI));
			}
			foreach (string str in unsortedCodes) {
				comboLbH4.Items.Add(str);
			}
			comboLbU4.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 1; nI <= 16; nI++) {
				unsortedCodes.Add(nI.ToString());
			}
			foreach (string str in unsortedCodes) {
				comboLbU4.Items.Add(str);
			}
			comboLbH4.SelectedItem = "A";
			comboLbU4.SelectedItem = "4";

			comboLbH5.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 0; nI <= 15; nI++) {
				unsortedCodes.Add(char.ConvertFromUtf32(65 + nI));
			}
			foreach (string str in unsortedCodes) {
				comboLbH5.Items.Add(str);
			}
			comboLbU5.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 1; nI <= 16; nI++) {
				unsortedCodes.Add(nI.ToString());
			}
			foreach (string str in unsortedCodes) {
				comboLbU5.Items.Add(str);
			}
			comboLbH5.SelectedItem = "A";
			comboLbU5.SelectedItem = "5";

			comboLbH6.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 0; nI <= 15; nI++) {
				unsortedCodes.Add(char.ConvertFromUtf32(65 + nI));
			}
			foreach (string str in unsortedCodes) {
				comboLbH6.Items.Add(str);
			}
			comboLbU6.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 1; nI <= 16; nI++) {
				unsortedCodes.Add(nI.ToString());
			}
			foreach (string str in unsortedCodes) {
				comboLbU6.Items.Add(str);
			}
			comboLbH6.SelectedItem = "A";
			comboLbU6.SelectedItem = "6";

			comboLbH7.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 0; nI <= 15; nI++) {
				unsortedCodes.Add(char.ConvertFromUtf32(65 + nI));
			}
			foreach (string str in unsortedCodes) {
				comboLbH7.Items.Add(str);
			}
			comboLbU7.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 1; nI <= 16; nI++) {
				unsortedCodes.Add(nI.ToString());
			}
			foreach (string str in unsortedCodes) {
				comboLbU7.Items.Add(str);
			}
			comboLbH7.SelectedItem = "A";
			comboLbU7.SelectedItem = "7";

			comboLbH8.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 0; nI <= 15; nI++) {
				unsortedCodes.Add(char.ConvertFromUtf32(65 + nI));
			}
			foreach (string str in unsortedCodes) {
				comboLbH8.Items.Add(str);
			}
			comboLbU8.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 1; nI <= 16; nI++) {
				unsortedCodes.Add(nI.ToString());
			}
			foreach (string str in unsortedCodes) {
				comboLbU8.Items.Add(str);
			}
			comboLbH8.SelectedItem = "A";
			comboLbU8.SelectedItem = "8";

		}

		//.................................................................................................... 
		private void PopulateExpInputComboBoxes()
		{
			// Gives each of the four expansion inputs a house list of 'A' to 'P' followed by ' '
			// and 'R', and a unit list of '0' to '16', then preselects ' ' and '0'. As with the
			// label combos, each list is cleared first and the preselection replaces any earlier
			// choice, including one made by LoadExpLabelsConf.
			int nI = 0;
			comboIn1House.Items.Clear();
			System.Collections.ArrayList unsortedCodes = new System.Collections.ArrayList();
			//populate house code A-P
			for (nI = 0; nI <= 15; nI++) {
				unsortedCodes.Add(char.ConvertFromUtf32(65 + nI));
			}
			unsortedCodes.Add(char.ConvertFromUtf32(32));
			//space
			unsortedCodes.Add(char.ConvertFromUtf32(82));
			//R
			foreach (string str in unsortedCodes) {
				comboIn1House.Items.Add(str);
			}
			// add unit 0-16
			comboIn1Unit.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 0; nI <= 16; nI++) {
				unsortedCodes.Add(nI.ToString());
			}
			foreach (string str in unsortedCodes) {
				comboIn1Unit.Items.Add(str);
			}

			// The ' ' entry appended after 'P' is what this preselection matches.
			comboIn1House.SelectedItem = " ";
			comboIn1Unit.SelectedItem = "0";

			// now for the other 3
			comboIn2House.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 0; nI <= 15; nI++) {
				unsortedCodes.Add(char.ConvertFromUtf32(65 + nI));
			}
			unsortedCodes.Add(char.ConvertFromUtf32(32));
			//space
			unsortedCodes.Add(char.ConvertFromUtf32(82));
			//R
			foreach (string str in unsortedCodes) {
				comboIn2House.Items.Add(str);
			}
			comboIn2Unit.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 0; nI <= 16; nI++) {
				unsortedCodes.Add(nI.ToString());
			}
			foreach (string str in unsortedCodes) {
				comboIn2Unit.Items.Add(str);
			}
			comboIn2House.SelectedItem = " ";
			comboIn2Unit.SelectedItem = "0";

			comboIn3House.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 0; nI <= 15; nI++) {
				unsortedCodes.Add(char.ConvertFromUtf32(65 + nI));
			}
			unsortedCodes.Add(char.ConvertFromUtf32(32));
			//space
			unsortedCodes.Add(char.ConvertFromUtf32(82));
			//R
			foreach (string str in unsortedCodes) {
				comboIn3House.Items.Add(str);
			}
			comboIn3Unit.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 0; nI <= 16; nI++) {
				unsortedCodes.Add(nI.ToString());
			}
			foreach (string str in unsortedCodes) {
				comboIn3Unit.Items.Add(str);
			}
			comboIn3House.SelectedItem = " ";
			comboIn3Unit.SelectedItem = "0";

			comboIn4House.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 0; nI <= 15; nI++) {
				unsortedCodes.Add(char.ConvertFromUtf32(65 + nI));
			}
			unsortedCodes.Add(char.ConvertFromUtf32(32));
			//space
			unsortedCodes.Add(char.ConvertFromUtf32(82));
			//R
			foreach (string str in unsortedCodes) {
				comboIn4House.Items.Add(str);
			}
			comboIn4Unit.Items.Clear();
			unsortedCodes = new System.Collections.ArrayList();
			for (nI = 0; nI <= 16; nI++) {
				unsortedCodes.Add(nI.ToString());
			}
			foreach (string str in unsortedCodes) {
				comboIn4Unit.Items.Add(str);
			}
			comboIn4House.SelectedItem = " ";
			comboIn4Unit.SelectedItem = "0";
		}
	}
}

/*
 * Holds the sensor, relay and input records plus one event record as public arrays of value
 * structs, which other code reads and writes directly. Each record groups a channel's name, its
 * alarm and normal commands, its notification rules and its last state.
 */
using System;

namespace SolsaBex
{
    class CSensors
    {
        // member definitions
        public structSensor[] m_oaSensors = new structSensor[10];
        /// <summary>
        /// A single event record, reused for the event being handled.
        /// </summary>
        public structEvent m_oEvent = new structEvent();
        public structSensor[] m_oaRelays = new structSensor[5];
        public structSensor[] m_oaInputs = new structSensor[5];

        public const string RELAY_STATE_A = "A";
        public const string RELAY_STATE_B = "B";
        public const string INPUT_STATE_HIGH = "H";
        public const string INPUT_STATE_LOW = "L";

        /// <summary>
        /// The sensor array has 10 slots, indices 0 to 9, so any channel from 0 up to this value
        /// can serve directly as an index.
        /// </summary>
        private const int MAX_SENSORS = 9;

        public int getMaxSensors()
        {
            return MAX_SENSORS;
        }
        

        /// <summary>
        /// One received event: where it came from, its channel and code, three time stamps, and
        /// whether a notification is to be sent or why it failed.
        /// </summary>
        public struct structEvent
        {
            public String sName;
            public String sSensorID;
            public int iEventCode;
            public String sMACID;
            public String sIP;
            public int iChannel;
            public String sDateTimeReceive;
            public String sDateTimeSort;
            public String sDateTimeSensor;
            public bool bDoNotification;
            public String sNotifyFailReason;
            public String sSensorName;
            public String sEventEmailAddr;
        }

        public struct structInput
        {
            public String sInputName;
            public String sInputState;

            //alert
            public String sInputHouse;
            public String sInputUnit;
        }

        public struct structRelay
        {
            public String sRelayName;
            public String sRelayState;
        }

        /// <summary>
        /// The settings of one channel: house, unit and command for the alarm and for the normal
        /// state, the notify flags for each, and the e-mail address.
        /// </summary>
        public struct structSensor
        {
            public int iChannel;
            public String sName;
            public String sSensorID;

            //alarm
            public String sAlarmHouse;
            public String sAlarmUnit;
            public String sAlarmCommand;
            public String sAlarmCommandName;

            public bool bAlertTrigger;

            //norm
            public String sNormHouse;
            public String sNormUnit;
            public String sNormCommand;
            public String sNormCommandName;

            //notify alert
            public int iNotifyAlert;
            public int iLockModeOnly;
            public int iStateChangeOnly;
            public int iWithinHour;

            //notify normal
            public int iNotifyNormal;
            public int iNormalLockModeOnly;
            public int iNormalStateChangeOnly;
            public int iNormalWithinHour;

            public String sEmailAddr;
            public String sState;
            public DateTime dtLastAlertEmail;   // time of the last Alert e-mail (INHOUR rule)
        }

        /// <summary>
        /// structSensor is a struct, so the name is written into the array element in place;
        /// copying the element to a local first would change only the copy. A channel outside 0 to
        /// 9 throws IndexOutOfRangeException.
        /// </summary>
        public void setSensorName(int iChannel, String sName)
        {
            m_oaSensors[iChannel].sName = sName;
        }

    }
}

using System;
using System.Collections;

namespace Simplicity2
{
    /// <summary>
    /// Constants, settings and state shared by the main window and its dialogs.
    /// </summary>
    public class Module
    {
        public const int JABBERCONNECTION = 1;
        public const int RS232CONNECTION = 2;
        public const int SECURITYNONE = 0;
        public const int SECURITYSEEONLINE = 1;

        // Settings, kept in the registry under HKLM\Software\Simplicity2.
        public static int alarmAutoScanFrequency = 5;
        public static bool autoScanSerialAlarms = false;
        public static int refreshUnits = 0;
        public static int refreshValue = 10;
        public static bool programAutoStart = false;
        public static string jabberUser = "";
        public static string jabberPassword = "";

        public static bool connectedToInternet = false;
        public static bool fileChanged = false;
        public static bool jabberReconnecting = false;
        /// <summary>
        /// 0 while a Jabber request waits, 1 when it is answered, 2 when jabberTimer ran out.
        /// </summary>
        public static int messageTransferDone = 0;
        public static ArrayList eventLog = new ArrayList();

        public static void logEvent(string text)
        {
            eventLog.Add(DateTime.Now + "  " + text);
        }
    }

    public class Device
    {
        public int address, boardType, activeAlarm;
        public string name = "";
    }

    public class Alarm
    {
        public string connectionName = "", deviceName = "";
        public int alarmType, deviceType, deviceAddress;
        public DateTime when;
    }

    public class DefaultOption
    {
        public string name;
        public int boolean, mask, writeAddress;
        public decimal offset, multiplier, minVal, maxVal, defaultVal, setVal;
    }
}

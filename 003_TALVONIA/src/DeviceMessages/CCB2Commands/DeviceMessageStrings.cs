/*
 * Holds text templates for bus and device messages, with {n} placeholders in string.Format style,
 * plus enums for numeric values that some of them carry. GetDeviceStringParameters turns a
 * template into an anchored regex and returns the text that each placeholder matched.
 * CheckDeviceString is a lighter test that compares only the literal text before the first
 * placeholder. A caller can test a message with CheckDeviceString and then extract its values with
 * GetDeviceStringParameters, using the same template for both.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TALVONIA.DeviceMessages.CCB2Commands
{
    public class DeviceMessageStrings
    {
        public static string ACK = @"ACK";
        public static string NACK = @"NACK: {0}";
        public static string BREAK = @"<BREAK>";
        public static string BUS_ACK = @"<ACK>";
        public static string NodeMode = @"Node Mode: {0}, Func Mode: {1}, Address: {2}, Filter: {3}";
        public static string Configuration = @"Configuration: Protocol: {0}, Address: {1}, Node Mode: {2}, Poll List: {3}";
        public static string SoftwareVersion = @"DLE Software Version: {0} {1}";
        public static string NodeList = @"Node List: {0}";
        public static string PollingList = @"Polling List: {0}";
        public static string Command = @"Command: {0}";
        public static string BrokenMessage = @"Broken Message Protocol: {0}, Message: {1}";
        public static string RepeatedMessage = @"Repeated Message: {0}";
        public static string SerialResponseData = @"SerialResponseData: {0}";
        public static string DataFlowState = @"Data Flow: {0}";
        public static string DataFilterState = @"Data Filter: {0}";
        public static string BusStatus = @"Bus Status: {0}";
        public static string KeyEvent = @"Key Event: {0}";


        ///BIU diagnostics  
        public static string BusAttachmentState = @"Bus Attachment State: {0}";
        public static string BusHardwareConnection = @"Bus Hardware Connection: {0} Baud: {1}";
        public static string BusHardwareTest = @"Bus Hardware Test: {0} State: {1}";
        public static string BusError = @"Bus Error: {0}";
        public enum KEY_EVENT_LIST
        {
            CLICK = 0,          //Short Vibration
            HOLD = 2,           //Long Vibration: Unsupported currently
            STUCK = 4,   //Long Vibration and Red Blinking: Unsupported currently
        };
        public enum NODE_STATUS
        {
            NOT_PRESENT = 0,
            PRESENT = 1
        }
        public enum HARDWARE_CONNECTION
        {
            REGULAR_UART_TRANSLATOR = 0,
            SERIAL_TX_RX_WITH_ECHO = 1,
            SERIAL_TX_RX_WITHOUT_ECHO = 2,
            INVALID_CONNECTION = 3
        };
        /// <summary>
        /// The members are indices 0 to 8, not rates; the rate appears only in the name. For
        /// example, B9600 has the value 3.
        /// </summary>
        public enum HARDWARE_BAUDRATE
        {
            B1200 = 0,
            B2400 = 1,
            B4800 = 2,
            B9600 = 3,
            B19200 = 4,
            B38400 = 5,
            B57600 = 6,
            B115200 = 7,
            B230400 = 8
        };
        public enum BUSHARDWARE_TEST_STATE_TYPE
        {
            IDLE = 0,
            SET_HIGH = 1,
            TEST_HIGH = 2,
            TEST_LOW = 3,
            TEST_PASS = 4,
            TEST_FAIL = 5
        };
        public enum BUS_ERROR
        {
            NO_ERROR = 0,
            WIN_BUFFER_NOT_ALLOCATED = 1,
            WIN_INVALID_SIZE = 2,
            WIN_INVALID_ADDRESS = 3,
            WIN_FAIL = 4
        };

        private enum FuncModeBits
        {
            FILTER_ON = 0,
            CRC_ON = 1,
            RAW_ON = 2,
            TIMESTAMP_ON = 3,
            BROADCAST_FILTER_ON = 4,
        }

        /// <summary>
        /// Escapes the characters in the first pattern, then turns every {n} into a lazy group
        /// anchored between ^ and $. Group 0 is the whole match, so values start at group 1. For
        /// NodeMode and "Node Mode: 2, Func Mode: 5, Address: 9, Filter: 0", the pattern becomes
        /// ^Node Mode: (.*?), Func Mode: (.*?), Address: (.*?), Filter: (.*?)$ and the result is 2,
        /// 5, 9, 0.
        /// </summary>
        public static List<string> GetDeviceStringParameters(string devicestring, string received_msg)
        {
            //Escape regex special characters by \
            devicestring = Regex.Replace(devicestring, @"[\\\^\$\.\|\?\*\+\(\)]", m => @"\" + m.Value);

            //Replace placeholders by capture groups
            devicestring = Regex.Replace(devicestring, @"\{[0-9]+\}", "(.*?)");
            Match matches = new Regex(@"^" + devicestring + @"$").Match(received_msg);
            List<string> ignoredMatches = new List<string>();

            for (int i = 1; i < matches.Groups.Count; i++)
            {
                ignoredMatches.Add(matches.Groups[i].Value);
            }
            return ignoredMatches;
        }

        public static bool CheckDeviceString(string devicestring, string received_msg)
        {
            // Only the text before the first placeholder is compared. "NACK: 3" passes for NACK
            // with the prefix "NACK: ". A template with no placeholder, such as ACK, is used whole
            // as a prefix, so any message that begins with ACK passes.
            int idx = devicestring.IndexOf('{');
            if(idx >= 0)
            devicestring = devicestring.Remove(idx);
            return received_msg.StartsWith(devicestring);
        }
    }
}

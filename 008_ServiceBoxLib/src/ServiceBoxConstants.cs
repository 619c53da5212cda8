using System.Linq;

namespace ServiceBoxLib
{
    public class ServiceBoxConstants
    {
        /// <summary>
        /// SAP 04 is the Reveal SAP that is used to query for new devices on the peltaren network
        /// </summary>
        public const byte REVEAL_SAP = 4;

        /// <summary>
        /// SAP 14 is the IAP SAP that transmits cycle time information from embedded nodes
        /// </summary>
        public const byte IAP_SAP = 14;

        /// <summary>
        /// Broker UDP port
        /// </summary>
        public const int BrokerUDPPort = 5550;

        /// <summary>
        /// Client UDP port
        /// </summary>
        public const int ClientUDPPort = 5551;

        public const byte CMD_SET_WIDE_BOX_ADDR = 2;

        public const int NODE_ID_WMSP = 14;

        public const byte keepAliveTrue = 1;

        public static string UpdateTopic(ConnectedDeviceInfo deviceInfo, string topic)
        {
            string append = "";

            // Only versions above 2.0.3 get the "/in" segment, e.g. "M/in/S/topic" versus
            // "M/S/topic".
            if (deviceInfo.VersionCompareTo("2.0.3") > 0)
            {
                append = "/in";
            }
            return string.Format(deviceInfo.ModelNumber + append + "/" + deviceInfo.Said + "/" + topic);
        }

        public static string SendMessageTopic = "wpMsg/sendSWM/fmt/binary";

        public static string PublishMessageTopic = "wpMsg/pubSWM/fmt/binary";

        public static string WifiCtrlMessageTopic = "wpMsg/wifiCtrl/fmt/json";

        /// <summary>
        /// Names must stay "B" plus the rate in digits, since SetBaudRateCommand strips the first
        /// character and parses the rest as the baud rate.
        /// </summary>
        public enum SPEED : byte
        {
            B1200 = 0,
            B2400,
            B4800,
            B9600,
            B19200,
            B38400,
            B57600,
            B115200
        };
    }
}

/*
 * Carries a caller-built JSON control body, such as the firmware-update request from
 * ServiceBox.UpdateFirmware, which selects this command by ID 0x00 and publishes the body
 * unchanged on the wifi control topic.
 */
using uPLibrary.Networking.M2Mqtt.Messages;

namespace ServiceBoxLib.Packets.ServiceBoxCommands
{
    public class SendWifiControlCommand : IServiceBoxCommand
    {
        public const byte CMD_SEND_WIFI_CONTROL = 0x00;

        byte[] message;
        public byte ID
        {
            get { return SendWifiControlCommand.CMD_SEND_WIFI_CONTROL; }
        }

        public bool ParseArray(byte[] data)
        {
            // Any non-null array, even an empty one, is accepted without checking its content.
            if (data != null)
            {
                message = data;
                return true;
            }
            return false;
        }

        public MqttMsgPublish ToMQTT(ConnectedDeviceInfo deviceInfo)
        {
            return new MqttMsgPublish()
            {
                Topic = ServiceBoxConstants.UpdateTopic(deviceInfo, ServiceBoxConstants.WifiCtrlMessageTopic),
                Message = message
            };
        }
    }
}

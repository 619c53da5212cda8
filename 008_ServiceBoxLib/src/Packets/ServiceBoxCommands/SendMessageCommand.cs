/*
 * Wraps a raw binary frame: ParseArray keeps the bytes and ToMQTT publishes them unchanged on the
 * device's send-message topic.
 */
using Newtonsoft.Json;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace ServiceBoxLib.Packets.ServiceBoxCommands
{
    class SendMessageCommand : IServiceBoxCommand
    {
        public const byte CMD_SEND_MESSAGE = 0x20;
        public byte[] Message { get; set; }

        public byte ID
        {
            get { return CMD_SEND_MESSAGE; }
        }

        public bool ParseArray(byte[] data)
        {
            // At least two bytes are needed, which ServiceBox.SendMessage fills with target and
            // SAP before the payload; shorter or null input returns false and leaves Message
            // unchanged.
            if ((data != null) && (data.Length >= 2))
            {
                Message = data;
                return true;
            }
            return false;
        }

        public MqttMsgPublish ToMQTT(ConnectedDeviceInfo deviceInfo)
        {
            return new MqttMsgPublish()
            {
                Topic = ServiceBoxConstants.UpdateTopic(deviceInfo, ServiceBoxConstants.SendMessageTopic),
                Message = Message
            };
        }
    }
}

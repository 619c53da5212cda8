/*
 * Parses two JSON status messages carried in device message data. Each command reads the
 * DeviceMessage bytes as UTF-8 through ToJson and deserializes them into a private class. That
 * class has one field, bound to the message key with Required.Always. The values are then copied
 * into the command's public properties. ParseMessage returns true only after that copy. Other
 * message types, JSON errors and a missing key all return false, with exceptions swallowed and
 * earlier property values kept.
 */
using Newtonsoft.Json;
using ZalreLin.Packets;

namespace TALVONIA.DeviceMessages.ServiceBoxCommands
{
    public class PubNodeUpdateResultCommand : IServiceBoxPubCommand
    {
        public const string pubNodeUpdateResult = "pub-nodeUpdateResult";

        private class PubNodeUpdateResult
        {
            [JsonProperty(PropertyName = pubNodeUpdateResult, Required = Required.Always)]
            public int ResultCode { get; set; }
        };

        public int ResultCode { get; set; }

        public bool ParseMessage(IMessage message)
        {
            if (message is DeviceMessage deviceMessage)
            {
                try
                {
                    // Returns false for a non-device message, for bad JSON, or for a null result.
                    // Deserialize errors are swallowed. JSON without the key is a deserialize
                    // error, so the method then returns false.
                    if (JsonConvert.DeserializeObject(deviceMessage.ToJson(), typeof(PubNodeUpdateResult)) is PubNodeUpdateResult packets)
                    {
                        ResultCode = packets.ResultCode;
                        return true;
                    }
                }
                catch { }
            }
            return false;
        }
    }

    public class PubNodeUpdateStatusCommand : IServiceBoxPubCommand
    {
        public const string pubNodeUpdateStatus = "pub-nodeUpdateStatus";

        private class PubNodeUpdateStatus
        {
            [JsonProperty(PropertyName = pubNodeUpdateStatus, Required = Required.Always)]
            public int[] Status = new int[4];
        }

        public int EpochTimeCmdReceived { get; set; }
        public int DownloadCompleteOffest { get; set; }
        public int InstallationCompleteOffset { get; set; }
        public int BytesWritten { get; set; }

        public bool ParseMessage(IMessage message)
        {
            if (message is DeviceMessage deviceMessage)
            {
                try
                {
                    if (JsonConvert.DeserializeObject(deviceMessage.ToJson(), typeof(PubNodeUpdateStatus)) is PubNodeUpdateStatus packets)
                    {
                        // Json.NET builds a new array from the JSON instead of filling the four
                        // preset slots, so the array length follows the message. [100, 5, 9, 2048]
                        // sets the four properties in order. A two-element array sets the first
                        // two properties, then throws on index 2. The catch turns that into false,
                        // but those two properties stay changed.
                        EpochTimeCmdReceived = packets.Status[0];
                        DownloadCompleteOffest = packets.Status[1];
                        InstallationCompleteOffset = packets.Status[2];
                        BytesWritten = packets.Status[3];
                        return true;
                    }
                }
                catch { }
            }
            return false;
        }
    }
}

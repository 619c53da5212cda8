using Newtonsoft.Json;
using System;
using ZalreLin.Packets;

namespace ServiceBoxLib.Packets.ServiceBoxCommands
{
    public class PubNodeUpdateResultCommand : IServiceBoxPubCommand
    {
        public const string pubNodeUpdateResult = "pub-nodeUpdateResult";

        class PubNodeUpdateResult
        {
            [JsonProperty(PropertyName = pubNodeUpdateResult, Required = Required.Always)]
            public int ResultCode { get; set; }
        }

        public int ResultCode { get; set; }

        public bool ParseMessage(IMessage message)
        {
            DeviceMessage dm = message as DeviceMessage;
            if (dm != null)
            {
                // Convert the message back to a JSON object and try to parse it
                try
                {
                    // Deserialize directly into PubNodeUpdateResult; a message without
                    // the result property throws and is not treated as a match.
                    var x = JsonConvert.DeserializeObject<PubNodeUpdateResult>(dm.ToJson());

                    if (x != null)
                    {
                        ResultCode = x.ResultCode;
                        return true;
                    }
                }
                catch
                {

                }

            }
            return false;
        }

    }
}

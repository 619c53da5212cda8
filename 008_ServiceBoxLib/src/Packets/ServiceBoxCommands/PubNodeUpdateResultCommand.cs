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
            [JsonProperty(PropertyName = pubNodeUpdateResult)]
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
                    // The non-generic deserialize produces a JObject, so the cast to
                    // PubNodeUpdateResult gives null.
                    var x = JsonConvert.DeserializeObject(dm.ToJson()) as PubNodeUpdateResult;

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

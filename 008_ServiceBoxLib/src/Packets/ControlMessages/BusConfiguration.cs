/*
 * Holds bus settings serialized to JSON as protocol, nodeId and enableKeepAlive, both when sent in
 * set-configureBus and when read back from pub-configureBus.
 */
using Newtonsoft.Json;
using ServiceBoxLib.Packets.ServiceBoxCommands;

namespace ServiceBoxLib.Packets.ControlMessages
{
    public class BusConfiguration
    {
        [JsonProperty(PropertyName = "protocol")]
        public int Protocol { get; set; }

        [JsonProperty(PropertyName = "nodeId")]
        public int NodeId { get; set; }

        [JsonProperty(PropertyName = "enableKeepAlive")]
        public int EnableKeepAlive { get; set; }
    }

    
}

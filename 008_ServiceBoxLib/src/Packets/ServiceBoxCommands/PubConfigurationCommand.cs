using Newtonsoft.Json;
using ServiceBoxLib.Packets.ControlMessages;
using System;
using uPLibrary.Networking.M2Mqtt.Messages;
using ZalreLin.Packets;

namespace ServiceBoxLib.Packets.ServiceBoxCommands
{
    interface IServiceBoxPubCommand
    {
        /// <summary>
        /// Parses the message and reuturns a boolean status for success
        /// </summary>
        /// <param name="message">Device messages containing JSON</param>
        /// <returns>True/False, true is message was in the correct format</returns>
        bool ParseMessage(IMessage message);
    }

    /// <summary>
    /// Reads the bus configuration JSON that the service box publishes under "pub-configureBus".
    /// </summary>
    class PubConfigurationCommand : IServiceBoxPubCommand
    {
        public const string pubConfigureBus = "pub-configureBus";
        

        class PubBusConfiguration
        {
            [JsonProperty(PropertyName = pubConfigureBus, Required = Required.Always)]
            public BusConfiguration BusConfiguration = new BusConfiguration();
        }

        PubBusConfiguration pubBusConfig;

        public BusConfiguration BusConfig { get; set; }

        public bool ParseMessage(IMessage message)
        {
            DeviceMessage dm = message as DeviceMessage;
            if (dm != null)
            {
                // Convert the message back to a JSON object and try to parse it
                try
                {
                    // Deserialize into PubBusConfiguration so the bus configuration is read from the message.
                    pubBusConfig = JsonConvert.DeserializeObject<PubBusConfiguration>(dm.ToJson());

                    if (pubBusConfig != null)
                    {
                        BusConfig = pubBusConfig.BusConfiguration;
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

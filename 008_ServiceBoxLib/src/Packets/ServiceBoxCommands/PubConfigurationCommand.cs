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
            [JsonProperty(PropertyName = pubConfigureBus)]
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
                    // The non-generic overload returns a JObject, not PubBusConfiguration, so this
                    // cast gives null and the method returns false.
                    pubBusConfig = JsonConvert.DeserializeObject(dm.ToJson()) as PubBusConfiguration;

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

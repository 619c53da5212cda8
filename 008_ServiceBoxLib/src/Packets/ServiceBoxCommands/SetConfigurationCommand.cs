/*
 * Builds a set-configureBus request from two bytes, protocol then node ID, and publishes it as
 * ASCII JSON on the wifi control topic. The same BusConfiguration shape arrives in
 * pub-configureBus messages, which ServiceBox parses to update its node ID.
 */
using Newtonsoft.Json;
using System;
using ServiceBoxLib.Packets.ControlMessages;
using uPLibrary.Networking.M2Mqtt.Messages;
using System.Text;

namespace ServiceBoxLib.Packets.ServiceBoxCommands
{
    public class SetConfigurationCommand : IServiceBoxCommand
    {
        public const byte CMD_SET_CONFIGURATION = 0x50;
        public const byte KeepAliveTrue = 1;
        public const string setConfigureBus = "set-configureBus";

        class SetBusConfiguration
        {
            [JsonProperty(PropertyName = setConfigureBus)]
            public BusConfiguration BusConfiguration;
        }

        SetBusConfiguration busConfiguration;

        public byte ID
        {
            get { return SetConfigurationCommand.CMD_SET_CONFIGURATION; }
        }

        public bool ParseArray(byte[] data)
        {
            if(data.Length > 1)
            {
                busConfiguration = new SetBusConfiguration();
                // Keep-alive is always set to 1, whatever the input; for data {1, 7} the published
                // body is {"set-configureBus":{"protocol":1,"nodeId":7,"enableKeepAlive":1}}.
                busConfiguration.BusConfiguration = new BusConfiguration() { Protocol = Convert.ToInt32(data[0]), NodeId = Convert.ToInt32(data[1]), EnableKeepAlive = Convert.ToInt32(KeepAliveTrue) };
                return true;
            }
            return false;
        }

        /// <summary>
        /// Call this after ParseArray. The topic comes from UpdateTopic, which inserts /in after
        /// the model number when the device version compares above 2.0.3.
        /// </summary>
        public MqttMsgPublish ToMQTT(ConnectedDeviceInfo deviceInfo)
        {
            return new MqttMsgPublish()
            {
                Topic = ServiceBoxConstants.UpdateTopic(deviceInfo, ServiceBoxConstants.WifiCtrlMessageTopic),
                Message = Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(busConfiguration))
            };            
        }
    }
}

/*
 * Turns a baud-rate index into JSON for the wifi control topic: ParseArray maps the index through
 * the SPEED enum to a number, and ToMQTT serializes that number as ASCII JSON under
 * set-configureBaud.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace ServiceBoxLib.Packets.ServiceBoxCommands
{
    public class SetBaudRateCommand : IServiceBoxCommand
    {
        public const byte CMD_SET_BAUD = 0x07;
        public const string setConfigureBaud = "set-configureBaud";

        class BaudConfiguration
        {
            [JsonProperty(PropertyName = setConfigureBaud)]
            public int SetBaudConfiguration = 0;
        }

        BaudConfiguration baudConfiguration;

        public byte ID
        {
            get { return SetBaudRateCommand.CMD_SET_BAUD; }
        }

        public bool ParseArray(byte[] data)
        {
            if(data.Length > 1)
            {
                // Only data[1] is read, as the SPEED index; for example 3 names B9600, the leading
                // B is removed, 9600 is stored, and the body becomes {"set-configureBaud":9600}.
                string baudString = Enum.GetName(typeof(ServiceBoxConstants.SPEED), data[1]);
                baudString = baudString.Remove(0, 1);
                baudConfiguration = new BaudConfiguration();
                baudConfiguration.SetBaudConfiguration = Convert.ToInt32(baudString);
                return true;
            }
            return false;
        }

        /// <summary>
        /// ParseArray must run first, so that baudConfiguration holds the rate to serialize.
        /// </summary>
        public MqttMsgPublish ToMQTT(ConnectedDeviceInfo deviceInfo)
        {
            return new MqttMsgPublish()
            {
                Topic = ServiceBoxConstants.UpdateTopic(deviceInfo, ServiceBoxConstants.WifiCtrlMessageTopic),
                Message = Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(baudConfiguration))
            };            
        }
    }
}

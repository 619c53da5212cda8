using uPLibrary.Networking.M2Mqtt.Messages;

namespace ServiceBoxLib.Packets
{
    /// <summary>
    /// Implementations are looked up by ID in ServiceBox, so each ID must be unique across the
    /// registered commands.
    /// </summary>
    interface IServiceBoxCommand
    {
        byte ID { get; }

        /// <summary>
        /// ParseArray, reads the incoming byte array, if it is the correct format for this command, the objects fields are populated for this command
        /// </summary>
        /// <param name="data">byte array of command data</param>
        /// <returns>True if the byte array is this command</returns>
        bool ParseArray(byte[] data);

        /// <summary>
        /// Returns the MQTT representation of this command
        /// </summary>
        /// <returns>MQTT topic </returns>
        MqttMsgPublish ToMQTT(ConnectedDeviceInfo deviceInfo);
    }
}

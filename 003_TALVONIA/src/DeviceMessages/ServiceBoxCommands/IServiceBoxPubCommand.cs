using System.Xml.Serialization;
using TALVONIA.IAP.IAPResultData;
using Newtonsoft.Json;
using ZalreLin.Packets;
using ProgramAgentLib;
using TALVONIA.DeviceMessages;

namespace TALVONIA.DeviceMessages.ServiceBoxCommands
{
    /// <summary>
    /// Interface which defines the ParseMessage method of the ServiceBoxCommand.
    /// </summary>
    interface IServiceBoxPubCommand
    {
        /// <summary>
        /// Returns whether the message was parsed into this command.
        /// </summary>
        bool ParseMessage(IMessage message);        
    }
}

using Newtonsoft.Json;
using System;
using ZalreLin.Packets;

namespace ServiceBoxLib.Packets.ServiceBoxCommands
{
    public class PubNodeUpdateStatusCommand : IServiceBoxPubCommand
    {
        public const string pubNodeUpdateStatus = "pub-nodeUpdateStatus";
        
        class PubNodeUpdateStatus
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
            DeviceMessage dm = message as DeviceMessage;
            if (dm != null)
            {
                // Convert the message back to a JSON object and try to parse it
                try
                {
                    // The typed deserialize fills the status entries; a typed result with fewer
                    // than four entries would throw and be swallowed as
                    // false.
                    var x = JsonConvert.DeserializeObject<PubNodeUpdateStatus>(dm.ToJson());
                    
                    if(x != null)
                    {
                        EpochTimeCmdReceived = x.Status[0];
                        DownloadCompleteOffest = x.Status[1];
                        InstallationCompleteOffset = x.Status[2];
                        BytesWritten = x.Status[3];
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

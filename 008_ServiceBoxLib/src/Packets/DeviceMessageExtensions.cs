using ZalreLin.Packets;
using System.Text;

namespace ServiceBoxLib.Packets
{
    public static class DeviceMessageExtensions
    {
        /// <summary>
        /// Returns the data in javasciprt object notation
        /// </summary>
        /// <param name="dm">Device message to convert</param>
        /// <returns>JSON</returns>
        public static string ToJson(this DeviceMessage dm)
        {
            // The raw data is returned as UTF-8 text, with no check that it is valid JSON.
            return Encoding.UTF8.GetString(dm.Data);
        }

      
    }
}

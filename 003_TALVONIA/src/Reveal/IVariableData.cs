/*
 * Contract for one variable parsed from a single RevealPacket, tagged with its VariableDataType
 * and an Offset.
 */
using ZalreLin.Packets;
using TALVONIA.OpcodesResultData;

namespace TALVONIA.Reveal
{
    public interface IVariableData
    {
        RequestDataResult RequestResult { get; set; }
        string MessageId { get; set; }

        bool ParseData(RevealPacket incomingData);
        VariableDataTypes VariableDataType { get; set; }
        int Offset { get; set; }
    }
}

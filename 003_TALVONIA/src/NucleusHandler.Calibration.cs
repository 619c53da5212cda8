/*
 * Copies calibration data on a node. It reads a memory-mapped variable as an array and, when that
 * read is READY, writes its bytes as the calibration with the given id.
 */
using TALVONIA.NKMParser;
using TALVONIA.OpcodesResultData;
using TALVONIA.Reveal;
using System;
using System.Threading.Tasks;

namespace TALVONIA
{
    public partial class NucleusHandler
    {
        public async Task<RevealAck> GetAndSetCalibrationData(byte target, byte calibrationId, byte memoryMappedVariableId, int timeout = 2000)
        {
            IRevealData result = new RevealAck
            {
                MessageId = "ACK"
            };
            var calibrationData = await RequestSpecificVariable(target, memoryMappedVariableId, VariableDataTypes.Array, 0, true, timeout);
            if (calibrationData.RequestResult == RequestDataResult.READY)
            {
                if ((await SetCalibrationData(target, calibrationId, calibrationData.Bytes, timeout, true)).RequestResult != RequestDataResult.READY)
                {
                    // If the write is not READY, the ack is returned before RequestResult is
                    // assigned, so it keeps RevealAck's default. On success it takes the read's
                    // READY.
                    return result as RevealAck;
                }
            }
            result.RequestResult = calibrationData.RequestResult;
            return result as RevealAck;
        }
    }
}

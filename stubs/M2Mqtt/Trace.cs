// Stand-in for M2Mqtt (not served): its static trace switch and listener.
using System;

namespace uPLibrary.Networking.M2Mqtt.Utility
{
    [Flags]
    public enum TraceLevel
    {
        Error = 0x01,
        Warning = 0x02,
        Information = 0x04,
        Verbose = 0x0F,
        Frame = 0x10,
        Queuing = 0x20
    }

    public delegate void WriteTrace(string format, params object[] data);

    public static class Trace
    {
        public static TraceLevel TraceLevel;
        public static WriteTrace TraceListener;

        internal static void WriteLine(TraceLevel level, string format, params object[] data)
        {
            if ((TraceLevel & level) != 0)
            {
                TraceListener?.Invoke(format, data);
            }
        }
    }
}

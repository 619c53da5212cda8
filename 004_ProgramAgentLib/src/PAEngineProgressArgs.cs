/*
 * Holds two plain data classes: a progress report with completion, status text, elapsed time and
 * engine state, and a serial-link configuration whose fields start with default values.
 */
using DatasetReadWrite;
using Microsoft.Win32;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ZalreLin.Common;

namespace ProgramAgentLib
{
    public class PAEngineProgressArgs
    {
        /// <summary>
        /// Copies each argument into its property; the setters are internal, so code outside this
        /// assembly can only read a report.
        /// </summary>
        public PAEngineProgressArgs(int completion, string status, long ellapsedTime, PAEngine.PA_STATE_TYPE state)
        {
            Completion = completion;
            Status = status;
            EllapsedTime = ellapsedTime;
            State = state;
        }
        public int Completion { get; internal set; }
        public string Status { get; internal set; }
        public long EllapsedTime { get; internal set; }
        public PAEngine.PA_STATE_TYPE State { get; internal set; }
    }

    public class SystemConfig
    {
        public SystemConfig()
        {
        }
        public string cpu = "";
        /// <summary>
        /// Numeric settings such as speed, node address and packet size are stored as strings, so
        /// readers must parse them.
        /// </summary>
        public string port = "COM1";
        public string speed = "115200";
        public string protocol = "";
        public bool filter_message = false;
        public string node_type = "";
        public string address = "";
        public string polling_list = "";
        public bool full_duplex = true;
        public string node_address = "5";
        public string packet_size = "18";
        public string write_delay = "5";
        public string destination_node = "1";
    }
}

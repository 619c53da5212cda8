using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ServiceBoxLib.Packets
{
    /// <summary>
    /// Extended UDP message provides and internal IDevice message that contains source and timestamp data
    /// </summary>
    public class ExtendedUdpMessage
    {
        /// <summary>
        /// Internal byte[] to store the packet array
        /// </summary>
        private byte[] _data;

        /// <summary>
        /// The source
        /// </summary>
        private IPAddress _source;

        /// <summary>
        /// The destination
        /// </summary>
        private IPAddress _destination;

        /// <summary>
        ///The tiemstamp
        /// </summary>
        private DateTime _timeStamp;


        /// <summary>
        /// Returns the data associated with the UDP packet
        /// </summary>
        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// convenice member to convert the data array into a string representation. Associated with extension of this class
        /// </summary>
        public string DataAsString
        {
            get
            {
                // A null array reads as null, and bytes above 0x7F decode as '?' in ASCII.
                return (_data == null) ? null : Encoding.ASCII.GetString(_data);
            }
            set
            {
                // Setting null throws, because GetBytes does not accept a null string.
                _data = Encoding.ASCII.GetBytes(value);
            }
        }

        /// <summary>
        /// The source IPAddress of the message
        /// </summary>
        public IPAddress Source
        {
            get { return _source; }
            set { _source = value; }
        }

        /// <summary>
        /// The destination of the IPAddress of the message
        /// </summary>
        public IPAddress Destination
        {
            get { return _destination; }
            set { _destination = value; }
        }

        /// <summary>
        /// The internal timestamp storage object
        /// </summary>
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }

        /// <summary>
        /// Blank constructor
        /// </summary>
        public ExtendedUdpMessage()
        {
        }
    }
}

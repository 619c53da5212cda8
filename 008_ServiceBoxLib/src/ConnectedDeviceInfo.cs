/*
 * Holds what is known about one networked device (address, port, MAC, model, serial, firmware
 * version, SAID and extensions) and raises PropertyChanged on each change so bound views stay
 * current. Values arrive from two paths: ParseUDPMessage reads a comma-separated discovery reply,
 * and ParseMqttTopicMessage reads either a '/'-separated topic or a JSON payload. The SAID branch
 * of the MQTT path depends on VersionNumber, so its result changes with whether a version has
 * already been set. VersionCompareTo compares dotted numeric versions component by component.
 */
using System;
using System.ComponentModel;

namespace ServiceBoxLib
{
    public class ConnectedDeviceInfo : INotifyPropertyChanged
    {
        private int _port;
        /// <summary>
        /// The default "ServiceBox" stays until a MODEL_INFO topic supplies a non-empty first
        /// segment.
        /// </summary>
        private string _modelNumber = "ServiceBox";
        private string _ipAddress;
        private string _macAddress;
        private string _serialNumber;
        private string _versionNumber;
        private string _extensions;
        /// <summary>
        /// The default "SAID" stays until a SAID topic or an ID_DATA payload carrying a uid
        /// replaces it.
        /// </summary>
        private string _said = "SAID";
        public int Port
        {
            get
            {
                return _port;
            }

            set
            {
                _port = value;
                OnPropertyChanged("Port");
                // IPAddressAndPort has no field of its own and is computed from Port and
                // IPAddress, so a change to either must notify it too.
                OnPropertyChanged("IPAddressAndPort");
            }
        }

        public string IPAddress
        {
            get
            {
                return _ipAddress;
            }

            set
            {
                _ipAddress = value;
                OnPropertyChanged("IPAddress");
                OnPropertyChanged("IPAddressAndPort");
            }
        }
        public string IPAddressAndPort
        {
            get
            {
                return $"{IPAddress}:{Port}";
            }
        }
        public string MacAddress
        {
            get
            {
                return _macAddress;
            }
            set
            {
                _macAddress = value;
                OnPropertyChanged("MacAddress");
            }
        }
        public string ModelNumber
        {
            get
            {
                return _modelNumber;
            }
            set
            {
                _modelNumber = value;
                OnPropertyChanged("ModelNumber");
            }
        }
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }
        public string VersionNumber
        {
            get
            {
                return _versionNumber;
            }
            set
            {
                _versionNumber = value;
                OnPropertyChanged("VersionNumber");
            }
        }

        /// <summary>
        /// return -1 if object.VersionNumber is older than version
        /// return 1 if object.VersionNumber is newer than version
        /// return 0 if object.VersionNumber is same as version
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public int VersionCompareTo(string version)
        {
            // A missing version counts as newer than any version, so the SAID branch of
            // ParseMqttTopicMessage takes the newer topic layout.
            if(string.IsNullOrEmpty(VersionNumber))
            {
                return 1;
            }
            string[] verml = VersionNumber.Split('.');
            string[] verlhs = version.Split('.');
            // Only the leading components both strings share are compared, so "2.0" against
            // "2.0.3" returns 0.
            var len = verml.Length < verlhs.Length ? verml.Length : verlhs.Length;
            for (var i = 0; i < len; i++)
            {
                // Components are compared as integers, so "2.10" is newer than "2.9". Comparing
                // "2.1" with "2.0.3" finds 2 equal to 2, then 1 greater than 0, and returns a
                // positive value. A non-numeric component makes int.Parse throw FormatException.
                int ret = int.Parse(verml[i]).CompareTo(int.Parse(verlhs[i]));
                if (ret != 0) return ret;

            }
            return 0;
        }

        public string Extensions
        {
            get
            {
                return _extensions;
            }
            set
            {
                _extensions = value;
                OnPropertyChanged("Extensions");
            }
        }
        public string Said
        {
            get
            {
                return _said;
            }
            set
            {
                _said = value;
                OnPropertyChanged("Said");
            }
        }
        /// <summary>
        /// Returns true once fields have been updated. DIRECTION, and ID_DATA without a mac, fall
        /// through to false. Any exception, such as an out-of-range segment index or malformed
        /// JSON, is swallowed and also yields false.
        /// </summary>
        public bool ParseMqttTopicMessage(string message, JsonMessageType messageType)
        {
            try
            {
                string[] topicparts = message.Split('/');
                switch (messageType)
                {
                    case JsonMessageType.MODEL_INFO:
                        {
                            if (!string.IsNullOrEmpty(topicparts[0]))
                            {
                                ModelNumber = topicparts[0];
                            }
                            return true;
                        }
                    case JsonMessageType.SAID:
                        {
                            
                            // The segment that holds the SAID depends on firmware. A version newer
                            // than 2.0.3, or no version at all, takes the third segment: topic
                            // "a/b/c" gives Said "c". Older versions take the second segment, "b".
                            if (VersionCompareTo("2.0.3") > 0)
                            {
                                Said = topicparts[2];
                            }
                            else
                            {
                                Said = topicparts[1];
                            }
                            return true;
                        }
                    case JsonMessageType.ID_DATA:
                        {
                            // The whole message is read as a JSON object with the Id keys at the
                            // top level, not wrapped under "d". The fields are applied only when
                            // mac is present, and Said keeps its previous value when uid is
                            // absent.
                            Id id = Newtonsoft.Json.JsonConvert.DeserializeObject<Id>(message);
                            if (id?.Mac != null)
                            {
                                this.VersionNumber = id.WifiVersion;
                                this.MacAddress = id.Mac;
                                this.SerialNumber = id.Serial;
                                this.Said = id.Said ?? this.Said;
                                return true;
                            }

                            break;
                        }
                }
            }
            catch { }

            return false;
        }
        /// <summary>
        /// IPAddress is assigned before the payload is checked, so it stays set even when the
        /// method returns false.
        /// </summary>
        public bool ParseUDPMessage(string ipaddress, string message)
        {
            IPAddress = ipaddress;
            string[] parts = message.Split(',');
            for(int i=0; i<parts.Length; i++)
            {
                // Keeps the text after the first '='; a part with no '=' stays whole, because
                // IndexOf returns -1. For example, "mac=AABBCCDDEEFF,ver=2.0.4" becomes
                // "AABBCCDDEEFF" and "2.0.4".
                parts[i] = parts[i].Substring(parts[i].IndexOf('=')+1);
            }
            // Accepts six hex pairs separated by colons, by hyphens, or by nothing.
            System.Text.RegularExpressions.Regex regex1 = new System.Text.RegularExpressions.Regex("^(?:[0-9a-fA-F]{2}:){5}[0-9a-fA-F]{2}|(?:[0-9a-fA-F]{2}-){5}[0-9a-fA-F]{2}|(?:[0-9a-fA-F]{2}){5}[0-9a-fA-F]{2}$");
            if (regex1.IsMatch(parts[0]))
            {
                MacAddress = parts[0];
                // The first field must be the MAC and the second is taken as the firmware version.
                VersionNumber = parts[1];
                return true;
            }
            return false;
        }
        /// <summary>
        /// Chooses which branch of ParseMqttTopicMessage interprets the message.
        /// </summary>
        public enum JsonMessageType
        {
            MODEL_INFO,
            DIRECTION,
            SAID,
            ID_DATA,
        }
        /// <summary>
        /// The JSON shape that nests the Id object under the key "d".
        /// </summary>
        public class IdData
        {
            [Newtonsoft.Json.JsonProperty(PropertyName = "d")]
            public Id Id { get; set; }
        }
        /// <summary>
        /// Maps the JSON identity keys to properties, with "uid" stored as Said and "wifi_version"
        /// used as the firmware version.
        /// </summary>
        public class Id
        {
            [Newtonsoft.Json.JsonProperty(PropertyName = "mac")]
            public string Mac { get; set; }
            [Newtonsoft.Json.JsonProperty(PropertyName = "model")]
            public string Model { get; set; }
            [Newtonsoft.Json.JsonProperty(PropertyName = "serial")]
            public string Serial { get; set; }
            [Newtonsoft.Json.JsonProperty(PropertyName = "cc_uri")]
            public string CcUri { get; set; }
            [Newtonsoft.Json.JsonProperty(PropertyName = "uid")]
            public string Said { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "wifi_version")]
            public string WifiVersion { get; set; }
            [Newtonsoft.Json.JsonProperty(PropertyName = "wifi_partnumber")]
            public string WifiPartNumber { get; set; }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Skips raising the event when nothing has subscribed.
            if (this.PropertyChanged != null)

                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

// Stand-in for the Wi-Fi service module and the appliance behind it (a device, see ApplianceEmulator).
// Until it is connected it announces itself by UDP to 127.0.0.1:5550 ("mac=..,version=..") and tries the
// app's MQTT broker on 127.0.0.1:1883; once connected it publishes its ID ({mac, serial, uid, wifi_version})
// and takes, as the service box of its SAID:
//   ServiceBox/in/<SAID>/wpMsg/sendSWM/fmt/binary   bus messages [target, SAP, payload...] for the appliance,
//       whose answers go to ServiceBox/out/<SAID>/wpMsg/pubSWM/fmt/binary as [source, destination, SAP, payload...]
//   ServiceBox/in/<SAID>/wpMsg/wifiCtrl/fmt/json    JSON commands, answered on ServiceBox/out/<SAID>/wpMsg/wifiCtrl/fmt/json:
//       set-low-power, set-configureBus             kept, and published back as pub-low-power, pub-configureBus
//       set-nodeUpdate {node-info, crc32, url}      fetches the .bin, checks its CRC-32 and installs it on the node
//                                                   ("node,start address,erase type,payload size"): pub-nodeUpdateStatus
//                                                   [received, download offset, installation offset, bytes written]
//                                                   once fetched, after each payload written and once installed, a
//                                                   second apart, then pub-nodeUpdateResult (0, or 4 not fetched,
//                                                   5 CRC, 10 node)
//       get-nodeUpdateStatus                        the last update's status and result
//       set-wifiUpdate {crc32, url}                 fetches its own firmware, checks its CRC-32 and runs the version
//                                                   written in it (x.y.z): its ID is published with that version
// Files are fetched from this machine only. Arguments: [firmware version, default 2.0.4].
using System;
using System.Buffers;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using ZalreLin.Packets;

namespace ServiceModule
{
    public sealed class WifiServiceModule : IDisposable
    {
        public const string Mac = "02:00:7F:00:00:01";
        public const string Said = "SM7F000001";
        const string Serial = "SM0000000001";
        const string BusTopic = "/wpMsg/sendSWM/fmt/binary";
        const string ControlTopic = "/wpMsg/wifiCtrl/fmt/json";

        private readonly LoopbackDevice bus = new LoopbackDevice();
        private readonly IMqttClient mqtt = new MqttClientFactory().CreateMqttClient();
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly HttpClient http = new HttpClient();
        private int lowPower = 1;
        private string busConfiguration = "{}";
        private int[] updateStatus;
        private int? updateResult;

        private ApplianceEmulator Appliance { get; }
        public string Version { get; private set; }
        public TextWriter Log { get; set; }

        /// <summary>
        /// The module with its appliance as they left the factory: a setting file and a firmware
        /// that name themselves, and two stored faults.
        /// </summary>
        public WifiServiceModule(string version)
        {
            Version = version;
            Appliance = new ApplianceEmulator(bus);
            ApplianceEmulator.Write(Appliance.Flash, Appliance.SettingFileAddress, new byte[] { 0, 1, 0, 11 }.Concat(Encoding.ASCII.GetBytes("DW_ACU_SF SF-0000   ")));
            Appliance.Install(0x10000, Encoding.ASCII.GetBytes("DW_ACU_APPFW-0000   "));
            Appliance.FaultCodes.Add(new byte[] { 0, 0x21, 0x03, 0x10 });
            Appliance.FaultCodes.Add(new byte[] { 1, 0x05, 0x01, 0x00 });
            mqtt.ApplicationMessageReceivedAsync += e =>
            {
                byte[] message = e.ApplicationMessage.Payload.ToArray();
                if (e.ApplicationMessage.Topic.EndsWith(BusTopic) && message.Length >= 2)
                {
                    Log?.WriteLine("bus -> " + BitConverter.ToString(message));
                    bus.SendMessage(message[0], message[1], message.Skip(2).ToArray());
                }
                else if (e.ApplicationMessage.Topic.EndsWith(ControlTopic))
                {
                    Task.Run(() => Command(Encoding.UTF8.GetString(message).TrimEnd('\0')));
                }
                return Task.CompletedTask;
            };
            Task.Run(Run);
            Task.Run(Forward);
        }

        public static void Main(string[] args)
        {
            using (var module = new WifiServiceModule(args.Length > 0 ? args[0] : "2.0.4") { Log = Console.Out })
            {
                Console.WriteLine("Service module " + Mac + " (SAID " + Said + ", firmware " + module.Version + ") until Enter or the end of input.");
                Console.ReadLine();
            }
        }

        public void Dispose()
        {
            stop.Cancel();
            mqtt.Dispose();
        }

        /// <summary>
        /// Announces the module and tries the broker, once a second while it is not connected.
        /// </summary>
        private async Task Run()
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                while (!stop.IsCancellationRequested)
                {
                    if (!mqtt.IsConnected)
                    {
                        byte[] hello = Encoding.ASCII.GetBytes("mac=" + Mac + ",version=" + Version);
                        try
                        {
                            udp.Send(hello, hello.Length, new IPEndPoint(IPAddress.Loopback, 5550));
                            await mqtt.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", 1883).WithClientId(Said).Build(), stop.Token);
                            await mqtt.SubscribeAsync("ServiceBox/in/" + Said + BusTopic);
                            await mqtt.SubscribeAsync("ServiceBox/in/" + Said + ControlTopic);
                            Log?.WriteLine("connected to the broker");
                            await PublishId();
                        }
                        catch (Exception) when (!stop.IsCancellationRequested)
                        {
                        }
                    }
                    await Task.Delay(1000, stop.Token).ContinueWith(_ => { });
                }
            }
        }

        /// <summary>
        /// Publishes what the appliance sends on the bus.
        /// </summary>
        private async Task Forward()
        {
            while (!stop.IsCancellationRequested)
            {
                var packet = (SimplePeltarenPacket)bus.GetMessage(stop.Token);
                Log?.WriteLine("bus <- " + BitConverter.ToString(packet.ToArray()));
                await Publish("/wpMsg/pubSWM/fmt/binary", packet.ToArray());
            }
        }

        private async Task Publish(string topic, byte[] message)
        {
            if (mqtt.IsConnected)
            {
                await mqtt.PublishAsync(new MqttApplicationMessageBuilder().WithTopic("ServiceBox/out/" + Said + topic).WithPayload(message).Build());
            }
        }

        private Task Answer(string json)
        {
            Log?.WriteLine("<- " + json);
            return Publish(ControlTopic, Encoding.UTF8.GetBytes(json));
        }

        private Task PublishId() => Answer("{\"mac\":\"" + Mac + "\",\"serial\":\"" + Serial + "\",\"uid\":\"" + Said + "\",\"wifi_version\":\"" + Version + "\"}");

        private async Task Command(string json)
        {
            Log?.WriteLine("-> " + json);
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    foreach (JsonProperty command in document.RootElement.EnumerateObject())
                    {
                        switch (command.Name)
                        {
                            case "set-low-power":
                                lowPower = command.Value.GetInt32();
                                await Answer("{\"pub-low-power\":" + lowPower + "}");
                                break;
                            case "set-configureBus":
                                busConfiguration = command.Value.GetRawText();
                                await Answer("{\"pub-configureBus\":" + busConfiguration + "}");
                                break;
                            case "set-nodeUpdate":
                                await UpdateNode(command.Value);
                                break;
                            case "get-nodeUpdateStatus":
                                await ReportNodeUpdate();
                                break;
                            case "set-wifiUpdate":
                                await UpdateModule(command.Value);
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log?.WriteLine("   " + e.Message);
            }
        }

        private async Task UpdateNode(JsonElement update)
        {
            string[] nodeInfo = update.GetProperty("node-info").GetString().Split(',');
            DateTime received = DateTime.UtcNow;
            updateStatus = new[] { (int)new DateTimeOffset(received).ToUnixTimeSeconds(), 0, 0, 0 };
            byte[] image = await Fetch(update.GetProperty("url").GetString());
            updateStatus[1] = (int)(DateTime.UtcNow - received).TotalSeconds;
            if (byte.Parse(nodeInfo[0]) != ApplianceEmulator.Node)
            {
                updateResult = 10;
            }
            else if (image == null)
            {
                updateResult = 4;
            }
            else if (Crc32.HashToUInt32(image) != Convert.ToUInt32(update.GetProperty("crc32").GetString(), 16))
            {
                updateResult = 5;
            }
            else
            {
                await PublishNodeUpdateStatus();
                // The node is written a payload at a time; the bytes written so far are published after each.
                while (updateStatus[3] < image.Length)
                {
                    updateStatus[3] = Math.Min(updateStatus[3] + int.Parse(nodeInfo[3]), image.Length);
                    Appliance.Install(Convert.ToUInt32(nodeInfo[1], 16), image.Take(updateStatus[3]).ToArray());
                    await PublishNodeUpdateStatus();
                }
                updateStatus[2] = (int)(DateTime.UtcNow - received).TotalSeconds;
                updateResult = 0;
            }
            await ReportNodeUpdate();
        }

        private async Task ReportNodeUpdate()
        {
            if (updateStatus != null)
            {
                await PublishNodeUpdateStatus();
                await Answer("{\"pub-nodeUpdateResult\":" + updateResult + "}");
            }
        }

        /// <summary>
        /// Publishes the update's status, then lets a second pass before the next message: the app
        /// waits for one status at a time.
        /// </summary>
        private async Task PublishNodeUpdateStatus()
        {
            await Answer("{\"pub-nodeUpdateStatus\":[" + string.Join(",", updateStatus) + "]}");
            await Task.Delay(1000);
        }

        private async Task UpdateModule(JsonElement update)
        {
            byte[] image = await Fetch(update.GetProperty("url").GetString());
            Match version = Regex.Match(image == null ? "" : Encoding.ASCII.GetString(image), @"\d+\.\d+\.\d+");
            if (image != null && version.Success && Crc32.HashToUInt32(image) == Convert.ToUInt32(update.GetProperty("crc32").GetString(), 16))
            {
                Version = version.Value;
                await PublishId();
            }
            else
            {
                Log?.WriteLine("   firmware refused, still " + Version);
            }
        }

        private async Task<byte[]> Fetch(string url)
        {
            try
            {
                var uri = new Uri(url);
                if (!IPAddress.TryParse(uri.Host, out IPAddress host) || !IPAddress.IsLoopback(host))
                {
                    throw new InvalidOperationException(url + " is not on this machine");
                }
                return await http.GetByteArrayAsync(uri);
            }
            catch (Exception e)
            {
                Log?.WriteLine("   " + e.Message);
                return null;
            }
        }
    }
}

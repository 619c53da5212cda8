/*
 * Drives ServiceHub's private per-client handler over a real in-process named pipe pair, with the
 * test writing newline-delimited JSON on the client end. ConnectAsync creates a uniquely named
 * server pipe, connects a client to it and starts HandleClientAsync on the server end by
 * reflection. HelloAsync sends one signed Hello and reads one HelloAckMessage line, and Hmac
 * builds the signature from Secret. The hub and manager come from SharedContext and are shared by
 * every test. Each test therefore removes the client id it registered before it ends, so later
 * tests start without that connection.
 */
using System.IO.Pipes;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Service.Sdk.Models.ServiceSystem;
using ServiceApp.Models.ServiceHub;
using ServiceApp.Services;
using TaskStatus = Service.Sdk.Models.ServiceSystem.TaskStatus;

namespace ServiceApp.Tests
{
    /// <summary>
    /// The hub's own accept loop builds a Windows pipe ACL, so here the test hands it a connected
    /// pipe the way the loop does and plays the client on the other end.
    /// </summary>
    public class HubTests
    {
        /// <summary>
        /// Web defaults (camelCase names, case-insensitive property matching) are used for every
        /// message written to and read from the pipe.
        /// </summary>
        private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
        /// <summary>
        /// The shared hub must hold this same secret. The BOOTSTRAP test expects it back in the
        /// ack, and the command test expects it as every request's AuthToken.
        /// </summary>
        private const string Secret = "hub-secret-for-tests-0123456789";

        /// <summary>
        /// The Reader and Writer are never disposed on their own. Disposing the pipe closes the
        /// connection, which is how a test makes an answer get lost.
        /// </summary>
        private sealed class Client : IDisposable
        {
            private readonly NamedPipeClientStream _pipe;
            public StreamReader Reader { get; }
            public StreamWriter Writer { get; }

            public Client(NamedPipeClientStream pipe)
            {
                _pipe = pipe;
                Reader = new StreamReader(pipe);
                // AutoFlush sends each WriteLineAsync at once. Without it a line could stay in the
                // writer's buffer while the test waits for a reply that never comes.
                Writer = new StreamWriter(pipe) { AutoFlush = true };
            }

            public void Dispose() => _pipe.Dispose();
        }

        private static async Task<Client> ConnectAsync(ServiceHub hub)
        {
            // A fresh GUID in the name keeps repeated or concurrent connections from colliding on
            // one pipe name.
            var name = "serviceapp-hub-" + Guid.NewGuid().ToString("N");
            var server = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            var pipe = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
            // Both sides must be awaited together. Awaiting the server's wait alone would never
            // finish, because the client connects only after it.
            await Task.WhenAll(server.WaitForConnectionAsync(), pipe.ConnectAsync());
            // The handler's task is not awaited because it keeps reading until the pipe closes;
            // the server stream now belongs to it and is not disposed here.
            _ = (Task)typeof(ServiceHub).GetMethod("HandleClientAsync", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(hub, [server, CancellationToken.None]);
            return new Client(pipe);
        }

        /// <summary>
        /// The signed text is clientId, nonce and the UTC timestamp in round-trip ("O") format,
        /// joined by '|'. It is keyed with the UTF-8 bytes of Secret, and the hash is returned as
        /// Base64.
        /// </summary>
        private static string Hmac(string clientId, string nonce, DateTimeOffset timestamp)
        {
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Secret));
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes($"{clientId}|{nonce}|{timestamp.UtcDateTime:O}")));
        }

        /// <summary>
        /// The nonce sent is always "n1", so a signature computed over any other nonce does not
        /// match. Exactly one reply line is read.
        /// </summary>
        private static async Task<HelloAckMessage> HelloAsync(Client client, string clientId, DateTimeOffset timestamp, string hmac)
        {
            await client.Writer.WriteLineAsync(JsonSerializer.Serialize(new HelloMessage
            {
                Type = "Hello", ClientId = clientId, TimestampUtc = timestamp, Nonce = "n1", Hmac = hmac
            }, Json));
            return JsonSerializer.Deserialize<HelloAckMessage>(await client.Reader.ReadLineAsync(), Json);
        }

        /// <summary>
        /// Each row gives the client id, the timestamp's offset in minutes, whether the HMAC covers
        /// the nonce actually sent, and the exact Message expected. Only "OK" counts as accepted.
        /// For the -3 row to pass, the hub's allowed age must be under three minutes.
        /// </summary>
        public static TheoryData<string, int, bool, string> Hellos => new()
        {
            { "UTILITY", 0, true, "OK" },
            { "UNKNOWN", 0, true, "Неизвестный ClientId." },
            { "UTILITY", -3, true, "Устаревшее Hello-сообщение." },
            { "UTILITY", 0, false, "Неверная подпись HMAC." },
        };

        [Theory]
        [MemberData(nameof(Hellos))]
        public async Task HelloIsAcceptedOnlyFromAnAllowedIdWithAFreshTimestampAndTheSecretsHmac(
            string clientId, int minutesOff, bool rightSecret, string answer)
        {
            using var client = await ConnectAsync(SharedContext.Hub);
            var timestamp = DateTimeOffset.UtcNow.AddMinutes(minutesOff);
            // The wrong-signature case keeps the right key but signs "n2", while "n1" is sent.
            var hmac = rightSecret ? Hmac(clientId, "n1", timestamp) : Hmac(clientId, "n2", timestamp);

            var ack = await HelloAsync(client, clientId, timestamp, hmac);

            Assert.Equal(answer, ack.Message);
            Assert.Equal(answer == "OK", ack.Accepted);
            // Only an accepted Hello leaves the client id registered with the hub.
            Assert.Equal(answer == "OK", await SharedContext.Hub.IsClientConnectedAsync(clientId, 200));
            SharedContext.Hub.RemoveConnection(clientId);
        }

        [Fact]
        public async Task ControllerWithoutHmacGetsTheSecretOnly()
        {
            using var client = await ConnectAsync(SharedContext.Hub);

            // A controller Hello with an empty HMAC is the bootstrap case.
            var ack = await HelloAsync(client, ServiceHub._serviceClientId, DateTimeOffset.UtcNow, string.Empty);

            Assert.True(ack.Accepted);
            Assert.Equal("BOOTSTRAP", ack.Message);
            Assert.Equal(Secret, ack.SharedSecret);
            // The bootstrap hands out the secret but does not register the controller as
            // connected.
            Assert.False(await SharedContext.Hub.IsClientConnectedAsync(ServiceHub._serviceClientId, 200));
        }

        /// <summary>
        /// The controller service on the other end: the command is queued, polled until done and
        /// acknowledged, each request signed with the hub's secret.
        /// </summary>
        [Fact]
        public async Task CommandRunsThroughTheConnectedControllerAndIsAcknowledged()
        {
            using var controller = await ConnectAsync(SharedContext.Hub);
            var now = DateTimeOffset.UtcNow;
            // The signed Hello registers the controller, so the manager can reach it.
            Assert.True((await HelloAsync(controller, ServiceHub._serviceClientId, now, Hmac(ServiceHub._serviceClientId, "n1", now))).Accepted);
            var requests = new List<ServiceRequest>();
            // This loop plays the controller for four requests. It answers them in turn with
            // Pending, Running, Succeeded and Delivered, all for operation "op-1".
            var controllerLoop = Task.Run(async () =>
            {
                foreach (var status in new[] { TaskStatus.Pending, TaskStatus.Running, TaskStatus.Succeeded, TaskStatus.Delivered })
                {
                    // The list is filled only by this loop and read only after the loop has been
                    // awaited.
                    requests.Add(JsonSerializer.Deserialize<ServiceRequest>(await controller.Reader.ReadLineAsync(), Json));
                    var task = new ServiceTaskInfo { OperationId = "op-1", Status = status, CreatedAtUtc = now, UpdatedAtUtc = now.AddSeconds(2) };
                    await controller.Writer.WriteLineAsync(JsonSerializer.Serialize(new ServiceResponse { Success = true, Task = task }, Json));
                }
            });

            // Expected trace: Submit gets Pending, the first GetStatus gets Running, the second
            // gets Succeeded and ends the polling, and the Ack gets Delivered. That is the order
            // asserted below.
            var result = await SharedContext.Manager.ExecuteCommandWithResultAsync(
                new ServiceCommand { Argument = "ipconfig" }, "UTILITY", TimeSpan.FromSeconds(10));
            await controllerLoop;

            Assert.True(result.Success);
            Assert.Equal([RequestType.Submit, RequestType.GetStatus, RequestType.GetStatus, RequestType.Ack], requests.Select(r => r.RequestType));
            Assert.All(requests, r => Assert.Equal(Secret, r.AuthToken));
            Assert.Equal("ipconfig", requests[0].Command.Argument);
            SharedContext.Hub.RemoveConnection(ServiceHub._serviceClientId);
        }

        /// <summary>
        /// The controller takes the command and its pipe closes before it answers; the command is
        /// not sent again to the controller that connects next.
        /// </summary>
        [Fact]
        public async Task CommandWhoseAnswerIsLostIsNotSubmittedAgain()
        {
            var now = DateTimeOffset.UtcNow;
            var first = await ConnectAsync(SharedContext.Hub);
            Assert.True((await HelloAsync(first, ServiceHub._serviceClientId, now, Hmac(ServiceHub._serviceClientId, "n1", now))).Accepted);
            var submit = SharedContext.Manager.SubmitAsync(new ServiceCommand { Argument = "ipconfig" }, "UTILITY");
            // The controller reads the Submit but never answers it.
            await first.Reader.ReadLineAsync();
            // Closing the pipe here loses the answer while the submit is still waiting.
            first.Dispose();
            // The submit gets up to a second to notice the closed pipe; the test goes on either
            // way.
            await Task.WhenAny(submit, Task.Delay(1000));

            using var second = await ConnectAsync(SharedContext.Hub);
            // The same timestamp and nonce as the first Hello are accepted again here.
            Assert.True((await HelloAsync(second, ServiceHub._serviceClientId, now, Hmac(ServiceHub._serviceClientId, "n1", now))).Accepted);
            // This task finishes only if the hub forwards the command to the second controller.
            var resent = Task.Run(async () =>
            {
                await second.Reader.ReadLineAsync();
                await second.Writer.WriteLineAsync(JsonSerializer.Serialize(new ServiceResponse { Success = true }, Json));
            });

            // The pending submit is expected to fail rather than be retried.
            await Assert.ThrowsAnyAsync<Exception>(() => submit);
            // Nothing was sent to the second controller.
            Assert.False(resent.IsCompleted);
            SharedContext.Hub.RemoveConnection(ServiceHub._serviceClientId);
        }
    }
}

/*
 * Tests the service call repository and the upload status service, resolved from a prepared host.
 * The first test stores two calls as drafts under Documents/ServiceCalls. It then adds one of them
 * to the backend's calls and refreshes. After that, that call carries the server's state and its
 * draft file is gone, while the other stays unsent until deleted. The second test marks media
 * uploads pending per call, with a duplicate and a withdrawn mark, and checks the counts and each
 * call's HasPendingMediaUploads flag as read through the call service.
 */
using System.Text.Json.Nodes;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using Xunit;

namespace FieldService.Tests
{
    public class ServiceCallTests : IDisposable
    {
        private readonly ExampleHost app = new ExampleHost();

        public void Dispose() => app.Dispose();

        /// <summary>
        /// Drafts sit in one folder per call id; the first test deletes the folder beforehand so
        /// earlier runs add nothing to GetUnsent.
        /// </summary>
        private string DraftsFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ServiceCalls");

        [Fact]
        public async Task DraftsAreKeptAsFilesUntilTheServerHasTheCall()
        {
            if (Directory.Exists(DraftsFolder))
            {
                Directory.Delete(DraftsFolder, true);
            }
            app.Prepare("tester");
            var calls = app.Get<IServiceCallRepository>();
            // The draft is created an hour after the sent call; the expected order at 99 puts this
            // newer draft first.
            var sent = new ServiceCall { Description = "sent meanwhile", CreationDate = DateTime.Now.AddHours(-2) };
            var draft = new ServiceCall { Description = "still a draft", CreationDate = DateTime.Now.AddHours(-1) };

            Assert.True(calls.StoreLocal(sent));
            Assert.True(calls.StoreLocal(draft));

            // Storing locally writes draft.json into a folder named by the call's CallId.
            Assert.True(File.Exists(Path.Combine(DraftsFolder, draft.CallId, "draft.json")));
            Assert.Equal(new[] { draft.CallId, sent.CallId }, calls.GetUnsent().Select(c => c.CallId));
            Assert.Equal("still a draft", calls.LoadLocal(Path.Combine(DraftsFolder, draft.CallId)).Description);

            lock (app.Server.Data)
            {
                // The server's entry reuses the sent call's CallId, so the refresh can match it to
                // the local draft.
                app.Server.Section("calls").Add(new JsonObject { ["callId"] = sent.CallId, ["customerNo"] = "100200", ["callState"] = "CallOpen", ["creationDate"] = "2024-03-07T10:00:00Z" });
            }
            // After the refresh, the sent call takes CallOpen from the server and loses its draft
            // file, while the unmatched draft stays stored and unsent.
            await calls.Refresh();

            Assert.Contains(draft.CallId, calls.GetStored().Select(c => c.CallId));
            Assert.Equal(ServiceCallState.CallOpen, calls.GetStored(sent.CallId).State);
            Assert.False(File.Exists(Path.Combine(DraftsFolder, sent.CallId, "draft.json")));
            Assert.Equal(draft.CallId, Assert.Single(calls.GetUnsent()).CallId);

            // Passing true leaves no folder for the call afterwards, not just no draft.json.
            calls.DeleteLocal(draft, true);
            Assert.False(Directory.Exists(Path.Combine(DraftsFolder, draft.CallId)));
        }

        [Fact]
        public async Task PendingUploadsAreKeptPerCallAndFlagTheirCalls()
        {
            app.Prepare("tester");
            var uploads = app.Get<IUploadStatusService>();
            // Clears pending marks left by earlier runs before counting.
            uploads.ResetPendingMediaUploads();
            const string callA = "c0000000-0000-0000-0000-000000001001", callB = "c0000000-0000-0000-0000-000000001002";
            // Builds one media path per call and slot, inside that call's PendingMedia folder.
            ServiceCallMedia Media(string callId, int slot) => new ServiceCallMedia(Path.Combine(DraftsFolder, callId, "PendingMedia", slot.ToString(), $"{slot}.jpg"));

            uploads.MarkMediaUploadAsPending(Media(callA, 0));
            uploads.MarkMediaUploadAsPending(Media(callA, 1));
            // Slot 1 of callA is marked twice but counts once, so callA holds 2 entries. callB's
            // only mark is withdrawn at 130, which leaves a single group at 132.
            uploads.MarkMediaUploadAsPending(Media(callA, 1));
            uploads.MarkMediaUploadAsPending(Media(callB, 0));
            uploads.MarkMediaUploadAsNotPending(Media(callB, 0));

            Assert.Equal(2, Assert.Single(uploads.GetPendingMediaUploads()).Value.Count);
            Assert.False(uploads.HasPendingMediaUploads(callB));

            // GetServiceCalls returns both call ids here, and each call's flag matches its pending
            // uploads.
            var calls = await app.Get<IServiceCallService>().GetServiceCalls();
            Assert.True(calls.Single(c => c.CallId == callA).HasPendingMediaUploads);
            Assert.False(calls.Single(c => c.CallId == callB).HasPendingMediaUploads);

            // After a reset, even callA reports no pending uploads.
            uploads.ResetPendingMediaUploads();
            Assert.False(uploads.HasPendingMediaUploads(callA));
        }
    }
}

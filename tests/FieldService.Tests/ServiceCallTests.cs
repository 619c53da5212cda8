using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using Xunit;

namespace FieldService.Tests
{
    public class ServiceCallTests : IDisposable
    {
        private readonly AppHost app = new AppHost();

        public void Dispose() => app.Dispose();

        private string DraftsFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ServiceCalls");

        [Fact]
        public async Task DraftsAreKeptAsFilesUntilTheServerHasTheCall()
        {
            if (Directory.Exists(DraftsFolder))
            {
                Directory.Delete(DraftsFolder, true);
            }
            app.StoreSignIn();
            var calls = app.Get<IServiceCallRepository>();
            var sent = new ServiceCall { Description = "sent meanwhile", CreationDate = DateTime.Now.AddHours(-2) };
            var draft = new ServiceCall { Description = "still a draft", CreationDate = DateTime.Now.AddHours(-1) };

            Assert.True(calls.StoreLocal(sent));
            Assert.True(calls.StoreLocal(draft));

            Assert.True(File.Exists(Path.Combine(DraftsFolder, draft.CallId, "draft.json")));
            Assert.Equal(new[] { draft.CallId, sent.CallId }, calls.GetUnsent().Select(c => c.CallId));
            Assert.Equal("still a draft", calls.LoadLocal(Path.Combine(DraftsFolder, draft.CallId)).Description);

            app.Backend.Routes["/servicecall/getcases"] = _ => (200, $"[{{\"callId\":\"{sent.CallId}\",\"callState\":\"CallOpen\",\"creationDate\":\"2024-03-07T10:00:00\"}}]");
            await calls.Refresh();

            Assert.Equal(new[] { draft.CallId, sent.CallId }, calls.GetStored().Select(c => c.CallId));
            Assert.Equal(ServiceCallState.CallOpen, calls.GetStored(sent.CallId).State);
            Assert.False(File.Exists(Path.Combine(DraftsFolder, sent.CallId, "draft.json")));
            Assert.Equal(draft.CallId, Assert.Single(calls.GetUnsent()).CallId);

            calls.DeleteLocal(draft, true);
            Assert.False(Directory.Exists(Path.Combine(DraftsFolder, draft.CallId)));
        }

        [Fact]
        public async Task PendingUploadsAreKeptPerCallAndFlagTheirCalls()
        {
            app.StoreSignIn();
            var uploads = app.Get<IUploadStatusService>();
            uploads.ResetPendingMediaUploads();
            ServiceCallMedia Media(string callId, int slot) => new ServiceCallMedia(Path.Combine(DraftsFolder, callId, "PendingMedia", slot.ToString(), $"{slot}.jpg"));

            uploads.MarkMediaUploadAsPending(Media("call-a", 0));
            uploads.MarkMediaUploadAsPending(Media("call-a", 1));
            uploads.MarkMediaUploadAsPending(Media("call-a", 1));
            uploads.MarkMediaUploadAsPending(Media("call-b", 0));
            uploads.MarkMediaUploadAsNotPending(Media("call-b", 0));

            Assert.Equal(2, Assert.Single(uploads.GetPendingMediaUploads()).Value.Count);
            Assert.False(uploads.HasPendingMediaUploads("call-b"));

            app.Backend.Routes["/servicecall/getcases"] = _ => (200, "[{\"callId\":\"call-a\",\"callState\":\"CallOpen\"},{\"callId\":\"call-b\",\"callState\":\"CallOpen\"}]");
            var calls = await app.Get<IServiceCallService>().GetServiceCalls();
            Assert.True(calls.Single(c => c.CallId == "call-a").HasPendingMediaUploads);
            Assert.False(calls.Single(c => c.CallId == "call-b").HasPendingMediaUploads);

            uploads.ResetPendingMediaUploads();
            Assert.False(uploads.HasPendingMediaUploads("call-a"));
        }
    }
}

/*
 * Runs the API server on a loopback port that the OS picks, points the app's environment at it,
 * and checks the app's Directory class against it through its static events. xUnit builds the
 * fixture once for the "remote api" collection and disposes it after that collection's last test.
 * Each test instance sets the seeded token again in its constructor, so a test that swaps the
 * token cannot pass a bad token on to the next test. ListAsync and the folder-creation test make
 * the event-based calls awaitable by accepting only the event whose id matches the one their
 * RequestIdContainer recorded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities;
using StandIn.Api;
using Xunit;

namespace Put.Io.Client.Android.Tests
{
    /// <summary>
    /// The API replacement on a free loopback port, with the stand-in device pointed at it. The device reads its
    /// settings once per process, so every test that talks to the API belongs to this one collection.
    /// </summary>
    public sealed class RemoteApiFixture : IDisposable
    {
        /// <summary>The signed-in user's token in the replacement's seed.</summary>
        public const string SeededToken = "demo-token-7f3a9c";

        private readonly WebApplication _server;
        private readonly string _device;

        public RemoteApiFixture()
        {
            // Port 0 lets the OS choose a free port, so the real address is known only after the
            // server has started.
            _server = ApiServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
            // A constructor cannot await, so startup blocks here until the server is listening.
            _server.StartAsync().GetAwaiter().GetResult();
            var address = _server.Urls.First();
            _device = System.IO.Directory.CreateTempSubdirectory("standin-device-").FullName;
            Environment.SetEnvironmentVariable("STANDIN_DEVICE", _device);
            // The app keeps its database in the personal folder, which is HOME here.
            Environment.SetEnvironmentVariable("HOME", _device);
            // Maps both the API host and the upload host to the one local server as
            // semicolon-separated host=address pairs. This has to come after StartAsync because
            // the address is read from the running server.
            Environment.SetEnvironmentVariable("STANDIN_HOSTS", $"https://api.put.io={address};https://upload.put.io={address}");
        }

        public void Dispose()
        {
            _server.StopAsync().GetAwaiter().GetResult();
            _server.DisposeAsync().AsTask().GetAwaiter().GetResult();
            // A recursive delete also removes whatever the app wrote under HOME during the tests.
            System.IO.Directory.Delete(_device, true);
        }
    }

    /// <summary>
    /// This name must match the Collection attribute below, or the tests would run without the
    /// shared server and environment.
    /// </summary>
    [CollectionDefinition("remote api")]
    public sealed class RemoteApiCollection : ICollectionFixture<RemoteApiFixture>
    {
    }

    [Collection("remote api")]
    public class RemoteApiTests
    {
        public RemoteApiTests(RemoteApiFixture fixture)
        {
            // xUnit builds a new instance for every test, so this runs before each one and undoes
            // the bad token that AWrongTokenIsPermissionDenied stores.
            Utilities.SetUserToken(global::Android.App.Application.Context, RemoteApiFixture.SeededToken);
        }

        [Fact]
        public async Task ListsTheRootCreatesAFolderAndSeesItInTheNextListing()
        {
            var root = new Directory(0);
            var (files, status) = await ListAsync(root);
            Assert.Equal(RemoteActionStatus.Success, status);
            Assert.Contains("Movies", files);
            Assert.DoesNotContain("Holiday plans", files);

            var created = new TaskCompletionSource<RemoteActionStatus>();
            var requests = new RequestIdContainer();
            Directory.DirectoryCreatedEventHandler handler = (sender, folder, result, id) =>
            {
                // The event is static and can fire for any request, so only the id recorded in
                // this call's container completes the source.
                if (id == requests.GetRequestId())
                {
                    created.TrySetResult(result);
                }
            };
            // The handler is subscribed before the request is sent, so a fast reply cannot fire
            // before anyone is listening.
            Directory.OnDirectoryCreated += handler;
            try
            {
                root.CreateDirectory(requests, "Holiday plans");
                // The 20-second bound makes a missing event fail the test with a TimeoutException
                // instead of hanging it.
                Assert.Equal(RemoteActionStatus.Success, await created.Task.WaitAsync(TimeSpan.FromSeconds(20)));
            }
            finally
            {
                // Unsubscribing keeps handlers from finished calls off the static event.
                Directory.OnDirectoryCreated -= handler;
            }

            (files, status) = await ListAsync(new Directory(0));
            Assert.Equal(RemoteActionStatus.Success, status);
            Assert.Contains("Holiday plans", files);
        }

        [Fact]
        public async Task AWrongTokenIsPermissionDenied()
        {
            Utilities.SetUserToken(global::Android.App.Application.Context, "not-a-token");
            var (_, status) = await ListAsync(new Directory(0));
            // The list is requested with the invalid token and must be refused as
            // PermissionDenied, not reported as an empty success.
            Assert.Equal(RemoteActionStatus.PermissionDenied, status);
        }

        private static async Task<(string[] Names, RemoteActionStatus Status)> ListAsync(Directory folder)
        {
            var listed = new TaskCompletionSource<(string[], RemoteActionStatus)>();
            var requests = new RequestIdContainer();
            Directory.FileListReceivedEventHandler handler = (sender, files, result, id) =>
            {
                if (id == requests.GetRequestId())
                {
                    // A null file list, as on a refused request, becomes an empty array so that
                    // the status still comes back.
                    listed.TrySetResult((files?.Select(f => f.FileName).ToArray() ?? Array.Empty<string>(), result));
                }
            };
            Directory.OnFileListReceived += handler;
            try
            {
                folder.GetFileList(requests, true);
                return await listed.Task.WaitAsync(TimeSpan.FromSeconds(20));
            }
            finally
            {
                Directory.OnFileListReceived -= handler;
            }
        }
    }
}

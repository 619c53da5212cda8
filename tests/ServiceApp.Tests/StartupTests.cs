/*
 * Tests of startup: command-line flag parsing and the single-instance handshake.
 * StartupCommandLineArgs.Parse is checked on three argument lists. SingleInstanceManager is
 * checked under a uniquely named mutex: a primary serves a pipe, and a second start on another
 * thread must signal it and fail to enter. After the primary releases, a third manager enters on
 * its own thread.
 */
using ServiceApp.Infrastructure;

namespace ServiceApp.Tests
{
    public class StartupTests
    {
        [Fact]
        public void InstallerFlagsAreReadInAnyCaseAndOtherArgumentsAreLeft()
        {
            // Flags match in any letter case, unknown arguments such as --minimized and --wrf are
            // ignored, and --installservice does not set IsInstallServiceOnly.
            var utmAndService = StartupCommandLineArgs.Parse(["--InstallUtm", "--minimized", "--installservice", "--wrf"]);
            // The service-only flag also sets InstallService.
            var serviceOnly = StartupCommandLineArgs.Parse(["--INSTALLSERVICEONLY"]);
            var plain = StartupCommandLineArgs.Parse(["--veloapp-firstrun", "--minimized"]);

            Assert.True(utmAndService.InstallUtm);
            Assert.True(utmAndService.InstallService);
            Assert.False(utmAndService.IsInstallServiceOnly);
            Assert.True(serviceOnly.IsInstallServiceOnly);
            Assert.True(serviceOnly.InstallService);
            Assert.False(serviceOnly.InstallUtm);
            Assert.False(plain.InstallUtm || plain.InstallService || plain.IsInstallServiceOnly);
        }

        /// <summary>
        /// Runs on one thread, as Main does: the mutex belongs to the thread that took it.
        /// </summary>
        [Fact]
        public void SecondInstanceBringsThePrimaryForwardAndLeaves()
        {
            // A unique name per run keeps other runs' mutexes from colliding.
            var name = "ServiceApp.Tests." + Guid.NewGuid().ToString("N");
            var primary = new SingleInstanceManager(name);
            var activated = new ManualResetEventSlim();

            Assert.True(primary.TryEnterAsPrimaryInstance(false, null));
            primary.StartPipeServer(activated.Set);
            // The second start runs on another thread because a mutex already held by this thread
            // would simply be re-entered here.
            var secondEntered = OnOwnThread(() => new SingleInstanceManager(name).TryEnterAsPrimaryInstance(false, () => { }));

            Assert.False(secondEntered);
            // The primary's pipe server calls activated.Set when the second start reaches it; the
            // wait is bounded at 10 seconds.
            Assert.True(activated.Wait(TimeSpan.FromSeconds(10)));

            primary.Release();
            var third = new SingleInstanceManager(name);
            // After Release the next start can become primary; the third manager takes and
            // releases the mutex on the same thread.
            Assert.True(OnOwnThread(() =>
            {
                var entered = third.TryEnterAsPrimaryInstance(false, null);
                third.Release();
                return entered;
            }));
        }

        /// <summary>
        /// Another process's start, as far as the mutex can tell: it belongs to a thread.
        /// </summary>
        private static bool OnOwnThread(Func<bool> start)
        {
            var result = false;
            // The lambda writes result, and Join makes that write visible before it is read.
            var thread = new Thread(() => result = start());
            thread.Start();
            thread.Join();
            return result;
        }
    }
}

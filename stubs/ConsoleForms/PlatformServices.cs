// Stand-in for the Android Forms renderer/platform (Xamarin.Forms.Platform.Android): what Forms.Init
// sets up on a device - the platform services behind Device (main thread, timers, ticker, named sizes,
// streams, storage, opening a URI, quitting), the platform's resources and the device information of a phone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ConsoleForms
{
    /// <summary>The UI thread: runs posted work one item at a time, with itself as the SynchronizationContext.</summary>
    internal sealed class MainThread : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread thread;
        private int pending;
        private long lastWork;

        /// <summary>Runs on the main thread after every work item (the platform's look at what is shown).</summary>
        public Action AfterWork;

        public MainThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "Forms main thread" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref pending);
            queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        public T Invoke<T>(Func<T> work)
        {
            if (IsCurrent)
            {
                return work();
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try { done.SetResult(work()); }
                catch (Exception e) { done.SetException(e); }
            }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>Waits until no work has run for quietMs (at most maxMs).</summary>
        public void Settle(int quietMs, int maxMs)
        {
            long start = Environment.TickCount64;
            while (Environment.TickCount64 - start < maxMs)
            {
                if (Volatile.Read(ref pending) == 0 && Environment.TickCount64 - Interlocked.Read(ref lastWork) >= quietMs)
                {
                    return;
                }
                Thread.Sleep(10);
            }
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (d, state) in queue.GetConsumingEnumerable())
            {
                Run(() => d(state));
                Run(AfterWork);
                Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                Interlocked.Decrement(ref pending);
            }
        }

        /// <summary>An error in the app's code is printed, as a debugger would show it, and the app goes on.</summary>
        internal static void Run(Action work)
        {
            try
            {
                work?.Invoke();
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        internal static void Report(Exception e)
        {
            Console.Out.WriteLine("! " + e.GetType().Name + ": " + e.GetBaseException().Message);
            Console.Error.WriteLine(e);
        }
    }

    internal sealed class PlatformServices : IPlatformServices
    {
        private static readonly HttpClient http = new HttpClient();
        private static readonly HashSet<Timer> timers = new HashSet<Timer>();
        private readonly MainThread main;

        public PlatformServices(MainThread main)
        {
            this.main = main;
        }

        public bool IsInvokeRequired => !main.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here; Android reports the device's current UI mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => main.Post(_ => action(), null);

        public Ticker CreateTicker() => new ConsoleTicker(main);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return typeof(InputView).IsAssignableFrom(targetElementType) ? 18 : 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default in this stub; the Android platform maps Android system
        /// color names to their colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync(cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage();

        /// <summary>
        /// Only prints the URI, where the Android platform starts an activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.Out.WriteLine("(open " + uri + ")");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => main.Post(__ =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    lock (timers) { timers.Remove(timer); }
                    timer.Dispose();
                }
            }, null));
            lock (timers) { timers.Add(timer); }
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => ConsolePlatform.Quit();

        /// <summary>
        /// A fixed 100 by 40 whatever the view and constraints; the Android platform measures the
        /// native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
    }

    /// <summary>Animation frames every 16 ms on the main thread while animations run.</summary>
    internal sealed class ConsoleTicker : Ticker
    {
        private readonly MainThread main;
        private Timer timer;

        public ConsoleTicker(MainThread main)
        {
            this.main = main;
        }

        protected override void EnableTimer() => timer = new Timer(_ => main.Post(__ => SendSignals(-1), null), null, 16, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>The application's own store (Application.Properties and the like) as a folder of the user's data.</summary>
    internal sealed class FolderStorage : IIsolatedStorageFile
    {
        private static readonly string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ConsoleForms");

        private static string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    /// <summary>The platform's own resources under the application's (Device.Styles keys): none here.</summary>
    internal sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, unlike the Android platform, which supplies the Device.Styles
        /// entries.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    internal sealed class PhoneInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed phone figures; Android reads the real display's size and density.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }
}

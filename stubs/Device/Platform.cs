// Stand-in for the phone / device host: its main thread (one loop that runs posted work in order) and
// the Xamarin.Forms platform services an Android platform would give Forms.
using System;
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

namespace DeviceHost
{
    /// <summary>The phone's main thread; also the SynchronizationContext, so awaits come back to it.</summary>
    public sealed class PhoneLoop : SynchronizationContext
    {
        readonly Queue<Action> _work = new Queue<Action>();
        Thread _thread;
        bool _stop;

        /// <summary>Raised on the loop once it has run work and then stayed idle for QuietMs.</summary>
        public event Action Quiet;
        public int QuietMs { get; set; } = 250;
        public bool OnLoop => Thread.CurrentThread == _thread;

        public void Post(Action action) { lock (_work) { _work.Enqueue(action); Monitor.Pulse(_work); } }
        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (OnLoop) { d(state); return; }
            var task = new Task(() => d(state));
            Post(task.RunSynchronously);
            task.Wait();
        }
        public override SynchronizationContext CreateCopy() => this;
        public void Stop() => Post(() => _stop = true);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() => { if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan); else timer.Dispose(); }),
                null, interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Runs the loop on the calling thread until Stop; an exception thrown by posted work ends it (the app crashes).</summary>
        public void Run()
        {
            _thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            var busy = false;
            while (!_stop)
            {
                Action next = null;
                lock (_work)
                {
                    if (_work.Count == 0) Monitor.Wait(_work, busy ? QuietMs : Timeout.Infinite);
                    if (_work.Count > 0) next = _work.Dequeue();
                }
                if (next != null) { busy = true; next(); }
                else if (busy) { busy = false; Quiet?.Invoke(); }
            }
        }
    }

    /// <summary>Xamarin.Forms' platform services as Android gives them, on the phone's loop.</summary>
    sealed class FormsPlatform : IPlatformServices
    {
        readonly PhoneLoop _loop;
        readonly Action _quit;

        FormsPlatform(PhoneLoop loop, Action quit) { _loop = loop; _quit = quit; }

        public static void Init(PhoneLoop loop, Action quit)
        {
            Device.PlatformServices = new FormsPlatform(loop, quit);
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
        }

        public bool IsInvokeRequired => !_loop.OnLoop;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => _loop.Post(action);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => _loop.StartTimer(interval, callback);
        public Ticker CreateTicker() => new PhoneTicker(_loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on this device.");
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[launcher] open {uri}");
        public void QuitApplication() => _quit();

        // Android's sizes in sp.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16,
            NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 14,
        };

        // A text is 8 units a character on lines of 20; anything else takes 40 by 40.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Label)?.FormattedText?.ToString() ?? (view as Button)?.Text;
            if (text == null) return new SizeRequest(new Size(Math.Min(40, widthConstraint), Math.Min(40, heightConstraint)));
            var width = Math.Max(1, Math.Min(8 * text.Length, widthConstraint));
            return new SizeRequest(new Size(width, 20 * Math.Ceiling(8 * text.Length / width)), new Size(8, 20));
        }

        /// <summary>Animations off, as on a phone with animator scale 0: each one jumps to its end on the next turn of the loop.</summary>
        sealed class PhoneTicker : Ticker
        {
            readonly PhoneLoop _loop;
            public PhoneTicker(PhoneLoop loop) => _loop = loop;
            public override bool SystemEnabled => false;
            protected override void EnableTimer() => _loop.Post(SendFinish);
            protected override void DisableTimer() { }
        }

        sealed class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 2340);
            public override Size ScaledScreenSize => new Size(411, 891);
            public override double ScalingFactor => 2.625;
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}

// Stand-in for the phone / device host: runs the Forms platform and the app on its loop (also ReactiveUI's
// main thread), sends Appearing/Disappearing as pages come and go, holds the open alerts, prints the screen
// after each step and turns the lines typed on stdin into taps, camera scans, pulls, the back key and
// network switches. The app's log goes to stderr, as a phone's system log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Text;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using GoogleVisionBarCodeScanner;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceHost
{
    public sealed class Phone
    {
        readonly Screen _screen = new Screen();
        readonly WebViews _webViews;
        readonly List<Dialog> _dialogs = new List<Dialog>();
        readonly SemaphoreSlim _stepDone = new SemaphoreSlim(0);
        Application _app;
        Page _shown;
        string _lastScreen;
        bool _stepPending = true; // the start is the first step: its screen is printed
        bool _lineTaken; // a typed line is being handled: the reader waits for the screen after it
        readonly ManualResetEventSlim _started = new ManualResetEventSlim(); // the start's screen is printed
        TextReader _input;

        public Phone(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            Connectivity = new PhoneConnectivity();
            Permissions = new PhonePermissions(Show, Path.Combine(dataFolder, "permissions.txt"));
            _webViews = new WebViews(Loop);
        }

        public PhoneLoop Loop { get; } = new PhoneLoop();
        public PhoneConnectivity Connectivity { get; }
        public PhonePermissions Permissions { get; }

        /// <summary>The phone's services; fits Startup's platform callback.</summary>
        public IServiceCollection AddServices(IServiceCollection services) => services
            .AddSingleton<IConnectivity>(Connectivity)
            .AddSingleton<IPermissions>(Permissions)
            .AddSingleton<ILauncher, PhoneLauncher>()
            .AddSingleton<IAppInfo, PhoneAppInfo>()
            .AddSingleton<IDeviceInfo, PhoneDeviceInfo>();

        /// <summary>Shows an alert or a system prompt over the screen.</summary>
        public void Show(Dialog dialog) => Loop.Post(() => _dialogs.Add(dialog));

        /// <summary>Starts the Forms platform, then (on the loop) the app that createApp makes; runs until the app quits.
        /// The typed lines come from input (null: the console).</summary>
        public void Run(Func<Application> createApp, TextReader input = null)
        {
            Console.OutputEncoding = Console.InputEncoding = Encoding.UTF8;
            _input = input ?? Console.In;
            FormsPlatform.Init(Loop, Quit);
            RxApp.MainThreadScheduler = new SynchronizationContextScheduler(Loop);
            Trace.Listeners.Add(new TextWriterTraceListener(Console.Error));
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, a) => Show(new Dialog(new[] { a.Title, a.Message },
                a.Accept == null ? new[] { a.Cancel } : new[] { a.Accept, a.Cancel }, i => a.SetResult(i == 0 && a.Accept != null))));
            Loop.Quiet += PrintScreen;
            new Thread(ReadInput) { IsBackground = true }.Start();
            Loop.Post(() => Attach(createApp()));
            Loop.Run();
        }

        void Attach(Application app)
        {
            _app = app;
            app.ModalPushing += (_, e) => e.Modal.IsPlatformEnabled = true;
            app.ModalPushed += (_, e) => { _webViews.Added(e.Modal); ShowTop(); };
            app.ModalPopped += (_, e) => ShowTop();
            app.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Application.MainPage)) ShowTop(); };
            app.DescendantAdded += (_, e) => _webViews.Added(e.Element);
            if (app.MainPage != null) _webViews.Added(app.MainPage);
            ShowTop();
            app.SendStart();
        }

        Page Top => _app?.NavigationProxy.ModalStack.LastOrDefault() ?? _app?.MainPage;

        Page Displayed
        {
            get
            {
                var page = Top;
                while (page is IPageContainer<Page> container && container.CurrentPage != null) page = container.CurrentPage;
                return page;
            }
        }

        void ShowTop()
        {
            var top = Top;
            if (top == _shown) return;
            _shown?.SendDisappearing();
            _shown = top;
            if (top == null) return;
            top.IsPlatformEnabled = true;
            top.SendAppearing();
        }

        void PrintScreen()
        {
            var dialog = _dialogs.LastOrDefault();
            var screen = _screen.Render(Displayed, dialog == null ? null : dialog with { Answer = i => { _dialogs.Remove(dialog); dialog.Answer(i); } });
            if (screen != _lastScreen || _stepPending) Console.WriteLine(screen);
            _lastScreen = screen;
            _stepPending = false;
            _started.Set();
            if (_lineTaken) { _lineTaken = false; _stepDone.Release(); }
        }

        // One line at a time: the next is read once the screen has settled after the last. `network off|on` typed before
        // the start has settled is taken at once, in order, as the phone's state the app starts in; other lines wait for it.
        void ReadInput()
        {
            string line;
            while ((line = _input.ReadLine()) != null)
            {
                if ((line = line.Trim()).Length == 0) continue;
                if (!line.StartsWith("network ")) _started.Wait();
                Loop.Post(() => Handle(line));
                _stepDone.Wait();
            }
            _started.Wait();
            Loop.Post(() => Handle("quit"));
        }

        void Handle(string line)
        {
            _stepPending = _lineTaken = true;
            Console.WriteLine($"> {line}");
            var space = line.IndexOf(' ');
            var (command, argument) = space < 0 ? (line, "") : (line.Substring(0, space), line.Substring(space + 1).Trim());
            if (int.TryParse(line, out var number)) { if (_screen.Tap(number) is Action tap) tap(); else Say($"nothing numbered {number} on the screen"); }
            else if (command == "scan") Scan(argument);
            else if (command == "pull") Pull();
            else if (command == "back") Back();
            else if (command == "network" && (argument == "on" || argument == "off")) Connectivity.Switch(argument == "on");
            else if (command == "quit") Quit();
            else Say("type a number to tap, scan <text>, pull, back, network off|on or quit");
        }

        // The camera on screen sees the text: CameraView raises OnDetected with it while scanning is on.
        void Scan(string text)
        {
            var camera = Screen.Visible(Displayed).OfType<CameraView>().FirstOrDefault();
            if (camera == null) Say("no camera on the screen");
            else if (!camera.Detect(text)) Say("the camera ignored the code: scanning is off");
        }

        // The platform sets IsRefreshing; RefreshView then runs its Command.
        void Pull()
        {
            var refreshView = Screen.Visible(Displayed).OfType<RefreshView>().FirstOrDefault(r => r.IsEnabled);
            if (refreshView == null) Say("nothing to pull on the screen");
            else refreshView.IsRefreshing = true;
        }

        // Android's back key: closes an open alert, else goes to the page; unhandled, it pops the top modal page or closes the app.
        void Back()
        {
            var dialog = _dialogs.LastOrDefault();
            if (dialog != null) { _dialogs.Remove(dialog); dialog.Answer(-1); return; }
            if (Top == null || Top.SendBackButtonPressed()) return;
            if (_app.NavigationProxy.ModalStack.Count > 0) _app.NavigationProxy.PopModalAsync();
            else Quit();
        }

        void Quit()
        {
            Say("the app closed");
            Loop.Stop();
        }

        static void Say(string text) => Console.WriteLine($"[device] {text}");
    }
}

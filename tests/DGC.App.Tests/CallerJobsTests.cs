// Jobs 20–22: the verifier run by the phone stand-in in-process (Phone.Run, with its console lines
// typed and read here) against the gateway stand-in; IDGCValidation and the pages as the app's
// container gives them, and the refresh job as Startup registers it on iOS.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DGC.Client.Contract.Settings;
using DGC.Client.Mobile.UI;
using DGC.Contract;
using DGC.Contract.Model;
using DGC.Tests.Shared;
using DeviceHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Prism;
using Prism.Ioc;
using Shiny;
using Shiny.Jobs;
using Xunit;

// Forms, Prism, ShinyHost and the console are process-wide: one app at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DGC.App.Tests
{
    /// <summary>The verifier started on the phone as the device's start does it; the phone's console lines are typed and read here.</summary>
    public sealed class PhoneApp : TextReader
    {
        public static readonly JObject Samples = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "samples.json")));
        public readonly GatewayProcess Gateway = new GatewayProcess();
        public readonly Phone Phone;
        readonly BlockingCollection<string> _typed = new BlockingCollection<string>(), _printed = new BlockingCollection<string>();

        public PhoneApp()
        {
            var data = Directory.CreateTempSubdirectory("dgc-callers");
            Phone = new Phone(data.FullName);
            Console.SetOut(new Printed(_printed));
            var options = new Options("verifier", Gateway.Address, data.FullName);
            new Thread(() => Phone.Run(() => Program.StartApp(options, Phone), this)) { IsBackground = true }.Start();
            WaitFor(s => s.StartsWith("=== VMainPage") && !s.Contains("(refreshing)"));
        }

        public override string ReadLine() => _typed.Take();

        public void Send(string line) => _typed.Add(line);

        /// <summary>Reads what the phone prints (a whole screen at a time) until one matches.</summary>
        public void WaitFor(Func<string, bool> shows)
        {
            string shown;
            do Assert.True(_printed.TryTake(out shown, TimeSpan.FromSeconds(30)), "The phone showed nothing more.");
            while (!shows(shown));
        }

        /// <summary>The app's navigation service goes to the page by its registered name, on the phone's loop.</summary>
        public void Navigate(string name) => Phone.Loop.Post(() => PrismApplicationBase.Current.NavigationService.NavigateAsync(name));

        // The phone stays up (its loop is the ReactiveUI main thread); AppTests wants the default configuration.
        protected override void Dispose(bool disposing)
        {
            Startup.Configuration = null;
            Gateway.Dispose();
        }

        sealed class Printed(BlockingCollection<string> lines) : TextWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
            public override void WriteLine(string value) => lines.Add(value);
        }
    }

    public class CallerJobsTests : IClassFixture<PhoneApp>
    {
        readonly PhoneApp _app;

        public CallerJobsTests(PhoneApp app) => _app = app;

        static QRCode Sample(string name) => QRCode.Create((string)PhoneApp.Samples[name]);

        // Job 20: the rules run in the app's CertLogic web view.
        [Fact]
        public async Task ValidationCallsOnTheSampleData()
        {
            var validation = ShinyHost.Resolve<IDGCValidation>();
            var code = Sample("vaccination");
            Assert.Equal((VerificationStatus.Success, VerificationStatus.Other), (validation.IsDGC(code), validation.IsDGC(QRCode.Create("HC1:NOTACODE"))));
            Assert.Equal("PETROVIC", validation.GetContent(code).Nam.Fnt);
            Assert.Equal("URN:UVCI:01:RS:GW0000000001", (string)JObject.Parse(validation.ExtractToJSON(code))["s2"]["-260"]["1"]["v"][0]["ci"]);
            Assert.True((await validation.VerifyAndValidateAsync(code)).Success);
            var trustLists = (await ShinyHost.Resolve<IDGCDataProvider>().GetTrustListsForCountryAsync("RS")).ToArray();
            Assert.Equal(9, validation.IsTrustListSignatureValid(trustLists).Count(r => r.IsValid));
        }

        // Job 21: on Android Startup registers no job; on iOS the job runner's registration runs the refresh.
        [Fact]
        public async Task RefreshJobRegisteredOnIosFetchesStaleData()
        {
            var app = ShinyHost.ServiceProvider;
            Assert.Empty(app.GetServices<JobInfo>());
            try
            {
                ShinyHost.Init(new AppTests.Platform("iOS", Directory.CreateTempSubdirectory("dgc-ios")), new Startup(_app.Phone.AddServices));
                var services = ContainerLocator.Provider(); // as the app's start builds the container
                var settings = services.GetRequiredService<ISecureUserSettings>();
                Assert.Equal(DateTime.MinValue, settings.CacheTimestampUtc);
                var job = services.GetServices<JobInfo>().Single();
                await ((IJob)services.GetRequiredService(job.Type)).Run(job, default);
                Assert.InRange(settings.CacheTimestampUtc, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
                Assert.Equal(9, settings.CachedTrustListsForCountries["RS"].Count);
            }
            finally
            {
                ShinyHost.ServiceProvider = app;
            }
        }

        // Job 22: a sample scanned on MainPage shows its alert, OK closes the page; SecondPage's button goes back.
        [Fact]
        public void MainPageAlertsScanResultAndSecondPageGoesBack()
        {
            foreach (var (sample, alert) in new[] { ("vaccination", "SUCCESS"), ("failsRule", "FAILED") })
            {
                _app.Navigate("MainPage");
                _app.WaitFor(s => s.StartsWith("=== MainPage\n"));
                _app.Send($"scan {PhoneApp.Samples[sample]}");
                _app.WaitFor(s => s.StartsWith("=== MainPage alert") && s.Contains($"Decoded\n{alert}\n[1] OK"));
                _app.Send("1");
                _app.WaitFor(s => s.StartsWith("=== VMainPage"));
            }
            _app.Navigate("SecondPage");
            _app.WaitFor(s => s.StartsWith("=== SecondPage") && s.Contains("[1] Go back!"));
            _app.Send("1");
            _app.WaitFor(s => s.StartsWith("=== VMainPage"));
        }
    }
}

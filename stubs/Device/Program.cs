// Stand-in for the phone / device host: the start command.
//   dotnet run --project stubs/Device -- verifier|wallet [--gateway URL] [--data DIR]
using System;
using System.Collections.Generic;
using System.IO;
using DGC.Client.Mobile.UI;
using DGC.Client.Mobile.ViewModel;
using Microsoft.Extensions.Configuration;
using Shiny;
using Xamarin.Forms;

namespace DeviceHost
{
    /// <summary>The start options: which app, the gateway address (null: the app's appsettings.json) and the data folder.</summary>
    public sealed record Options(string App, string Gateway, string DataFolder)
    {
        public static Options Parse(string[] args)
        {
            string app = null, gateway = null, data = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--gateway" && i + 1 < args.Length) gateway = args[++i];
                else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else if ((args[i] == "verifier" || args[i] == "wallet") && app == null) app = args[i];
                else return null;
            }
            return app == null ? null : new Options(app, gateway, Path.GetFullPath(data ?? Path.Combine("device-data", app)));
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            var options = Options.Parse(args);
            if (options == null)
            {
                Console.Error.WriteLine("usage: Device verifier|wallet [--gateway URL] [--data DIR]");
                return 2;
            }
            var phone = new Phone(options.DataFolder);
            try
            {
                phone.Run(() => StartApp(options, phone));
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine($"[device] the app crashed: {e}");
                return 1;
            }
        }

        // THE place where the phone starts the app, as its platform code would: the configuration from the app's
        // appsettings.json (gateway address overridden), the stores in the data folder, Shiny, then the app.
        internal static Application StartApp(Options options, Phone phone)
        {
            using (var appSettings = typeof(App).Assembly.GetManifestResourceStream("DGC.Client.Mobile.UI.appsettings.json"))
                Startup.Configuration = new ConfigurationBuilder().AddJsonStream(appSettings)
                    .AddInMemoryCollection(options.Gateway == null ? null : new Dictionary<string, string> { ["DGCGateway:BaseAddress"] = options.Gateway })
                    .Build();
            ShinyHost.Init(new PhonePlatform(new DirectoryInfo(options.DataFolder)), new Startup(phone.AddServices));
            return new App(options.App == "wallet" ? AppType.Wallet : AppType.Validator);
        }
    }

    /// <summary>What Shiny asks of the phone: its name and the app's data folder, where the settings stores live.</summary>
    sealed record PhonePlatform(DirectoryInfo AppData) : IPlatform
    {
        public string Name => "Android";
    }
}

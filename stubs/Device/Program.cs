// Stand-in for the phone / device host: the start command.
//   dotnet run --project stubs/Device -- verifier|wallet [--gateway URL] [--data DIR]
using System;
using System.IO;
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

        // THE place where the phone starts the app, as its platform code would. To be wired once part 002 builds:
        //   Startup.Configuration = new ConfigurationBuilder()
        //       .AddJsonStream(typeof(App).Assembly.GetManifestResourceStream("DGC.Client.Mobile.UI.appsettings.json"))
        //       .AddInMemoryCollection(options.Gateway == null ? null : new Dictionary<string, string> { ["DGCGateway:BaseAddress"] = options.Gateway })
        //       .Build();
        //   (the Shiny stand-in's stores folder) = options.DataFolder;
        //   ShinyHost.Init(<the Shiny stand-in's platform>, new Startup(phone.AddServices));
        //   return new App(options.App == "wallet" ? AppType.Wallet : AppType.Validator);
        static Application StartApp(Options options, Phone phone) =>
            throw new NotImplementedException("The app is not wired to the device yet.");
    }
}

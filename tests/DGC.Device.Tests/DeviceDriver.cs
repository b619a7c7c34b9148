// Test helper: the device stand-in run as the start command runs it (Device.dll verifier|wallet
// --gateway URL --data DIR) in a child process; reads what it prints and types its input lines.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace DGC.Device.Tests
{
    public sealed class DeviceDriver : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        readonly Process _process;
        readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
        readonly StringBuilder _output = new StringBuilder(), _log = new StringBuilder();
        readonly bool _ownsData;
        string _echo;

        /// <summary>Starts the device as app ("verifier" or "wallet"); dataFolder null: a new temporary one, deleted on Dispose,
        /// that prepare may fill first (as an earlier run of the app would have).</summary>
        public DeviceDriver(string app, string gateway, string dataFolder = null, Action<string> prepare = null)
        {
            _ownsData = dataFolder == null;
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("device-").FullName;
            prepare?.Invoke(DataFolder);
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, StandardInputEncoding = new UTF8Encoding(false), StandardOutputEncoding = Encoding.UTF8 };
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Device.dll"), app, "--gateway", gateway, "--data", DataFolder })
                start.ArgumentList.Add(arg);
            _process = Process.Start(start);
            _process.StandardInput.AutoFlush = true;
            _process.OutputDataReceived += (_, e) => { if (e.Data == null) _lines.CompleteAdding(); else _lines.Add(e.Data); };
            _process.ErrorDataReceived += (_, e) => { lock (_log) _log.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public string DataFolder { get; }

        /// <summary>What the app logged (the device's stderr).</summary>
        public string Log { get { lock (_log) return _log.ToString(); } }

        /// <summary>Types a line; later waits look only at what the device prints after taking it.</summary>
        public void Send(string line)
        {
            _echo = "> " + line.Trim();
            _process.StandardInput.WriteLine(line);
        }

        /// <summary>Reads on until a screen or a line shows all the texts; returns it.</summary>
        public string WaitFor(params string[] texts) => WaitFor(shown => texts.All(shown.Contains), string.Join(", ", texts));

        /// <summary>Reads on until a screen ("=== Page" … "---") or a line outside one matches; returns it.</summary>
        public string WaitFor(Func<string, bool> match, string what = "the expected screen")
        {
            var deadline = DateTime.UtcNow + Timeout;
            StringBuilder screen = null;
            while (true)
            {
                var left = deadline - DateTime.UtcNow;
                if (left < TimeSpan.Zero || !_lines.TryTake(out var line, left))
                    throw new TimeoutException($"The device did not show {what}. It printed:\n{_output}\nIts log:\n{Log}");
                _output.AppendLine(line);
                if (_echo != null) { if (line == _echo) _echo = null; continue; }
                if (line.StartsWith("=== ")) screen = new StringBuilder();
                if (screen == null) { if (match(line)) return line; continue; }
                screen.AppendLine(line);
                if (line != "---") continue;
                var shown = screen.ToString();
                screen = null;
                if (match(shown)) return shown;
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited) { _process.Kill(true); _process.WaitForExit(); }
            _process.Dispose();
            if (_ownsData) Directory.Delete(DataFolder, true);
        }
    }
}

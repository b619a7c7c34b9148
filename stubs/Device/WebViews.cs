// Stand-in for the phone / device host: its web view. A web view of the app's kind (a WebView with a
// string Uri and InvokeAction(string), as the app's CustomWebView) opens its page in Jint once it joins
// the visual tree: the page's scripts run in order, `invokeCSharpAction(data)` calls the view's
// InvokeAction, and EvaluateJavaScriptAsync gets the JSON text of the script's value, as Android's does.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Jint;
using Jint.Native;
using Jint.Native.Json;
using Xamarin.Forms;

namespace DeviceHost
{
    sealed class WebViews
    {
        readonly PhoneLoop _loop;
        readonly ConditionalWeakTable<WebView, Engine> _open = new();

        public WebViews(PhoneLoop loop) => _loop = loop;

        /// <summary>Called for each element that joins the tree; opens the web views in it (hidden ones too).</summary>
        public void Added(Element element)
        {
            if (element is WebView view && !_open.TryGetValue(view, out _)) Open(view);
            foreach (var child in ((IElementController)element).LogicalChildren) Added(child);
        }

        void Open(WebView view)
        {
            var uri = view.GetType().GetProperty("Uri");
            var invokeAction = view.GetType().GetMethod("InvokeAction", new[] { typeof(string) });
            if (uri?.PropertyType != typeof(string) || invokeAction == null) return;
            var engine = new Engine();
            _open.Add(view, engine);
            engine.SetValue("invokeCSharpAction", new Action<JsValue>(data =>
            {
                Console.WriteLine($"[webview] invokeCSharpAction({data})");
                _loop.Post(() => invokeAction.Invoke(view, new object[] { data.IsNull() || data.IsUndefined() ? null : data.ToString() }));
            }));
            ((IWebViewController)view).EvaluateJavaScriptRequested += script =>
            {
                var result = new TaskCompletionSource<string>();
                _loop.Post(() => result.SetResult(Evaluate(engine, script)));
                return result.Task;
            };
            // The page loads after the view is attached, on a later turn of the loop.
            _loop.Post(() => Load(engine, Path.Combine(Path.GetDirectoryName(view.GetType().Assembly.Location), (string)uri.GetValue(view) ?? "")));
        }

        static void Load(Engine engine, string page)
        {
            if (!File.Exists(page)) { Console.WriteLine($"[webview] cannot open {page}"); return; }
            var folder = Path.GetDirectoryName(page);
            foreach (Match script in Regex.Matches(File.ReadAllText(page), @"<script\b([^>]*)>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                var src = Regex.Match(script.Groups[1].Value, @"\bsrc\s*=\s*[""']([^""']+)[""']");
                var name = src.Success ? src.Groups[1].Value : Path.GetFileName(page);
                // As in a browser, a failing script is reported and the next one still runs.
                try { engine.Execute(src.Success ? File.ReadAllText(Path.Combine(folder, name)) : script.Groups[2].Value, name); }
                catch (Exception e) { Console.WriteLine($"[webview] {name}: {e.Message}"); }
            }
        }

        // Android hands back the value as JSON text, "null" for undefined or when the script throws.
        static string Evaluate(Engine engine, string script)
        {
            try
            {
                var json = new JsonSerializer(engine).Serialize(engine.Evaluate(script));
                return json.IsUndefined() ? "null" : json.ToString();
            }
            catch (Exception e)
            {
                Console.WriteLine($"[webview] {e.Message}");
                return "null";
            }
        }
    }
}

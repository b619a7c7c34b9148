// Stand-in for the certificate gateway server: answers the routes of IDGCGatewayApi on loopback
// from a data folder laid out by route (GET /a/b is the file <data>/a/b.json), 404 for the rest.
// Usage: Gateway <port> [dataFolder]; the data folder defaults to the data/ shipped beside it.
using System;
using System.IO;
using System.Net;

var port = int.Parse(args[0]);
var root = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Prefixes.Add($"http://localhost:{port}/");
listener.Start();
Console.WriteLine($"Gateway listening on http://127.0.0.1:{port}/");
while (true)
{
    var context = listener.GetContext();
    try
    {
        // AbsolutePath has its dot segments removed already, so the file stays under root.
        var file = Path.Combine(root, context.Request.Url.AbsolutePath.Trim('/') + ".json");
        var found = context.Request.HttpMethod == "GET" && File.Exists(file);
        var body = found ? File.ReadAllBytes(file) : Array.Empty<byte>();
        context.Response.StatusCode = found ? 200 : 404;
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }
    catch (Exception e) { Console.WriteLine(e.Message); } // a request HttpListener already answered itself
}

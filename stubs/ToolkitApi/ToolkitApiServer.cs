// Stand-in for the toolkit content API, which can't be reached from here. It serves the LED content
// and its version from a JSON file (TOOLKIT_CONTENT, else content.json beside this program), read
// anew at every request so that a changed file is a new content release.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace ToolkitApi;

public static class ToolkitApiServer
{
    public static string ContentPath =>
        Environment.GetEnvironmentVariable("TOOLKIT_CONTENT") ?? Path.Combine(AppContext.BaseDirectory, "content.json");

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>Starts serving on 127.0.0.1 and returns the base address.</summary>
    public static string Start(int port)
    {
        var prefix = $"http://127.0.0.1:{port}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                Answer(context);
            }
        });
        return prefix;
    }

    private static void Answer(HttpListenerContext context)
    {
        var path = context.Request.Url!.AbsolutePath.TrimEnd('/');
        string? body = null;
        if (context.Request.HttpMethod == "GET" && path == "/leds/api/led_combinations")
        {
            body = File.ReadAllText(ContentPath);
        }
        else if (context.Request.HttpMethod == "GET" && path == "/leds/api/led_combinations/api_version")
        {
            using var content = JsonDocument.Parse(File.ReadAllText(ContentPath));
            body = JsonSerializer.Serialize(new Dictionary<string, string?>
            {
                ["api_version"] = content.RootElement.GetProperty("api_version").GetString()
            });
        }

        context.Response.StatusCode = body == null ? 404 : 200;
        context.Response.ContentType = "application/json";
        var bytes = Encoding.UTF8.GetBytes(body ?? "{}");
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    public static void Main(string[] args)
    {
        var url = Start(args.Length > 0 ? int.Parse(args[0]) : FreePort());
        Console.WriteLine($"Toolkit API stand-in on {url}, content from {ContentPath}");
        Thread.Sleep(Timeout.Infinite);
    }
}

// STAND-IN for the online receipt service, which can't be had here. It listens on 127.0.0.1 only (port from
// the first argument, 3123 by default), takes the program's WebSocket connections, prints each message it
// receives as one line, answers every login with a refusing loginResult (the service's licence check, which
// here always refuses), and sends each line typed on its standard input to the connection that last logged
// in with that line's connection_key; the end of its input ends it. Plain GET requests are served from its
// folder (the update XML and file).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

string port = args.Length > 0 ? args[0] : "3123";
ConcurrentDictionary<string, WebSocket> registers = new ConcurrentDictionary<string, WebSocket>();
HttpListener listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("listening on 127.0.0.1:" + port);

new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        if (line.Trim() == "")
            continue;
        try
        {
            string key = (string)JsonNode.Parse(line)["Data"]["Receipt"]["connection_key"];
            if (key != null && registers.TryGetValue(key, out WebSocket socket) && socket.State == WebSocketState.Open)
                Send(socket, line);
            else
                Console.WriteLine("no register connected with connection_key " + key);
        }
        catch (Exception e)
        {
            Console.WriteLine("not sent: " + e.Message);
        }
    }
    Environment.Exit(0);
}) { IsBackground = true }.Start();

while (true)
{
    HttpListenerContext context = await listener.GetContextAsync();
    if (context.Request.IsWebSocketRequest)
        _ = Talk(context);
    else
        _ = Task.Run(() => Serve(context));
}

async Task Talk(HttpListenerContext context)
{
    WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
    byte[] buffer = new byte[65536];
    MemoryStream message = new MemoryStream();
    while (socket.State == WebSocketState.Open)
    {
        WebSocketReceiveResult received;
        try { received = await socket.ReceiveAsync(buffer, CancellationToken.None); }
        catch (WebSocketException) { break; }
        if (received.MessageType == WebSocketMessageType.Close)
            break;
        message.Write(buffer, 0, received.Count);
        if (!received.EndOfMessage)
            continue;
        string text = Encoding.UTF8.GetString(message.ToArray());
        message.SetLength(0);
        Console.WriteLine(text);
        try
        {
            JsonNode data = JsonNode.Parse(text);
            if ((string)data["Action"] != "login")
                continue;
            string key = (string)data["Data"]["Key"];
            registers[key] = socket;
            Send(socket, new JsonObject { ["Action"] = "loginResult", ["Data"] = new JsonObject { ["Key"] = key, ["LoggedIn"] = false } }.ToJsonString());
        }
        catch (Exception e)
        {
            Console.WriteLine("not understood: " + e.Message);
        }
    }
    Console.WriteLine("connection closed");
}

void Serve(HttpListenerContext context)
{
    string root = Path.GetFullPath(AppContext.BaseDirectory);
    string file = Path.GetFullPath(Path.Combine(root, context.Request.Url.AbsolutePath.TrimStart('/')));
    bool found = file.StartsWith(root) && File.Exists(file);
    Console.WriteLine("GET " + context.Request.Url.AbsolutePath + (found ? " 200" : " 404"));
    context.Response.StatusCode = found ? 200 : 404;
    if (found)
        context.Response.OutputStream.Write(File.ReadAllBytes(file));
    context.Response.Close();
}

static void Send(WebSocket socket, string text)
{
    lock (socket)
        socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
}

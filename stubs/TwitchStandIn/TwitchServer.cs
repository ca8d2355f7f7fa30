// Stand-in for Twitch (not Twitch itself), on 127.0.0.1: the id site (unique id, authorize, poll,
// revoke), the API (channel, subscriptions) and the IRC chat that the game calls, for one channel
// and a list of subscriber names given at its start.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

public class TwitchServer {
    const string ChannelId = "1001";
    readonly string channel;
    readonly List<string> subscribers;
    readonly ConcurrentDictionary<string, string> tokensByState = new ConcurrentDictionary<string, string>();
    readonly ConcurrentDictionary<string, bool> validTokens = new ConcurrentDictionary<string, bool>();
    readonly List<ChatClient> clients = new List<ChatClient>();
    readonly HttpListener http = new HttpListener();
    TcpListener irc;
    /// <summary>Every request and chat line that comes in.</summary>
    public TextWriter Log = Console.Out;

    public TwitchServer(string channel, IEnumerable<string> subscribers) {
        this.channel = channel;
        this.subscribers = subscribers.ToList();
    }

    /// <summary>Usage: TwitchStandIn CHANNEL [SUBSCRIBER...]; HTTP on 8437, IRC on 6667.</summary>
    public static void Main(string[] args) {
        if (args.Length == 0) {
            Console.WriteLine("usage: TwitchStandIn CHANNEL [SUBSCRIBER...]");
            return;
        }
        new TwitchServer(args[0], args.Skip(1)).Start(8437, 6667);
        Console.WriteLine($"Twitch stand-in for #{args[0]}: http://127.0.0.1:8437, IRC 127.0.0.1:6667");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start(int httpPort, int ircPort) {
        http.Prefixes.Add($"http://127.0.0.1:{httpPort}/");
        http.Start();
        irc = new TcpListener(IPAddress.Loopback, ircPort);
        irc.Start();
        Task.Run(ServeHttp);
        Task.Run(ServeChat);
    }

    public void Stop() {
        http.Stop();
        irc.Stop();
        lock (clients) clients.ForEach(c => c.Tcp.Close());
    }

    async Task ServeHttp() {
        while (http.IsListening) {
            var context = await http.GetContextAsync();
            var request = context.Request;
            Log.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery);
            var (status, body) = Answer(request.Url.AbsolutePath, request);
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
    }

    (int, string) Answer(string path, HttpListenerRequest request) {
        var query = request.QueryString;
        var token = (request.Headers["Authorization"] ?? "").Replace("OAuth ", "");
        if (path == "/uniqueid") return (200, Guid.NewGuid().ToString("N"));
        // Real Twitch asks the person to log in and consent, then redirects to the redirect URI
        // with the token. Here a plain GET approves at once, and the token comes back only through
        // /ownauth/.
        if (path == "/oauth2/authorize") {
            // Opening this page is the person approving: a 30-character token for that state.
            var issued = tokensByState.GetOrAdd(query["state"] ?? "", _ => Guid.NewGuid().ToString("N").Substring(0, 30));
            validTokens[issued] = true;
            return (200, "Bobby's farm may now use your channel. You can close this page.");
        }
        if (path.StartsWith("/ownauth/")) {
            return (200, tokensByState.TryGetValue(path.Substring("/ownauth/".Length), out var t) ? t : "not yet");
        }
        if (path == "/oauth2/revoke" && request.HttpMethod == "POST") {
            return validTokens.TryRemove(query["token"] ?? "", out _) ? (200, "") : (400, "{\"message\":\"Invalid token\"}");
        }
        if (!path.StartsWith("/kraken/")) return (404, "not found");
        if (!validTokens.ContainsKey(token)) return (401, "{\"error\":\"Unauthorized\",\"status\":401}");
        if (path == "/kraken/channel") {
            return (200, JsonSerializer.Serialize(new { _id = ChannelId, name = channel, display_name = channel, status = "On the farm" }));
        }
        if (path == $"/kraken/channels/{ChannelId}/subscriptions") {
            int limit = int.Parse(query["limit"] ?? "25"), offset = int.Parse(query["offset"] ?? "0");
            var page = subscribers.Skip(offset).Take(limit).Select(name => new {
                _id = "sub-" + name, sub_plan = "1000", sub_plan_name = "Farm friend",
                user = new { _id = "user-" + name, name, display_name = name }
            });
            return (200, JsonSerializer.Serialize(new { _total = subscribers.Count, subscriptions = page }));
        }
        return (404, "not found");
    }

    async Task ServeChat() {
        while (true) {
            var tcp = await irc.AcceptTcpClientAsync();
            var client = new ChatClient { Tcp = tcp, Writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true, NewLine = "\r\n" } };
            lock (clients) clients.Add(client);
            _ = Task.Run(() => Chat(client));
        }
    }

    void Chat(ChatClient client) {
        try {
            using var reader = new StreamReader(client.Tcp.GetStream());
            string line;
            while ((line = reader.ReadLine()) != null) {
                var words = line.Split(' ', 3);
                // Real Twitch chat needs a PASS line with an OAuth token before NICK and answers
                // with welcome lines. Here PASS is ignored, any nick is taken and nothing is sent
                // back.
                switch (words[0].ToUpperInvariant()) {
                    case "NICK":
                        client.Nick = words[1];
                        break;
                    case "JOIN":
                        // Real Twitch confirms a JOIN with JOIN and names replies; this stub sends
                        // only a PING.
                        client.Channel = words[1];
                        // Twitch checks now and then that a client is still there.
                        client.Send("PING :tmi.twitch.tv");
                        break;
                    case "PART":
                        client.Channel = null;
                        break;
                    case "PING":
                        client.Send("PONG :tmi.twitch.tv");
                        break;
                    case "PRIVMSG" when words.Length == 3:
                        var badges = subscribers.Contains(client.Nick, StringComparer.OrdinalIgnoreCase) ? "subscriber/1" : "";
                        var relayed = $"@badges={badges};display-name={client.Nick};user-type= :{client.Nick}!{client.Nick}@{client.Nick}.tmi.twitch.tv PRIVMSG {words[1]} {words[2]}";
                        lock (clients) {
                            foreach (var other in clients.Where(c => c != client && c.Channel == words[1])) other.Send(relayed);
                        }
                        break;
                }
                // Logged once handled, so a line in the log has been passed on.
                Log.WriteLine("irc " + (client.Nick ?? "?") + ": " + line);
            }
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
        lock (clients) clients.Remove(client);
    }

    class ChatClient {
        public TcpClient Tcp;
        public StreamWriter Writer;
        public string Nick, Channel;

        public void Send(string line) {
            try {
                Writer.WriteLine(line);
            }
            catch (IOException) { }
        }
    }
}

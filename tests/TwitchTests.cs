/*
 * These tests run the game's Twitch sign-in and chat against a TwitchServer on free local ports,
 * for channel farm with alice and 249 numbered subscribers. SignIn follows the authorize link the
 * game prints, then waits for a new PONG or the error menu. Tests read the server's log under its
 * lock and the saved token in playerprefs.txt. Viewer speaks as a raw IRC client, and each line it
 * sends is followed by a short run of the game.
 */
using System.IO;
using System.Threading;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public sealed class TwitchTests : System.IDisposable {
    /// <summary>
    /// 250 subscribers in all, so at 100 per page the game must fetch offsets 0, 100 and 200.
    /// </summary>
    readonly TwitchServer twitch = new TwitchServer("farm", new[] { "alice" }.Concat(Enumerable.Range(1, 249).Select(i => "sub" + i)));
    readonly StringWriter log = new StringWriter();
    readonly string url;
    /// <summary>
    /// The same IRC port goes to the server and to each Farm, so the game connects there.
    /// </summary>
    readonly int ircPort = Farm.FreePort();

    public TwitchTests() {
        var httpPort = Farm.FreePort();
        url = "http://127.0.0.1:" + httpPort;
        twitch.Log = TextWriter.Synchronized(log);
        twitch.Start(httpPort, ircPort);
    }

    public void Dispose() => twitch.Stop();

    /// <summary>
    /// What the stand-in has logged so far. It logs from other threads through the synchronized
    /// writer, which locks itself, so reading takes the same lock.
    /// </summary>
    string Seen() {
        lock (twitch.Log) return log.ToString();
    }

    Farm Start(string dataPath = null) => new Farm(dataPath, url, ircPort);

    /// <summary>
    /// Each prefs line is key, tab, value, and the 10 characters of the key and tab are cut off.
    /// SingleOrDefault gives null when no token line exists.
    /// </summary>
    static string Token(Farm farm) => File.ReadAllLines(Path.Combine(farm.DataPath, "playerprefs.txt"))
        .Where(l => l.StartsWith("authToken\t")).Select(l => l.Substring(10)).SingleOrDefault();

    /// <summary>
    /// SignIn compares this count before and after, to know that the game answered a new PING.
    /// </summary>
    int Pongs() => Regex.Matches(Seen(), "bobbythegoat: PONG").Count;

    /// <summary>
    /// Connects, and opens the authorize page as the person would; then waits until the game has
    /// joined the chat and answered its PING, or has shown the error menu.
    /// </summary>
    string SignIn(Farm farm) {
        var pongs = Pongs();
        var screen = farm.Type("do TwitchConnection StartConnectingToTwitch");
        // Runs the game in 0.1 s frames for up to 5 s until it prints the browser line.
        for (int i = 0; i < 50 && !screen.Contains("Browser"); i++) screen += farm.Type("wait 0.1");
        var authorize = Regex.Match(screen, "Browser: open (.*)").Groups[1].Value;
        // Fetching the page does what the person's browser would, and 3 s of game time follow.
        new HttpClient().GetStringAsync(authorize).Wait();
        screen += farm.Type("wait 3");
        // Stops early on a new PONG or on the error menu, and otherwise gives up after 5 more
        // seconds.
        for (int i = 0; i < 50 && Pongs() == pongs && !screen.Contains("ErrorMenu"); i++) screen += farm.Type("wait 0.1");
        return screen;
    }

    [Fact]
    public void SignInSavesTheTokenJoinsTheChatAndFetchesEverySubscriberPage() {
        using var farm = Start();
        Assert.Contains("TwitchConnected: canvas shown", SignIn(farm));
        Assert.Equal(30, Token(farm).Length);
        farm.Type("wait 1");
        var seen = Seen();
        Assert.Contains("JOIN #farm", seen);
        Assert.Contains("PRIVMSG #farm :Whello from the farm.", seen);
        // Three pages cover 250 subscribers; an offset of 300 would be past the end.
        foreach (var offset in new[] { 0, 100, 200 }) Assert.Contains("/subscriptions?limit=100&offset=" + offset, seen);
        Assert.DoesNotContain("offset=300", seen);
    }

    [Fact]
    public void AnAnswerThatIsNotA30CharacterTokenShowsTheErrorMenu() {
        using var farm = Start();
        // The private field is set by reflection, pointing the game's own auth URL at a path whose
        // answer is not a 30-character token.
        typeof(TwitchConnection).GetField("ownAuthUrl", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(TwitchConnection.Instance, url + "/wrongpath/");
        var screen = SignIn(farm);
        Assert.Contains("TwitchConnectErrorMenu: canvas shown", screen);
        Assert.DoesNotContain("TwitchConnected: canvas shown", screen);
        Assert.Null(Token(farm));
    }

    [Fact]
    public void ASecondStartSignsInFromTheSavedPrefs() {
        string dataPath;
        using (var farm = Start()) {
            SignIn(farm);
            dataPath = farm.DataPath;
        }
        // Counted after the first Farm has quit, so only a PONG from the second start ends the
        // wait.
        var pongs = Pongs();
        using var next = Start(dataPath);
        for (int i = 0; i < 50 && Pongs() == pongs; i++) next.Type("wait 0.1");
        Assert.Contains("TwitchConnected: canvas shown", next.Screen);
        Assert.DoesNotContain("Browser", next.Screen);
        // One JOIN per start; the second comes from the saved token, with no browser opened.
        Assert.Equal(2, Regex.Matches(Seen(), "bobbythegoat: JOIN #farm").Count);
    }

    [Fact]
    public void DisconnectPartsTheChatRevokesTheTokenAndClearsThePrefs() {
        using var farm = Start();
        SignIn(farm);
        var token = Token(farm);
        farm.Type("do GameController ShowTwitchConnectionMenu true");
        var screen = farm.Type("do TwitchConnection DisconnectedFromTwitch", "wait 0.5");
        Assert.Contains("TwitchConnected: canvas hidden", screen);
        Assert.Contains("MainMenu: canvas shown", screen);
        Assert.Contains("PRIVMSG #farm :Bye everybody!", Seen());
        Assert.Contains("bobbythegoat: PART #farm", Seen());
        Assert.Null(Token(farm));
        var client = new HttpClient();
        client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "OAuth " + token);
        // The old token is now answered with 401.
        Assert.Equal(401, (int) client.GetAsync(url + "/kraken/channel").Result.StatusCode);
        // Signing in again after a disconnect works, and chat commands are heard again.
        SignIn(farm);
        Assert.Contains("Bleat: sound bah plays", Viewer(farm, "alice")("!bah"));
    }

    /// <summary>
    /// A viewer in the channel: each line it says is followed, once the stand-in has passed it on,
    /// by a short wait in the game.
    /// </summary>
    System.Func<string, string> Viewer(Farm farm, string nick) {
        // A raw IRC connection to the server, flushing each line as it is written.
        var say = new StreamWriter(new TcpClient("127.0.0.1", ircPort).GetStream()) { AutoFlush = true };
        string Said(string line) {
            // The log line the server writes when it passes this line on; it is escaped so it
            // matches literally.
            var heard = Regex.Escape($"irc {nick}: {line}{System.Environment.NewLine}");
            var before = Regex.Matches(Seen(), heard).Count;
            say.WriteLine(line);
            // Waits up to 5 s, in 250 steps of 20 ms, for one more such log line, then runs the
            // game 0.2 s to handle it.
            for (int i = 0; i < 250 && Regex.Matches(Seen(), heard).Count == before; i++) Thread.Sleep(20);
            return farm.Type("wait 0.2");
        }
        // NICK and then JOIN put the viewer in #farm before any message is sent.
        say.WriteLine("NICK " + nick);
        Said("JOIN #farm");
        return line => Said("PRIVMSG #farm :" + line);
    }

    [Fact]
    public void ChatCommandsBleatHonkJoinTheWheelAndMakeAnAvatar() {
        using var farm = Start();
        SignIn(farm);
        var say = Viewer(farm, "alice");
        var bah = say("!bah");
        Assert.Contains("Bleat: sound bah plays", bah);
        Assert.Contains("BobbyTag: text \"alice made me say bah!\"", bah);
        // A !horn right after !bah prints no horn; after one more second it does.
        Assert.DoesNotContain("Horn", say("!horn"));
        farm.Type("wait 1");
        Assert.Contains("BobbyTag: text \"alice made me sound the horn!\"", say("!horn"));
        Assert.Contains("JoinLog: text \"alice joined", say("!join"));
        // alice is among the subscribers, so her single wheel entry is marked true.
        Assert.Equal(new[] { true }, GiveawayWheel.Instance.contestantsSubStatus);
        say("!joinharem");
        Assert.Equal("alice", ViewerAvatars.Instance.activeViewerAvatars.Single().userName);
        Assert.Contains("bobbythegoat: PONG tmi.twitch.tv", Seen());
    }

    [Fact]
    public void OnlyExactCommandsCount() {
        using var farm = Start();
        SignIn(farm);
        var say = Viewer(farm, "bob");
        // Extra characters, arguments or a missing ! each fail to count; the plain bah still
        // reaches the chat.
        foreach (var line in new[] { "!bahh", "!bah:hi", "!join me", "!joinharem please", "bah" }) {
            Assert.DoesNotMatch("Bleat|JoinLog|AvatarNameTag", say(line));
        }
        Assert.Contains("bob: PRIVMSG #farm :bah", Seen());
    }
}

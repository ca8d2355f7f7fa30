/*
 * Runs a plain-TCP IRC client for Twitch chat. TwitchConnection sets channelName; once it is set,
 * Update connects, or reconnects whenever the client drops. Each frame at most one line is read:
 * PINGs are answered, and PRIVMSG and WHISPER lines are parsed for the sender's name and
 * subscriber badge. Known commands are then passed to the goat, the giveaway wheel or the viewer
 * avatars. While channelName is empty, Start, Update and Disconnect do nothing; Disconnect empties
 * it.
 */
using System.Collections.Generic;
using System;
using System.Net.Sockets;
using System.IO;
using UnityEngine;

public class TwitchChat : MonoBehaviour
{
    public static TwitchChat Instance;

    /// <summary>
    /// The reader and writer wrap this client's stream and are replaced together in Connect.
    /// </summary>
    TcpClient twitchClient;
    StreamReader reader;
    StreamWriter writer;

    [SerializeField]
    BoyGoatBobby boyGoatBobby;

    public string username;
    public string password;
    public string channelName;
    [SerializeField]
    string ircHost = "irc.chat.twitch.tv";
    [SerializeField]
    int ircPort = 6667;

    void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        if (channelName.Length == 0)
        {
            return;
        }
        Connect();
    }

    // Update is called once per frame
    void Update()
    {
        if (channelName.Length == 0)
        {
            return;
        }
        if (twitchClient == null || !twitchClient.Connected)
        {
            Connect();
        }
        ReadChat();
    }

    void OnApplicationQuit()
    {
        Disconnect();
    }

    void Connect()
    {
        // A dropped client is closed before it is replaced, which also closes its reader and writer.
        if (twitchClient != null)
        {
            twitchClient.Close();
        }
        // The TcpClient constructor connects right away and blocks the frame until the connection
        // is made.
        twitchClient = new TcpClient(ircHost, ircPort);
        reader = new StreamReader(twitchClient.GetStream());
        writer = new StreamWriter(twitchClient.GetStream());

        // Request tags so we'll know who whispered to Bobby Boy
        writer.WriteLine("CAP REQ :twitch.tv/commands twitch.tv/membership twitch.tv/tags");
        writer.Flush();

        // PASS is sent before NICK, as IRC sign-in needs, and JOIN comes after both. The channel
        // name gets a "#" in front.
        writer.WriteLine("PASS " + password);
        writer.WriteLine("NICK " + username);
        writer.WriteLine("JOIN #" + channelName);
        writer.Flush();
        // The greeting reads channelInfo, which is already loaded, since channelName is only ever
        // set from channelInfo.
        SendChatMessage("Whello from the farm. !bah, !horn, !joinharem. I know you wanna make my only famivy happy, <3 " + TwitchConnection.Instance.channelInfo.display_name);
    }

    public void Disconnect()
    {
        if (channelName.Length == 0)
        {
            return;
        }
        // The goodbye goes out before PART, while the client is still in the channel.
        SendChatMessage("Bye everybody! Hope to see you soon again!");

        //if the connection hasn't occured, writer is not initialized. don't leave channel in that case.
        if (writer != null)
        {
            writer.WriteLine("PART #" + channelName);
            writer.Flush();
            twitchClient.Close();
        }
        // Update stays idle until a new sign-in sets the channel again, and then reconnects.
        channelName = "";
    }

    void ReadChat()
    {
        // ReadLine is called only when bytes are waiting, so an idle connection does not stall the
        // main thread. One line is handled per frame.
        if (twitchClient.Available > 0)
        {
            var message = reader.ReadLine();

            if (message.StartsWith("PING"))
            {
                writer.WriteLine("PONG tmi.twitch.tv");
                writer.Flush();
            }
            else if (message.Contains("PRIVMSG") || message.Contains("WHISPER"))
            {
                bool isWhisper = false;
                if (message.Contains("WHISPER"))
                {
                    isWhisper = true;
                }
                // It is a message: "@tags :prefix PRIVMSG #channel :text". Tag values and the text may
                // hold ':', so the line is cut only at the first two " :".
                var splitPoint = message.Split(new string[] { " :" }, 3, StringSplitOptions.None);
                // The tags are key=value pairs split on ';'. The first key keeps the leading '@'.
                // For example, "@badges=subscriber/0;display-name=Ann" gives the keys "@badges"
                // and "display-name".
                var userTags = splitPoint[0].Split(new char[] { ';' });
                Dictionary<string, string> userTagsDictionary = new Dictionary<string, string>();
                for (int i = 0; i < userTags.Length; i++)
                {
                    var userTagSplitPoint = userTags[i].Split(new char[] { '=' });
                    userTagsDictionary.Add(userTagSplitPoint[0], userTagSplitPoint[1]);
                }
                // Both lookups depend on the tags asked for in Connect's CAP REQ. A line without
                // them throws.
                string chatName = userTagsDictionary["display-name"];

                bool isSubscriber = userTagsDictionary["@badges"].Contains("subscriber");

                if (chatName.Length == 0)
                {
                    // With an empty display-name, the sender is taken from the prefix, up to the
                    // '!'. For example, "ann!ann..." gives "ann".
                    chatName = splitPoint[1].Substring(0, splitPoint[1].IndexOf('!'));
                }
                message = splitPoint[2];
                // The text is lowercased, so "!BAH" matches "!bah".
                GameInputs(chatName, message.ToLower(), isWhisper, isSubscriber);
            }
        }
    }

    /// <summary>
    /// The length check together with the prefix test means the whole message must equal the
    /// command. "!bah" and "!horn" are ignored while either goat sound is playing.
    /// </summary>
    void GameInputs(string chatName, string ChatInputs, bool isWhisper, bool isSubscriber)
    {
        if (ChatInputs.Length == 4 && ChatInputs.Substring(0, 4) == "!bah" && !boyGoatBobby.sound.isPlaying && !boyGoatBobby.hornSound.isPlaying)
        {
            // Boyo says a single "bah"
            boyGoatBobby.SayBah(chatName);
        }
        else if (ChatInputs.Length == 5 && ChatInputs.Substring(0, 5) == "!horn" && !boyGoatBobby.sound.isPlaying && !boyGoatBobby.hornSound.isPlaying)
        {
            // Boyo goes toot-ie-toot-ie-toot-ie-too!
            boyGoatBobby.SoundHorn(chatName);
        }
        else if (ChatInputs.Length == 5 && ChatInputs.Substring(0, 5) == "!join")
        {
            // Wheel of fortune draw
            GiveawayWheel.Instance.AddContestant(chatName, isSubscriber);
        }
        else if (ChatInputs.Length == 10 && ChatInputs.Substring(0, 10) == "!joinharem")
        {
            // Harem! (old version)
            ViewerAvatars.Instance.AddNewViewerAvatar(chatName);
        }
    }

    public void SendChatMessage(string chatName, string message, bool isWhisper)
    {
        string firstChatMessageParts = "PRIVMSG #{0} :@";
        if (isWhisper)
        {
            firstChatMessageParts = "PRIVMSG #{0} :/w ";
        }
        writer.WriteLine(string.Format(firstChatMessageParts + "{1} {2}", channelName, chatName, message));
        writer.Flush();
    }

    public void SendChatMessage(string message)
    {
        writer.WriteLine(string.Format("PRIVMSG #{0} :{1}", channelName, message));
        writer.Flush();
    }
}

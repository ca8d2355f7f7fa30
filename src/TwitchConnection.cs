/*
 * Signs the streamer in to Twitch and loads the channel's data. Sign-in fetches an id from
 * uniqueIdUrl and opens the Twitch authorize page with that id as state. It then polls ownAuthUrl
 * with the id until a token comes back, and stores the token and id in PlayerPrefs. With both
 * present, the Kraken v5 channel request fills channelInfo and sets TwitchChat's channelName,
 * which makes chat connect. That request also starts paging in subscriptions. Disconnecting leaves
 * chat, revokes the token and clears all of this state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class TwitchConnection : MonoBehaviour
{
    public static TwitchConnection Instance;

    [Header("Twitch App/Game settings")]
    [SerializeField]
    TwitchChat twitchChat;
    [SerializeField]
    string clientId;
    [SerializeField]
    string redirectURI;
    [SerializeField]
    string scope;
    [SerializeField]
    string uniqueIdUrl;
    [SerializeField]
    string ownAuthUrl;
    [SerializeField]
    bool forceVerify = true;
    [SerializeField]
    string apiUrl = "https://api.twitch.tv";
    [SerializeField]
    string idUrl = "https://id.twitch.tv";

    string ownAuthId;
    string authToken;
    /// <summary>
    /// Start of the current sign-in attempt; CheckAuthCodeWithUniqueId measures its three-minute
    /// polling window from here.
    /// </summary>
    float firstTimeTriedToAuth;
    public TwitchChannelInfo channelInfo;
    bool isConnectedToTwitch;
    string userid;
    string username;
    List<TwitchSubscription> subscriptions = new List<TwitchSubscription>();

    void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // Saved tokens are loaded first so the channel request can use them. PlayerPrefs.GetString
        // returns "" for a missing key, so on a first run the request ends at once.
        FetchSavedAuthTokens();
        StartCoroutine(RequestTwitchConnectionInfo());
    }

    public void StartConnectingToTwitch()
    {
        if (!isConnectedToTwitch)
        {
            // Each new attempt resets the polling window.
            firstTimeTriedToAuth = Time.realtimeSinceStartup;
            StartCoroutine(RequestUniqueIdAndCallTwitchAuth());
        }
        else
        {
            GameController.Instance.ShowTwitchConnectionMenu(isConnectedToTwitch);
        }
    }

    public void SaveTwitchAuthToken(string newAuthToken)
    {
        // Only a token of exactly 30 characters is accepted. Any other length shows the error and
        // leaves the state unchanged.
        if (newAuthToken.Length != 30)
        {
            GameController.Instance.ShowTwitchConnectErrorMessage();
            return;
        }
        authToken = newAuthToken;
        isConnectedToTwitch = true;
        PlayerPrefs.SetString("authToken", authToken);
        GameController.Instance.ShowTwitchConnected();
        StartCoroutine(RequestTwitchConnectionInfo());
    }

    void FetchSavedAuthTokens()
    {
        authToken = PlayerPrefs.GetString("authToken");
        ownAuthId = PlayerPrefs.GetString("ownAuthId");
        if (authToken.Length > 0 && ownAuthId.Length > 0)
        {
            isConnectedToTwitch = true;
            GameController.Instance.ShowTwitchConnected();
        }
    }

    /// <summary>
    /// The chat is left first, while channelName and the writer are still set. StartCoroutine runs
    /// the revoke up to its first yield at once, so its URL is built with authToken before the
    /// token is nulled below.
    /// </summary>
    public void DisconnectedFromTwitch()
    {
        // Disconnect chat from channel
        TwitchChat.Instance.Disconnect();
        // Revoke Twitch authentication
        StartCoroutine(RequestTwitchRevoke());
        // Delete everything from memory, just to be safe
        authToken = null;
        ownAuthId = null;
        subscriptions.Clear();
        PlayerPrefs.DeleteKey("authToken");
        PlayerPrefs.DeleteKey("ownAuthId");
        isConnectedToTwitch = false;
        // Update menu
        GameController.Instance.HideTwitchConnected();
        GameController.Instance.ShowMainMenu();
    }

    IEnumerator RequestTwitchRevoke()
    {
        // Passing a WWWForm makes this a POST, although the form itself is empty.
        using (WWW www = new WWW(idUrl + "/oauth2/revoke?client_id=" + clientId + "&token=" + authToken, new WWWForm()))
        {
            yield return www;
        }
    }

    IEnumerator RequestTwitchConnectionInfo()
    {
        if (authToken.Length == 0 || ownAuthId.Length == 0)
        {
            // If user hasn't logged to twitch do nothing
            yield break;
        }

        using (WWW www = new WWW(apiUrl + "/kraken/channel", null, GetRequestHeaders(true)))
        {
            yield return www;
            // Success is judged only by the STATUS header containing "200". Anything else is
            // logged and the chain stops here.
            // A failed request has no headers at all, and that takes the error branch too.
            if (!www.responseHeaders.TryGetValue("STATUS", out string status) || !status.Contains("200"))
            {
                Debug.Log("Error happened, status code: " + status);
                Debug.Log("Error happened, text: " + www.text);
                yield break;
            }
            else
            {
                // JsonUtility fills the fields whose names match the JSON keys. Setting
                // channelName makes TwitchChat connect on its next Update.
                channelInfo = JsonUtility.FromJson<TwitchChannelInfo>(www.text);
                twitchChat.channelName = channelInfo.name;
                userid = channelInfo._id;
                StartCoroutine(GetSubscriptionUsers());
            }
        }
    }

    /// <summary>
    /// Fetches pages of 100 and appends each to subscriptions. With _total 250, pages are read at
    /// offsets 0, 100 and 200; then 300 is not less than 250 and paging stops. A page without a 200
    /// status ends the chain.
    /// </summary>
    IEnumerator GetSubscriptionUsers(int offset = 0)
    {
        int limit = 100;
        using (WWW www = new WWW(apiUrl + "/kraken/channels/" + userid + "/subscriptions?limit=" + limit + "&offset=" + offset, null, GetRequestHeaders(true)))
        {
            yield return www;
            // If page doesn't have 200 status its not a success, do nothing with results
            if (!www.responseHeaders.TryGetValue("STATUS", out string status) || !status.Contains("200"))
            {
                yield break;
            }
            TwitchChannelSubscriberResponse tcsr = JsonUtility.FromJson<TwitchChannelSubscriberResponse>(www.text);
            subscriptions.AddRange(tcsr.subscriptions);
            if (tcsr._total > offset + limit)
            {
                //Get rest of the users
                StartCoroutine(GetSubscriptionUsers(offset + limit));
            }
        }
    }

    IEnumerator RequestUniqueIdAndCallTwitchAuth()
    {
        if (uniqueIdUrl.Length == 0)
        {
            // No url was given, escape method
            yield break;
        }
        using (WWW www = new WWW(uniqueIdUrl))
        {
            yield return www;
            // The response body is used as-is for the id, both here and in the saved PlayerPrefs
            // entry.
            ownAuthId = www.text;
            PlayerPrefs.SetString("ownAuthId", www.text);
            OpenTwitchAuthPage();
            StartCoroutine(CheckAuthCodeWithUniqueId());
        }
    }

    IEnumerator CheckAuthCodeWithUniqueId()
    {
        // Polls every 2 seconds for the first 60 seconds, then every 4 seconds. Each poll starts
        // the next one as a new coroutine, and polling stops without notice after 180 seconds.
        float timePassed = Time.realtimeSinceStartup - firstTimeTriedToAuth;
        if (timePassed < 180) // 3 minutes
        {
            float secondsToWait = 2f;
            if (timePassed > 60.0f) // After 1 min
            {
                secondsToWait = 4;
            }
            yield return new WaitForSecondsRealtime(secondsToWait);
            using (WWW www = new WWW(ownAuthUrl + ownAuthId))
            {
                yield return www;
                // "-1" and "not yet" mean no token yet. Any other text goes to
                // SaveTwitchAuthToken, which checks its length.
                if (www.text != "-1" && www.text != "not yet")
                {
                    // Save given auth token
                    SaveTwitchAuthToken(www.text);
                }
                else
                {
                    StartCoroutine(CheckAuthCodeWithUniqueId());
                }
            }
        }
    }

    /// <summary>
    /// True gives the "OAuth " prefix and false gives "Bearer "; every call in this class passes
    /// true. The Accept header asks for v5 either way.
    /// </summary>
    Dictionary<string, string> GetRequestHeaders(bool v5)
    {
        string tokenType = "Bearer ";
        if (v5)
        {
            tokenType = "OAuth ";
        }
        return new Dictionary<string, string>()
        {
            { "Client-ID", clientId},
            { "Authorization", tokenType + authToken},
            { "Accept", "application/vnd.twitchtv.v5+json"}
        };
    }

    void DebugResponseHeaders(Dictionary<string, string> responseHeaders)
    {
        foreach (KeyValuePair<string, string> pair in responseHeaders)
        {
            Debug.Log("KeyValuePair: " + pair.Key + ": " + pair.Value);
        }
    }

    void OpenTwitchAuthPage()
    {
        // The same ownAuthId sent as state is later appended to ownAuthUrl for polling.
        // forceVerify is written as lowercase "true" or "false".
        Application.OpenURL(idUrl + "/oauth2/authorize?response_type=token&client_id=" + clientId + "&redirect_uri=" + redirectURI + "&scope=" + scope + "&force_verify=" + forceVerify.ToString().ToLower() + "&state=" + ownAuthId);
    }
}

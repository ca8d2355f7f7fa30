using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// JsonUtility fills these by matching field names to JSON keys, so the names must stay as the API
/// writes them.
/// </summary>
[Serializable]
public class TwitchConnectionTokenInfo
{
    public TwitchToken token;
}

[Serializable]
public class TwitchAuthorization
{
    public List<string> scopes;
    // JsonUtility cannot fill a DateTime, so the times are kept as the API's text.
    public string created_at;
    public string updated_at;
}

[Serializable]
public class TwitchToken
{
    public bool valid;
    public TwitchAuthorization authorization;

    public string user_name;
    public string user_id;
    public string client_id;
    public int expires_in;
}

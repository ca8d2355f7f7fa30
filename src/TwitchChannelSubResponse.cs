using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One page of subscribers. _total counts all of them, not just this page, and GetSubscriptionUsers
/// compares it against the offset to decide whether to fetch more.
/// </summary>
[Serializable]
public class TwitchChannelSubscriberResponse
{
    public int _total;
    public List<TwitchSubscription> subscriptions;
}

[Serializable]
public class TwitchUser
{
    public string _id;
    public string bio;
    // JsonUtility cannot fill a DateTime, so the times are kept as the API's text.
    public string created_at;
    public string display_name;
    public string logo;
    public string name;
    public string type;
    public string updated_at;
}

[Serializable]
public class TwitchSubscription
{
    public string _id;
    public string created_at;
    public string sub_plan;
    public string sub_plan_name;
    /// <summary>
    /// The nested user object is filled from the same JSON by field name.
    /// </summary>
    public TwitchUser user;
}

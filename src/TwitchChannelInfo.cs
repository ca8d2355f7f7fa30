using System;
using UnityEngine;

/// <summary>
/// JsonUtility matches fields to JSON keys by name, so these names mirror the API's keys. Keys
/// absent from a response leave the default value.
/// </summary>
[Serializable]
public class TwitchChannelInfo
{
	// Returning
	public bool mature;
	public string status;
	public string broadcaster_language;
	public string broadcaster_software;
	public string display_name;
	public string game;
	public string language;
	public string _id;
	public string name;
	// JsonUtility cannot fill a DateTime, so the times are kept as the API's text.
	public string created_at;
	public string updated_at;
	public bool partner;
	public string logo;
	public string video_banner;
	public string profile_banner;
	public string profile_banner_background_color;
	public string url;
	public int views;
	public int followers;

	// Not Returning
	public string broadcaster_type;
	public string description;
	public bool private_video;
	public bool privacy_options_enabled;
	public string stream_key;
	public string email;
}

using System;
using System.Text;
using UnityEngine;

public static class Utils
{
	/// <summary>The file of that name in the app's data folder.</summary>
	public static string Path(string name)
	{
		return System.IO.Path.Combine(Application.persistentDataPath, name);
	}

	public static string Base64Encode(string text)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
	}

	public static string Base64Decode(string base64)
	{
		return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
	}

	/// <summary>The device's model and system, sent with uploads, rates and reports.</summary>
	public static string Device()
	{
		return SystemInfo.deviceModel + "; " + SystemInfo.operatingSystem;
	}
}

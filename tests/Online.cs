/*
 * Starts a MapServer on a free loopback port and gives a Player on a new data folder its address.
 * Upload and Count reach the same server over plain HTTP, the way another user's client would, so
 * tests can seed maps and check totals without going through the UI. File reads what the player
 * saved. Dispose stops the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using SimpleJSON;

/// <summary>The map server stand-in on a free port, and a player given its address.</summary>
class Online : IDisposable
{
	public readonly MapServer server;
	public readonly string url, data = Temp.Dir();
	public readonly Player player;

	public Online()
	{
		// Port 0 lets the OS choose a free port. The probe is stopped before MapServer binds that
		// port.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		server = new MapServer(port);
		url = "http://127.0.0.1:" + port + "/";
		player = new Player(data, url);
	}

	/// <summary>Publishes a map as another user's editor would.</summary>
	public void Upload(string name, string author = "Bob", string mapID = null, string uid = "other")
	{
		JSONClass map = new JSONClass();
		map["mapName"] = name;
		map["author"] = author;
		// mapID defaults to the name, so a second upload of the same name targets the same map.
		// The republish test relies on this to reach version 2.
		map["mapID"] = mapID ?? name;
		// Blocks on Result and throws on a non-success status, so a refused upload fails the test
		// at this call. The map JSON travels Base64-encoded.
		using (HttpClient client = new HttpClient())
			client.PostAsync(url + "upload.php", new FormUrlEncodedContent(new Dictionary<string, string>
			{
				["data"] = Utils.Base64Encode(map.ToString()), ["id"] = "0", ["uid"] = uid
			})).Result.EnsureSuccessStatusCode();
	}

	/// <summary>How many maps the server holds.</summary>
	public int Count()
	{
		// The mapList reply is Base64 text. Once decoded, it is JSON with a count field.
		using (HttpClient client = new HttpClient())
			return JSONNode.Parse(Utils.Base64Decode(client.PostAsync(url + "mapList.php", new FormUrlEncodedContent(new Dictionary<string, string>()))
				.Result.Content.ReadAsStringAsync().Result))["count"].AsInt;
	}

	public string File(string name)
	{
		string path = Path.Combine(data, name);
		// Returns null for a missing file, which lets tests confirm a deletion with Assert.Null.
		return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : null;
	}

	public void Dispose()
	{
		server.Stop();
	}
}

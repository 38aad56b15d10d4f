// Stand-in for the game's maps web service (upload.php, mapList.php, downloadMap.php, rate.php,
// report.php): serves on 127.0.0.1 with .NET's HttpListener and keeps maps, votes and reports in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

public class MapServer
{
	class Map
	{
		public int id, owner, downloads, version = 1;
		public string name, author, mapID, created, updated, json;
		public Dictionary<int, int> votes = new Dictionary<int, int>();
	}

	readonly HttpListener listener = new HttpListener();
	readonly List<Map> maps = new List<Map>();
	readonly Dictionary<string, int> users = new Dictionary<string, int>();
	public readonly List<string> reports = new List<string>();
	int lastUser, lastMap, lastVote;
	long lastStamp;

	public MapServer(int port)
	{
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		listener.BeginGetContext(Serve, null);
	}

	public static void Main(string[] args)
	{
		new MapServer(int.Parse(args[0]));
		Console.WriteLine("Map server on http://127.0.0.1:" + args[0] + "/");
		System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
	}

	public void Stop()
	{
		listener.Close();
	}

	void Serve(IAsyncResult result)
	{
		HttpListenerContext context;
		try
		{
			context = listener.EndGetContext(result);
			listener.BeginGetContext(Serve, null);
		}
		catch (Exception)
		{
			return;
		}
		string answer;
		var form = HttpUtility.ParseQueryString(new System.IO.StreamReader(context.Request.InputStream).ReadToEnd());
		lock (maps)
			answer = Answer(context.Request.Url.AbsolutePath.TrimStart('/'), form);
		if (answer == null)
			context.Response.StatusCode = 404;
		byte[] body = Encoding.UTF8.GetBytes(answer ?? "Not Found");
		context.Response.OutputStream.Write(body, 0, body.Length);
		context.Response.Close();
	}

	/// <summary>The id given to that uid; a new one for an unknown uid.</summary>
	int User(System.Collections.Specialized.NameValueCollection form)
	{
		string uid = form["uid"] ?? "";
		int id;
		if (!users.TryGetValue(uid, out id))
		{
			int.TryParse(form["id"], out id);
			users[uid] = id = id == 0 ? ++lastUser : id;
		}
		return id;
	}

	string Stamp()
	{
		lastStamp = Math.Max(lastStamp + 1, DateTime.UtcNow.Ticks / 10000);
		return new DateTime(lastStamp * 10000).ToString("yyyy-MM-dd HH:mm:ss.fff");
	}

	static string Base64(string text)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
	}

	static string Text(string base64)
	{
		return Encoding.UTF8.GetString(Convert.FromBase64String(base64 ?? ""));
	}

	static double Rate(Map m)
	{
		return m.votes.Count == 0 ? 0 : (double)m.votes.Values.Sum() / m.votes.Count;
	}

	string Answer(string call, System.Collections.Specialized.NameValueCollection form)
	{
		int user = User(form);
		switch (call)
		{
			case "upload.php":
				JsonNode data = JsonNode.Parse(Text(form["data"]));
				string name = data["mapName"]?.ToString(), author = data["author"]?.ToString(), mapID = data["mapID"]?.ToString();
				Map map = maps.Find(m => m.mapID == mapID);
				int error = maps.Any(m => m.mapID != mapID && m.name == name) ? 1
					: maps.Any(m => m.owner != user && m.author == author) ? 2 : 0;
				if (error == 0)
				{
					if (map == null)
					{
						map = new Map { id = ++lastMap, owner = user, mapID = mapID, created = Stamp() };
						map.updated = map.created;
						maps.Add(map);
					}
					else
					{
						map.version++;
						map.updated = Stamp();
					}
					map.name = name;
					map.author = author;
					map.json = data.ToJsonString();
				}
				return new JsonObject { ["id"] = user, ["error"] = error }.ToJsonString();
			case "mapList.php":
				int page;
				int.TryParse(form["page"], out page);
				string sort = form["sort"] ?? "i1";
				IEnumerable<Map> list = sort[0] == 'n' ? maps.OrderBy(m => m.name, StringComparer.Ordinal)
					: sort[0] == 'd' ? maps.OrderBy(m => m.downloads) : sort[0] == 'r' ? maps.OrderBy(Rate) : maps.OrderBy(m => m.id);
				if (sort.EndsWith("1"))
					list = list.Reverse();
				JsonArray rows = new JsonArray(list.Skip(page * 100).Take(100).Select(m => (JsonNode)new JsonObject
				{
					["i"] = m.id, ["m"] = m.name, ["a"] = m.author, ["t"] = m.created, ["u"] = m.updated, ["r"] = m.votes.Values.Sum(),
					["c"] = m.votes.Count, ["d"] = m.downloads, ["f"] = m.mapID, ["v"] = m.version
				}).ToArray());
				return Base64(new JsonObject { ["count"] = maps.Count, ["maps"] = rows }.ToJsonString());
			case "downloadMap.php":
				Map wanted = maps.Find(m => m.id.ToString() == form["mid"]);
				if (wanted == null)
					return new JsonObject { ["id"] = user, ["error"] = 1 }.ToJsonString();
				wanted.downloads++;
				return new JsonObject { ["id"] = user, ["map"] = Base64(wanted.json) }.ToJsonString();
			case "rate.php":
				Map rated = maps.Find(m => m.id.ToString() == form["map"]);
				int rid, rate;
				int.TryParse(form["rid"], out rid);
				int.TryParse(form["rate"], out rate);
				if (rated == null || rate < 1 || rate > 5)
					return new JsonObject { ["id"] = user, ["error"] = 1 }.ToJsonString();
				if (!rated.votes.ContainsKey(rid))
					rid = ++lastVote;
				rated.votes[rid] = rate;
				return new JsonObject { ["id"] = user, ["rid"] = rid }.ToJsonString();
			case "report.php":
				string report = "report on map " + form["mid"] + " v" + form["v"] + " from user " + user + " (" + form["device"] + "): "
					+ Text(form["title"]) + ": " + Text(form["message"]);
				reports.Add(report);
				Console.WriteLine(report);
				return new JsonObject { ["id"] = user }.ToJsonString();
		}
		return null;
	}
}

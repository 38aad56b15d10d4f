/// <summary>
/// One map: a row of the server's list, an entry of downloadedmaps.bin or myrates.bin, or a map of
/// the editor's index.
/// </summary>
public class Item
{
	public int id;
	public string name;
	public string author;
	public string date;
	public string update;
	public int rate;
	public int count;
	public int downloads;
	public string filename;
	public int version;
	public int myrate;
	public int rateID;
	public int steps;
	public bool tested;

	public Item()
	{
	}

	/// <summary>
	/// The fields of a server row in the order WaitForRequest passes them: i, m, a, t, u, r, c, d, f, v.
	/// </summary>
	public Item(int id, string name, string author, string date, string update, int rate, int count, int downloads, string filename, int version)
	{
		this.id = id;
		this.name = name;
		this.author = author;
		this.date = date;
		this.update = update;
		this.rate = rate;
		this.count = count;
		this.downloads = downloads;
		this.filename = filename;
		this.version = version;
	}
}

using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Temp
{
	/// <summary>A new, empty data folder.</summary>
	public static string Dir()
	{
		return Path.Combine(Path.GetTempPath(), "rabbit-tests", Guid.NewGuid().ToString());
	}
}

static class PlayerExtensions
{
	/// <summary>Runs the commands, one a line, and gives what the last one printed.</summary>
	public static string Do(this Player player, string commands)
	{
		string output = null;
		foreach (string line in commands.Split('\n'))
			output = player.Run(line);
		return output;
	}
}

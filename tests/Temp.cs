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

namespace LevelCreator
{
	public class TestLevelStart
	{
		// Set while the editor's map is played as a test; the start menu clears it.
		public static bool testLevel = false;
	}
}

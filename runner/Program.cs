// Plays Unity's part for the game (filled in by its issue).
public static class Program
{
	public static int Main(string[] args)
	{
		return 0;
	}
}

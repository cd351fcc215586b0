// Stand-in for the game's HTTP server (filled in by its issue).
public static class Program
{
	public static int Main(string[] args)
	{
		return 0;
	}
}

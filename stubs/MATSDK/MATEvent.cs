// Stand-in for the MAT ad-tracking SDK: an event to measure, kept as it is given.
namespace MATSDK
{
	public class MATEvent
	{
		public string name;

		public MATEvent(string name)
		{
			this.name = name;
		}
	}
}

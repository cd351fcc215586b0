// Stand-in for the anti-cheat kit: the per-value keys of the masked types.
using System;
using System.Threading;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	static class ObscuredKey
	{
		static int s_Seed = Environment.TickCount;

		// A key of its own for each value that is set.
		public static int Next()
		{
			int key = Interlocked.Add(ref s_Seed, 0x3C6EF35F) * 1103515245 + 12345;
			return key == 0 ? 0x5A5A5A5A : key;
		}
	}
}

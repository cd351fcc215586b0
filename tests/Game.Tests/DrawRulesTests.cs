// Rules of the game's random draws: seeded generators (battle and multiplayer replay the same draws from
// the same seed) and the weighted picker (drops, AI choices).
using System.Linq;
using Xunit;

namespace Game.Tests
{
	[Collection("RulesTests")]
	public class DrawRulesTests
	{
		// a generator repeats its sequence from the same seed whatever else draws from the shared Random;
		// Fixation repeats one value
		[Fact]
		public void SeededGeneratorIsReproducible()
		{
			var a = new sysRandom();
			var b = new sysRandom();
			a.SetSeed(1234);
			b.SetSeed(1234);
			var seqA = Enumerable.Range(0, 8).Select(i => a.Range(0, 1000)).ToArray();
			var seqB = Enumerable.Range(0, 8).Select(i => { UnityEngine.Random.Range(0, 1000); return b.Range(0, 1000); }).ToArray();
			Assert.Equal(seqA, seqB);
			Assert.True(seqA.Distinct().Count() > 1);

			b.Fixation = true;
			float f = b.Range(0f, 1f);
			Assert.Equal(f, b.Range(0f, 1f));
		}

		// weighted selection follows the weights; zero weights are never drawn; no positive total draws nothing (0)
		[Theory]
		[InlineData(new[] { 1f, 3f }, new[] { 0.25f, 0.75f })]
		[InlineData(new[] { 0f, 2f, 0f }, new[] { 0f, 1f, 0f })]
		[InlineData(new[] { 0f, 0f }, new[] { 0f, 0f })]
		public void WeightedSelection(float[] weights, float[] shares)
		{
			var table = weights.Select((w, i) => new sysProbSelector<int>.Prob(i + 1, w)).ToList();
			var sel = new sysProbSelector<int>(table, (x, y) => x == y);
			sel.Initialize();
			sel.SetRandom(99);
			const int draws = 4000;
			var counts = new int[weights.Length + 1];
			for( int i = 0; i < draws; i++ ) counts[sel.Select()]++;
			for( int i = 0; i < weights.Length; i++ ) Assert.InRange(counts[i + 1] / (float)draws, shares[i] - 0.03f, shares[i] + 0.03f);
			Assert.Equal(shares.Sum() > 0 ? 0 : draws, counts[0]);
		}
	}
}

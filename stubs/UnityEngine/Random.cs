// Stand-in for UnityEngine.Random: a seedable generator whose whole state is the one int `seed`
// (reading seed and writing it back later resumes the same sequence).
using System;

namespace UnityEngine
{
	public sealed class Random
	{
		private static int s_State = Environment.TickCount;

		public struct State
		{
			internal int s;
		}

		// The generator's state; setting it restarts the sequence from there.
		public static int seed
		{
			get { return s_State; }
			set { s_State = value; }
		}

		public static State state
		{
			get { State st; st.s = s_State; return st; }
			set { s_State = value.s; }
		}

		// Steps the state (LCG) and returns a mixed 32-bit value.
		private static uint Next()
		{
			unchecked
			{
				s_State = s_State * 1664525 + 1013904223;
				uint z = (uint)s_State;
				z ^= z >> 16;
				z *= 0x85EBCA6B;
				z ^= z >> 13;
				z *= 0xC2B2AE35;
				z ^= z >> 16;
				return z;
			}
		}

		// A float in [0, 1], both ends included.
		public static float value { get { return (Next() >> 8) / 16777215f; } }

		// min and max both included.
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// min included, max excluded; when max < min the result is in (max, min]; equal bounds give min.
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			if (min < max)
			{
				ulong span = (ulong)((long)max - (long)min);
				return (int)((long)min + (long)(Next() % span));
			}
			ulong back = (ulong)((long)min - (long)max);
			return (int)((long)min - (long)(Next() % back));
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float a = value * 2f * Mathf.PI;
				float r = Mathf.Sqrt(value);
				return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a));
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = value * 2f - 1f;
				float a = value * 2f * Mathf.PI;
				float r = Mathf.Sqrt(1f - z * z);
				return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
			}
		}

		public static Vector3 insideUnitSphere
		{
			get { return onUnitSphere * Mathf.Pow(value, 1f / 3f); }
		}

		public static Quaternion rotation
		{
			get
			{
				float u1 = value, u2 = value * 2f * Mathf.PI, u3 = value * 2f * Mathf.PI;
				float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
				return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
			}
		}
	}
}

// Stand-in for the Unity engine: Random, the engine's seeded random numbers.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static int s_Seed = Environment.TickCount;
		static System.Random s_Rng = new System.Random(s_Seed);

		public static int seed
		{
			get { return s_Seed; }
			set { s_Seed = value; s_Rng = new System.Random(value); }
		}

		// 0..1, both ends included.
		public static float value { get { return (float)(s_Rng.Next(0, 0x1000001) / (double)0x1000000); } }

		// Float range: max included.
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// Int range: max excluded (min returned when min == max; when min > max, the range is (max, min]).
		public static int Range(int min, int max)
		{
			if (min < max) return (int)(min + s_Rng.NextInt64((long)max - min));
			if (min > max) return (int)(min - s_Rng.NextInt64((long)min - max));
			return min;
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = s_Rng.NextDouble() * Math.PI * 2.0;
				double radius = Math.Sqrt(s_Rng.NextDouble());
				return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do
				{
					v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				} while (v.sqrMagnitude > 1f);
				return v;
			}
		}
	}
}

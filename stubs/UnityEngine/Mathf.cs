// Stand-in for the Unity engine's Mathf: only the members this project calls.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public static int Min(int a, int b) {
			return Math.Min(a, b);
		}

		public static float Atan2(float y, float x) {
			return (float) Math.Atan2(y, x);
		}
	}
}

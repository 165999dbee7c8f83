using System;
using UnityEngine;

namespace Utils
{
	public static class MathHelpers
	{
		// Sets s and t so that a1 + s (a2 - a1) = b1 + t (b2 - b1); both are NaN for parallel lines
		public static void LineLineIntersection(ref Vector2 a1, ref Vector2 a2, ref Vector2 b1, ref Vector2 b2, ref float s, ref float t) {
			Vector2 a = a2 - a1;
			Vector2 b = b2 - b1;
			Vector2 w = b1 - a1;
			float denominator = Cross(a, b);
			if (denominator == 0) {
				s = t = float.NaN;
				return;
			}
			s = Cross(w, b) / denominator;
			t = Cross(w, a) / denominator;
		}

		public static bool ArePointsCollinear(ref Vector2 a, ref Vector2 b, ref Vector2 c) {
			Vector2 ab = b - a;
			Vector2 ac = c - a;
			return Math.Abs(Cross(ab, ac)) <= 1e-5f * ab.magnitude * ac.magnitude;
		}

		private static float Cross(Vector2 a, Vector2 b) {
			return a.x * b.y - a.y * b.x;
		}
	}
}

// Stand-in for the Unity engine's Vector2: only the members this project calls.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public static Vector2 right {
			get {
				return new Vector2(1, 0);
			}
		}

		public float sqrMagnitude {
			get {
				return x * x + y * y;
			}
		}

		public float magnitude {
			get {
				return (float) Math.Sqrt(sqrMagnitude);
			}
		}


		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		// Degrees from 'from' to 'to', counter-clockwise positive; opposite directions give +180
		public static float SignedAngle(Vector2 from, Vector2 to) {
			double angle = Math.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y) * 180 / Math.PI;
			return angle == -180 ? 180 : (float) angle;
		}

		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator *(Vector2 v, float f) { return new Vector2(v.x * f, v.y * f); }
		public static Vector2 operator *(float f, Vector2 v) { return new Vector2(v.x * f, v.y * f); }
	}
}

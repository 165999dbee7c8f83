/*
 * Reads x y pairs, separated by whitespace, from the file named by the first argument. It
 * registers each pair as a vertex and tracks the points' bounding box, then has OutlineBuilder
 * build outlines, either by radius or by point count, with the box passed by ref. For each polygon
 * it computes the outline length and prints the loop's positions and the circumference. Debug
 * positions print only when some were collected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

using Service.MapGeneration;
using Utils.DCEL;

// Usage: POINTS-FILE radius|count START EXTENSION BEHAVIOR
public static class Program
{
	public static void Main(string[] args) {
		// The invariant culture makes "1.5" parse the same whatever the machine's locale.
		CultureInfo culture = CultureInfo.InvariantCulture;
		DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
		Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
		Vector2 max = new Vector2(float.MinValue, float.MinValue);
		// A blank line leaves xy empty, so xy[0] throws; tokens after the second are ignored.
		foreach (string line in File.ReadAllLines(args[0])) {
			string[] xy = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			Vector2 p = new Vector2(float.Parse(xy[0], culture), float.Parse(xy[1], culture));
			new OutlineBuilder.QuadTreeVertex(dcel, p);
			min = new Vector2(Math.Min(min.x, p.x), Math.Min(min.y, p.y));
			max = new Vector2(Math.Max(max.x, p.x), Math.Max(max.y, p.y));
		}

		OutlineBuilder.RemainingVerticesBehavior behavior = Enum.Parse<OutlineBuilder.RemainingVerticesBehavior>(args[4]);
		List<Vector2> debugPositions = new List<Vector2>();
		// Any second argument other than "radius" picks the count overload, so args[2] must then
		// parse as an integer.
		if (args[1] == "radius") {
			OutlineBuilder.BuildOutline(dcel, ref min, ref max, behavior, float.Parse(args[2], culture), float.Parse(args[3], culture), debugPositions: debugPositions);
		} else {
			OutlineBuilder.BuildOutline(dcel, ref min, ref max, behavior, int.Parse(args[2], culture), float.Parse(args[3], culture), debugPositions: debugPositions);
		}

		foreach (Polygon polygon in dcel.polygons) {
			// The circumference printed below is read from the userData that this call fills.
			OutlineBuilder.CalculateOutlineLength(polygon);
			List<string> loop = new List<string>();
			polygon.firstEdge.ForEachEdgeInLoop((edge) => {
				loop.Add(Format(edge.vertex.position));
				return true;
			});
			Console.WriteLine("Outline: " + string.Join(", ", loop));
			Console.WriteLine("Circumference: " + ((OutlineBuilder.OutlinePolygonUserData) polygon.userData).circumference.ToString(culture));
		}
		if (debugPositions.Count > 0) {
			Console.WriteLine("Debug positions: " + string.Join(", ", debugPositions.ConvertAll(Format)));
		}
	}

	private static string Format(Vector2 p) {
		return string.Format(CultureInfo.InvariantCulture, "({0} {1})", p.x, p.y);
	}
}

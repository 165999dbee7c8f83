/*
 * Runs OutlineBuilder.BuildOutline on integer grids of points under each option: radius and count
 * modes, two distant grids under each RemainingVerticesBehavior, a selection rule, cleanup turned
 * off, outline length data, a rejected extension, and a row of collinear points. Expected results
 * are compared as strings of the loop walked from firstEdge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

using Service.MapGeneration;
using Utils.DCEL;

public class OutlineBuilderTests
{
	/// <summary>
	/// Border of a 5 x 5 grid from the origin, counter-clockwise with y up: along the bottom, up
	/// the right, back along the top and down the left.
	/// </summary>
	const string GridBorder = "0 0,1 0,2 0,3 0,4 0,4 1,4 2,4 3,4 4,3 4,2 4,1 4,0 4,0 3,0 2,0 1";

	// Adds the points of a size x size grid, one apart, from (x0, 0), for which include is true
	static void AddGrid(DoublyConnectedEdgeList dcel, int x0, int size, Func<int, int, bool> include = null) {
		for (int y = 0; y < size; y++) {
			for (int x = 0; x < size; x++) {
				if (include == null || include(x, y)) {
					new OutlineBuilder.QuadTreeVertex(dcel, new Vector2(x0 + x, y));
				}
			}
		}
	}

	/// <summary>
	/// Adds a second 5 x 5 grid at x1 only when x1 is zero or more; with x0 0 and x1 20 the bounds
	/// run from (0, 0) to (24, 4). Radius 1.5 exceeds the diagonal step of about 1.41 between grid
	/// points but not the gap of 2.
	/// </summary>
	static DoublyConnectedEdgeList BuildByRadius(OutlineBuilder.RemainingVerticesBehavior behavior, float extension, int x0, int x1 = -1, OutlineBuilder.VertexSelectionRule rule = null, bool cleanup = true, List<Vector2> debugPositions = null) {
		DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
		AddGrid(dcel, x0, 5);
		if (x1 >= 0) {
			AddGrid(dcel, x1, 5);
		}
		Vector2 min = new Vector2(0, 0);
		Vector2 max = new Vector2(Math.Max(x0, x1) + 4, 4);
		OutlineBuilder.BuildOutline(dcel, ref min, ref max, behavior, 1.5f, extension, rule, cleanup, debugPositions);
		return dcel;
	}

	// The polygon's vertices in loop order, as "x y" pairs
	static string Loop(Polygon polygon) {
		List<string> points = new List<string>();
		polygon.firstEdge.ForEachEdgeInLoop((edge) => {
			// Integer-valued floats print without decimals, so a point reads "4 0".
			points.Add(edge.vertex.position.x + " " + edge.vertex.position.y);
			return true;
		});
		return string.Join(",", points);
	}

	[Fact]
	public void RadiusOutlineIsTheGridBorderAndCleanupKeepsItsVertices() {
		DoublyConnectedEdgeList dcel = BuildByRadius(OutlineBuilder.RemainingVerticesBehavior.ForceOneIsland, 0.5f, 0);
		Assert.Equal(GridBorder, Loop(Assert.Single(dcel.polygons)));
		// 25 points less the 9 interior ones leaves 16 vertices, one per loop edge.
		Assert.Equal(16, dcel.vertices.Count);
		Assert.Equal(16, dcel.edges.Count);
	}

	[Fact]
	public void PointCountOutlineGoesIntoTheNotchAndEnclosesEveryPoint() {
		DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
		// Leaves out x 2..4 for y 3..6, a notch 3 wide cut from the top, so 49 - 12 = 37 points
		// remain.
		AddGrid(dcel, 0, 7, (x, y) => x < 2 || x > 4 || y < 3);
		List<Vertex> points = new List<Vertex>(dcel.vertices);
		Vector2 min = new Vector2(0, 0);
		Vector2 max = new Vector2(6, 6);
		OutlineBuilder.BuildOutline(dcel, ref min, ref max, OutlineBuilder.RemainingVerticesBehavior.ForceOneIsland, 3, 1);

		Polygon polygon = Assert.Single(dcel.polygons);
		// The loop passes through (3, 2), the point just below the middle of the notch.
		Assert.Contains(",3 2,", Loop(polygon));
		foreach (Vertex point in points) {
			// Each original point either stays a vertex of the outline or lies inside its loop.
			Assert.True(dcel.vertices.Contains(point) || polygon.firstEdge.EdgeLoopContainsPoint(ref point.position));
		}
	}

	[Fact]
	public void SeparateGridsGiveAnIslandEachOrOneOutlineAroundBoth() {
		DoublyConnectedEdgeList islands = BuildByRadius(OutlineBuilder.RemainingVerticesBehavior.AllowMultipleIslands, 0.5f, 0, 20);
		Assert.Equal(2, islands.polygons.Count);
		Assert.Equal(GridBorder, Loop(islands.polygons[0]));
		Assert.StartsWith("20 0,21 0", Loop(islands.polygons[1]));

		// 32 border vertices less the 3 inner side points of each grid give 26, bridged from (4,
		// 0) to (20, 0) and from (20, 4) to (4, 4).
		DoublyConnectedEdgeList forced = BuildByRadius(OutlineBuilder.RemainingVerticesBehavior.ForceOneIsland, -2, 0, 20);
		Assert.Equal("0 0,1 0,2 0,3 0,4 0,20 0,21 0,22 0,23 0,24 0,24 1,24 2,24 3,24 4,23 4,22 4,21 4,20 4,4 4,3 4,2 4,1 4,0 4,0 3,0 2,0 1", Loop(Assert.Single(forced.polygons)));
		Assert.Equal(26, forced.vertices.Count);
	}

	[Fact]
	public void AbortKeepsTheFirstPolygonAndCleansUp() {
		// Only the first grid's border survives; the second grid's points are cleaned up along
		// with its interior.
		DoublyConnectedEdgeList dcel = BuildByRadius(OutlineBuilder.RemainingVerticesBehavior.Abort, 0.5f, 0, 20);
		Assert.Equal(GridBorder, Loop(Assert.Single(dcel.polygons)));
		Assert.Equal(16, dcel.vertices.Count);
	}

	[Fact]
	public void SelectionRuleOutlinesOnlyTheSelectedPart() {
		// The rule keeps x 0..2, 15 points whose border has 12.
		DoublyConnectedEdgeList dcel = BuildByRadius(OutlineBuilder.RemainingVerticesBehavior.ForceOneIsland, 0.5f, 0, rule: (v) => v.position.x <= 2);
		Assert.Equal("0 0,1 0,2 0,2 1,2 2,2 3,2 4,1 4,0 4,0 3,0 2,0 1", Loop(Assert.Single(dcel.polygons)));
		Assert.Equal(12, dcel.vertices.Count);
	}

	[Fact]
	public void WithoutCleanupTheInteriorPointsStay() {
		DoublyConnectedEdgeList dcel = BuildByRadius(OutlineBuilder.RemainingVerticesBehavior.ForceOneIsland, 0.5f, 0, cleanup: false);
		Assert.Equal(GridBorder, Loop(Assert.Single(dcel.polygons)));
		// Without cleanup all 25 grid points stay registered even though only 16 lie on the loop.
		Assert.Equal(25, dcel.vertices.Count);
	}

	[Fact]
	public void OutlineLengthSumsTheEdges() {
		Polygon polygon = BuildByRadius(OutlineBuilder.RemainingVerticesBehavior.ForceOneIsland, 0.5f, 0).polygons[0];
		OutlineBuilder.CalculateOutlineLength(polygon);
		// Sixteen unit edges; each edge's start is the sum of the lengths before it, counted from
		// 0.
		Assert.Equal(16, ((OutlineBuilder.OutlinePolygonUserData) polygon.userData).circumference);
		float start = 0;
		polygon.firstEdge.ForEachEdgeInLoop((edge) => {
			OutlineBuilder.OutlineEdgeUserData data = (OutlineBuilder.OutlineEdgeUserData) edge.userData;
			Assert.Equal(start, data.start);
			Assert.Equal(1, data.length);
			start += data.length;
			return true;
		});
	}

	[Fact]
	public void RadiusExtensionInsideMinusOneToZeroThrows() {
		// An extension of -0.5 lies between -1 and 0, which BuildOutline rejects with
		// ArgumentException.
		Assert.Throws<ArgumentException>(() => BuildByRadius(OutlineBuilder.RemainingVerticesBehavior.ForceOneIsland, -0.5f, 0));
	}

	[Fact]
	public void GivingUpLeavesTheRemainingCandidatesInDebugPositions() {
		DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
		for (int x = 0; x < 4; x++) {
			new OutlineBuilder.QuadTreeVertex(dcel, new Vector2(x, 0));
		}
		Vector2 min = new Vector2(0, 0);
		Vector2 max = new Vector2(3, 0);
		List<Vector2> debugPositions = new List<Vector2>();
		// Four points on y = 0 with a flat box give no polygon and leave just (0, 0) in
		// debugPositions.
		OutlineBuilder.BuildOutline(dcel, ref min, ref max, OutlineBuilder.RemainingVerticesBehavior.ForceOneIsland, 1.5f, 0.5f, debugPositions: debugPositions);
		Assert.Equal(new List<Vector2> { new Vector2(0, 0) }, debugPositions);
		Assert.Empty(dcel.polygons);
	}
}

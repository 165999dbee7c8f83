/*
 * Checks QuadTree insertion, circle and rectangle retrieval, and removal on a 10 x 10 grid. It
 * tests line intersection and collinearity, then half-edge loop geometry and
 * DoublyConnectedEdgeList.Cleanup on a hand-built square.
 */
using System;
using UnityEngine;
using Xunit;

using Service.MapGeneration;
using Utils;
using Utils.DCEL;

public class UtilsTests
{
	[Fact]
	public void QuadTreeRetrievesInCircleAndAreaAndForgetsRemoved() {
		DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
		QuadTree<OutlineBuilder.QuadTreeVertex> tree = new QuadTree<OutlineBuilder.QuadTreeVertex>(4, new Vector2(0, 0), new Vector2(9, 9));
		for (int i = 0; i < 100; i++) {
			// i % 10 and i / 10 give x and y in 0..9, so dcel.vertices[55] sits at (5, 5).
			tree.Insert(new OutlineBuilder.QuadTreeVertex(dcel, new Vector2(i % 10, i / 10)));
		}
		OutlineBuilder.QuadTreeVertex[] found = new OutlineBuilder.QuadTreeVertex[100];
		// (5, 5) and its four neighbours at distance 1 match; diagonals at about 1.41 do not.
		Assert.Equal(5, tree.RetrieveObjectsInCircle(new Vector2(5, 5), 1, found));
		// The half-open rectangle keeps x 2 and 3 with y 3, 4 and 5: 6 points.
		Assert.Equal(6, tree.RetrieveObjectsInArea(new Rect(2, 3, 2, 3), found));
		Assert.All(found[..6], (v) => Assert.True(v.position.x >= 2 && v.position.x < 4 && v.position.y >= 3 && v.position.y < 6));

		tree.Remove((OutlineBuilder.QuadTreeVertex) dcel.vertices[55]);
		// A second Remove of the same object changes nothing, so the count falls only to 99.
		tree.Remove((OutlineBuilder.QuadTreeVertex) dcel.vertices[55]);
		Assert.Equal(99, tree.CountObjects());
		Assert.Equal(4, tree.RetrieveObjectsInCircle(new Vector2(5, 5), 1, found));
		Assert.DoesNotContain(dcel.vertices[55], found[..4]);
	}

	[Fact]
	public void LineIntersectionAndCollinearity() {
		Vector2 a1 = new Vector2(0, 0), a2 = new Vector2(4, 0), b1 = new Vector2(1, -1), b2 = new Vector2(1, 3), c = new Vector2(8, 0), d = new Vector2(8, 0.5f), e = new Vector2(5, -1);
		float s = 0, t = 0;
		// The vertical segment from (1, -1) to (1, 3) meets the x axis at (1, 0), a quarter along
		// each segment: s = t = 0.25.
		MathHelpers.LineLineIntersection(ref a1, ref a2, ref b1, ref b2, ref s, ref t);
		Assert.Equal((0.25f, 0.25f), (s, t));
		// Both segments are horizontal, so the cross product is 0 and both results are NaN.
		MathHelpers.LineLineIntersection(ref a1, ref a2, ref b1, ref e, ref s, ref t);
		Assert.True(float.IsNaN(s) && float.IsNaN(t));
		// (8, 0) lies beyond a2 but on the same line, which is enough for collinearity.
		Assert.True(MathHelpers.ArePointsCollinear(ref a1, ref a2, ref c));
		Assert.False(MathHelpers.ArePointsCollinear(ref a1, ref a2, ref d));
	}

	[Fact]
	public void EdgeLoopGeometryAndCleanup() {
		DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
		// Each new edge points back to the previous one; with first.next set below the loop runs
		// (0, 0), (2, 0), (2, 2), (0, 2).
		HalfEdge first = new HalfEdge(dcel, new Vertex(dcel, new Vector2(0, 0)), null);
		HalfEdge last = first;
		foreach (Vector2 p in new[] { new Vector2(0, 2), new Vector2(2, 2), new Vector2(2, 0) }) {
			last = new HalfEdge(dcel, new Vertex(dcel, p), last);
		}
		first.next = last;
		Polygon square = new Polygon(dcel, first);
		first.SetPolygonForLoop(square);

		Vector2 centre = new Vector2(1, 1), outside = new Vector2(3, 1), middle = new Vector2(1, 0);
		Assert.True(first.EdgeLoopContainsPoint(ref centre));
		Assert.False(first.EdgeLoopContainsPoint(ref outside));
		Assert.Equal(0.5f, first.WhereAlongIs(ref middle));

		// Cleanup drops the stale polygon, whose edge was unregistered first, and the dangling
		// edge, which has no polygon. It also drops the (5, 5) vertex that loses its only edge and
		// the (6, 6) vertex that never had one, leaving the square's 4 edges and 4 vertices.
		HalfEdge dangling = new HalfEdge(dcel, new Vertex(dcel, new Vector2(5, 5)), first);
		new Vertex(dcel, new Vector2(6, 6));
		HalfEdge stale = new HalfEdge(dcel, first.vertex, null);
		new Polygon(dcel, stale);
		stale.Unregister();
		dcel.Cleanup();
		Assert.Equal(new[] { square }, dcel.polygons);
		Assert.Equal(4, dcel.edges.Count);
		Assert.Equal(4, dcel.vertices.Count);
		Assert.DoesNotContain(dangling, dcel.edges);
	}
}

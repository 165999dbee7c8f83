/*
 * Spatial index over positioned objects. A node keeps a list until it holds more than maxObjects,
 * then gets four quadrant children and pushes its objects down into them. Queries walk only the
 * nodes whose bounds meet the query box, filter by a predicate, and write matches into a caller's
 * array. Remove retraces Insert's path by position, so an object must not move between Insert and
 * Remove or it is looked for in the wrong node.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
	// Region quad tree over [min, max]; objects outside the bounds stay in the root
	public class QuadTree<T> where T : IQuadTreeObject
	{
		// Nodes this deep are very small and no longer split, so many objects at one position cannot split forever
		private const int MaxDepth = 16;

		private int maxObjects;
		private int depth;
		private Vector2 min;
		private Vector2 max;
		private Vector2 center;
		private List<T> objects = new List<T>();
		/// <summary>
		/// Null until the node splits; index bit 0 picks the right half and bit 1 the upper half.
		/// </summary>
		private QuadTree<T>[] children;


		public QuadTree(int maxObjects, Vector2 min, Vector2 max) {
			this.maxObjects = maxObjects;
			this.min = min;
			this.max = max;
			center = 0.5f * (min + max);
		}

		public void Insert(T obj) {
			Vector2 p = obj.QuadTreePosition;
			// Child bounds are inclusive and Quadrant sends a point on the centre line to the
			// higher side, so a point at center goes to child 3.
			if (children != null && Contains(p)) {
				children[Quadrant(p)].Insert(obj);
				return;
			}

			objects.Add(obj);
			// With maxObjects 4 the fifth object stored here triggers the split; a node at depth
			// 16 keeps growing its list instead.
			if (children == null && objects.Count > maxObjects && depth < MaxDepth) {
				children = new QuadTree<T>[4];
				for (int i = 0; i < 4; i++) {
					children[i] = new QuadTree<T>(maxObjects, new Vector2((i & 1) == 0 ? min.x : center.x, (i & 2) == 0 ? min.y : center.y), new Vector2((i & 1) == 0 ? center.x : max.x, (i & 2) == 0 ? center.y : max.y));
					children[i].depth = depth + 1;
				}
				// Swapping in an empty list before reinserting stops each object from being kept
				// twice; reinserting may split a child in turn.
				List<T> held = objects;
				objects = new List<T>();
				for (int i = 0, iend = held.Count; i < iend; i++) {
					Insert(held[i]);
				}
			}
		}

		public void Remove(T obj) {
			Vector2 p = obj.QuadTreePosition;
			if (children != null && Contains(p)) {
				children[Quadrant(p)].Remove(obj);
			} else {
				// Removing an object that is not held does nothing, since List.Remove just returns
				// false.
				objects.Remove(obj);
			}
		}

		public int CountObjects() {
			int count = objects.Count;
			for (int i = 0; children != null && i < 4; i++) {
				count += children[i].CountObjects();
			}
			return count;
		}

		/// <summary>
		/// results must have room for every match, because Retrieve writes without a bounds check
		/// and a full array throws.
		/// </summary>
		public int RetrieveObjectsInCircle(Vector2 center, float radius, T[] results) {
			float sqrRadius = radius * radius;
			return Retrieve(center.x - radius, center.y - radius, center.x + radius, center.y + radius, (p) => (p - center).sqrMagnitude <= sqrRadius, results, 0);
		}

		public int RetrieveObjectsInArea(Rect area, T[] results) {
			return Retrieve(area.x, area.y, area.x + area.width, area.y + area.height, area.Contains, results, 0);
		}

		// Collects the matching objects of this node and of the children that the box [xMin, xMax] x [yMin, yMax] touches
		private int Retrieve(float xMin, float yMin, float xMax, float yMax, Func<Vector2, bool> isInside, T[] results, int count) {
			for (int i = 0, iend = objects.Count; i < iend; i++) {
				if (isInside(objects[i].QuadTreePosition)) {
					results[count++] = objects[i];
				}
			}
			for (int i = 0; children != null && i < 4; i++) {
				QuadTree<T> child = children[i];
				// Inclusive box overlap test, so a child that only touches the box edge is still
				// searched.
				if (xMin <= child.max.x && child.min.x <= xMax && yMin <= child.max.y && child.min.y <= yMax) {
					count = child.Retrieve(xMin, yMin, xMax, yMax, isInside, results, count);
				}
			}
			return count;
		}

		private bool Contains(Vector2 p) {
			return min.x <= p.x && p.x <= max.x && min.y <= p.y && p.y <= max.y;
		}

		private int Quadrant(Vector2 p) {
			return (p.x < center.x ? 0 : 1) + (p.y < center.y ? 0 : 2);
		}
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils.DCEL
{
	// Edge from vertex to next.vertex
	public class HalfEdge
	{
		public Vertex vertex;
		public HalfEdge next;
		public Polygon polygon;
		public object userData;
		private DoublyConnectedEdgeList dcel;


		public HalfEdge(DoublyConnectedEdgeList dcel, Vertex vertex, HalfEdge next) {
			this.dcel = dcel;
			this.vertex = vertex;
			this.next = next;
			if (vertex.edges == null) {
				vertex.edges = new List<HalfEdge>();
			}
			vertex.edges.Add(this);
			dcel.edges.Add(this);
		}

		// Walks along next until the chain ends, the loop is closed or the action returns false
		public void ForEachEdgeInLoop(Func<HalfEdge, bool> action) {
			HalfEdge edge = this;
			while (action(edge) && edge.next != null && edge.next != this) {
				edge = edge.next;
			}
		}

		// Leaves next as it is, so that a walk under way goes on
		public void Unregister() {
			vertex.edges.Remove(this);
			dcel.edges.Remove(this);
		}

		public void SetPolygonForLoop(Polygon polygon) {
			ForEachEdgeInLoop((edge) => {
				edge.polygon = polygon;
				return true;
			});
		}

		public float GetLength() {
			return (next.vertex.position - vertex.position).magnitude;
		}

		public bool Collinear(ref Vector2 p) {
			return MathHelpers.ArePointsCollinear(ref vertex.position, ref next.vertex.position, ref p);
		}

		// 0 at vertex, 1 at next.vertex
		public float WhereAlongIs(ref Vector2 p) {
			Vector2 edge = next.vertex.position - vertex.position;
			Vector2 offset = p - vertex.position;
			return (offset.x * edge.x + offset.y * edge.y) / edge.sqrMagnitude;
		}

		// Even-odd rule: counts the loop's edges that a ray from p to +x crosses
		public bool EdgeLoopContainsPoint(ref Vector2 p) {
			Vector2 point = p;
			bool isInside = false;
			ForEachEdgeInLoop((edge) => {
				Vector2 a = edge.vertex.position;
				Vector2 b = edge.next.vertex.position;
				if ((a.y > point.y) != (b.y > point.y) && point.x < a.x + (point.y - a.y) * (b.x - a.x) / (b.y - a.y)) {
					isInside = !isInside;
				}
				return true;
			});
			return isInside;
		}
	}
}

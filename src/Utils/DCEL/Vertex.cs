/*
 * Registers a point with the edge list on construction; edges stays null until some half-edge
 * starts here.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utils.DCEL
{
	public class Vertex
	{
		public Vector2 position;
		// Half-edges that start at this vertex
		public List<HalfEdge> edges;


		public Vertex(DoublyConnectedEdgeList dcel, Vector2 position) {
			this.position = position;
			dcel.vertices.Add(this);
		}
	}
}

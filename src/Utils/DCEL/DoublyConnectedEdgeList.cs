using System.Collections.Generic;

namespace Utils.DCEL
{
	public class DoublyConnectedEdgeList
	{
		public List<Vertex> vertices = new List<Vertex>();
		public List<HalfEdge> edges = new List<HalfEdge>();
		public List<Polygon> polygons = new List<Polygon>();


		// Drops polygons whose first edge is unregistered, then the edges of no polygon, then the vertices with no edges
		public void Cleanup() {
			polygons.RemoveAll((polygon) => !edges.Contains(polygon.firstEdge));
			for (int i = edges.Count - 1; i > -1; i--) {
				if (!polygons.Contains(edges[i].polygon)) {
					edges[i].Unregister();
				}
			}
			vertices.RemoveAll((vertex) => vertex.edges == null || vertex.edges.Count == 0);
		}
	}
}

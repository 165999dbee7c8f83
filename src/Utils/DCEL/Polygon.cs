/*
 * Registers on construction a face reached through one half-edge of its loop.
 */
namespace Utils.DCEL
{
	public class Polygon
	{
		public HalfEdge firstEdge;
		public object userData;


		public Polygon(DoublyConnectedEdgeList dcel, HalfEdge firstEdge) {
			this.firstEdge = firstEdge;
			dcel.polygons.Add(this);
		}
	}
}

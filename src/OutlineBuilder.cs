using System;
using System.Collections.Generic;
using UnityEngine;

using Utils;
using Utils.DCEL;


namespace Service.MapGeneration
{
	public static class OutlineBuilder
	{
		// Function encapsulationg for versions
		public static void BuildOutline(DoublyConnectedEdgeList dcel, ref Vector2 pointsBoundsMin, ref Vector2 pointsBoundsMax, RemainingVerticesBehavior behavior, float startRadius, float radiusExtension, VertexSelectionRule rule = null, bool doCleanupWhenDone = true, List<Vector2> debugPositions = null) {
			BuildOutlineInternal(dcel, ref pointsBoundsMin, ref pointsBoundsMax, behavior, new OutlineBuildModeRadius(startRadius, radiusExtension), rule, doCleanupWhenDone, debugPositions);
		}
		public static void BuildOutline(DoublyConnectedEdgeList dcel, ref Vector2 pointsBoundsMin, ref Vector2 pointsBoundsMax, RemainingVerticesBehavior behavior, int startPoints, float pointsExtension, float startSearchSize = 0.1f, float searchSizeIncrement = 0.05f, VertexSelectionRule rule = null, bool doCleanupWhenDone = true, List<Vector2> debugPositions = null) {
			VertexSortByDistanceComparer comparer = new VertexSortByDistanceComparer();
			BuildOutlineInternal(dcel, ref pointsBoundsMin, ref pointsBoundsMax, behavior, new OutlineBuildModePointCount(startPoints, comparer, startSearchSize, searchSizeIncrement, pointsBoundsMax - pointsBoundsMin, pointsExtension), rule, doCleanupWhenDone, debugPositions);
		}


		public class QuadTreeVertex : Vertex, IQuadTreeObject
		{
			public Vector2 QuadTreePosition {
				get {
					return position;
				}
			}


			public QuadTreeVertex(DoublyConnectedEdgeList dcel, Vector2 position) : base(dcel, position) {
				// Nothing else to do
			}
		}


		private interface IOutlineBuildMode
		{
			void Reset();
			int VertexSelection(Vertex currentVertex, QuadTree<QuadTreeVertex> candidateVerticesQuadTree, List<QuadTreeVertex> candidateVerticesList, QuadTreeVertex[] nearPoints, VertexSortByAngleComparer angleComparer);
			void ExtendSelectionCriterion();
		}


		private class OutlineBuildModeRadius : IOutlineBuildMode
		{
			private float radius;
			private float startRadius;
			private float extension;


			public OutlineBuildModeRadius(float startRadius, float extension) {
				this.startRadius = startRadius;
				radius = startRadius;
				this.extension = extension;

				// Values below -1 act as a growth factor and positive values as an increment. A
				// value in [-1;0] would shrink or freeze the radius, so repeated extension would
				// never reach more points.
				if (-1 <= extension && extension <= 0) {
					throw new ArgumentException("Extension must not be in [-1;0]", "extension");
				}
			}

			public int VertexSelection(Vertex currentVertex, QuadTree<QuadTreeVertex> candidateVerticesQuadTree, List<QuadTreeVertex> _, QuadTreeVertex[] nearPoints, VertexSortByAngleComparer angleComparer) {
				int numPoints = candidateVerticesQuadTree.RetrieveObjectsInCircle(currentVertex.position, radius, nearPoints);
				Array.Sort(nearPoints, 0, numPoints, angleComparer);
				return numPoints;
			}

			public void ExtendSelectionCriterion() {
				if (extension < -1) {
					// Example: extension -2 takes the radius from 1 to 2 to 4; extension 0.5 takes
					// it from 1 to 1.5 to 2.
					radius *= -extension;
				} else {
					radius += extension;
				}
			}

			public void Reset() {
				radius = startRadius;
			}
		}


		private class OutlineBuildModePointCount : IOutlineBuildMode
		{
			private int numStartPoints;
			private int numPoints;
			private VertexSortByDistanceComparer distanceComparer;
			private float startSearchSize;
			private float searchSizeIncrement;
			private Vector2 boundsSize;
			private float extension;


			public OutlineBuildModePointCount(int numPoints, VertexSortByDistanceComparer distanceComparer, float startSearchSize, float searchSizeIncrement, Vector2 boundsSize, float extension) {
				numStartPoints = numPoints;
				this.numPoints = numPoints;
				this.distanceComparer = distanceComparer;
				this.boundsSize = boundsSize;
				this.startSearchSize = startSearchSize;
				this.searchSizeIncrement = searchSizeIncrement;
				this.extension = extension;
			}

			public int VertexSelection(Vertex currentVertex, QuadTree<QuadTreeVertex> candidateVerticesQuadTree, List<QuadTreeVertex> candidateVerticesList, QuadTreeVertex[] nearPoints, VertexSortByAngleComparer angleComparer) {
				distanceComparer.referencePoint = currentVertex.position;
				int numCandidates = 0;
				float searchSize = startSearchSize;
				// The count is capped at the remaining candidates, so the loop below ends once the
				// rectangle covers all of them.
				int trueNumPoints = Mathf.Min(numPoints, candidateVerticesList.Count);
				while (numCandidates < trueNumPoints) {
					// The rectangle is the point bounds scaled by searchSize and centred on the
					// current vertex. Example: bounds 100x50 and searchSize 0.1 give a 10x5
					// rectangle.
					Vector2 scaledBounds = boundsSize * searchSize;
					Vector2 halfBounds = 0.5f * scaledBounds;
					numCandidates = candidateVerticesQuadTree.RetrieveObjectsInArea(new Rect(currentVertex.position.x - halfBounds.x, currentVertex.position.y - halfBounds.y, scaledBounds.x, scaledBounds.y), nearPoints);
					searchSize += searchSizeIncrement;
				}
				// The order matters: sort all hits by distance first, then angle-sort only the
				// nearest trueNumPoints of them.
				Array.Sort(nearPoints, 0, numCandidates, distanceComparer);
				Array.Sort(nearPoints, 0, trueNumPoints, angleComparer);
				return trueNumPoints;
			}

			public void ExtendSelectionCriterion() {
				if (extension < -1) {
					// Example: with 10 points, extension -1.5 gives 15. A positive extension is
					// truncated, so 2.7 adds 2.
					numPoints = (int) (numPoints * -extension);
				} else {
					numPoints += (int)extension;
				}
			}

			public void Reset() {
				numPoints = numStartPoints;
			}
		}


		// Test implementation, requires addressing distributions of vertices!
		private static bool BuildOutlineInternal(DoublyConnectedEdgeList dcel, ref Vector2 pointsBoundsMin, ref Vector2 pointsBoundsMax, RemainingVerticesBehavior behavior, IOutlineBuildMode outlineMode, VertexSelectionRule rule, bool doCleanupWhenDone, List<Vector2> debugPositions) {
			QuadTree<QuadTreeVertex> candidateVerticesQuadTree = new QuadTree<QuadTreeVertex>(64, pointsBoundsMin, pointsBoundsMax);
			List<QuadTreeVertex> candidateVerticesList = new List<QuadTreeVertex>(dcel.vertices.Count);
			QuadTreeVertex[] nearPoints = new QuadTreeVertex[dcel.vertices.Count];

			VertexSortByAngleComparer angleComparer = new VertexSortByAngleComparer();

			List<HalfEdge> edgesInLoop = new List<HalfEdge>();
			HalfEdge prevEdge = null;
			QuadTreeVertex startVertex = null;
			QuadTreeVertex currentVertex;
			float angleSum;
			SetupBuildData(dcel, rule, candidateVerticesQuadTree, ref candidateVerticesList, angleComparer, ref startVertex, out currentVertex, ref prevEdge, edgesInLoop, out angleSum, dcel.vertices);

			while (candidateVerticesList.Count > 0) {
				// Find the next points
				angleComparer.referencePoint = currentVertex.position;
				int numPoints = outlineMode.VertexSelection(currentVertex, candidateVerticesQuadTree, candidateVerticesList, nearPoints, angleComparer);
				// True when the selection already returned every remaining candidate, so widening
				// the criterion cannot find anything new.
				bool noMorePoints = numPoints == candidateVerticesList.Count;

				// Select the new next point, comply with radius selection but prefer crossing contour lines to skipping over them
				int i;
				float angle = 0;

				QuadTreeVertex nextVertex = null;
				for (i = 0; i < numPoints; i++) {
					nextVertex = nearPoints[i];

					// Calculate the angle between the reference direction (no angle sum for the first two vertices) and the current direction
					if (edgesInLoop.Count > 0) {
						// For the first edge the angle stays 0 and the reference direction is
						// Vector2.right.
						angle = Vector2.SignedAngle(angleComparer.ReferenceDir, nextVertex.position - currentVertex.position);
					}

					// The start vertex may close the loop only once the accumulated signed turning
					// is positive.
					bool isValidNextVertex = nextVertex != startVertex || angleSum > 0;

					bool isFirstCheck = true;

					// The new edge is tested against every loop edge, newest first. The newest
					// edge shares currentVertex, so it touches the new edge by construction and is
					// judged by collinearity and turn-back instead.
					for (int j = edgesInLoop.Count - 1; j > -1 && isValidNextVertex; j--) {
						HalfEdge edge = edgesInLoop[j];
						if (edge.next != null) {
							float s = 0, t = 0;
							MathHelpers.LineLineIntersection(ref edge.vertex.position, ref edge.next.vertex.position, ref currentVertex.position, ref nextVertex.position, ref s, ref t);

							isValidNextVertex =
							      // Intersection is outside of new egde
							    (s < 0 || s > 1 || t < 0 || t > 1)

							    // Edge is parallel to the new edge, except for the previous edge
							    || (!isFirstCheck && (float.IsNaN(s) || float.IsNaN(t)))

							    // Previous edge is not collinear to new edge or the new edge does not turn back
							    // Given angle is used to detect motion back and forth along the same line
							    || (isFirstCheck && (!MathHelpers.ArePointsCollinear(ref edge.vertex.position, ref edge.next.vertex.position, ref nextVertex.position) || (-90 < angle && angle < 90)))

							    // Point under consideration is the start of the loop, closing it
							    || (j == 0 && edge.vertex == nextVertex);
						}

						isFirstCheck = false;
					}

					if (isValidNextVertex) {
						break;
					}
				}

				// i < numPoints only when the loop above broke on a valid vertex.
				if (i < numPoints) {
					angleSum += angle;

					// A new feasible point was chosen, detect if a cycle has been closed:
					angleComparer.ReferenceDir = nextVertex.position - currentVertex .position;
					currentVertex = nextVertex;
					RemoveCandidate(currentVertex, candidateVerticesList, candidateVerticesQuadTree);

					HalfEdge e;
					// A vertex without edges has not been visited in this loop. One with edges can
					// only be the start vertex, and reaching it closes the cycle.
					if ((currentVertex.edges == null) || (currentVertex.edges.Count == 0)) {
						// no cycle -->

						e = new HalfEdge(dcel, currentVertex, null);
						prevEdge.next = e;
						edgesInLoop.Add(prevEdge);

						// full cycle is at least 2 edges, as soon as the second one closes the previous one before the start of the polygon has to be established (remember left and right of loops)
						if (edgesInLoop.Count == 2) {
							AddCandidate(startVertex, ref candidateVerticesList, candidateVerticesQuadTree);
						}
					} else {
						// cycle detected -->
						if (currentVertex != startVertex) {
							Debug.LogError("Visiting a vertex that has an edge but it is not the start-vertex!");
						}

						e = currentVertex.edges[0];
						prevEdge.next = e;

						// Define inner and outer polygon
						Polygon newPolygon = new Polygon(dcel, e);
						e.SetPolygonForLoop(newPolygon);

						if (behavior == RemainingVerticesBehavior.ForceOneIsland || behavior == RemainingVerticesBehavior.AllowMultipleIslands) {
							// Vertices inside or on the new polygon are no longer candidates.
							// Without this the outer loop would not terminate.
							List<QuadTreeVertex> reverseQueryVertices = RemoveEnclosedVertices(candidateVerticesList, candidateVerticesQuadTree, e);

							if (candidateVerticesList.Count > 0) {
								if (behavior == RemainingVerticesBehavior.ForceOneIsland) {
									// Failing is not an option, arbitrarily select the points that were reverse queried and continue
									if (noMorePoints) { // All points in our immediate vicinity were visited! Search broadly!
										Debug.LogWarning("No valid next point for the outline was found and all points were considered. Aborting");
										if (debugPositions != null) { RecordDebugPositions(debugPositions, candidateVerticesList); }
										return false;
									}

									// Re-insert removed points
									for (int j = 0, jend = reverseQueryVertices.Count; j < jend; j++) {
										AddCandidate(reverseQueryVertices[j], ref candidateVerticesList, candidateVerticesQuadTree);
									}

									SetupBuildData(dcel, rule, candidateVerticesQuadTree, ref candidateVerticesList, angleComparer, ref startVertex, out currentVertex, ref e, edgesInLoop, out angleSum, null);
									outlineMode.ExtendSelectionCriterion();
								} else {
									// Fewer than 3 leftover vertices are not traced into another
									// island.
									if (candidateVerticesList.Count < 3) {
										return true;
									}

									// There are points to continue, treat leftover vertices in a new search
									startVertex = null;
									e = null;
									outlineMode.Reset();

									SetupBuildData(dcel, rule, candidateVerticesQuadTree, ref candidateVerticesList, angleComparer, ref startVertex, out currentVertex, ref e, edgesInLoop, out angleSum, null);
								}
							} else {
								if (doCleanupWhenDone) {
									dcel.Cleanup();
								}
								return true;
							}
						} else if (behavior == RemainingVerticesBehavior.Abort) {
							// Maintain as many points in the polygon as possible, abort otherwise
							dcel.Cleanup();
							return true;
						} else {
							Debug.LogErrorFormat("Unknown RemainingVerticesBehavior '{0}'! Aborting.", behavior);

							dcel.Cleanup();
							return true;
						}
					}

					prevEdge = e;
				} else {
					// Select and backtrack to next interesting point to continue the outline from
					if (noMorePoints) { // All points in our immediate vicinity were visited! Search broadly!
						Debug.LogWarning("No valid next point for the outline was found and all points were considered. Aborting");
						if (debugPositions != null) { RecordDebugPositions(debugPositions, candidateVerticesList); }
						return false;
					}

					// The current vertex is a dead end (i.e. it was not processed due to not being found)
					RemoveCandidate(startVertex, candidateVerticesList, candidateVerticesQuadTree);
					prevEdge = startVertex.edges[0];

					SetupBuildData(dcel, rule, candidateVerticesQuadTree, ref candidateVerticesList, angleComparer, ref startVertex, out currentVertex, ref prevEdge, edgesInLoop, out angleSum, null);
					outlineMode.ExtendSelectionCriterion();
				}
			}

			// Reached only if the candidates run out without a cycle being closed.
			throw new Exception("Undefined situation in OutlineBuilder. This should not happen!");
		}

		private static void RecordDebugPositions(List<Vector2> debugPositions, List<QuadTreeVertex> candidates) {
			for (int i = 0, iend = candidates.Count; i < iend; i++) {
				debugPositions.Add(candidates[i].position);
			}
		}

		/// <summary>
		/// Picks the lowest point, and the leftmost among equally low points. The list must not be
		/// empty.
		/// </summary>
		private static QuadTreeVertex SelectStartVertex(List<QuadTreeVertex> candidateVerticesList) {
			QuadTreeVertex startVertex = candidateVerticesList[0];
			for (int i = 0, end = candidateVerticesList.Count; i < end; i++) {
				QuadTreeVertex candidatingPoint = candidateVerticesList[i];
				if (candidatingPoint.position.y < startVertex.position.y || (candidatingPoint.position.y == startVertex.position.y && candidatingPoint.position.x < startVertex.position.x)) {
					startVertex = candidatingPoint;
				}
			}
			return startVertex;
		}

		/// <summary>
		/// Order: return the old loop's vertices, add new vertices, choose the start, then remove
		/// it from the candidates. currentEdge is replaced by a fresh half-edge at the start
		/// vertex, and the angle state is reset.
		/// </summary>
		private static void SetupBuildData(DoublyConnectedEdgeList dcel, VertexSelectionRule rule, QuadTree<QuadTreeVertex> candidateVerticesQuadTree, ref List<QuadTreeVertex> candidateVerticesList, VertexSortByAngleComparer angleComparer,
		                                   ref QuadTreeVertex startVertex, out QuadTreeVertex currentVertex, ref HalfEdge currentEdge, List<HalfEdge> edgesInLoop, out float angleSum, List<Vertex> vertices) {

			// If there are remaining edges reset the candidates and the queue so that all original points
			// can be queried for from these edges.
			if (currentEdge != null) {
				List<QuadTreeVertex> candidatesList = candidateVerticesList;
				
				currentEdge.ForEachEdgeInLoop((edge) => {
					AddCandidate(edge.vertex as QuadTreeVertex, ref candidatesList, candidateVerticesQuadTree);
					edge.Unregister();
					return true;
				});
			}

			// Add vertices of given list
			if (vertices != null) {
				for (int i = 0, iend = vertices.Count; i < iend; i++) {
					if (rule == null || rule(vertices[i])) {
						// Vertices are expected to be QuadTreeVertex instances. The cast yields
						// null for any other type.
						AddCandidate(vertices[i] as QuadTreeVertex, ref candidateVerticesList, candidateVerticesQuadTree);
					}
				}
			}

			if (startVertex == null) {
				// Select lowest point (leftmost among equally low points) as start point
				startVertex = SelectStartVertex(candidateVerticesList);
			}

			RemoveCandidate(startVertex, candidateVerticesList, candidateVerticesQuadTree);

			currentVertex = startVertex;
			currentEdge = new HalfEdge(dcel, currentVertex, null);

			angleComparer.ReferenceDir = Vector2.right;

			edgesInLoop.Clear();
			angleSum = 0; 
		}
	    
	    static void AddCandidate(QuadTreeVertex v, ref List<QuadTreeVertex> candidates, QuadTree<QuadTreeVertex> quadTree) {
			candidates.Add(v);
			quadTree.Insert(v);
			int numCandidates = candidates.Count;
			// The list and the quad tree must always hold the same vertices. Every add and remove
			// goes through these two helpers to keep them in step.
			int numObjects = quadTree.CountObjects();
			if (numCandidates != numObjects) {
				Debug.LogWarningFormat("Outline vertices inconsistent! (list: {0}, quadtree: {1})", numCandidates, numObjects);
			}
		}


		static void RemoveCandidate(QuadTreeVertex v, List<QuadTreeVertex> candidates, QuadTree<QuadTreeVertex> quadTree) {
			candidates.Remove(v);
			quadTree.Remove(v);
		}


		// Selects vertices that are enclosed by edges, aka they are underneath the line
		static List<QuadTreeVertex> RemoveEnclosedVertices(List<QuadTreeVertex> vertexCandidates, QuadTree<QuadTreeVertex> quadTree, HalfEdge loopEdge) {
			List<QuadTreeVertex> removedVertices = new List<QuadTreeVertex>();

			for (int i = 0, iEnd = vertexCandidates.Count; i < iEnd; i++) {
				QuadTreeVertex vertex = vertexCandidates[i];

				if (loopEdge.EdgeLoopContainsPoint(ref vertex.position)) {
					// Remove from candidate vertices as it is now accounted for by the added polygon. Necessary to ensure termination of algorithm!
					RemoveCandidate(vertex, vertexCandidates, quadTree);
					// The removal shifts later items down, so the index and the end are both
					// stepped back.
					i--;
					iEnd--;

					removedVertices.Add(vertex);
				} else {
					loopEdge.ForEachEdgeInLoop((edge) => {
						float oa = edge.WhereAlongIs(ref vertex.position);
												
						// Vertices lying on a loop edge, from its start up to but excluding its
						// end, are removed as well. Returning false stops the edge walk once a
						// vertex has been removed.
						if (edge.Collinear(ref vertex.position) && oa >= 0 && oa < 1) {
							RemoveCandidate(vertex, vertexCandidates, quadTree);
							i--;
							iEnd--;
							
							removedVertices.Add(vertex);
							return false;
						}
						return true;
					});
				}
			}

			return removedVertices;
		}

		private class VertexSortByAngleComparer : IComparer<QuadTreeVertex>
		{
			public Vector2 referencePoint;
			private Vector2 referenceDir;
			private float atan2RefDir;
	        
			public Vector2 ReferenceDir {
				get {
					return referenceDir;
				}
				set {
					referenceDir = value;
					atan2RefDir = Mathf.Atan2(referencePoint.y, referencePoint.x);
				}
			}
	        

			public int Compare(QuadTreeVertex a, QuadTreeVertex b) {
				float aAngle = Vector2.SignedAngle(a.position - referencePoint, referenceDir);
				float bAngle = Vector2.SignedAngle(b.position - referencePoint, referenceDir);
	            
				// special case handling to allow picking vertices in the opposite direction of what is used for the computation of the angle sum
				if (aAngle == 180) { aAngle -= 360; }
				if (bAngle == 180) { bAngle -= 360; }

				if (aAngle == bAngle) {
					// For equal angles the nearer vertex comes first.
					return Math.Sign((a.position - referencePoint).sqrMagnitude - (b.position - referencePoint).sqrMagnitude);
				}

				// Descending by signed angle from the point's direction to referenceDir.
				return Math.Sign(bAngle - aAngle);
			}
		}


		private class VertexSortByDistanceComparer : IComparer<QuadTreeVertex>
		{
			public Vector2 referencePoint;

			public int Compare(QuadTreeVertex a, QuadTreeVertex b) {
				float aDistSqrMagnitude = (a.position - referencePoint).sqrMagnitude;
				float bDistSqrMagnitude = (b.position - referencePoint).sqrMagnitude;
				return Math.Sign(aDistSqrMagnitude - bDistSqrMagnitude);
			}
		}

		// Computes the outline length to be used for uniform sampling along it lateron
		public static void CalculateOutlineLength(Polygon outlinePolygon) {
			
			// Each edge stores where it begins along the outline. Example: edges of length 3, 4
			// and 5 get starts 0, 3 and 7, and the circumference is 12.
			float totalLength = 0.0f;
			outlinePolygon.firstEdge.ForEachEdgeInLoop((edge) => {
				float length = edge.GetLength();
				edge.userData = new OutlineEdgeUserData {
					length = length,
					start = totalLength
				};
				totalLength += length;

				return true;
			});

			outlinePolygon.userData = new OutlinePolygonUserData {
				circumference = totalLength
			};
		}

		public enum RemainingVerticesBehavior { ForceOneIsland, AllowMultipleIslands, Abort }

		public delegate bool VertexSelectionRule(Vertex v);

		public struct OutlineEdgeUserData {
			public float start;
			public float length;
		}

		public struct OutlinePolygonUserData {
			public float circumference;
		}
	}
}

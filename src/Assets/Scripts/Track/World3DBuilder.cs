/*
 * Turns the track graph held in Main.SystemModel into Unity meshes and places vehicle, signal and
 * turn models. Build3DWorld first updates the models, then Build3DTrack splits the graph into
 * chains of points, meshes each chain as a flat colored ribbon, recomputes the coordinate
 * extremes, optionally adds translucent layer planes and sets the track center. Created track
 * pieces and layer planes are kept in static lists so the next build destroys them before making
 * new ones. The extreme values are public state that the other builders read. DecodeTrackData
 * fills a TrackPoint list from the server's binary format, and two lazy iterators walk the graph.
 */
using System;
using System.IO;
using System.Collections;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using AssemblyCSharp.Scripts;
using AssemblyCSharp.TrackHelper;
using AssemblyCSharp.TrackObjects;

namespace AssemblyCSharp.Track
{
	public static class World3DBuilder
	{
		#region private fields

		/// <summary>
		/// Multiplier on the track's sideways offset; at 1 it leaves the millimetre values
		/// unchanged.
		/// </summary>
		private const float Scale = 1.0f;
		/// <summary>
		/// Depth below a given height at which the layer planes and the surface plane are placed.
		/// </summary>
		private const float TrackThickness = 1000f;	// In mm
		/// <summary>
		/// Margin added on every side of the track's x/y extent when sizing those planes.
		/// </summary>
		private const float SurfaceDistanceToBorder = 100f; // In mm

		/// <summary>
		/// Objects made by earlier builds, kept so the next build can destroy them before adding
		/// new ones.
		/// </summary>
		private static List<GameObject> _listOfLayers = new List<GameObject>();
		private static List<GameObject> _listOfTrackPieces = new List<GameObject>();
		/// <summary>
		/// Serializes Build3DWorld so two builds never interleave on the shared lists and extremes.
		/// </summary>
		private static object lockObj = new object();
		private static bool IsFirstTimeBuilding3DWorld = true;
		
		#endregion


		#region	public fields

		/// <summary>
		/// They start at the opposite extreme so the first track point overwrites them, and they
		/// keep these values while the track has no points.
		/// </summary>
		public static float HighestZValueInGraph = float.MinValue;
		public static float LowestZValueInGraph = float.MaxValue;
		public static float HighestXValueInGraph = float.MinValue;
		public static float LowestXValueInGraph = float.MaxValue;
		public static float HighestYValueInGraph = float.MinValue;
		public static float LowestYValueInGraph = float.MaxValue;

		#endregion


		#region methods

		/// <summary>
		/// Makes the game objects from the track data.
		/// </summary>
		public static void Build3DWorld()
		{
			// Models are updated before the track is rebuilt, so the LowestZValueInGraph passed to
			// signals comes from the last FindExtremeValuesOfTrack run, not from this build's
			// track.
			lock (lockObj)
			{
				UpdateMiscellaneous3DModels();
				Build3DTrack();
			}
			IsFirstTimeBuilding3DWorld = false;
		}

		/// <summary>
		/// Builds the track part of the 3d world.
		/// </summary>
		public static void Build3DTrack()
		{
			// Order matters: the extremes must be known before layer planes are sized and before
			// the center is computed.
			GenerateTrack();

			FindExtremeValuesOfTrack();

			if (GameConstants.ShowLayersIn3D)
				LocateLayersOfTrack();

			// The center is the midpoint of each axis range, e.g. x from -100 to 300 gives 100.
			Main.SystemModel.CenterOfTrack = new Vector3((HighestXValueInGraph + LowestXValueInGraph) / 2f, (HighestYValueInGraph + LowestYValueInGraph) / 2f, (HighestZValueInGraph + LowestZValueInGraph) / 2f);
		}

		/// <summary>
		/// Updates the vehicle, signal and turn models.
		/// </summary>
		public static void UpdateMiscellaneous3DModels()
		{
			// Each model is looked up by name and reused if present, so repeated calls move
			// existing objects instead of duplicating them.
			for (int i = 0; i < Main.SystemModel.Vehicles.Count; i++)
				Build3DVehicle(Main.SystemModel.Vehicles[i]);
			
			if (GameConstants.ShowSignalsIn3D)
				for (int i = 0; i < Main.SystemModel.Signals.Count; i++)
					Build3DSignal(Main.SystemModel.Signals[i], LowestZValueInGraph);
			if (GameConstants.ShowTurnsIn3D)
				for (int i = 0; i < Main.SystemModel.Turns.Count; i++)
					Build3DTurn(Main.SystemModel.Turns[i]);
		}

		/// <summary>
		/// Enumerates the track points depth first.
		/// </summary>
		/// <returns>The track points in traversal order.</returns>
		/// <param name="start">Start.</param>
		public static IEnumerable<TrackPoint> DepthFirstTraversal(TrackPoint start)
		{
			// The walk advances only as the caller enumerates, and yields only points reachable
			// from start.
			HashSet<TrackPoint> visited = new HashSet<TrackPoint>();
			Stack<TrackPoint> stack = new Stack<TrackPoint>();
			
			stack.Push(start);
			
			while (stack.Count != 0)
			{
				TrackPoint current = stack.Pop();
				// A point can be pushed several times before it is visited; HashSet.Add returning
				// false skips the repeats.
				if (!visited.Add(current))
					continue;
				
				yield return current;

				IEnumerable<TrackPoint> neighbours = current.Connections.Where(n => !visited.Contains(n));
				foreach (TrackPoint neighbour in neighbours)
					stack.Push(neighbour);
			}
		}

		/// <summary>
		/// Enumerates the track points breadth first.
		/// </summary>
		/// <returns>The track points in traversal order.</returns>
		/// <param name="start">Start.</param>
		/// <param name="maxDepth">Max depth.</param>
		public static IEnumerable<TrackPoint> BreadthFirstTraversal(TrackPoint start, int maxDepth = int.MaxValue)
		{
			HashSet<TrackPoint> visited = new HashSet<TrackPoint>();
			Queue<TrackPoint> buffer = new Queue<TrackPoint>();
			
			buffer.Enqueue(start);
			// depth counts yielded points, not levels of distance from start: with maxDepth 2 it
			// yields start and two more points, then stops.
			int depth = 0;
			
			while (buffer.Count != 0)
			{
				TrackPoint current = buffer.Dequeue();
				if (!visited.Add(current))
					continue;
				
				yield return current;

				IEnumerable<TrackPoint> neighbours = current.Connections.Where(n => !visited.Contains(n));
				
				depth++;
				// Stopping before enqueueing means the last yielded point's neighbours are never
				// reached.
				if (depth > maxDepth)
					yield break;
				
				foreach (TrackPoint neighbour in neighbours)
					buffer.Enqueue(neighbour);
			}
		}

		#endregion


		#region private methods

		private static void GenerateTrack()
		{
			// Each sub-list is one unbranched chain, and CreateTrackMeshStructure turns each into
			// its own mesh object.
			List<List<TrackPoint>> subGraphs = SplitGraphInLinearSubgraphs();
			CreateTrackMeshStructure(subGraphs);
		}

		public static void ClearAllTrackPieces()
		{
			// Unity defers Destroy to the end of the frame, but the list is emptied at once so the
			// objects are no longer tracked.
			foreach (GameObject toDestroy in _listOfTrackPieces)
				UnityEngine.GameObject.Destroy(toDestroy);
			_listOfTrackPieces.Clear();
		}


		/// <summary>
		/// Builds one GameObject per chain whose mesh is a ribbon: two vertices per point, offset
		/// to either side in the x/y plane, with consecutive pairs joined by two triangles.
		/// </summary>
		private static void CreateTrackMeshStructure(List<List<TrackPoint>> listOfSubgraphs)
		{
			Vertice p1 = null;
			Vertice p2 = null;
			Vertice p3 = null;
			Vertice p4 = null;

			ClearAllTrackPieces();

			foreach (List<TrackPoint> tpList in listOfSubgraphs)
			{
				GameObject go = new GameObject();
				go.name = "Track part";
				MeshFilter meshFilter = go.AddComponent<MeshFilter>();
				Mesh mesh = meshFilter.mesh;
				mesh.Clear();
				MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
				meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				// Each piece gets its own new material; the track's look comes from the per-vertex
				// colors taken from the points.
				Material material = new Material(Shader.Find("Mobile/Diffuse"));
				meshRenderer.sharedMaterial = material;


				List<Vertice> tVertices = new List<Vertice>();
				List<Triangle> tTriangles = new List<Triangle>();
				List<UV> tUVs = new List<UV>();
				List<Color> tColors = new List<Color>();

				#region Track creation
				// Reset so the first point of a chain has no previous pair and emits no triangles.
				p1 = null;
				p2 = null;
				p3 = null;
				p4 = null;

				for (int i = 0; i < tpList.Count; i++)
				{
					//Finding direction of the track
					TrackPoint tp = tpList[i];
					TrackPoint tpNext;
					// The last point takes its direction from its predecessor; a chain of a single
					// point is skipped and leaves an empty mesh.
					if (i + 1 < tpList.Count)
						tpNext = tpList[i + 1];
					else if (i > 0)
						tpNext = tpList[i - 1];
					else
						continue;
					
					// Operands are swapped for the last point so the direction still points
					// forward along the chain.
					Vector3 trackDirection = (i + 1 < tpList.Count) ? (tpNext.Position - tp.Position) : (tp.Position - tpNext.Position);
					trackDirection.Normalize();

					//Calculating vector perpendicular to the track
					Vector3 perpendicularDirection = new Vector3(trackDirection.y, -trackDirection.x, 0).normalized;
					// The sideways vector from the line above is zero when the direction is purely
					// along z, so such points get no width. Each side is offset by
					// HalfTrackWidthInMM / 2 times Scale, e.g. 20 gives 10 mm per side and 20 mm
					// in all.
					perpendicularDirection.Scale(new Vector3(Scale * (GameConstants.HalfTrackWidthInMM / 2f), Scale * (GameConstants.HalfTrackWidthInMM / 2f), Scale * (GameConstants.HalfTrackWidthInMM / 2f)));

					//Creating points
					p3 = p1;
					// The previous pair moves into p3/p4 before the new pair is made, so each quad
					// spans the last two points.
					p4 = p2;
					p1 = new Vertice(tp.Position + perpendicularDirection + new Vector3(0, 0, 0)); // Better. z-value now places track in right height
					p2 = new Vertice(tp.Position - perpendicularDirection + new Vector3(0, 0, 0)); // Better. z-value now places track in right height
					
					//Saving points
					tVertices.Add(p1);
					tVertices.Add(p2);

					//Adding colors
					tColors.Add(tpList[i].GetColor());
					// One color per vertex, in the same order as the vertices, since Mesh.colors
					// must match the vertex count.
					tColors.Add(tpList[i].GetColor());

					// Triangles (p3,p1,p4) and (p4,p1,p2) cover the quad between the previous and
					// current pair; the UV entry only counts quads.
					if (p3 != null && p4 != null)
					{
						tTriangles.Add(new Triangle(p3, p1, p4));
						tTriangles.Add(new Triangle(p4, p1, p2));
						tUVs.Add(new UV(p3, p4, p2, p1));
					}
				}
				#endregion

				Vector3[] tVerticeArray = new Vector3[tVertices.Count];
				int[] tTriangleArray = new int[tTriangles.Count * 3];
				Vector2[] tUVArray = new Vector2[tVertices.Count];
				Color[] tColorArray = tColors.ToArray();

				#region Mesh generation
				// Converts the Vertice references held by the triangles into indices into the
				// vertex array.
				GenerateGraphicArrays(tVerticeArray, tTriangleArray, tUVArray, tVertices, tTriangles, tUVs);
				
				mesh.vertices = tVerticeArray;
				mesh.triangles = tTriangleArray;
				mesh.colors = tColorArray;
				mesh.RecalculateNormals();
				mesh.uv = tUVArray;
				mesh.Optimize();
				#endregion

				_listOfTrackPieces.Add(go);
			}
		}

		/// <summary>
		/// Finds heights where the track changes level by counting point z values in 10-unit bins
		/// from LowestZValueInGraph, then adds a translucent plane at each detected level start.
		/// </summary>
		private static void LocateLayersOfTrack()
		{
			int layerThickness = 10;
			int threshhold = 0;
			int[] numberOfPointsOnZValue;

			if (HighestZValueInGraph >= 0)
			{
				// All three branches size the array from HighestZ - LowestZ; e.g. a range of 0 to
				// 95 gives (95 + 11) / 10 = 10 bins, and z 95 lands in bin 9.
				if (LowestZValueInGraph >= 0)
					numberOfPointsOnZValue = new int[(((int)(HighestZValueInGraph - LowestZValueInGraph) + layerThickness + 1) / (layerThickness))];
				else
					numberOfPointsOnZValue = new int[(((int)(HighestZValueInGraph + Mathf.Abs(LowestZValueInGraph)) + layerThickness + 1) / (layerThickness))];
			}
			else
				numberOfPointsOnZValue = new int[(((int)(Mathf.Abs(LowestZValueInGraph) - Mathf.Abs(HighestZValueInGraph)) + layerThickness + 1) / (layerThickness))];
			
			// Counting
			for (int i = 0; i < Main.SystemModel.TrackPoints.Count; i++)
			{
				int zValue = (int)Main.SystemModel.TrackPoints[i].Position.z;
				numberOfPointsOnZValue[(zValue - (int)LowestZValueInGraph) / layerThickness]++;
			}
			
			// The threshold is half the average count per bin in integer division, e.g. 200 points
			// in 10 bins gives 10; bins above it count as dense.
			threshhold = (Main.SystemModel.TrackPoints.Count / numberOfPointsOnZValue.Length / 2);
			
			List<int> bottomsOfLayer = new List<int>();
			List<int> topsOfLayer = new List<int>();
			
			// find bottoms of layers
			for (int i = 0; i < numberOfPointsOnZValue.Length; i++)
			{
				if (numberOfPointsOnZValue[i] > threshhold)
					bottomsOfLayer.Add((i * layerThickness) + (int)LowestZValueInGraph);
			}
			
			// find tops of layers
			bool wasTrue = true;
			// A top is recorded where three dense bins in a row follow a sparse bin, at one bin
			// below where the run starts; the loop stops two bins early so i + 2 stays in range.
			for (int i = 0; i < numberOfPointsOnZValue.Length - 2; i++)
			{
				// Resetting here means a run starting at or below the first dense bin, the lowest
				// level, never produces a plane.
				if (((i * layerThickness) + (int)LowestZValueInGraph) <= bottomsOfLayer[0])
					wasTrue = true;
				
				if (numberOfPointsOnZValue[i] > threshhold && numberOfPointsOnZValue[i + 1] > threshhold && numberOfPointsOnZValue[i + 2] > threshhold)
				{
					// E.g. counts 30,30,30,2,2,30,30,30 with threshold 10 and lowest z 0: the run
					// at bin 5 follows sparse bins, giving a top at 5 * 10 - 10 = 40.
					if (wasTrue == false)
						topsOfLayer.Add(((i) * layerThickness) + (int)LowestZValueInGraph - layerThickness);
					wasTrue = true;
				}
				else
					wasTrue = false;
			}

			// Planes from the previous call are destroyed first, so repeated builds do not pile
			// them up.
			foreach (var object3D in _listOfLayers)
				GameObject.Destroy(object3D);
			_listOfLayers.Clear();
			
			foreach (int height in topsOfLayer)
				_listOfLayers.Add(GenerateLayerMesh(height));
		}

		/// <summary>
		/// Recomputes the bounding box of all track points from scratch, so points removed since
		/// the last build no longer widen it.
		/// </summary>
		private static void FindExtremeValuesOfTrack()
		{
			HighestZValueInGraph = float.MinValue;
			LowestZValueInGraph = float.MaxValue;
			HighestXValueInGraph = float.MinValue;
			LowestXValueInGraph = float.MaxValue;
			HighestYValueInGraph = float.MinValue;
			LowestYValueInGraph = float.MaxValue;
			
			for (int i = 0; i < Main.SystemModel.TrackPoints.Count; i++)
			{
				TrackPoint trackPoint = Main.SystemModel.TrackPoints[i];
				// Z
				if (trackPoint.Position.z > HighestZValueInGraph)
					HighestZValueInGraph = trackPoint.Position.z;
				if (trackPoint.Position.z < LowestZValueInGraph)
					LowestZValueInGraph = trackPoint.Position.z;
				// X
				if (trackPoint.Position.x > HighestXValueInGraph)
					HighestXValueInGraph = trackPoint.Position.x;
				if (trackPoint.Position.x < LowestXValueInGraph)
					LowestXValueInGraph = trackPoint.Position.x;
				// Y
				if (trackPoint.Position.y > HighestYValueInGraph)
					HighestYValueInGraph = trackPoint.Position.y;
				if (trackPoint.Position.y < LowestYValueInGraph)
					LowestYValueInGraph = trackPoint.Position.y;
			}
		}

		/// <summary>
		/// Splits the graph into chains that run between points whose connection count is not two
		/// (ends, switches, isolated points), then into closed rings for parts made only of
		/// two-connection points. Each walked edge goes into createdConnections, so no edge is
		/// meshed twice.
		/// </summary>
		private static List<List<TrackPoint>> SplitGraphInLinearSubgraphs()
		{
			Dictionary<TrackPoint, HashSet<TrackPoint>> createdConnections = new Dictionary<TrackPoint, HashSet<TrackPoint>>();
			Dictionary<TrackPoint, HashSet<TrackPoint>> allConnections = new Dictionary<TrackPoint, HashSet<TrackPoint>>();

			List<TrackPoint> knobs = new List<TrackPoint>();
			List<List<TrackPoint>> subGraphs = new List<List<TrackPoint>>();
		
			// Getting connections
			foreach (TrackPoint tp in Main.SystemModel.TrackPoints)
			{
				if (tp.Connections.Count != 2)
					knobs.Add(tp);
			
				foreach (TrackPoint connectedTP in tp.Connections)
				{
					if (!DoesConnectionExist(tp, connectedTP, allConnections))
						SetCreatedConnection(tp, connectedTP, allConnections);
				}
			}


			foreach (TrackPoint knob in knobs)
			{
				// For each unwalked edge out of a knob, follow two-connection points until another
				// knob is reached; the chain includes both end knobs. A chain returning to its own
				// knob stops there, and recording its final edge makes this loop skip that edge
				// from the knob's side.
				foreach (TrackPoint segmentStart in knob.Connections)
				{
					if (DoesConnectionExist(knob, segmentStart, createdConnections))
						continue;
				
					// Extracts as much of the connection as posible.
					List<TrackPoint> extract = new List<TrackPoint>();
					extract.Add(knob);
					extract.Add(segmentStart);
				
					TrackPoint S = knob;
					TrackPoint A = segmentStart;
					if (!DoesConnectionExist(S, A, createdConnections))
						SetCreatedConnection(S, A, createdConnections);
				
					// Runs untill the end is reached
					while (true)
					{	
						if (A.Connections.Count == 2)
						{	
							// Steps to the neighbour that is not the point just left, with S
							// trailing one point behind A.
							foreach (TrackPoint connectedTP in A.Connections)
							{
								if (connectedTP == S)
									continue;
								else if (connectedTP != S)
								{
									S = A;
									A = connectedTP;
									break;
								}
							}
						
							extract.Add(A);
							if (!DoesConnectionExist(S, A, createdConnections))
								SetCreatedConnection(S, A, createdConnections);
						}
						else
						{
							subGraphs.Add(extract);
							break;
						}
					}
				}
			}
			
			// Runs if there is a loop
			while (createdConnections.Count < allConnections.Count)
			{
				// Key counts are compared, so this pass runs while some point with an edge was
				// never reached by a walk, as happens for a ring with no knob; the ring is started
				// at such a point.
				TrackPoint loopStart = OnlyExistingInOneDictionary(allConnections, createdConnections);
				TrackPoint A = loopStart.Connections.First();

				if (A.Connections.Count == 0)
				{
					Debug.Log("There was an unconnected track point. pos: " + A.Position.ToString());
					break;
				}

				TrackPoint S;
				// S is the neighbour of A beyond loopStart, so the walk moves away from loopStart.
				if (A.Connections.First() != loopStart)
					S = A.Connections.First();
				else
					S = A.Connections.Last();
				
				List<TrackPoint> extract = new List<TrackPoint>();
				extract.Add(loopStart);
				extract.Add(A);
				if (!DoesConnectionExist(loopStart, A, createdConnections))
					SetCreatedConnection(loopStart, A, createdConnections);
				
				// Points are compared by position; the walk ends on returning to loopStart's
				// position, so the chain lists loopStart at both ends and the ribbon closes.
				while (loopStart.Position != A.Position)
				{
					// Each step moves A to S and picks as the new S the neighbour whose position
					// differs from the old A.
					if (S.Connections.First().Position != A.Position)
					{
						A = S;
						S = (S.Connections.First());
					}
					else
					{
						A = S;
						S = (S.Connections.Last());
					}
					
					extract.Add(A);
					if (!DoesConnectionExist(A, S, createdConnections))	
						SetCreatedConnection(A, S, createdConnections);
				}
				subGraphs.Add(extract);
			}
			return subGraphs;
		}

		/// <summary>
		/// Builds a semi-transparent quad covering the track's x/y extent plus the border margin,
		/// with its object placed TrackThickness below the given height.
		/// </summary>
		private static GameObject GenerateLayerMesh(int height)
		{
			GameObject go = new GameObject();
			go.name = "Layer mesh at " + height;

			go.transform.position = new Vector3(Main.SystemModel.CenterOfTrack.x,
			                                    Main.SystemModel.CenterOfTrack.y,
			                                    (height - TrackThickness));
			
			MeshFilter meshFilter = go.AddComponent<MeshFilter>();
			Mesh mesh = meshFilter.mesh;
			mesh.Clear();
			
			MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
			meshRenderer.material.color = new Color(1f, 1f, 1f, 0.5f);
			meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			meshRenderer.material.shader = ResourceManager.ShaderTransparentBumpedDiffuse;
			
			Vector3[] tVerticeArray = new  Vector3[]{	new  Vector3(LowestXValueInGraph - SurfaceDistanceToBorder, LowestYValueInGraph - SurfaceDistanceToBorder, 1),
				new  Vector3(HighestXValueInGraph + SurfaceDistanceToBorder, LowestYValueInGraph - SurfaceDistanceToBorder, 1),
				new  Vector3(LowestXValueInGraph - SurfaceDistanceToBorder, HighestYValueInGraph + SurfaceDistanceToBorder, 1),
				new  Vector3(HighestXValueInGraph + SurfaceDistanceToBorder, HighestYValueInGraph + SurfaceDistanceToBorder, 1)};
			// Vertices run lower-left, lower-right, upper-left, upper-right, so triangles 0,1,2
			// and 1,3,2 cover the whole rectangle.
			int[] tTriangleArray = new int[]{0, 1, 2, 1, 3, 2};
			// The UVs map the four corners onto the unit square.
			Vector2[] tUVArray = new Vector2[]{ new Vector2(0,0), new Vector2(1,0), new Vector2(0,1), new Vector2(1,1)};
			
			mesh.vertices = tVerticeArray;
			mesh.triangles = tTriangleArray;
			mesh.RecalculateNormals();
			mesh.uv = tUVArray;
			mesh.Optimize();

			return go;
		}

		/// <summary>
		/// Reuses or adds the mesh components on the scene object named "_surface" and fills them
		/// with one grey quad TrackThickness below the lowest track point, sized like the layer
		/// planes; an object of that name must exist in the scene.
		/// </summary>
		private static void GenerateSurfaceMesh()
		{
			MeshFilter meshFilter = (GameObject.Find("_surface").GetComponent("MeshFilter") == null) ? GameObject.Find("_surface").AddComponent<MeshFilter>() : (MeshFilter)GameObject.Find("_surface").GetComponent("MeshFilter");
			Mesh mesh = meshFilter.mesh;
			mesh.Clear();
			MeshRenderer meshRenderer = (GameObject.Find("_surface").GetComponent("MeshRenderer") == null) ? GameObject.Find("_surface").AddComponent<MeshRenderer>() : (MeshRenderer)GameObject.Find("_surface").GetComponent("MeshRenderer");
			meshRenderer.sharedMaterial = new Material(Shader.Find("Transparent/Diffuse"));
			meshRenderer.material.color = Color.grey;
			meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			meshRenderer.receiveShadows = true;
			
			Vector3[] tVerticeArray = new  Vector3[]{ new  Vector3(LowestXValueInGraph - SurfaceDistanceToBorder, LowestYValueInGraph - SurfaceDistanceToBorder, LowestZValueInGraph - TrackThickness),
				new  Vector3(HighestXValueInGraph + SurfaceDistanceToBorder, LowestYValueInGraph - SurfaceDistanceToBorder, LowestZValueInGraph - TrackThickness),
				new  Vector3(LowestXValueInGraph - SurfaceDistanceToBorder, HighestYValueInGraph + SurfaceDistanceToBorder, LowestZValueInGraph - TrackThickness),
				new  Vector3(HighestXValueInGraph + SurfaceDistanceToBorder, HighestYValueInGraph + SurfaceDistanceToBorder, LowestZValueInGraph - TrackThickness)};
			int[] tTriangleArray = new int[]{0, 1, 2, 1, 3, 2};
			Vector2[] tUVArray = new Vector2[]{ new Vector2(0,0), new Vector2(1,0), new Vector2(0,1), new Vector2(1,1)};
			mesh.vertices = tVerticeArray;
			mesh.triangles = tTriangleArray;
			BoxCollider boxCollider = (GameObject.Find("_surface").GetComponent("BoxCollider") == null) ? GameObject.Find("_surface").AddComponent<BoxCollider>() : (BoxCollider)GameObject.Find("_surface").GetComponent("BoxCollider");
			boxCollider.size += new Vector3(0, 0, 1);
			mesh.RecalculateNormals();
			mesh.uv = tUVArray;
			mesh.Optimize();
		}

		/// <summary>
		/// Edges are undirected: a match listed under either endpoint counts.
		/// </summary>
		private static bool DoesConnectionExist(TrackPoint tp, TrackPoint otherTP, Dictionary<TrackPoint, HashSet<TrackPoint>> connections)
		{
			HashSet<TrackPoint> A, B;
			bool existsA = connections.TryGetValue(tp, out A);
			bool existsB = connections.TryGetValue(otherTP, out B);
			return (existsA && A.Contains(otherTP)) || (existsB && B.Contains(tp));
		}

		/// <summary>
		/// Records the edge under both endpoints, creating the sets on first use; adding an edge
		/// that already exists changes nothing.
		/// </summary>
		private static void SetCreatedConnection(TrackPoint tp, TrackPoint otherTP, Dictionary<TrackPoint, HashSet<TrackPoint>> connections)
		{
			HashSet<TrackPoint> A;
			if (!connections.TryGetValue(tp, out A))
			{
				A = new HashSet<TrackPoint>();
				connections[tp] = A;
			}
			
			HashSet<TrackPoint> B;
			if (!connections.TryGetValue(otherTP, out B))
			{
				B = new HashSet<TrackPoint>();
				connections[otherTP] = B;
			}
			
			A.Add(otherTP);
			B.Add(tp);
		}

		/// <summary>
		/// Returns the first key of allConnections that has no entry at all in someConnections, or
		/// null when every key is present.
		/// </summary>
		private static TrackPoint OnlyExistingInOneDictionary(Dictionary<TrackPoint, HashSet<TrackPoint>> allConnections, Dictionary<TrackPoint, HashSet<TrackPoint>> someConnections)
		{
			HashSet<TrackPoint> temp;
			foreach (TrackPoint tp in allConnections.Keys)
			{
				if (someConnections.TryGetValue(tp, out temp))
					continue;
				else
					return tp;
			}
			return null;
		}

		/// <summary>
		/// Reuses the scene object named "Signal " plus the id if one exists, otherwise
		/// instantiates the signal prefab, then sets position, uniform scale and z rotation.
		/// </summary>
		public static void Build3DSignal(Signal s, float zOffset)
		{
			GameObject origSignalObj = ResourceManager.ModelSignal;
			GameObject signalObj = GameObject.Find("Signal " + s.Id) ?? GameObject.Instantiate(origSignalObj);
			signalObj.transform.position = new Vector3(s.Position.x, s.Position.y, s.Position.z);
			// Scale is SignalHeightInMM / 9.5 on every axis, e.g. 19 gives 2.
			signalObj.transform.localScale = new Vector3(GameConstants.SignalHeightInMM / 9.5f, GameConstants.SignalHeightInMM / 9.5f, GameConstants.SignalHeightInMM / 9.5f);
			// Only the z angle comes from the signal; x and y keep the object's current values.
			signalObj.transform.eulerAngles = new Vector3(signalObj.transform.eulerAngles.x, signalObj.transform.eulerAngles.y, s.Rotation);
			((SignalScript)signalObj.GetComponent("SignalScript")).Signal = s;
		}

		public static void Build3DVehicle(Vehicle v)
		{
			GameObject vehicleObj = null;
			
			// Checks run in priority order: a vehicle with two directions becomes a train even if
			// it also has adjustable speed.
			if (v.HasTwoDirections)
				vehicleObj = ResourceManager.ModelTrain;
			else if (v.HasAdjustableSpeed)
				vehicleObj = ResourceManager.ModelTruck;
			else
				vehicleObj = ResourceManager.ModelContainer;
			
			// GameObject.Find returns null when nothing matches, so ?? falls through to a new
			// instance.
			GameObject gameObject = (GameObject.Find("Vehicle " + v.Id) ?? GameObject.Instantiate(vehicleObj));
			gameObject.transform.position = new Vector3(v.X, v.Y, v.Z);
			((VehicleScript)gameObject.GetComponent("VehicleScript")).Vehicle = v;
		}

		public static void Build3DTurn(Turn t)
		{
			GameObject origTurnObj = ResourceManager.ModelTurn;
			GameObject turnObj = GameObject.Find("Turn " + t.Id) ?? GameObject.Instantiate(origTurnObj);
			
			// Snaps the turn to the nearest track point that has exactly three connections.
			TrackPoint closestTrackPoint = TrackHelper.TrackHelper.FindClosestTrackPoint(Main.SystemModel.TrackPoints, t.Position, 1000, tp => tp.Connections.Count == 3);

            if (closestTrackPoint != null)
            {
                turnObj.transform.position = new Vector3(closestTrackPoint.Position.x, closestTrackPoint.Position.y, closestTrackPoint.Position.z);
            }
            else
            {
                // With no such point the model is parked far away, at 9999 on each axis.
                turnObj.transform.position = new Vector3(9999, 9999, 9999);
            }
						
			// Scale grows with the natural log of the track width: HalfTrackWidthInMM 4 gives 8,
			// and 16 gives about 13.5.
			float newScale = 8f + Mathf.Log(GameConstants.HalfTrackWidthInMM / 4f) * 4f;
			turnObj.transform.localScale = new Vector3(newScale, newScale, newScale);
			// Adds 90 degrees about x to the prefab's own angle, and z comes from the turn.
			turnObj.transform.eulerAngles = new Vector3(origTurnObj.transform.eulerAngles.x + 90, origTurnObj.transform.eulerAngles.y, t.Rotation);
			((TurnScript)turnObj.GetComponent("TurnScript")).Turn = t;
		}

		/// <summary>
		/// Generates the graphic arrays.
		/// </summary>
		/// <param name="tVerticeArray">Vertex position array.</param>
		/// <param name="tTriangleArray">Triangle index array.</param>
		/// <param name="tUVArray">Texture coordinate array.</param>
		/// <param name="tVertices">Vertex list.</param>
		/// <param name="tTriangle">Triangle list.</param>
		/// <param name="tUV">UV list.</param>
		private static void GenerateGraphicArrays(Vector3[] tVerticeArray, int[] tTriangleArray, Vector2[] tUVArray, List<Vertice> tVertices, List<Triangle> tTriangle, List<UV> tUV)
		{
			// Maps each Vertice to its index so triangles, which hold Vertice objects, can be
			// written as index triples; Hashtable.Add throws if two vertices are equal keys.
			Hashtable tVerticeIndices = new Hashtable();
			for (int i = 0; i < tVertices.Count; i++)
			{
				tVerticeArray[i] = tVertices[i].Position;
				tVerticeIndices.Add(tVertices[i], i);
			}
			for (int i = 0; i < tTriangle.Count; i++)
			{
				tTriangleArray[i * 3] = (int)tVerticeIndices[tTriangle[i].A];
				tTriangleArray[i * 3 + 1] = (int)tVerticeIndices[tTriangle[i].B];
				tTriangleArray[i * 3 + 2] = (int)tVerticeIndices[tTriangle[i].C];
			}
			// Every UV ends up (0,0): this loop writes zeros, and the remaining entries are zero
			// by default.
			for (int i = 0; i < tUV.Count; i++)
				tUVArray[i] = new Vector2(0, 0);
		}
		
		/// <summary>
		/// Decode data from server
		/// </summary>
		/// <param name="data">Data.</param>
		/// <param name="tpList">Tp list.</param>
		public static void DecodeTrackData(byte[] data, List<TrackPoint> tpList)
		{
			// Expected layout, read little-endian by BinaryReader: an Int16 point count, then per
			// point three Int32 coordinates, a color byte, a connection count byte and that many
			// Int16 indices into the point list.
			TrackPoint[] trackPoints = null;
			using (MemoryStream trackPointsBinaryStream = new MemoryStream(data))
			{
				using (BinaryReader reader = new BinaryReader(trackPointsBinaryStream))
				{
					// Handle the point count
					short PointCount = reader.ReadInt16();
					if (PointCount < 0)
						throw new InvalidDataException("Invalid track point count: " + PointCount);
					trackPoints = new TrackPoint[PointCount];
					// Connection indices are held until every point exists, because an index may
					// refer to a point later in the stream.
					short[][] connectionsArray = new short[PointCount][];
					
					// Loop through the points
					for (int i = 0; i < PointCount; i++)
					{
						int x = reader.ReadInt32();
						int y = reader.ReadInt32();
						int z = reader.ReadInt32();
						
						Byte color = reader.ReadByte();
						Byte connectionCount = reader.ReadByte();
						
						if (connectionCount > 0)
						{
							short[] tempArray = new short[connectionCount];
							for (byte j = 0; j < connectionCount; j++)
							{
								tempArray[j] = reader.ReadInt16();
							}
							connectionsArray[i] = tempArray;
						}
						trackPoints[i] = new TrackPoint(Utility.ConvertToLeftHandedCoordinateSet(x, y, z), color);
					}
					
					for (int k = 0; k < PointCount; k++)
					{
						if (connectionsArray[k] != null)
						{
							for (int j = 0; j < connectionsArray[k].Length; j++)
							{
								short index = connectionsArray[k][j];
								// An index outside the point list rejects the whole data, and data
								// that ends early makes BinaryReader throw EndOfStreamException;
								// either way tpList is left untouched.
								if (index < 0 || index >= trackPoints.Length)
									throw new InvalidDataException("Invalid track point connection index: " + index);
								trackPoints[k].Connections.Add(trackPoints[index]);
							}
						}
					}
				}
			}
			// Points are appended to whatever tpList already holds.
			tpList.AddRange(trackPoints);
		}

		public static void Remove3DTurn(Turn turn)
		{
			// The turn object is not destroyed here; its TurnScript is told to stop.
			GameObject turnObject = GameObject.Find("Turn " + turn.Id);
			if (turnObject == null)
				return;
			
			Debug.Log("Stopping turnObject");
			TurnScript script = turnObject.GetComponent<TurnScript>();
			script.Stop();
		}
		#endregion
	}
}

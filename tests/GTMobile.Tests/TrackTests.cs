/*
 * Tests reading the PC track format, the track geometry helpers, and building the 3D track, layer
 * and turnout meshes. TrackBytes makes the binary inputs, and Point and Connect build graphs by
 * hand. The 3D tests put points into a fresh Main.SystemModel, then find meshes among
 * Player.LiveGameObjects by object name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AssemblyCSharp;
using AssemblyCSharp.Scripts;
using AssemblyCSharp.Track;
using AssemblyCSharp.TrackObjects;
using UnityEngine;
using Xunit;
using TrackHelperClass = AssemblyCSharp.TrackHelper.TrackHelper;

namespace GTMobile.Tests
{
	public class TrackTests
	{
		// The PC's format: point count (Int16), then each point: x, y, z (Int32), colour, connection count, connections (Int16).
		static byte[] TrackBytes(short count, params (int x, int y, int z, short[] connections)[] points)
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			writer.Write(count);
			foreach (var p in points)
			{
				writer.Write(p.x);
				writer.Write(p.y);
				writer.Write(p.z);
				writer.Write((byte)1);
				writer.Write((byte)p.connections.Length);
				foreach (short c in p.connections)
					writer.Write(c);
			}
			return stream.ToArray();
		}

		static TrackPoint Point(float x, float y, float z = 0)
		{
			return new TrackPoint(new Vector3(x, y, z), 0);
		}

		/// <summary>
		/// Links each neighbouring pair in both directions; repeating the first point at the end,
		/// as in Connect(a, b, c, d, a), closes a ring.
		/// </summary>
		static void Connect(params TrackPoint[] path)
		{
			for (int i = 0; i + 1 < path.Length; i++)
			{
				path[i].Connections.Add(path[i + 1]);
				path[i + 1].Connections.Add(path[i]);
			}
		}

		[Fact]
		public void LoadFromBinaryReadsPointsAndConnectionsWithXMirrored()
		{
			var bytes = TrackBytes(3, (10, 20, 30, new short[] { 1 }), (40, 50, 60, new short[] { 0, 2 }), (70, 80, 90, new short[] { 1 }));

			var points = TrackHelperClass.LoadFromBinary(bytes);

			Assert.Equal(3, points.Count);
			// X is negated on load: 10 becomes -10 while y and z stay as stored.
			Assert.Equal(new Vector3(-10, 20, 30), points[0].Position);
			Assert.Equal(new Vector3(-70, 80, 90), points[2].Position);
			// The indices 0 and 2 written for the middle point become references to the loaded
			// points, in file order.
			Assert.Equal(new[] { points[0], points[2] }, points[1].Connections);
			Assert.Equal(new[] { points[1] }, points[2].Connections);
		}

		[Fact]
		public void LoadFromBinaryRefusesABadCountOrConnection()
		{
			Assert.Throws<InvalidDataException>(() => TrackHelperClass.LoadFromBinary(TrackBytes(-1)));
			// A count of -1, and separately a connection to index 5 when only one point exists,
			// are both rejected with InvalidDataException.
			Assert.Throws<InvalidDataException>(() => TrackHelperClass.LoadFromBinary(TrackBytes(1, (0, 0, 0, new short[] { 5 }))));
		}

		[Fact]
		public void LoadFromBinaryWithoutBytesGivesNoPoints()
		{
			Assert.Empty(TrackHelperClass.LoadFromBinary(null));
			Assert.Empty(TrackHelperClass.LoadFromBinary(new byte[0]));
		}

		[Fact]
		public void FindClosestTrackPointGivesTheNearestMatchWithinRange()
		{
			TrackPoint near = Point(0, 0), nearest = Point(5, 0), far = Point(20, 0);
			var points = new List<TrackPoint> { far, nearest, near };
			var position = new Vector3(6, 0, 0);

			// From x 6 the excluded point at 5 is skipped; near lies 6 away and far 14, so near
			// wins within range 100, and with range 5 nothing qualifies.
			Assert.Same(near, TrackHelperClass.FindClosestTrackPoint(points, position, 100, p => p != nearest));
			Assert.Null(TrackHelperClass.FindClosestTrackPoint(points, position, 5, p => p != nearest));
		}

		[Fact]
		public void IdentifyTurnComponentsTellsOppositeStraightAndTurn()
		{
			TrackPoint junction = Point(0, 0), opposite = Point(-10, 0), straight = Point(10, 0), turn = Point(10, 3);
			// Connections are added in a different order from the outputs: opposite lies back
			// along -x, while straight and turn both go +x, with turn offset 3 in y.
			junction.Connections.AddRange(new[] { turn, opposite, straight });

			TrackPoint o, s, t;
			Utility.IdentifyTurnComponents(junction, out o, out s, out t);

			Assert.Same(opposite, o);
			Assert.Same(straight, s);
			Assert.Same(turn, t);
		}

		[Fact]
		public void Build3DTrackMakesARunBetweenJunctionsAndOneForEachLoop()
		{
			// A ring and a spur meeting at a junction, and a loop of its own at height 10.
			TrackPoint a = Point(0, 0), b = Point(100, 0), c = Point(100, 100), d = Point(0, 100), e = Point(-100, 0), f = Point(-200, 0);
			Connect(a, b, c, d, a);
			Connect(a, e, f);
			TrackPoint[] loop = { Point(300, 0, 10), Point(400, 0, 10), Point(400, 100, 10), Point(300, 100, 10) };
			Connect(loop[0], loop[1], loop[2], loop[3], loop[0]);
			Main.SystemModel = new SystemModel();
			Main.SystemModel.TrackPoints.AddRange(new[] { a, b, c, d, e, f }.Concat(loop));
			GameConstants.ShowLayersIn3D = false;

			World3DBuilder.Build3DTrack();

			var vertexCounts = Player.LiveGameObjects.Where(g => g.name == "Track part")
				.Select(g => g.GetComponent<MeshFilter>().mesh.vertices.Length).OrderBy(n => n);
			// two vertices a point: the spur's 3 points, the ring's 4 and the loop's 4, each closed with its first point again
			Assert.Equal(new[] { 6, 10, 10 }, vertexCounts);
			// the loop's run passes every loop point: each point is the middle of a vertex pair
			var loopVertices = Player.LiveGameObjects.Where(g => g.name == "Track part").Select(g => g.GetComponent<MeshFilter>().mesh.vertices).Single(v => v[0].z == 10);
			var middles = Enumerable.Range(0, loopVertices.Length / 2).Select(i => (loopVertices[2 * i] + loopVertices[2 * i + 1]) * 0.5f).ToList();
			Assert.All(loop, point => Assert.Contains(middles, m => m == point.Position));
			// The centre is the midpoint of the bounding box, not the mean: x from -200 to 400
			// gives 100, y from 0 to 100 gives 50, z from 0 to 10 gives 5, whereas the mean x
			// would be 130.
			Assert.Equal(new Vector3(100, 50, 5), Main.SystemModel.CenterOfTrack);
		}

		[Fact]
		public void Build3DTrackOnAGradientKeepsTheStripLevelAndPutsTheLayerPlaneBelowTheUpperLevel()
		{
			// A line: four points on each of the heights 100, 110, 120, a ramp through 130, 140, 150, four points on each of 160, 170, 180.
			var heights = new[] { 100, 110, 120 }.SelectMany(z => Enumerable.Repeat(z, 4)).Concat(new[] { 130, 140, 150 })
				.Concat(new[] { 160, 170, 180 }.SelectMany(z => Enumerable.Repeat(z, 4)));
			// Points are 20 apart along x; there are 27 in all, 12 before the ramp and 12 after
			// it.
			var line = heights.Select((z, i) => Point(20 * i, 0, z)).ToArray();
			Connect(line);
			Main.SystemModel = new SystemModel();
			Main.SystemModel.TrackPoints.AddRange(line);
			GameConstants.ShowLayersIn3D = true;

			World3DBuilder.Build3DTrack();
			// Switched off at once because the setting is static and the other tests expect layers
			// off.
			GameConstants.ShowLayersIn3D = false;

			var vertices = Player.LiveGameObjects.Single(g => g.name == "Track part").GetComponent<MeshFilter>().mesh.vertices;
			var width = Vector3.Distance(vertices[0], vertices[1]);
			for (int i = 0; i < vertices.Length; i += 2)
			{
				// Each vertex pair spans the strip crosswise, so equal z means the strip does not
				// tilt sideways on the slope, and equal width to three decimals means it keeps its
				// width.
				Assert.Equal(vertices[i].z, vertices[i + 1].z);
				Assert.Equal(width, Vector3.Distance(vertices[i], vertices[i + 1]), 3);
			}
			// Only one layer plane is expected, named for 150, the top of the ramp and just below
			// the 160 level.
			Assert.Single(Player.LiveGameObjects, g => g.name == "Layer mesh at 150");
		}

		[Fact]
		public void ATurnoutOnAGradientLiesLevelAcrossItsTrack()
		{
			TrackPoint junction = Point(0, 0, 10), opposite = Point(-80, 0, 0), straight = Point(80, 0, 20), turn = Point(80, 20, 20);
			junction.Connections.AddRange(new[] { opposite, straight, turn });
			Main.SystemModel = new SystemModel();
			Main.SystemModel.TrackPoints.AddRange(new[] { junction, opposite, straight, turn });
			var turnout = new GameObject("turnout");
			turnout.AddComponent<ParticleSystem>();
			turnout.AddComponent<TurnScript>().Turn = new Turn("W9", TurnStates.STRAIGHT) { Position = junction.Position };

			// Running one frame produces the "Turn W9 straight" mesh checked below.
			Player.RunFrame(0.1f);
			GameObject.Destroy(turnout);

			var vertices = Player.LiveGameObjects.Single(g => g.name == "Turn W9 straight").GetComponent<MeshFilter>().mesh.vertices;
			for (int i = 0; i < vertices.Length; i += 2)
			{
				// The junction sits at z 10, between opposite at 0 and straight at 20, yet each
				// crosswise vertex pair must share z, so the turnout lies level across its track.
				Assert.Equal(vertices[i].z, vertices[i + 1].z);
			}
		}
	}
}

// Stands in for the GT PC application: the layout that the PC controls, read from a JSON file.
// Vehicles, signals, turnouts, automations and blocks are the project's own
// ServerResponse classes, so the state that the commands change is kept in the objects that are sent.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using AssemblyCSharp.NetworkCommunication;

namespace GTServer
{
	public class Layout
	{
		public string MachineName { get; set; }
		public int ProtocolVersion { get; set; } = 7;
		public List<LayoutVehicle> Vehicles { get; set; } = new List<LayoutVehicle> ();
		public List<GTMobileCommands.ServerResponseSignal> Signals { get; set; } = new List<GTMobileCommands.ServerResponseSignal> ();
		public List<GTMobileCommands.ServerResponseTurn> Turns { get; set; } = new List<GTMobileCommands.ServerResponseTurn> ();
		public List<GTMobileCommands.ServerResponseAutomation> Automations { get; set; } = new List<GTMobileCommands.ServerResponseAutomation> ();
		public List<LayoutBlock> Blocks { get; set; } = new List<LayoutBlock> ();
		public List<LayoutTrackPoint> TrackPoints { get; set; } = new List<LayoutTrackPoint> ();

		public static Layout Load (string path)
		{
			var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
			var layout = JsonSerializer.Deserialize<Layout> (File.ReadAllText (path), options);
			foreach (var block in layout.Blocks)
			{
				foreach (var point in block.Points)
				{
					block.AddPoint (point [0], point [1]);
				}
			}
			return layout;
		}

		public bool IsOnTrack (LayoutVehicle vehicle)
		{
			return vehicle.TrackPoint >= 0 && vehicle.TrackPoint < this.TrackPoints.Count;
		}

		/// <summary>The index of the track point that the vehicle reaches next: the list's next one, or the previous one when it does not drive forward.</summary>
		public int NextTrackPoint (LayoutVehicle vehicle)
		{
			int count = this.TrackPoints.Count;
			return (vehicle.TrackPoint.Value + (vehicle.DrivingForward ? 1 : count - 1)) % count;
		}

		/// <summary>The track as World3DBuilder.DecodeTrackData reads it: Int16 point count, then per point Int32 x, y, z, byte colour, byte connection count, Int16 per connection.</summary>
		public byte[] EncodeTrackData ()
		{
			using (var memory = new MemoryStream ())
			{
				using (var writer = new BinaryWriter (memory))
				{
					writer.Write ((short)this.TrackPoints.Count);
					foreach (var point in this.TrackPoints)
					{
						writer.Write (point.X);
						writer.Write (point.Y);
						writer.Write (point.Z);
						writer.Write (point.Color);
						writer.Write ((byte)point.Connections.Count);
						foreach (int connection in point.Connections)
						{
							writer.Write ((short)connection);
						}
					}
				}
				return memory.ToArray ();
			}
		}
	}

	public class LayoutVehicle : GTMobileCommands.ServerResponseVehicle
	{
		/// <summary>Index of the track point that the vehicle stands on; none: the vehicle is not on the track.</summary>
		public int? TrackPoint { get; set; }
		public bool IsVirtual { get; set; }
		// Kept by the PC, changed by the app's commands.
		public short Speed;
		public bool DrivingForward = true;
		public int Functions;
	}

	public class LayoutBlock : GTMobileCommands.ServerResponseBlock
	{
		/// <summary>The block's outline, [x, y] a point.</summary>
		public List<int[]> Points { get; set; } = new List<int[]> ();
	}

	public class LayoutTrackPoint
	{
		public int X { get; set; }
		public int Y { get; set; }
		public int Z { get; set; }
		public byte Color { get; set; }
		public List<int> Connections { get; set; } = new List<int> ();
	}
}

// Stands in for the GT PC application ("Gateway" or "Tracks"): it listens at
// GTMobileCommunication.NetworkPort, serves each connection on its own thread with the project's own
// command classes and GTMobileCommandParser, prints one line for each command it takes and answers
// every command with at least one message.
// Usage: GTServer LAYOUT.json [ADDRESS]   (ADDRESS: default 127.0.0.1)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AssemblyCSharp.NetworkCommunication;

namespace GTServer
{
	public static class Program
	{
		private static readonly object stateLock = new object ();
		private static Layout layout;
		private static int protocolVersion;

		public static int Main (string[] args)
		{
			if (args.Length < 1 || args.Length > 2)
			{
				Console.Error.WriteLine ("Usage: GTServer LAYOUT.json [ADDRESS]");
				return 1;
			}
			layout = Layout.Load (args [0]);
			protocolVersion = Math.Min (layout.ProtocolVersion, GTMobileCommands.ProtocolVersion);
			var address = IPAddress.Parse (args.Length > 1 ? args [1] : "127.0.0.1");
			var listener = new TcpListener (address, GTMobileCommunication.NetworkPort);
			listener.Start ();
			Print ("Listening on " + address + ":" + GTMobileCommunication.NetworkPort);
			while (true)
			{
				var thread = new Thread (Serve);
				thread.IsBackground = true;
				thread.Start (listener.AcceptTcpClient ());
			}
		}

		private static void Print (string line)
		{
			Console.Out.WriteLine (line);
			Console.Out.Flush ();
		}

		/// <summary>Reads the connection's messages until it closes and answers each command. It stays open after a DeviceDiscovery: the app goes on using it.</summary>
		private static void Serve (object client)
		{
			var updated = new Updated ();
			using (var tcpClient = (TcpClient)client)
			{
				try
				{
					var stream = tcpClient.GetStream ();
					var header = new byte[8];
					while (true)
					{
						stream.ReadExactly (header);
						if (header [0] != 171 || header [1] != 186 || header [6] != 171 || header [7] != 186)
						{
							throw new InvalidDataException ("Not a message header.");
						}
						var payload = new byte[BitConverter.ToInt32 (header, 2)];
						stream.ReadExactly (payload);
						foreach (var command in GTMobileCommandParser.ParseCommands (payload, protocolVersion))
						{
							foreach (var message in Answer (command, updated))
							{
								stream.Write (message, 0, message.Length);
							}
						}
					}
				}
				catch (IOException)
				{
					// The app closed the connection.
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine ("Connection dropped: " + ex.Message);
				}
			}
		}

		/// <summary>The lists that this connection changed since its last frame data.</summary>
		private class Updated
		{
			public bool Turns;
			public bool Automations;
		}

		/// <summary>Takes a command: prints it, applies it, and gives the answer messages (Ok when there is nothing else to send).</summary>
		private static List<byte[]> Answer (IGTMobileCommand command, Updated updated)
		{
			var answers = new List<IGTMobileCommand> ();
			lock (stateLock)
			{
				switch (command.Type)
				{
				case GTMobileCommandType.DeviceDiscovery:
					var discovery = (GTMobileCommands.DeviceDiscovery)command;
					Print ("DeviceDiscovery " + discovery.MachineName + " " + discovery.ProtocolVersion);
					answers.Add (new GTMobileCommands.DeviceDiscovery (layout.MachineName, layout.ProtocolVersion));
					break;
				case GTMobileCommandType.ClientRequestAutomations:
					Print (command.Type.ToString ());
					answers.AddRange (layout.Automations);
					break;
				case GTMobileCommandType.ClientRequestSignals:
					Print (command.Type.ToString ());
					answers.AddRange (layout.Signals);
					break;
				case GTMobileCommandType.ClientRequestTurns:
					Print (command.Type.ToString ());
					answers.AddRange (layout.Turns);
					break;
				case GTMobileCommandType.ClientRequestVehicles:
					Print (command.Type.ToString ());
					answers.AddRange (layout.Vehicles);
					break;
				case GTMobileCommandType.ClientRequestBlocks:
					Print (command.Type.ToString ());
					answers.AddRange (layout.Blocks);
					break;
				case GTMobileCommandType.ClientRequestTrackData:
					Print (command.Type.ToString ());
					var trackData = layout.EncodeTrackData ();
					answers.Add (new GTMobileCommands.ServerResponseTrackData { Data = trackData, DataLengthInBytes = trackData.Length });
					break;
				case GTMobileCommandType.ClientRequestFrameData:
					Print (command.Type.ToString ());
					answers.Add (FrameData (updated));
					break;
				case GTMobileCommandType.ClientSetSignal:
					var setSignal = (GTMobileCommands.ClientSetSignal)command;
					Print ("ClientSetSignal " + setSignal.SignalId + (setSignal.IsRed ? " red" : " green"));
					var signal = layout.Signals.Find (s => s.SignalId == setSignal.SignalId);
					if (signal != null)
					{
						signal.IsRed = setSignal.IsRed;
					}
					break;
				case GTMobileCommandType.ClientSetTurn:
					var setTurn = (GTMobileCommands.ClientSetTurn)command;
					Print ("ClientSetTurn " + setTurn.TurnId + (setTurn.Straight ? " straight" : " turn"));
					var turn = layout.Turns.Find (t => t.TurnId == setTurn.TurnId);
					if (turn != null)
					{
						turn.IsStraight = setTurn.Straight;
					}
					updated.Turns = true;
					break;
				case GTMobileCommandType.ClientSetAutomation:
					var setAutomation = (GTMobileCommands.ClientSetAutomation)command;
					Print ("ClientSetAutomation " + setAutomation.AutomationId + (setAutomation.IsRunning ? " running" : " stopped"));
					var automation = layout.Automations.Find (a => a.AutomationId == setAutomation.AutomationId);
					if (automation != null)
					{
						automation.IsRunning = setAutomation.IsRunning;
					}
					updated.Automations = true;
					break;
				case GTMobileCommandType.ClientSetVehicleSpeed:
					// The app sends the opposite of the direction that it keeps (StateMain).
					var setSpeed = (GTMobileCommands.ClientSetVehicleSpeed)command;
					Print ("ClientSetVehicleSpeed " + setSpeed.VehicleId + " " + setSpeed.Speed + (setSpeed.Forward ? " backward" : " forward"));
					var driven = layout.Vehicles.Find (v => v.VehicleId == setSpeed.VehicleId);
					if (driven != null)
					{
						driven.Speed = setSpeed.Speed;
						driven.DrivingForward = !setSpeed.Forward;
					}
					break;
				case GTMobileCommandType.ClientSetVehicleFunction:
					var setFunction = (GTMobileCommands.ClientSetVehicleFunction)command;
					Print ("ClientSetVehicleFunction " + setFunction.VehicleId + " F" + setFunction.FunctionIndex + (setFunction.On ? " on" : " off"));
					var switched = layout.Vehicles.Find (v => v.VehicleId == setFunction.VehicleId);
					if (switched != null)
					{
						int bit = 1 << setFunction.FunctionIndex;
						switched.Functions = setFunction.On ? switched.Functions | bit : switched.Functions & ~bit;
					}
					break;
				case GTMobileCommandType.StopAll:
					Print (command.Type.ToString ());
					layout.Vehicles.ForEach (v => v.Speed = 0);
					break;
				default:
					Print (command.Type.ToString ());
					break;
				}
				if (answers.Count == 0)
				{
					answers.Add (new GTMobileCommands.GenericCommand (GTMobileCommandType.Ok));
				}
				return answers.Select (a => GTMobileCommandParser.CommandToBytes (a, protocolVersion)).ToList ();
			}
		}

		/// <summary>The lists flagged for this connection, every signal, every vehicle on the track; then the vehicles with speed move one track point.</summary>
		private static GTMobileCommands.ServerResponseFrameData FrameData (Updated updated)
		{
			var frame = new GTMobileCommands.ServerResponseFrameData ();
			frame.TurnsUpdated = updated.Turns;
			frame.AutomationsUpdated = updated.Automations;
			updated.Turns = false;
			updated.Automations = false;
			foreach (var signal in layout.Signals)
			{
				frame.AddSignalData (signal.SignalId, signal.IsRed);
			}
			var onTrack = layout.Vehicles.Where (layout.IsOnTrack).ToList ();
			foreach (var vehicle in onTrack)
			{
				var point = layout.TrackPoints [vehicle.TrackPoint.Value];
				var next = layout.TrackPoints [layout.NextTrackPoint (vehicle)];
				double dx = next.X - point.X, dy = next.Y - point.Y, dz = next.Z - point.Z;
				double length = Math.Max (Math.Sqrt (dx * dx + dy * dy + dz * dz), 1);
				frame.AddVehicleData (vehicle.VehicleId, point.X, point.Y, point.Z, dx / length, dy / length, dz / length, vehicle.Functions, vehicle.DrivingForward, vehicle.Speed, vehicle.IsVirtual);
			}
			foreach (var vehicle in onTrack.Where (v => v.Speed > 0))
			{
				vehicle.TrackPoint = layout.NextTrackPoint (vehicle);
			}
			return frame;
		}
	}
}

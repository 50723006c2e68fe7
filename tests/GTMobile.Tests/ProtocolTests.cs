/*
 * Tests GTMobileCommandParser's byte format. CommandToBytes gives an eight-byte header, then a
 * type byte, an int data length and the data; Payload strips the header, so payloads can be joined
 * and read by ParseCommands in one call. The round trips check which fields each protocol version
 * carries, and the last tests feed lengths that reach past the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp.NetworkCommunication;
using Xunit;
using static AssemblyCSharp.NetworkCommunication.GTMobileCommands;

namespace GTMobile.Tests
{
	public class ProtocolTests
	{
		/// <summary>
		/// Skipping eight bytes leaves the type, length and data records that ParseCommands reads.
		/// </summary>
		static byte[] Payload(IGTMobileCommand command, int version)
		{
			return GTMobileCommandParser.CommandToBytes(command, version).Skip(8).ToArray();
		}

		static IGTMobileCommand RoundTrip(IGTMobileCommand command, int version)
		{
			return GTMobileCommandParser.ParseCommands(Payload(command, version), version).Single();
		}

		/// <summary>
		/// Hand-built commands come first with all fields set; each enum type without one gets a
		/// CreateInstance default, so every type appears.
		/// </summary>
		static IGTMobileCommand[] Samples()
		{
			var vehicle = new ServerResponseVehicle { VehicleId = "V1", VehicleName = "Train", TypeName = "Loco", RGBColor = 0x11223344, GOTAddress = 3, DCCAddress = 4, WidthInMM = 30, HeightInMM = 40, LengthInMM = 200, FunctionCount = 12, MaxSpeedStep = 28, HasTwoDirections = true, HasAdjustableSpeed = true };
			var frame = new ServerResponseFrameData { TrackUpdated = true, TurnsUpdated = true };
			frame.AddVehicleData("V1", 10, -20, 30, 0.5, -0.25, 0, 5, true, 12, false);
			frame.AddSignalData("S1", true);
			var block = new ServerResponseBlock { BlockId = "B1", HeightInMM = 10, CoordinateZ = 5, TunnelAttribute = 1 };
			block.AddPoint(1, 2);
			block.AddPoint(-3, 4);
			var commands = new List<IGTMobileCommand>
			{
				new ClientSetVehicleSpeed("V1", 7, true),
				new ClientSetVehicleFunction("V1", 3, true),
				new ClientSetTurn("T1", false),
				new ClientSetSignal("S1", true),
				new ClientSetAutomation("A1", true),
				new DeviceDiscovery("PC", 7),
				vehicle,
				frame,
				new ServerResponseTrackData { DataLengthInBytes = 3, Data = new byte[] { 1, 2, 3 } },
				new ServerResponseTurn { TurnId = "T1", X = 1, Y = 2, Z = 3, IsStraight = true, TurnName = "Left" },
				new ServerResponseSignal { SignalId = "S1", X = 4, Y = 5, Z = 6, IsRed = true, Rotation = 90, IsVirtual = true, IsPointSignal = true, Name = "North", IsThreeAspects = true },
				block,
				new ServerResponseAutomation { AutomationId = "A1", Comment = "c", IsRunning = true, Name = "Shuttle" }
			};
			foreach (GTMobileCommandType type in Enum.GetValues(typeof(GTMobileCommandType)))
			{
				// The check is by type, so each hand-built type is kept once and not replaced by a
				// default.
				if (!commands.Any(c => c.Type == type))
					commands.Add(CreateInstance(type));
			}
			return commands.ToArray();
		}

		[Fact]
		public void EveryCommandTypeComesBackEqualFromOnePayload()
		{
			var sent = Samples();
			// Payloads of all commands are joined, so the parser must find each record's end from
			// its length.
			var payload = sent.SelectMany(c => Payload(c, 7)).ToArray();

			var received = GTMobileCommandParser.ParseCommands(payload, 7);

			Assert.Equal(Enum.GetValues(typeof(GTMobileCommandType)).Length, received.Length);
			for (int i = 0; i < sent.Length; i++)
			{
				Assert.Equal(sent[i].Type, received[i].Type);
				// Strict equivalence compares every field, and writing the parsed command again
				// must give the same bytes.
				Assert.Equivalent(sent[i], received[i], strict: true);
				Assert.Equal(Payload(sent[i], 7), Payload(received[i], 7));
			}
		}

		[Fact]
		public void MessageStartsWithTheHeaderAndTheCommandsTypeAndLength()
		{
			var bytes = GTMobileCommandParser.CommandToBytes(new ClientSetTurn("T1", true), 7);

			// header, type, data length, then the id (length 2, "T1") and the bool
			Assert.Equal(new byte[] { 171, 186, 12, 0, 0, 0, 171, 186, (byte)GTMobileCommandType.ClientSetTurn, 7, 0, 0, 0, 2, 0, 0, 0, (byte)'T', (byte)'1', 1 }, bytes);
		}

		[Fact]
		public void TurnNameIsSentFromVersion4()
		{
			var turn = new ServerResponseTurn { TurnId = "T1", TurnName = "Left" };

			// Below version 4 the name is not written, so it is read back as null.
			Assert.Null(((ServerResponseTurn)RoundTrip(turn, 3)).TurnName);
			Assert.Equal("Left", ((ServerResponseTurn)RoundTrip(turn, 4)).TurnName);
		}

		[Fact]
		public void SignalAndAutomationNamesAreSentFromVersion5()
		{
			var signal = new ServerResponseSignal { SignalId = "S1", Name = "North" };
			var automation = new ServerResponseAutomation { AutomationId = "A1", Name = "Shuttle" };

			Assert.Null(((ServerResponseSignal)RoundTrip(signal, 4)).Name);
			Assert.Null(((ServerResponseAutomation)RoundTrip(automation, 4)).Name);
			Assert.Equal("North", ((ServerResponseSignal)RoundTrip(signal, 5)).Name);
			Assert.Equal("Shuttle", ((ServerResponseAutomation)RoundTrip(automation, 5)).Name);
		}

		[Fact]
		public void ThreeAspectsAreSentFromVersion6()
		{
			var signal = new ServerResponseSignal { SignalId = "S1", Name = "North", IsThreeAspects = true };

			// Below version 6 the flag is not written and reads back false.
			Assert.False(((ServerResponseSignal)RoundTrip(signal, 5)).IsThreeAspects);
			Assert.True(((ServerResponseSignal)RoundTrip(signal, 6)).IsThreeAspects);
		}

		[Fact]
		public void DeviceDiscoveryWithoutVersionReadsVersion0()
		{
			var data = new List<byte>();
			GTMobileCommandParser.AppendString("OldPC", data);
			// The record is built by hand with only the name, as the version field is left out on
			// purpose.
			var payload = new List<byte> { (byte)GTMobileCommandType.DeviceDiscovery };
			GTMobileCommandParser.AppendInt(data.Count, payload);
			payload.AddRange(data);

			var discovery = (DeviceDiscovery)GTMobileCommandParser.ParseCommands(payload.ToArray(), 7).Single();

			Assert.Equal("OldPC", discovery.MachineName);
			// A discovery without a version field reads as version 0.
			Assert.Equal(0, discovery.ProtocolVersion);
		}

		[Fact]
		public void TrackDataLongerThanTheMessageIsRefused()
		{
			// The stated 100 bytes exceed the 4 present, so parsing must throw rather than read
			// past the message.
			var payload = Payload(new ServerResponseTrackData { DataLengthInBytes = 100, Data = new byte[] { 1, 2, 3, 4 } }, 7);

			Assert.ThrowsAny<ArgumentException>(() => GTMobileCommandParser.ParseCommands(payload, 7));
		}

		[Fact]
		public void BlockPointCountBeyondTheDataIsRefused()
		{
			var block = new ServerResponseBlock { BlockId = "B1" };
			block.AddPoint(1, 2);
			var payload = Payload(block, 7);
			// the count of values (2 ints, 8 bytes) stands just before them: make it 1000
			BitConverter.GetBytes(1000).CopyTo(payload, payload.Length - 12);

			// A count of 1000 would need 4000 bytes of values where only 8 exist, so parsing must
			// throw.
			Assert.ThrowsAny<ArgumentException>(() => GTMobileCommandParser.ParseCommands(payload, 7));
		}
	}
}

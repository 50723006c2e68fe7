/*
 * Tests the model classes and the static send queue of GTMobileCommunication in process, without a
 * player. Main.SystemModel and the send queue are static and shared by the tests, so each test
 * that uses one resets it first. The queue is private and is read through reflection by Queued.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AssemblyCSharp;
using AssemblyCSharp.NetworkCommunication;
using AssemblyCSharp.States;
using AssemblyCSharp.TrackObjects;
using Xunit;
using static AssemblyCSharp.NetworkCommunication.GTMobileCommands;

namespace GTMobile.Tests
{
	public class ModelAndNetworkTests
	{
		static GTMobileCommandType[] Queued()
		{
			// Reads the private static field named sendQueue, so renaming that field breaks these
			// tests.
			var queue = (Queue<IGTMobileCommand>)typeof(GTMobileCommunication).GetField("sendQueue", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			return queue.Select(c => c.Type).ToArray();
		}

		static Automation NewAutomation(string id, string name, bool running)
		{
			return new Automation(new ServerResponseAutomation { AutomationId = id, Name = name, IsRunning = running });
		}

		[Fact]
		public void VehicleFunctionsFollowTheBitsOfTheirNumbers()
		{
			var vehicle = new Vehicle(new ServerResponseVehicle { VehicleId = "V1", FunctionCount = 4 });

			// Bit n gives function n: 0b11101 with four functions reads bits 0 to 3 as 1, 0, 1, 1,
			// and bit 4 has no function.
			vehicle.UpdateFunctions(0b11101);
			Assert.Equal(new[] { true, false, true, true }, vehicle.Functions);

			// Toggling function 1 sets bit 1, giving 0b1111; toggling 7, beyond the four
			// functions, leaves the result unchanged.
			vehicle.ToggleFunctionState(1);
			vehicle.ToggleFunctionState(7);
			Assert.Equal(0b1111, vehicle.GetFunctions());
		}

		[Fact]
		public void VehicleColourIsReadAsArgb()
		{
			// The top byte is alpha and the rest red, green and blue; unchecked lets the value
			// above int.MaxValue become a negative int.
			var vehicle = new Vehicle(new ServerResponseVehicle { RGBColor = unchecked((int)0x80FF4020) });

			var colour = vehicle.GetColor();

			Assert.Equal((0xFF, 0x40, 0x20, 0x80), (colour.r, colour.g, colour.b, colour.a));
		}

		[Fact]
		public void UpdateAutomationAddsNewOnesAndUpdatesKnownOnes()
		{
			Main.SystemModel = new SystemModel();
			Main.SystemModel.UpdateAutomation(NewAutomation("A1", "Shuttle", false));
			var known = Main.SystemModel.Automations.Single();

			Main.SystemModel.UpdateAutomation(NewAutomation("A1", "Loop", true));
			Main.SystemModel.UpdateAutomation(NewAutomation("A2", "Yard", false));

			Assert.Equal(new[] { "A1", "A2" }, Main.SystemModel.Automations.Select(a => a.Id));
			// A known id updates the same object in place, while a new id is appended after it.
			Assert.Same(known, Main.SystemModel.Automations[0]);
			Assert.Equal(("Loop", AutomationState.On), (known.Name, known.State));
		}

		[Fact]
		public void FrameDataNamingAnUnknownSignalStillUpdatesTheKnownSignalsAndVehicles()
		{
			Main.SystemModel = new SystemModel();
			var signal = new Signal("S1", false);
			Main.SystemModel.Signals.Add(signal);
			var vehicle = new Vehicle(new ServerResponseVehicle { VehicleId = "V1" }) { GUIState = VehicleInGUIStates.Normal };
			Main.SystemModel.Vehicles.Add(vehicle);
			var frame = new ServerResponseFrameData();
			// The unknown S9 comes first, so an unknown id must not stop the signals after it.
			frame.AddSignalData("S9", true);
			frame.AddSignalData("S1", true);
			frame.AddVehicleData("V1", 0, 0, 0, 1, 0, 0, 0, true, 5, false);
			var state = new StateMain();

			// The frame is applied in Update, which runs after OnCommandReceived.
			state.OnCommandReceived(frame, null, null);
			state.Update(false);

			Assert.Equal(SignalStates.RED, signal.State);
			Assert.Equal(5, vehicle.Speed);
		}

		[Fact]
		public void ClearSelectedClearsOnlyTheTaggedLists()
		{
			var model = new SystemModel();
			model.Automations.Add(NewAutomation("A1", "Shuttle", false));
			model.Blocks.Add(new Block("B1", BlockMode.Free));
			model.Signals.Add(new Signal("S1", true));
			model.TagAutomatonsToClear = true;
			model.TagBlocksToClear = true;

			model.ClearSelected();

			Assert.Empty(model.Automations);
			Assert.Empty(model.Blocks);
			Assert.Single(model.Signals);
			// Both tags are reset after clearing.
			Assert.False(model.TagAutomatonsToClear || model.TagBlocksToClear);
		}

		[Fact]
		public void ARequestIsQueuedOnceButEverySetCommandIs()
		{
			GTMobileCommunication.ForceClearSendQueue();

			GTMobileCommunication.EnqueueCommand(CreateInstance(GTMobileCommandType.ClientRequestSignals));
			GTMobileCommunication.EnqueueCommand(new ClientSetSignal("S1", true));
			// A second request of the same type is dropped while the first is queued, but both set
			// commands stay, in order.
			GTMobileCommunication.EnqueueCommand(CreateInstance(GTMobileCommandType.ClientRequestSignals));
			GTMobileCommunication.EnqueueCommand(new ClientSetSignal("S1", false));

			Assert.Equal(new[] { GTMobileCommandType.ClientRequestSignals, GTMobileCommandType.ClientSetSignal, GTMobileCommandType.ClientSetSignal }, Queued());
		}

		[Fact]
		public void UpdatedDataAsksForEachFlaggedList()
		{
			GTMobileCommunication.ForceClearSendQueue();

			GTMobileCommunication.EnqueueUpdatedData(new ServerResponseFrameData { SignalsUpdated = true, TrackUpdated = true, TurnsUpdated = true });

			Assert.Equal(new[] { GTMobileCommandType.ClientRequestSignals, GTMobileCommandType.ClientRequestTrackData, GTMobileCommandType.ClientRequestTurns }, Queued());
		}

		[Fact]
		public void ProtocolVersionToUseIsTheLowerOfHostAndApp()
		{
			GTMobileCommunication.HostProtocolVersion = 5;
			Assert.Equal(5, GTMobileCommunication.ProtocolVersionToUse);

			GTMobileCommunication.HostProtocolVersion = 9;
			// The version is the lower of the host's and 7.
			Assert.Equal(7, GTMobileCommunication.ProtocolVersionToUse);
		}
	}
}

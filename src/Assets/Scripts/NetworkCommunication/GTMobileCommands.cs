/*
 * Defines the payloads of a command protocol. Each nested class implements IGTMobileCommand:
 * AppendBytes writes its fields to a byte list, and SetFromBytes reads them back in the same order
 * through the GTMobileCommandParser helpers. CreateInstance maps a GTMobileCommandType to a blank
 * instance, which a caller can then fill with SetFromBytes. The read methods advance one local
 * index through the array and carry no field tags, so every AppendBytes must match its
 * SetFromBytes field for field. Several types add fields only above a given protocolVersion, so
 * the writer and the reader must pass the same version number.
 */
using System;
using System.Collections.Generic;

namespace AssemblyCSharp.NetworkCommunication
{
	/// <summary>
	/// Static container for the factory and the command classes. None of the classes shares state
	/// with another, and each instance owns its own lists and properties.
	/// </summary>
	public static class GTMobileCommands
	{
		/// <summary>
		/// The version gates below test the protocolVersion argument against 4, 5 and 6. Passing
		/// this value of 7 turns on every gated field in this class.
		/// </summary>
		public const int ProtocolVersion = 7;
		/// <summary>
		/// Returns an empty instance of the class for the given type. The request types, Ok and
		/// StopAll carry no payload and share GenericCommand, which is tagged with the requested
		/// type. Any type without a case returns null, so check the result before calling
		/// SetFromBytes.
		/// </summary>
		public static IGTMobileCommand CreateInstance (GTMobileCommandType type)
		{
			switch (type) {
			case GTMobileCommandType.ClientSetVehicleSpeed:
				return new ClientSetVehicleSpeed ();
			case GTMobileCommandType.ClientSetVehicleFunction:
				return new ClientSetVehicleFunction ();
			case GTMobileCommandType.ClientSetTurn:
				return new ClientSetTurn ();
			case GTMobileCommandType.ClientSetSignal:
				return new ClientSetSignal ();
			case GTMobileCommandType.ClientSetAutomation:
				return new ClientSetAutomation ();
			case GTMobileCommandType.ClientRequestFrameData:
				return new GenericCommand (GTMobileCommandType.ClientRequestFrameData);
			case GTMobileCommandType.ClientRequestTrackData:
				return new GenericCommand (GTMobileCommandType.ClientRequestTrackData);
			case GTMobileCommandType.ClientRequestAutomations:
				return new GenericCommand (GTMobileCommandType.ClientRequestAutomations);
			case GTMobileCommandType.ClientRequestBlocks:
				return new GenericCommand (GTMobileCommandType.ClientRequestBlocks);
			case GTMobileCommandType.ClientRequestSignals:
				return new GenericCommand (GTMobileCommandType.ClientRequestSignals);
			case GTMobileCommandType.ClientRequestTurns:
				return new GenericCommand (GTMobileCommandType.ClientRequestTurns);
			case GTMobileCommandType.ClientRequestVehicles:
				return new GenericCommand (GTMobileCommandType.ClientRequestVehicles);
			case GTMobileCommandType.Ok:
				return new GenericCommand (GTMobileCommandType.Ok);
			case GTMobileCommandType.DeviceDiscovery:
				return new DeviceDiscovery ();
			case GTMobileCommandType.StopAll:
				return new GenericCommand (GTMobileCommandType.StopAll);
			case GTMobileCommandType.ServerResponseAutomation:
				return new ServerResponseAutomation ();
			case GTMobileCommandType.ServerResponseBlock:
				return new ServerResponseBlock ();
			case GTMobileCommandType.ServerResponseFrameData:
				return new ServerResponseFrameData ();
			case GTMobileCommandType.ServerResponseSignal:
				return new ServerResponseSignal ();
			case GTMobileCommandType.ServerResponseTrackData:
				return new ServerResponseTrackData ();
			case GTMobileCommandType.ServerResponseTurn:
				return new ServerResponseTurn ();
			case GTMobileCommandType.ServerResponseVehicle:
				return new ServerResponseVehicle ();
			}
			// Reached for any enum value that has no case above. The caller gets null rather than
			// an exception.
			return null;
		}

		/// <summary>
		/// Carries a machine name and a protocol version. The version is read tolerantly, so a
		/// payload that holds only the name still parses.
		/// </summary>
		public class DeviceDiscovery : IGTMobileCommand
		{
			/// <summary>
			/// Parameterless constructor, used by CreateInstance. SetFromBytes fills the properties
			/// afterwards.
			/// </summary>
			public DeviceDiscovery ()
			{
			}
			public DeviceDiscovery (string machineName, int protocolVersion)
			{
				this.MachineName = machineName;
				this.ProtocolVersion = protocolVersion;
			}
			public GTMobileCommandType Type {
				get { return GTMobileCommandType.DeviceDiscovery; }
			}
			public string MachineName { get; private set; }
			public int ProtocolVersion { get; set; }
			#region IGTMobileCommand implementation
			/// <summary>
			/// Writes the name and then the version int. Unlike the gated fields in other classes,
			/// the version int is appended whatever protocolVersion argument is passed.
			/// </summary>
			public void AppendBytes (List<byte> buffer, int protocolVersion)
			{
				GTMobileCommandParser.AppendString (this.MachineName, buffer);
				GTMobileCommandParser.AppendInt (this.ProtocolVersion, buffer);
			}
			public void SetFromBytes (byte[] data, int startIndex, int dataLength, int protocolVersion)
			{
				int index = startIndex;
				this.MachineName = GTMobileCommandParser.ReadString (data, ref index);
				try {
					//In the previous release, no version number was transmitted
					this.ProtocolVersion = GTMobileCommandParser.ReadInt (data, ref index);
				} catch {
					// Any exception thrown while reading the int is swallowed, and the version
					// falls back to 0. That value is below every version gate (4, 5, 6) used in
					// this class.
					this.ProtocolVersion = 0;
				}
			}
			#endregion
		}

		/// <summary>
		/// Sets a vehicle's speed and direction. The speed is a signed 16-bit short, so it ranges
		/// from -32768 to 32767.
		/// </summary>
		public class ClientSetVehicleSpeed : IGTMobileCommand
		{
			public ClientSetVehicleSpeed ()
			{
			}
			public ClientSetVehicleSpeed (string id, short speed, bool forward)
			{
				this.VehicleId = id;
				this.Speed = speed;
				this.Forward = forward;
			}
			public GTMobileCommandType Type {
				get { return GTMobileCommandType.ClientSetVehicleSpeed; }
			}
			public string VehicleId { get; private set; }
			public short Speed { get; private set; }
			public bool Forward { get; private set; }
			#region IGTMobileCommand implementation
			/// <summary>
			/// Order is id, speed, direction. It must match SetFromBytes, because reordering one
			/// side shifts every later read on the other.
			/// </summary>
			public void AppendBytes (List<byte> buffer, int protocolVersion)
			{
				GTMobileCommandParser.AppendString (this.VehicleId, buffer);
				GTMobileCommandParser.AppendShort (this.Speed, buffer);
				GTMobileCommandParser.AppendBool (this.Forward, buffer);
			}
			/// <summary>
			/// Reads forward from startIndex with a local cursor. The layout is the same for every
			/// protocolVersion.
			/// </summary>
			public void SetFromBytes (byte[] data, int startIndex, int dataLength, int protocolVersion)
			{
				int index = startIndex;
				this.VehicleId = GTMobileCommandParser.ReadString (data, ref index);
				this.Speed = GTMobileCommandParser.ReadShort (data, ref index);
				this.Forward = GTMobileCommandParser.ReadBool (data, ref index);
			}
			#endregion
		}

		/// <summary>
		/// Switches one numbered vehicle function on or off. FunctionIndex is a single byte, so
		/// indices run from 0 to 255.
		/// </summary>
		public class ClientSetVehicleFunction : IGTMobileCommand
		{
			public ClientSetVehicleFunction ()
			{
			}
			public ClientSetVehicleFunction (string id, byte functionIndex, bool on)
			{
				this.VehicleId = id;
				this.FunctionIndex = functionIndex;
				this.On = on;
			}
			public GTMobileCommandType Type {
				get { return GTMobileCommandType.ClientSetVehicleFunction; }
			}
			public string VehicleId { get; private set; }
			public byte FunctionIndex { get; private set; }
			public bool On { get; private set; }
			#region IGTMobileCommand implementation
			/// <summary>
			/// Order is id, one byte for the index, one bool. SetFromBytes reads the fields back in
			/// the same order.
			/// </summary>
			public void AppendBytes (List<byte> buffer, int protocolVersion)
			{
				GTMobileCommandParser.AppendString (this.VehicleId, buffer);
				GTMobileCommandParser.AppendByte (this.FunctionIndex, buffer);
				GTMobileCommandParser.AppendBool (this.On, buffer);
			}
			public void SetFromBytes (byte[] data, int startIndex, int dataLength, int protocolVersion)
			{
				int index = startIndex;
				this.VehicleId = GTMobileCommandParser.ReadString (data, ref index);
				this.FunctionIndex = GTMobileCommandParser.ReadByte (data, ref index);
				this.On = GTMobileCommandParser.ReadBool (data, ref index);
			}
			#endregion
		}

		/// <summary>
		/// Sets one turn to straight or not, addressed by its id string.
		/// </summary>
		public class ClientSetTurn : IGTMobileCommand
		{
			public ClientSetTurn ()
			{
			}
			public ClientSetTurn (string id, bool straight)
			{
				this.TurnId = id;
				this.Straight = straight;
			}
			public GTMobileCommandType Type {
				get { return GTMobileCommandType.ClientSetTurn; }
			}
			public string TurnId { get; private set; }
			public bool Straight { get; private set; }
			#region IGTMobileCommand implementation
			/// <summary>
			/// The id string is written before the flag. Reversing the order here without reversing
			/// it in SetFromBytes breaks parsing.
			/// </summary>
			public void AppendBytes (List<byte> buffer, int protocolVersion)
			{
				GTMobileCommandParser.AppendString (this.TurnId, buffer);
				GTMobileCommandParser.AppendBool (this.Straight, buffer);
			}
			public void SetFromBytes (byte[] data, int startIndex, int dataLength, int protocolVersion)
			{
				int index = startIndex;
				this.TurnId = GTMobileCommandParser.ReadString (data, ref index);
				this.Straight = GTMobileCommandParser.ReadBool (data, ref index);
			}
			#endregion
		}

		/// <summary>
		/// Sets one signal's red state, addressed by its id string.
		/// </summary>
		public class ClientSetSignal : IGTMobileCommand
		{
			public ClientSetSignal ()
			{
			}
			public ClientSetSignal (string id, bool isRed)
			{
				this.SignalId = id;
				this.IsRed = isRed;
			}
			public GTMobileCommandType Type {
				get { return GTMobileCommandType.ClientSetSignal; }
			}
			public string SignalId { get; private set; }
			public bool IsRed { get; private set; }
			#region IGTMobileCommand implementation
			/// <summary>
			/// The id is written before the flag, mirrored in SetFromBytes below.
			/// </summary>
			public void AppendBytes (List<byte> buffer, int protocolVersion)
			{
				GTMobileCommandParser.AppendString (this.SignalId, buffer);
				GTMobileCommandParser.AppendBool (this.IsRed, buffer);
			}
			public void SetFromBytes (byte[] data, int startIndex, int dataLength, int protocolVersion)
			{
				int index = startIndex;
				this.SignalId = GTMobileCommandParser.ReadString (data, ref index);
				this.IsRed = GTMobileCommandParser.ReadBool (data, ref index);
			}
			#endregion
		}

		/// <summary>
		/// Starts or stops one automation, addressed by its id string.
		/// </summary>
		public class ClientSetAutomation : IGTMobileCommand
		{
			public ClientSetAutomation ()
			{
			}
			public ClientSetAutomation (string id, bool isRunning)
			{
				this.AutomationId = id;
				this.IsRunning = isRunning;
			}
			public GTMobileCommandType Type {
				get { return GTMobileCommandType.ClientSetAutomation; }
			}
			public string AutomationId { get; private set; }
			public bool IsRunning { get; private set; }
			#region IGTMobileCommand implementation
			/// <summary>
			/// The id is written before the flag, mirrored in SetFromBytes below.
			/// </summary>
			public void AppendBytes (List<byte> buffer, int protocolVersion)
			{
				GTMobileCommandParser.AppendString (this.AutomationId, buffer);
				GTMobileCommandParser.AppendBool (this.IsRunning, buffer);
			}
			public void SetFromBytes (byte[] data, int startIndex, int dataLength, int protocolVersion)
			{
				int index = startIndex;
				this.AutomationId = GTMobileCommandParser.ReadString (data, ref index);
				this.IsRunning = GTMobileCommandParser.ReadBool (data, ref index);
			}
			#endregion
		}

		/// <summary>
		/// Describes one vehicle with ids, names, colour, addresses, dimensions and capability
		/// flags. The layout has no version gate.
		/// </summary>
		public class ServerResponseVehicle : IGTMobileCommand
		{
			public ServerResponseVehicle ()
			{
			}
			public GTMobileCommandType Type {
				get { return GTMobileCommandType.ServerResponseVehicle; }
			}
			public string VehicleId { get; set; }
			public string VehicleName { get; set; }
			public string TypeName { get; set; }
			public int RGBColor { get; set; }
			public int GOTAddress { get; set; }
			public int DCCAddress { get; set; }
			public short WidthInMM { get; set; }
			public short HeightInMM { get; set; }
			public short LengthInMM { get; set; }
			public byte FunctionCount { get; set; }
			public byte MaxSpeedStep { get; set; }
			public bool HasTwoDirections { get; set; }
			public bool HasAdjustableSpeed { get; set; }
			#region IGTMobileCommand implementation
			/// <summary>
			/// Writes three strings, three ints, three shorts, two bytes and two bools, in that
			/// order. A new field must be added at the same position in SetFromBytes, or every
			/// field after it is misread.
			/// </summary>
			public void AppendBytes (List<byte> buffer, int protocolVersion)
			{
				GTMobileCommandParser.AppendString (this.VehicleId, buffer);
				GTMobileCommandParser.AppendString (this.VehicleName, buffer);
				GTMobileCommandParser.AppendString (this.TypeName, buffer);
				GTMobileCommandParser.AppendInt (this.RGBColor, buffer);
				GTMobileCommandParser.AppendInt (this.GOTAddress, buffer);
				GTMobileCommandParser.AppendInt (this.DCCAddress, buffer);
				GTMobileCommandParser.AppendShort (this.WidthInMM, buffer);
				GTMobileCommandParser.AppendShort (this.HeightInMM, buffer);
				GTMobileCommandParser.AppendShort (this.LengthInMM, buffer);
				GTMobileCommandParser.AppendByte (this.FunctionCount, buffer);
				GTMobileCommandParser.AppendByte (this.MaxSpeedStep, buffer);
				GTMobileCommandParser.AppendBool (this.HasTwoDirections, buffer);
				GTMobileCommandParser.AppendBool (this.HasAdjustableSpeed, buffer);
			}
			/// <summary>
			/// Mirrors AppendBytes exactly. Each read advances index past its field, so the order
			/// here fixes which bytes land in which property.
			/// </summary>
			public void SetFromBytes (byte[] data, int startIndex, int dataLength, int protocolVersion)
			{
				int index = startIndex;
				this.VehicleId = GTMobileCommandParser.ReadString (data, ref index);
				this.VehicleName = GTMobileCommandParser.ReadString (data, ref index);
				this.TypeName = GTMobileCommandParser.ReadString (data, ref index);
				this.RGBColor = GTMobileCommandParser.ReadInt (data, ref index);
				this.GOTAddress = GTMobileCommandParser.ReadInt (data, ref index);
				this.DCCAddress = GTMobileCommandParser.ReadInt (data, ref index);
				this.WidthInMM = GTMobileCommandParser.ReadShort (data, ref index);
				this.HeightInMM = GTMobileCommandParser.ReadShort (data, ref index);
				this.LengthInMM = GTMobileCommandParser.ReadShort (data, ref index);
				this.FunctionCount = GTMobileCommandParser.ReadByte (data, ref index);
				this.MaxSpeedStep = GTMobileCommandParser.ReadByte (data, ref index);
				this.HasTwoDirections = GTMobileCommandParser.ReadBool (data, ref index);
				this.HasAdjustableSpeed = GTMobileCommandParser.ReadBool (data, ref index);
			}
			#endregion
		}

		/// <summary>
		/// One class serves every command that is only its type. The type is fixed at construction,
		/// since there is no parameterless constructor.
		/// </summary>
		public class GenericCommand : IGTMobileCommand
		{
			public GenericCommand (GTMobileCommandType type)
			{
				this.Type = type;
			}
			#region IGTMobileCommand implementation
			public GTMobileCommandType Type { get; private set; }
			/// <summary>
			/// Adds no bytes to the buffer.
			/// </summary>
			public void AppendBytes (List<byte> buffer, int protocolVersion)
			{
			}
			/// <summary>
			/// Reads nothing and leaves the incoming data untouched.
			/// </summary>
			public void SetFromBytes (byte[] data, int startIndex, int dataLength, int protocolVersion)
			{
			}
			#endregion
		}

		/// <summary>
		/// Snapshot of the current frame: six change flags, per-vehicle state and per-signal red
		/// state. Vehicles and signals are each held in parallel lists, with ids in one list and
		/// values in the other, and are added and read by position.
		/// </summary>
		public class ServerResponseFrameData : IGTMobileCommand
		{
			/// <summary>
			/// Number of ints stored per vehicle in vehicleData: x, y, z, three scaled direction
			/// components, function states, forward flag, speed and virtual flag.
			/// </summary>
			private const int VehicleDataSize = 10;
			/// <summary>
			/// One bool per signal in signalData. It is the multiplier when reading signal values
			/// back.
			/// </summary>
			private const int SignalDataSize = 1;
			/// <summary>
			/// Fixed-point scale for the direction components. For example, 0.5 times 65535 is
			/// 32767.5, which is truncated to 32767 and read back as 32767/65535, about 0.499992.
			/// </summary>
			private const double DoubleScaleFactor = 65535;
			public ServerResponseFrameData ()
			{
			}
			public GTMobileCommandType Type {
				get { return GTMobileCommandType.ServerResponseFrameData; }
			}
			public bool TrackUpdated { get; set; }

			public bool VehiclesUpdated { get; set; }

			public bool SignalsUpdated { get; set; }

			public bool TurnsUpdated { get; set; }

			public bool BlocksUpdated { get; set; }

			public bool AutomationsUpdated { get; set; }

			/// <summary>
			/// Flat list with VehicleDataSize ints per vehicle, parallel to vehicleIds. Vehicle i
			/// occupies indices i*10 through i*10+9.
			/// </summary>
			private List<int> vehicleData = new List<int> ();
			private List<string> vehicleIds = new List<string> ();
			/// <summary>
			/// Adds one id and one flag at the same position, so index i of signalIds and of
			/// signalData describe the same signal.
			/// </summary>
			public void AddSignalData (string name, bool isRed)
			{
				this.signalIds.Add (name);
				this.signalData.Add (isRed);
			}
			public int GetSignalCount ()
			{
				return this.signalIds.Count;
			}
			/// <summary>
			/// Throws from the list indexer if index is outside 0 to GetSignalCount()-1.
			/// </summary>
			public void GetSignalData (int index, out string name, out bool isRed)
			{
				name = this.signalIds [index];
				isRed = this.signalData [index];
			}
			private List<bool> signalData = new List<bool> ();
			private List<string> signalIds = new List<string> ();
			/// <summary>
			/// Appends exactly ten ints in the order GetVehicleData expects. Each direction double
			/// is multiplied by 65535, and the cast truncates toward zero, so -0.5 becomes -32767
			/// and not -32768.
			/// </summary>
			public void AddVehicleData (string name, int x, int y, int z, double directionX, double directionY, double directionZ, int functionStates, bool drivingForward, int speed, bool isVirtual)
			{
				this.vehicleIds.Add (name);
				/* only "int" vars, no floats, for network */
				this.vehicleData.Add (x);
				this.vehicleData.Add (y);
				this.vehicleData.Add (z);
				this.vehicleData.Add ((int)(directionX * DoubleScaleFactor));
				this.vehicleData.Add ((int)(directionY * DoubleScaleFactor));
				this.vehicleData.Add ((int)(directionZ * DoubleScaleFactor));
				this.vehicleData.Add (functionStates);
				// The booleans are stored as 1 or 0 so that the whole record stays a run of ints.
				this.vehicleData.Add ((drivingForward) ? 1 : 0);
				this.vehicleData.Add (speed);
				this.vehicleData.Add (isVirtual ? 1 : 0);
			}
			public int GetVehicleCount ()
			{
				return this.vehicleIds.Count;
			}
			/// <summary>
			/// Finds the record at index*10. For example, index 2 reads entries 20 to 29. Speed is
			/// cast to byte, keeping only the low 8 bits, so a stored 300 comes back as 44.
			/// drivingForward is true only for exactly 1, while isVirtual is true for any nonzero
			/// value. AddVehicleData writes only 0 or 1, so both behave alike for data built here.
			/// </summary>
			public void GetVehicleData (int index, out string id, out int x, out int y, out int z, out double directionX, out double directionY, out double directionZ, out int functionState, out bool drivingForward, out byte speed, out bool isVirtual)
			{
				id = this.vehicleIds [index];
				int start = index * VehicleDataSize;
				x = this.vehicleData [start];
				y = this.vehicleData [start + 1];
				z = this.vehicleData [start + 2];
				directionX = this.vehicleData [start + 3] / DoubleScaleFactor;
				directionY = this.vehicleData [start + 4] / DoubleScaleFactor;
				directionZ = this.vehicleData [start + 5] / DoubleScaleFactor;
				functionState = this.vehicleData [start + 6];
				drivingForward = this.vehicleData [start + 7] == 1;
				speed = (byte)this.vehicleData [start + 8];
				isVirtual = this.vehicleData [start + 9] == 0 ? false : true;
			}
			#region IGTMobileCommand implementation
			/// <summary>
			/// Layout: six flags, vehicle count byte, all vehicle ids, then all vehicle ints in one
			/// run, then signal count byte, all signal ids and all signal flags. Ids are grouped
			/// together rather than placed next to their values.
			/// </summary>
			public void AppendBytes (List<byte> buffer, int protocolVersion)
			{
				GTMobileCommandParser.AppendBool (this.TrackUpdated, buffer);
				GTMobileCommandParser.AppendBool (this.VehiclesUpdated, buffer);
				GTMobileCommandParser.AppendBool (this.SignalsUpdated, buffer);
				GTMobileCommandParser.AppendBool (this.TurnsUpdated, buffer);
				GTMobileCommandParser.AppendBool (this.BlocksUpdated, buffer);
				GTMobileCommandParser.AppendBool (this.AutomationsUpdated, buffer);
				// The count travels as one byte, and the cast keeps only its low 8 bits. The
				// reader's loop counts stay in step with the ids and ints written only while there
				// are at most 255 vehicles.
				GTMobileCommandParser.AppendByte ((byte)this.GetVehicleCount (), buffer);
				for (int i = 0; i < this.vehicleIds.Count; i++) {
					GTMobileCommandParser.AppendString (this.vehicleIds [i], buffer);
				}
				for (int i = 0; i < this.vehicleData.Count; i++) {
					GTMobileCommandParser.AppendInt (this.vehicleData [i], buffer);
				}
				// Same single-byte count as for vehicles, so the layout holds at most 255 signals.
				GTMobileCommandParser.AppendByte ((byte)GetSignalCount (), buffer);
				for (int i = 0; i < this.signalIds.Count; i++) {
					GTMobileCommandParser.AppendString (this.signalIds [i], buffer);
				}
				for (int i = 0; i < this.signalData.Count; i++) {
					GTMobileCommandParser.AppendBool (this.signalData [i], buffer);
				}
			}
			/// <summary>
			/// Adds to the existing lists without clearing them, so it expects a fresh instance
			/// such as one from CreateInstance. Calling it twice on one instance would duplicate
			/// every entry.
			/// </summary>
			public void SetFromBytes (byte[] data, int startIndex, int dataLength, int protocolVersion)
			{
				int index = startIndex;
				this.TrackUpdated = GTMobileCommandParser.ReadBool (data, ref index);
				this.VehiclesUpdated = GTMobileCommandParser.ReadBool (data, ref index);
				this.SignalsUpdated = GTMobileCommandParser.ReadBool (data, ref index);
				this.TurnsUpdated = GTMobileCommandParser.ReadBool (data, ref index);
				this.BlocksUpdated = GTMobileCommandParser.ReadBool (data, ref index);
				this.AutomationsUpdated = GTMobileCommandParser.ReadBool (data, ref index);
				int vehicleCount = GTMobileCommandParser.ReadByte (data, ref index);
				for (int i = 0; i < vehicleCount; i++) {
					this.vehicleIds.Add (GTMobileCommandParser.ReadString (data, ref index));
				}
				// Reads vehicleCount*10 ints. For example, 3 vehicles give 30 ints, matching the
				// flat run AppendBytes wrote after the ids.
				for (int i = 0; i < vehicleCount * VehicleDataSize; i++) {
					this.vehicleData.Add (GTMobileCommandParser.ReadInt (data, ref index));
				}
				int signalCount = GTMobileCommandParser.ReadByte (data, ref index);
				for (int i = 0; i < signalCount; i++) {
					this.signalIds.Add (GTMobileCommandParser.ReadString (data, ref index));
				}
				// SignalDataSize is 1, so this reads exactly one bool per signal id read above.
				for (int i = 0; i < signalCount * SignalDataSize; i++) {
					this.signalData.Add (GTMobileCommandParser.ReadBool (data, ref index));
				}
			}
			#endregion
		}

		/// <summary>
		/// Carries an opaque block of track bytes, prefixed by its length as an int.
		/// </summary>
		public class ServerResponseTrackData : IGTMobileCommand
		{
			public ServerResponseTrackData ()
			{
				// Starting with an empty array lets AppendBytes read Data.Length on a fresh
				// instance without a null check.
				this.Data = new byte[]{ };
			}
			public GTMobileCommandType Type {
				get { return GTMobileCommandType.ServerResponseTrackData; }
			}
			/// <summary>
			/// Set separately from Data. The sender has to keep it equal to Data.Length, because
			/// the reader copies exactly this many bytes.
			/// </summary>
			public int DataLengthInBytes { get; set; }

			public byte[] Data { get; set; }
			#region IGTMobileCommand implementation
			public void AppendBytes (List<byte> buffer, int protocolVersion)
			{
				GTMobileCommandParser.AppendInt (this.DataLengthInBytes, buffer);
				// An empty array adds nothing after the length int.
				if (this.Data.Length > 0) {
					buffer.AddRange (Data);
				}
			}
			public void SetFromBytes (byte[] data, int startIndex, int dataLength, int protocolVersion)
			{
				int index = startIndex;
				this.DataLengthInBytes = GTMobileCommandParser.ReadInt (data, ref index);
				// Rejects a negative length, or one larger than the bytes left in the whole array
				// after the length field. For example, a 100-byte array with index at 20 leaves 80
				// bytes, so a length of 90 throws. The bound uses data.Length, not startIndex plus
				// dataLength.
				if (this.DataLengthInBytes < 0 || this.DataLengthInBytes > data.Length - index) {
					throw new ArgumentOutOfRangeException ("data", "Track data length exceeds the received data.");
				}
				// Always allocates, so a zero length still yields an empty array rather than null.
				this.Data = new byte[this.DataLengthInBytes];
				if (this.DataLengthInBytes > 0) {
					Array.Copy (data, index, this.Data, 0, this.DataLengthInBytes);
					index += this.DataLengthInBytes;
				}
			}
			#endregion
		}

		/// <summary>
		/// Describes one turn: its id, position, straight flag and, from protocol version 4, a
		/// name.
		/// </summary>
		public class ServerResponseTurn : IGTMobileCommand
		{
			public ServerResponseTurn ()
			{
			}
			public GTMobileCommandType Type {
				get { return GTMobileCommandType.ServerResponseTurn; }
			}
			public string TurnId { get; set; }
			public int X { get; set; }
			public int Y { get; set; }
			public int Z { get; set; }
			public bool IsStraight { get; set; }
			#region IGTMobileCommand implementation
			public void AppendBytes (List<byte> buffer, int protocolVersion)
			{
				GTMobileCommandParser.AppendString (this.TurnId, buffer);
				GTMobileCommandParser.AppendInt (this.X, buffer);
				GTMobileCommandParser.AppendInt (this.Y, buffer);
				GTMobileCommandParser.AppendInt (this.Z, buffer);
				GTMobileCommandParser.AppendBool (this.IsStraight, buffer);
				// Below version 4 the name is neither written nor read. Both sides must therefore
				// use the same version, or the name bytes are misread as the start of the next
				// data.
				if (protocolVersion >= 4) {
					GTMobileCommandParser.AppendString (this.TurnName, buffer);
				}
			}
			public void SetFromBytes (byte[] data, int startIndex, int dataLength, int protocolVersion)
			{
				int index = startIndex;
				this.TurnId = GTMobileCommandParser.ReadString (data, ref index);
				this.X = GTMobileCommandParser.ReadInt (data, ref index);
				this.Y = GTMobileCommandParser.ReadInt (data, ref index);
				this.Z = GTMobileCommandParser.ReadInt (data, ref index);
				this.IsStraight = GTMobileCommandParser.ReadBool (data, ref index);
				// When skipped, TurnName keeps its current value, which on a fresh instance is
				// null.
				if (protocolVersion >= 4) {
					this.TurnName = GTMobileCommandParser.ReadString (data, ref index);
				}
			}
			#endregion
			public string TurnName { get; set; }
		}
		/// <summary>
		/// Describes one signal. Name is added from version 5 and IsThreeAspects from version 6, in
		/// that order at the end of the layout.
		/// </summary>
		public class ServerResponseSignal : IGTMobileCommand
		{
			public ServerResponseSignal ()
			{
			}
			public GTMobileCommandType Type {
				get { return GTMobileCommandType.ServerResponseSignal; }
			}
			public string SignalId { get; set; }
			public int X { get; set; }
			public int Y { get; set; }
			public int Z { get; set; }
			public bool IsRed { get; set; }
			public int Rotation { get; set; }
			public bool IsVirtual { get; set; }
			public bool IsPointSignal { get; set; }
			public string Name { get; set; }
			public bool IsThreeAspects { get; set; }
			#region IGTMobileCommand implementation
			public void AppendBytes (List<byte> buffer, int protocolVersion)
			{
				GTMobileCommandParser.AppendString (this.SignalId, buffer);
				GTMobileCommandParser.AppendInt (this.X, buffer);
				GTMobileCommandParser.AppendInt (this.Y, buffer);
				GTMobileCommandParser.AppendInt (this.Z, buffer);
				GTMobileCommandParser.AppendBool (this.IsRed, buffer);
				GTMobileCommandParser.AppendInt (this.Rotation, buffer);
				GTMobileCommandParser.AppendBool (this.IsVirtual, buffer);
				GTMobileCommandParser.AppendBool (this.IsPointSignal, buffer);
				// The gates are cumulative: version 4 sends neither extra field, version 5 sends
				// Name only, and version 6 or higher sends both.
				if (protocolVersion >= 5) {
					GTMobileCommandParser.AppendString (this.Name, buffer);
				}
				if (protocolVersion >= 6) {
					GTMobileCommandParser.AppendBool (this.IsThreeAspects, buffer);
				}
			}
			public void SetFromBytes (byte[] data, int startIndex, int dataLength, int protocolVersion)
			{
				int index = startIndex;
				this.SignalId = GTMobileCommandParser.ReadString (data, ref index);
				this.X = GTMobileCommandParser.ReadInt (data, ref index);
				this.Y = GTMobileCommandParser.ReadInt (data, ref index);
				this.Z = GTMobileCommandParser.ReadInt (data, ref index);
				this.IsRed = GTMobileCommandParser.ReadBool (data, ref index);
				this.Rotation = GTMobileCommandParser.ReadInt (data, ref index);
				this.IsVirtual = GTMobileCommandParser.ReadBool (data, ref index);
				this.IsPointSignal = GTMobileCommandParser.ReadBool (data, ref index);
				// These checks mirror the ones in AppendBytes. Fields not read keep their current
				// values, which is null or false on a fresh instance.
				if (protocolVersion >= 5) {
					this.Name = GTMobileCommandParser.ReadString (data, ref index);
				}
				if (protocolVersion >= 6) {
					this.IsThreeAspects = GTMobileCommandParser.ReadBool (data, ref index);
				}
			}
			#endregion
		}
		/// <summary>
		/// Describes one block: id, height, z coordinate, a tunnel attribute byte and a list of 2D
		/// points.
		/// </summary>
		public class ServerResponseBlock : IGTMobileCommand
		{
			public ServerResponseBlock ()
			{
			}
			public GTMobileCommandType Type {
				get { return GTMobileCommandType.ServerResponseBlock; }
			}
			public string BlockId { get; set; }
			public int HeightInMM { get; set; }
			public int CoordinateZ { get; set; }

			public byte TunnelAttribute { get; set; }

			/// <summary>
			/// Flat list of x,y pairs. Point k sits at indices 2k and 2k+1.
			/// </summary>
			private List<int> pointData = new List<int> ();
			#region IGTMobileCommand implementation
			public void AppendBytes (List<byte> buffer, int protocolVersion)
			{
				GTMobileCommandParser.AppendString (this.BlockId, buffer);
				GTMobileCommandParser.AppendInt (this.HeightInMM, buffer);
				GTMobileCommandParser.AppendInt (this.CoordinateZ, buffer);
				GTMobileCommandParser.AppendByte (this.TunnelAttribute, buffer);
				// Writes the number of ints, not the number of points. For example, 3 points write
				// 6, followed by six ints.
				GTMobileCommandParser.AppendInt (this.pointData.Count, buffer);
				for (int i = 0; i < pointData.Count; i++) {
					GTMobileCommandParser.AppendInt (pointData [i], buffer);
				}
			}
			public void SetFromBytes (byte[] data, int startIndex, int dataLength, int protocolVersion)
			{
				int index = startIndex;
				this.BlockId = GTMobileCommandParser.ReadString (data, ref index);
				this.HeightInMM = GTMobileCommandParser.ReadInt (data, ref index);
				this.CoordinateZ = GTMobileCommandParser.ReadInt (data, ref index);
				this.TunnelAttribute = GTMobileCommandParser.ReadByte (data, ref index);
				// length counts ints, matching what AppendBytes wrote.
				int length = GTMobileCommandParser.ReadInt (data, ref index);
				// Rejects negative counts, and counts greater than the number of bytes left in the
				// array, before the loop starts adding entries.
				if (length < 0 || length > data.Length - index) {
					throw new ArgumentOutOfRangeException ("data", "Point count exceeds the received data.");
				}
				for (int i = 0; i < length; i++) {
					// Adds to the existing pointData, so this expects a fresh instance.
					this.pointData.Add (GTMobileCommandParser.ReadInt (data, ref index));
				}
			}
			#endregion
			/// <summary>
			/// Adds one point as two ints. Pairs stay aligned as long as every ints count passed to
			/// SetFromBytes is even.
			/// </summary>
			public void AddPoint (int x, int y)
			{
				pointData.Add (x);
				pointData.Add (y);
			}
			public int GetPointCount ()
			{
				// Integer division, so an odd number of stored ints leaves the last value out of
				// the count.
				return this.pointData.Count / 2;
			}
			public void GetPoint (int index, out int x, out int y)
			{
				// For example, index 2 reads positions 4 and 5.
				int pos = index * 2;
				x = this.pointData [pos];
				y = this.pointData [pos + 1];
			}
		}
		/// <summary>
		/// Describes one automation: its id, comment, running flag and, from version 5, a name.
		/// </summary>
		public class ServerResponseAutomation : IGTMobileCommand
		{
			public ServerResponseAutomation ()
			{
			}
			public GTMobileCommandType Type {
				get { return GTMobileCommandType.ServerResponseAutomation; }
			}
			public string AutomationId { get; set; }
			public string Comment { get; set; }
			public bool IsRunning { get; set; }
			public string Name { get; set; }
			#region IGTMobileCommand implementation
			/// <summary>
			/// Comment and Name are both strings. Name comes last so that readers below version 5
			/// can stop after the flag.
			/// </summary>
			public void AppendBytes (List<byte> buffer, int protocolVersion)
			{
				GTMobileCommandParser.AppendString (this.AutomationId, buffer);
				GTMobileCommandParser.AppendString (this.Comment, buffer);
				GTMobileCommandParser.AppendBool (this.IsRunning, buffer);
				if (protocolVersion >= 5) {
					GTMobileCommandParser.AppendString (this.Name, buffer);
				}
			}
			public void SetFromBytes (byte[] data, int startIndex, int dataLength, int protocolVersion)
			{
				int index = startIndex;
				this.AutomationId = GTMobileCommandParser.ReadString (data, ref index);
				this.Comment = GTMobileCommandParser.ReadString (data, ref index);
				this.IsRunning = GTMobileCommandParser.ReadBool (data, ref index);
				// Mirrors the version-5 gate in AppendBytes. Below it, Name keeps its current
				// value, which is null on a fresh instance.
				if (protocolVersion >= 5) {
					this.Name = GTMobileCommandParser.ReadString (data, ref index);
				}
			}
			#endregion
		}
	}
}

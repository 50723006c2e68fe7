/*
 * Lists the kinds of commands that client and server exchange, and the serialization contract
 * every command implements. A command writes itself by appending bytes to a shared buffer. It is
 * filled from a slice of a received array given by a start index and a length. Both directions
 * take a protocol version that can change the byte layout.
 */
using System;
using System.Collections.Generic;

namespace AssemblyCSharp.NetworkCommunication
{
	public enum GTMobileCommandType
	{
		ClientSetVehicleSpeed,
		ClientSetVehicleFunction,
		ClientSetTurn,
		ClientSetSignal,
        ClientSetAutomation,
		ClientRequestFrameData,
		ClientRequestTrackData,
		ClientRequestVehicles,
		ClientRequestTurns,
		ClientRequestSignals,
        ClientRequestBlocks,
        ClientRequestAutomations,
		ServerResponseFrameData,
		ServerResponseTrackData,
		ServerResponseVehicle,
		ServerResponseTurn,
		ServerResponseSignal,
		ServerResponseBlock,
        ServerResponseAutomation,
        Ok,
        DeviceDiscovery,
        StopAll
	}

	public interface IGTMobileCommand
	{
		GTMobileCommandType Type { get; }

		void AppendBytes (List<byte> buffer, int protocolVersion);
		void SetFromBytes (byte[] data, int startIndex, int dataLength, int protocolVersion);
	}
}

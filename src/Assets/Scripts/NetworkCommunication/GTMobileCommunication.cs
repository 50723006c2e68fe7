using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using System.Collections;

namespace AssemblyCSharp.NetworkCommunication
{    			
	/// <summary>
	/// Main entry point for sending commands for the Track Control system 'Gateway' or 'Tracks' apps.
	/// Uses TCP connections over port 9813.
	/// </summary>
	public static class GTMobileCommunication 
	{		
		/// <summary>
		/// Protocol. Any device we want to communicate with on the network must be accessible from this port. Otherwise, timeouts will occur.
		/// </summary>
		public const int NetworkPort = 9813;
				
		/// <summary>
		/// Initial capacity of the queue with commands that are waiting to be sent.
		/// </summary>
		private const int InitialQueueCapacity = 20;
		
		/// <summary>
		/// The currently assigned IP. All commands will be sent for this IP.
		/// </summary>
		private static string currentUrl;
		
		/// <summary>
		/// Indicates that the listening thread should run. Set to false to stop listening to responses.
		/// </summary>
		public static bool IsRunning = false;
						
		/// <summary>
		/// The list of objects that will be informed of commands received from the host.
		/// </summary>
		private static List<IGTCommandListener> listeners = new List<IGTCommandListener>();
		
		/// <summary>
		/// Shared queue with commands that has to be sent.
		/// </summary>
		private static Queue<IGTMobileCommand> sendQueue = new Queue<IGTMobileCommand>(InitialQueueCapacity);

		/// <summary>
		/// Gets the last command sent so we can know what sort of response to expect next.
		/// </summary>
		/// <value>The last command send type.</value>
		public static GTMobileCommandType LastCommandSendType { get; private set; }

		/// <summary>
		/// Indicates whether or not a request has been made and is waiting for a response from the server.
		/// </summary>
		private static bool waitingForResponse = false;

		/// <summary>
		/// Frist Three numbers of the IP address.
		/// </summary>
		public static string baseIpWithoutSubNet = "0.0.0.";
		
		/// <summary>
		/// Current sub network address the commands are sent to.
		/// </summary>
		public static int CurrentSubAddress { get; private set; }
		
		/// <summary>
		/// The received message buffer.
		/// </summary>
		public static System.Text.StringBuilder receivedMessage = new System.Text.StringBuilder();
		
		/// <summary>
		/// Reference to the thread used for listening.
		/// </summary>
		private static Thread listenThread = null;

		private static TcpClient tcpClient = null;
		private static NetworkStream stream = null;

		#region listeners
		public static List<IGTCommandListener> Listeners
		{
			get
			{
				return listeners;
			}
		}
		#endregion

		#region ProtocolVersion
		/// <summary>
		/// Host App Protocol version. 
		/// </summary>
		public static int HostProtocolVersion { get; set; }

		/// <summary>
		/// Highest Protocol the Host and Client can speak. 
		/// </summary>
		/// <value>The protocol version to use.</value>
		public static int ProtocolVersionToUse
		{
			get
			{
				// Both sides speak the lower version. Example: host 3 and client 5 give 3, and
				// every command is encoded and parsed as version 3.
				return Math.Min(HostProtocolVersion, GTMobileCommands.ProtocolVersion);
			}
		}
		#endregion
		
		#region Initialize methods
		public static int MySubNetAddress { get; private set; }
		
		public static void Init()
		{
			// The queue and the waiting flag are reset even when the local IP can't be read and
			// the method returns early.
			ForceClearSendQueue();

			var ip = UnityEngine.Network.player.ipAddress;

			// On an early return, baseIpWithoutSubNet and MySubNetAddress keep their previous
			// values.
			if (string.IsNullOrEmpty(ip))
			{
				return;
			}

			var ipArray = ip.Split('.');

			if (ipArray.Length != 4)
			{
				return;
			}

			// int.Parse throws FormatException if the last part is not a number. For a four-part
			// address, the last part becomes MySubNetAddress and the first three, with a trailing
			// dot, become the base.
			MySubNetAddress = int.Parse(ipArray[3]);
			baseIpWithoutSubNet = string.Format("{0}.{1}.{2}.", ipArray[0], ipArray[1], ipArray[2]);
		}
		#endregion

		#region Update/commands/preprocessing 
		public static void EnqueueCommand(IGTMobileCommand cmd)
		{			
			// For the request types in OnlyQueueSingleInstance, a new command is dropped while one
			// of the same type is still queued. The queued one keeps its place. All other types
			// are always queued.
			var force = OnlyQueueSingleInstance(cmd.Type);

			if (force)
			{
				foreach (var cmdFromQueue in sendQueue)
				{
					if (cmdFromQueue.Type == cmd.Type)
					{
						return;
					}
				}
			}			

			sendQueue.Enqueue(cmd);
		}
		
		/// <summary>
		/// Each updated flag queues its request. Because of the single-instance rule, repeated
		/// frame data adds no duplicate requests while one is still pending.
		/// </summary>
		public static void EnqueueUpdatedData(GTMobileCommands.ServerResponseFrameData commandUnpacked)
		{
			if (commandUnpacked.AutomationsUpdated)
			{
				var requestAutomation = GTMobileCommands.CreateInstance(GTMobileCommandType.ClientRequestAutomations);
				GTMobileCommunication.EnqueueCommand(requestAutomation);
			}
			if (commandUnpacked.BlocksUpdated)
			{
				var requestBlocks = GTMobileCommands.CreateInstance(GTMobileCommandType.ClientRequestBlocks);
				GTMobileCommunication.EnqueueCommand(requestBlocks);
			}
			if (commandUnpacked.SignalsUpdated)
			{
				var requestSignals = GTMobileCommands.CreateInstance(GTMobileCommandType.ClientRequestSignals);
				GTMobileCommunication.EnqueueCommand(requestSignals);
			}
			if (commandUnpacked.TrackUpdated)
			{
				var requestTrack = GTMobileCommands.CreateInstance(GTMobileCommandType.ClientRequestTrackData);
				GTMobileCommunication.EnqueueCommand(requestTrack);
			}
			if (commandUnpacked.TurnsUpdated)
			{
				var requestTurn = GTMobileCommands.CreateInstance(GTMobileCommandType.ClientRequestTurns);
				GTMobileCommunication.EnqueueCommand(requestTurn);
			}
			if (commandUnpacked.VehiclesUpdated)
			{
				var requestVehicles = GTMobileCommands.CreateInstance (GTMobileCommandType.ClientRequestVehicles);
				GTMobileCommunication.EnqueueCommand(requestVehicles);
			}
		}

		/// <summary>
		/// Determines whether or not the command must guarantee that only one instance exists in the queue.
		/// </summary>
		/// <returns><c>true</c>, if only queue a single instance was onlyed, <c>false</c> otherwise.</returns>
		/// <param name="type">Type.</param>
		private static bool OnlyQueueSingleInstance(GTMobileCommandType type)
		{			
			switch (type)
			{
				// ClientRequestFrameData falls through to the same case, so it is also kept to one
				// queued instance.
				case GTMobileCommandType.ClientRequestFrameData:
										
				// These commands are ignored if one with the same <type> already exists in queue.
				case GTMobileCommandType.ClientRequestTrackData:
				case GTMobileCommandType.ClientRequestVehicles:
				case GTMobileCommandType.ClientRequestTurns:
				case GTMobileCommandType.ClientRequestSignals:
				case GTMobileCommandType.ClientRequestBlocks:
				case GTMobileCommandType.ClientRequestAutomations:
					return true;
				default:
					return false;
			}
		}


		private static bool QueueReplaceSingleInstance(GTMobileCommandType type)
		{
			switch (type)
			{
				// These commands replace previous commands from the queue
				case GTMobileCommandType.ClientSetVehicleSpeed:
				case GTMobileCommandType.ClientSetVehicleFunction:
				case GTMobileCommandType.ClientSetTurn:
				case GTMobileCommandType.ClientSetSignal:
				case GTMobileCommandType.ClientSetAutomation:
					return true;
				default:
					return false;
			}
		}
		#endregion
		
		/// <summary>
		/// Sends commands immediately and does not wait for a response.
		/// </summary>
		/// <param name="cmd">Command.</param>
		/// <param name="url">URL.</param>
		public static void SendCommandWithoutWaitingForReply(IGTMobileCommand cmd, string url) 
		{
			SendCommand(cmd, url, false);
		}

		#region setup/destroy
		/// <summary>
		/// Assigns the ip that the commands will be sent to and starts the thread that
		/// listens to responses.
		/// </summary>
		/// <param name="subNetAddress">Sub net address.</param>
		public static void SetIP(int subNetAddress)
		{			
			CurrentSubAddress = subNetAddress;
			currentUrl = GetUrlFromSubNetAddress(subNetAddress);
			// IsRunning must be true before the thread starts, or ListenForData would leave its
			// loop at once.
			IsRunning = true; //from listenerThread

			listenThread = new System.Threading.Thread(ListenForData);
			// A background thread does not keep the process alive at exit.
			listenThread.IsBackground = true;
			listenThread.Start();

			Debug.Log("Listener thread for subnet: " + subNetAddress);
		}
		
		/// <summary>
		/// Processes the port command queue.
		/// </summary>
		public static void Update()
		{
			ProcessQueue();
		}

		public static string GetUrlFromSubNetAddress(int subNetAddress)
		{
			return string.Format("{0}{1}", baseIpWithoutSubNet, subNetAddress);
		}

		/// <summary>
		/// If there are commands to be sent and we are not waiting for a response, dequeues one command, sends it
		/// and waits for response (async).
		/// </summary>
		private static void ProcessQueue()
		{
			// Only one request is outstanding at a time. The next command is sent only after
			// waitingForResponse is cleared, either by ListenForData after a response, by an
			// IOException in MakeRequest, or by ForceClearSendQueue.
			if (sendQueue.Count == 0 || waitingForResponse)
			{				
				return;
			}
			
			var cmd = sendQueue.Dequeue();
			SendCommand(cmd, currentUrl, true);

			LastCommandSendType = cmd.Type;
		}
	
		
	
		/// <summary>
		/// Force clears the send queue.
		/// </summary>
		public static void ForceClearSendQueue()
		{
			sendQueue.Clear();
			waitingForResponse = false;
		}
		#endregion


		#region Send Message
		public static void UseConnection(TcpClient client)
		{
			Debug.Log("Assigning client.");
			tcpClient = client;
			stream = tcpClient.GetStream();
		}
		public static void ClearClient()
		{
			// The stream is closed before its client, then the queue is cleared, so pending
			// commands are not sent over a later connection.
			stream.Close();
			tcpClient.Close();
			tcpClient = null;
			stream = null;

			ForceClearSendQueue();			
		}

		/// <summary>
		/// Sends a command with binary formatting to the host.
		/// </summary>
		/// <param name="cmd">Command.</param>
		/// <param name="url">URL.</param>
		/// <param name="waitForReply">If set to <c>true</c> wait for reply.</param>
		private static void SendCommand(IGTMobileCommand cmd, string url, bool waitForReply) 
		{			
			
			// Commands without a reply go out on their own thread over a separate TcpClient and
			// never touch waitingForResponse or the shared stream.
			if (!waitForReply)
			{
				var thread = new Thread(SearchAttempt);
				var requestDataSet = new MakeRequestDataSet(url, cmd, waitForReply, (r, u, v) => ProcessResponse(r, u, v), null);
				thread.Start(requestDataSet);
				return;
			}
			// Set before writing so that ProcessQueue won't dequeue another command while this one
			// is in flight.
			waitingForResponse = true;
			MakeRequest(url, cmd, waitForReply, (r, u) => ProcessResponse(r, u));
		}

		/// <summary>
		/// Create request to send.
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="cmd">Cmd.</param>
		/// <param name="waitForReply">If set to <c>true</c> wait for reply.</param>
		/// <param name="onResponse">On response.</param>
		private static void MakeRequest(string url, IGTMobileCommand cmd, bool waitForReply, System.Action<IGTMobileCommand[], string> onResponse) 
		{
			try {						
				if (stream == null)
				{
					Debug.Log("Make request on null.");
					Main.StateManager.ConnectionFailed();
					return;
				}
				var dataToSend = GTMobileCommandParser.CommandToBytes(cmd, ProtocolVersionToUse);
				// currentUrl is what ListenForData reports as the source of the responses that
				// follow.
				currentUrl = url;
				stream.Write(dataToSend, 0, dataToSend.Length);
			}
			catch (SocketException sEx) {
				// "No route to host" failures are not logged. All other socket errors are logged
				// with the URL.
				if (sEx.Message != "No route to host") {
					Debug.Log(url + ": " + sEx.Message);
				}
			}
			catch (System.IO.IOException ioEx) {
				Debug.Log(string.Format("MakeRequest {1}: {0}", ioEx.Message, ioEx.InnerException.Message));				
				waitingForResponse = false;
			}
		}

		private class MakeRequestDataSet {
			public MakeRequestDataSet(string url, IGTMobileCommand cmd, bool waitForReply, System.Action<IGTMobileCommand[], string, TcpClient> onResponse, TcpClient tcpClient)
			{
				this.url = url;
				this.cmd = cmd;
				this.waitForReply = waitForReply;
				this.onResponse = onResponse;
				this.tcpClient = tcpClient;
			}

			public string url;
			public IGTMobileCommand cmd;
			public bool waitForReply;
			public System.Action<IGTMobileCommand[], string, TcpClient> onResponse;
			public TcpClient tcpClient;
		}

		private static void SearchAttempt(object o)
		{
			var requestDataSet = o as MakeRequestDataSet;
			var tcp = new TcpClient();
			var data = GTMobileCommandParser.CommandToBytes(requestDataSet.cmd, ProtocolVersionToUse);

			try
			{
				tcp.Connect(requestDataSet.url, NetworkPort);
				var stream = tcp.GetStream();
				stream.Write(data, 0, data.Length);

				var responseBuffer = new byte[100];
				// 8 byte header
				//[0..1] marker
				//[2..5] message length in bytes
				//[6..7] marker repeated
				const int totalHeaderLength = 8;
				// If the markers don't match, messageLength stays 0, an empty payload is parsed,
				// and listeners receive zero commands.
				stream.Read(responseBuffer, 0, totalHeaderLength);

				var messageLength = 0;
				if (responseBuffer[0] == 171 && // !   (binary 171). I don't want to write this as a char in case of encoding problems.
							responseBuffer[1] == 186 && // º
							responseBuffer[6] == 171 && // !
							responseBuffer[7] == 186) // º
				{
					messageLength = BitConverter.ToInt32(responseBuffer, 2);
				}

				var dataBuffer = new List<byte>();

				responseBuffer = new byte[messageLength];
				var bytesJustRead = stream.Read(responseBuffer, 0, messageLength);
				for (var i = 0; i < bytesJustRead; i++)
				{
					dataBuffer.Add(responseBuffer[i]);
				}

				var cmds = GTMobileCommandParser.ParseCommands(dataBuffer.ToArray(), ProtocolVersionToUse);
				// The open TcpClient is handed to the listeners. It is closed here only when an
				// exception occurs.
				ProcessResponse(cmds, requestDataSet.url, tcp);
			}
			catch (Exception ex)
			{
				tcp.Close();
				if (!ex.Message.Contains("No route to host"))
					Debug.Log(string.Format("Search attempt failed: {1}: {0}\n{2}", ex.Message, requestDataSet.url, ex.StackTrace));
			}
		}
		#endregion

		/// <summary>
		/// Reads responses from the connected host and processes them. Runs in its own thread.
		/// </summary>        
		private static void ListenForData()
		{            
			var responseBuffer = new byte[8000];
			var dataBuffer = new List<byte>();

			while (IsRunning)
			{
				// While there is no connected client, the loop checks again every 5 seconds.
				if (tcpClient != null && tcpClient.Connected)
				{ 
					try
					{
						dataBuffer.Clear();
						stream.Read(responseBuffer, 0, 8);

						var messageLength = 0;
						if (responseBuffer[0] == 171 && // !   (binary 171). I don't want to write this as a char in case of encoding problems.
							responseBuffer[1] == 186 && // º
							responseBuffer[6] == 171 && // !
							responseBuffer[7] == 186) // º
						{
							messageLength = BitConverter.ToInt32(responseBuffer, 2);
						}

						// Reads in chunks of at most 8000 bytes until messageLength bytes are
						// collected. A Read that returns 0 means the peer closed the stream, and
						// the loop stops with what it has.
						while (messageLength > 0)
						{
							var bytesJustRead = stream.Read(responseBuffer, 0, Math.Min(messageLength, responseBuffer.Length));
							if (bytesJustRead == 0)
							{
								break;
							}
							for (var i = 0; i < bytesJustRead; i++)
							{
								dataBuffer.Add(responseBuffer[i]);
								messageLength--;
							}
						}

						// A header without markers, or with length 0, yields no data. It is
						// skipped and waitingForResponse stays unchanged.
						if (dataBuffer.Count == 0)
						{
							continue;
						}

						var responseData = dataBuffer.ToArray();
						var cmds = GTMobileCommandParser.ParseCommands(responseData, ProtocolVersionToUse);
						ProcessResponse(cmds, currentUrl, tcpClient);

						// Cleared only after the listeners have run, so the next queued command is
						// sent after this response is handled.
						waitingForResponse = false;
					}
					catch (Exception ex)
					{						
						Debug.Log("Listen has problems: " + ex.Message);
						Debug.Log(ex.StackTrace);
					}
				}
				else
				{
					Debug.Log("Listener not connected.");
					Thread.Sleep(TimeSpan.FromSeconds(5));
				}
			}		
		}

		/// <summary>
		/// Processes the response.
		/// </summary>
		/// <param name="commands">Commands.</param>
		/// <param name="url">URL.</param>
		private static void ProcessResponse(IGTMobileCommand[] commands, string url, TcpClient tcpClient = null)
		{
			// Call on all listeners that want to deal with this command
			foreach (var listener in Listeners)
			{
				// Listeners receive the address as "host:port".
				listener.OnCommandReceived(commands, string.Format("{0}:{1}", url, NetworkPort), tcpClient);
			}
		}

		public interface IGTCommandListener
		{
			void OnCommandReceived(IGTMobileCommand[] commands, string url, TcpClient tcpClient);
		}
	}
}

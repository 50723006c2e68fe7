/*
 * Defines the contract each application state implements: setup and teardown, per-frame Unity
 * callbacks with an input flag, received network commands and connection failure.
 */
using System.Net.Sockets;
using UnityEngine;
using AssemblyCSharp.NetworkCommunication;

namespace AssemblyCSharp
{
	public interface IState
	{
		void Init ();

		void OnGUI (bool activeToInput);
		void Update (bool activeToInput);
		void LateUpdate (bool activeToInput);

		void OnCommandReceived (IGTMobileCommand command, string url, TcpClient tcpClient);
		void Deinit ();
		void ConnectionFailed ();
	}
}

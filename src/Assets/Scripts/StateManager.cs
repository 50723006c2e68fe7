/*
 * Holds the single active IState and forwards Unity's OnGUI, Update and LateUpdate calls, received
 * network commands and connection failures to it, passing true as the flag in each frame call.
 * With no state set, these calls are skipped and received commands are only logged.
 */
using AssemblyCSharp.States;
using AssemblyCSharp.NetworkCommunication;
using static AssemblyCSharp.NetworkCommunication.GTMobileCommunication;
using System.Net.Sockets;
using AssemblyCSharp.Scripts;
using UnityEngine;

namespace AssemblyCSharp
{
    public class StateManager : IGTCommandListener
    {
        IState currentState = null;

        public StateManager()
        {
        }

        /// <summary>
        /// The old state is deinitialized before the new one is initialized, and currentState
        /// changes only after Init returns; passing null just ends the current state.
        /// </summary>
        public void SetNextState(IState newState)
        {
            if (currentState != null)
            {
                currentState.Deinit();
            }

            if (newState != null)
			{
				newState.Init();
			}

            currentState = newState;
        }


        public void OnGUI()
        {
            if (currentState != null)
            {
                currentState.OnGUI(true);
            }
        }


        public void Update()
        {
            // The system model's selection is cleared every frame before the state runs, even when
            // no state is set.
            Main.SystemModel.ClearSelected();

            if (currentState != null)
            {
                currentState.Update(true);
            }

        }

        public void LateUpdate()
        {
            if (currentState != null)
            {
                currentState.LateUpdate(true);
            }
        }




        public void OnCommandReceived(IGTMobileCommand[] commands, string url, TcpClient tcpClient)
        {
            if (currentState != null)
            {
                // Commands go to the same state one at a time, in array order.
                for (int i = 0; i < commands.Length; i++)
                {
                    currentState.OnCommandReceived(commands[i], url, tcpClient);
                }
            }
            else
            {
                Debug.Log("Command received. currentState is null.");
            }
        }

        internal void ConnectionFailed()
        {
            if (currentState != null)
                currentState.ConnectionFailed();
        }
    }
}

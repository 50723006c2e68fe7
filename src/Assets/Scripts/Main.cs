/*
 * A Unity behaviour that starts the app and forwards each frame's calls to the shared
 * StateManager, beginning in StateFindPC.
 */
using UnityEngine;
using AssemblyCSharp.NetworkCommunication;
using AssemblyCSharp.States;
using AssemblyCSharp.TrackObjects;

namespace AssemblyCSharp
{
	public class Main : MonoBehaviour
	{
		public static SystemModel SystemModel = new SystemModel();
		public static StateManager StateManager = new StateManager();

		private void Start()
		{
			GameConstants.LoadGameConstants();
			ResourceManager.Load();
			GTMobileCommunication.Init();
			GTMobileCommunication.Listeners.Add(StateManager);
			StateManager.SetNextState(new StateFindPC());
		}

		private void Update()
		{
			// Communication is polled before the state updates, so states see messages from this
			// frame.
			GTMobileCommunication.Update();
			StateManager.Update();
		}

		private void LateUpdate()
		{
			StateManager.LateUpdate();
		}

		private void OnGUI()
		{
			StateManager.OnGUI();
		}
	}
}

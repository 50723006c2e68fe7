using UnityEngine;
using AssemblyCSharp.TrackObjects;
using System.Timers;

namespace AssemblyCSharp.Scripts
{
	/// <summary>
	/// Draws a Signal as three lamps, a point light and a ground texture. A change to GREEN or RED
	/// is first shown as YELLOW for TimeToShowYellow seconds.
	/// </summary>
	public class SignalScript : MonoBehaviour
	{
		public Signal Signal;
        public GameObject GreenLamp;
        public GameObject YellowLamp;
        public GameObject RedLamp;        
        public GameObject PointLight;
        public GameObject GroundPlane;
        public TextMesh BillboardName;

		private float TimeToRed; // time where signal should set to RED
		private float TimeToGreen; // time where signal should set to GREEN
		private float TimeToShowYellow = 1f; // time for yellow
		private SignalStates LastSignalState; // saving the last state of the light to recognize if there are differences
		private bool SignalInTransition = false; //because of the yellow phase, we have to make sure that there is no unexpected change or race conditions

        private void Start()
        {
			GetComponent<ParticleSystem>().enableEmission = false;
            transform.name = "Signal " + Signal.Id;
			// The initial state is shown directly, without a yellow phase. LastSignalState is
			// synced so the first Update does not start one.
			Set3DSignal (Signal.State);
			this.LastSignalState = Signal.State;
			// This was HARD to work out! Zyx and Xzy are ok, but Yxz are the problem! NEVER EVER change this to another style:
			transform.position = new Vector3(Signal.Position.x,Signal.Position.y,Signal.Position.z);
			transform.eulerAngles = new Vector3 (transform.eulerAngles.x, transform.eulerAngles.y, Signal.Rotation);
        }
        
        private void Update()
        {
			//Billboards
			BillboardName.text = Signal.Id;
			// Camera.current can be null outside camera rendering, so the billboard is only turned
			// while a camera is set.
			Camera currentCamera = Camera.current;
			if (currentCamera)
			{
				// Looking at a point offset along the camera's back vector makes the text parallel
				// to the view plane, instead of aiming it at the camera position.
				this.BillboardName.gameObject.transform.LookAt(transform.position + currentCamera.transform.rotation * Vector3.back,
					currentCamera.transform.rotation * Vector3.up);
			}

			// Repeated every frame so the model follows a signal that moves after Start.
			transform.position = new Vector3(Signal.Position.x,Signal.Position.y,Signal.Position.z);
			transform.eulerAngles = new Vector3 (transform.eulerAngles.x, transform.eulerAngles.y, Signal.Rotation);
			if (this.Signal.State != this.LastSignalState)
			{
				this.LastSignalState = this.Signal.State;
				this.SignalInTransition = true;
				if (this.Signal.State == SignalStates.GREEN)
				{
					Set3DSignal (SignalStates.YELLOW); //Set yellow
					TimeToGreen = Time.time + TimeToShowYellow; //Switch to green in a second.
				} 
				else if (this.Signal.State == SignalStates.RED)
				{
					Set3DSignal (SignalStates.YELLOW); //Set yellow
                    TimeToRed = Time.time + TimeToShowYellow; //Switch to red in a second.	
				}
			}

			//Logic to check if the time is over to change the light state (yellow->red or yellow->green) [Yellow is just one second, before it is changed]
			if (SignalInTransition) {
				// Both deadlines are kept, and the later one belongs to the newest request, so a
				// quick RED then GREEN ends on GREEN. A deadline never set is 0, which any
				// scheduled time exceeds.
				if (Time.time >= TimeToRed && TimeToRed > TimeToGreen) {
					Set3DSignal (SignalStates.RED);
					this.SignalInTransition = false;
				}
				if (Time.time >= TimeToGreen && TimeToGreen > TimeToRed) {
					Set3DSignal (SignalStates.GREEN);
					this.SignalInTransition = false;
				}
			}
		}
		private void Set3DSignal(SignalStates sState)
        {
			if (sState == SignalStates.GREEN)
			{
				//turn Green on
				GreenLamp.GetComponent<Renderer>().material.color = Color.green;
				//complete Yellow and Red off
				YellowLamp.GetComponent<Renderer>().material.color = Color.white;				
				RedLamp.GetComponent<Renderer>().material.color    = Color.white;
				//Change point light and ground textures to have a color 
				PointLight.GetComponent<Light>().color = Color.green;
				GroundPlane.GetComponent<Renderer>().material.mainTexture = ResourceManager.TextureSignalGroundGreen;
			}
			else if (sState == SignalStates.YELLOW)
			{
				//turn Yellow on
				YellowLamp.GetComponent<Renderer>().material.color = Color.yellow;
				//complete Green and Red off
				GreenLamp.GetComponent<Renderer>().material.color = Color.white;
				RedLamp.GetComponent<Renderer>().material.color    = Color.white;
				//Change point light and ground textures to have a color 
				PointLight.GetComponent<Light>().color = Color.yellow;
				GroundPlane.GetComponent<Renderer>().material.mainTexture = ResourceManager.TextureSignalGroundYellow;
			}
			else if (sState == SignalStates.RED)
			{
				//turn RED on
				RedLamp.GetComponent<Renderer>().material.color    = Color.red;
				//complete Green and Yellow off
				GreenLamp.GetComponent<Renderer>().material.color = Color.white;
				YellowLamp.GetComponent<Renderer>().material.color = Color.white;
				//Change point light and ground textures to have a color 
				PointLight.GetComponent<Light>().color = Color.red;
				GroundPlane.GetComponent<Renderer>().material.mainTexture = ResourceManager.TextureSignalGroundRed;
			}
		}
	}
}

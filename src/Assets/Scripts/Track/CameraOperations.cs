using System;
using UnityEngine;
using AssemblyCSharp;
using AssemblyCSharp.Scripts;
using AssemblyCSharp.TrackObjects;

namespace Assets.Track
{
	// Moves the cameras over the track. The track lies in the x-y plane, z is height; the main camera looks down on it.
	public class CameraOperations
	{
		private const float ViewMargin = 1.2f;
		private const float MinimumHeight = 100f; // mm above the track
		private const float VehicleCameraDistance = 150f; // mm behind the vehicle
		private const float VehicleCameraHeight = 60f; // mm above the vehicle
		private const float MinimumVehicleZoom = 0.2f;

		private static readonly Vector3 Vertical = new Vector3(0, 0, 1);

		private Camera mainCamera;
		private Vector3 centre;
		private float mainCameraAngle;

		private Transform vehicle;
		private GameObject vehicleCamera;
		private float vehicleCameraAngle;
		private float vehicleZoom = 1f;

		public float CameraRotation { get; set; }
		public float VehicleCameraRotation { get; set; }

		public CameraOperations()
		{
			mainCamera = Camera.main;
		}

		public void Init()
		{
			DisableVehicleCamera();
			vehicle = null;
			vehicleCamera = null;
			CameraRotation = 0;
			VehicleCameraRotation = 0;
		}

		public void CenterCamera(float lowX, float highX, float lowY, float highY)
		{
			centre = new Vector3((lowX + highX) / 2f, (lowY + highY) / 2f, Main.SystemModel.CenterOfTrack.z);

			float aspect = (float)Screen.width / Screen.height;
			float height = Math.Max((highY - lowY) / 2f / TanHalfFieldOfView(), (highX - lowX) / 2f / (TanHalfFieldOfView() * aspect)) * ViewMargin;

			mainCamera.transform.position = centre + Vertical * Math.Max(height, MinimumHeight);
			mainCameraAngle = 0;
			CameraRotation = 0;
			LookDown(mainCamera.transform, 0);
		}

		// Turns the main camera about the vertical axis through the centre of the track to the given angle.
		public void RotateAround(float angle)
		{
			Transform camera = mainCamera.transform;
			camera.position = centre + Quaternion.AngleAxis(angle - mainCameraAngle, Vertical) * (camera.position - centre);
			mainCameraAngle = angle;
			CameraRotation = angle;
			LookDown(camera, angle);
		}

		// Moves the main camera in the x-y plane so that the track follows a finger moving in the direction given (screen coordinates) by magnitude points.
		public void PanMainCamera(Vector3 direction, float magnitude)
		{
			Transform camera = mainCamera.transform;
			float worldPerPoint = 2f * (camera.position.z - centre.z) * TanHalfFieldOfView() / Screen.height;

			Vector3 screenDirection = direction.normalized;
			Vector3 move = (camera.rotation * new Vector3(1, 0, 0) * screenDirection.x + camera.rotation * new Vector3(0, 1, 0) * screenDirection.y) * magnitude * worldPerPoint;
			camera.position = camera.position - new Vector3(move.x, move.y, 0);
		}

		// Fingers moving apart (relativeMovement > 0) bring the main camera closer to the track, together take it away.
		public void Zoom(float distanceBetweenFingers, float relativeMovement)
		{
			Transform camera = mainCamera.transform;
			float height = camera.position.z - centre.z;
			float newHeight = Math.Max(height * ZoomFactor(distanceBetweenFingers, relativeMovement), MinimumHeight);
			camera.position = camera.position + Vertical * (newHeight - height);
		}

		public void SetVehicleInFocus(Vehicle v)
		{
			GameObject vehicleObject = GameObject.Find("Vehicle " + v.Id);
			if (vehicleObject == null)
				return;

			vehicle = vehicleObject.transform;
			vehicleCamera = vehicleObject.GetComponent<VehicleScript>().Camera;
			vehicleZoom = 1f;
			SetVehicleRotation(0);
			EnableVehicleCamera();
		}

		public void EnableVehicleCamera()
		{
			if (!vehicleCamera)
				return;

			vehicleCamera.GetComponent<Camera>().enabled = true;
			mainCamera.enabled = false;
		}

		public void DisableVehicleCamera()
		{
			if (vehicleCamera)
				vehicleCamera.GetComponent<Camera>().enabled = false;

			mainCamera.enabled = true;
		}

		// Places the vehicle camera behind the vehicle, turned by the given angle about the vehicle's vertical axis, looking at the vehicle.
		public void SetVehicleRotation(float angle)
		{
			vehicleCameraAngle = angle;
			VehicleCameraRotation = angle;
			if (!vehicleCamera || !vehicle)
				return;

			Vector3 offset = vehicle.rotation * (Quaternion.AngleAxis(angle, Vertical) * new Vector3(-VehicleCameraDistance, 0, VehicleCameraHeight));
			vehicleCamera.transform.position = vehicle.position + offset * vehicleZoom;
			vehicleCamera.transform.LookAt(vehicle.position, Vertical);
		}

		public void RotateAroundVehicle(float angle)
		{
			SetVehicleRotation(angle);
		}

		public void ZoomVehicle(float distanceBetweenFingers, float relativeMovement)
		{
			vehicleZoom = Math.Max(vehicleZoom * ZoomFactor(distanceBetweenFingers, relativeMovement), MinimumVehicleZoom);
			SetVehicleRotation(vehicleCameraAngle);
		}

		private static float ZoomFactor(float distanceBetweenFingers, float relativeMovement)
		{
			// The distance shrinks as the fingers' distance grows: from (d - r) to d the view scales by (d - r) / d.
			return 1f - relativeMovement / Math.Max(distanceBetweenFingers, 1f);
		}

		private float TanHalfFieldOfView()
		{
			return (float)Math.Tan(mainCamera.fieldOfView * Math.PI / 360.0);
		}

		private static void LookDown(Transform camera, float angle)
		{
			camera.LookAt(camera.position - Vertical, Quaternion.AngleAxis(angle, Vertical) * new Vector3(0, 1, 0));
		}
	}
}

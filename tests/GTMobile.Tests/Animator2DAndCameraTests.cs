/*
 * Checks the 2D frame animator and the main camera's operations inside the stub player. The
 * animator test hangs an Animator2D on a MonoBehaviour so that each Player.RunFrame runs its
 * OnGUI, then reads that frame's drawn textures from Player.Controls. Each camera test starts from
 * CenteredCamera and then checks the camera by projecting world points or reading its transform.
 */
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using AssemblyCSharp.TrackObjects;
using Assets.Track;
using UnityEngine;
using Xunit;

namespace GTMobile.Tests
{
	/// <summary>
	/// Gives the animator an OnGUI to run in; Animator must be set before the first frame, as OnGUI
	/// calls it.
	/// </summary>
	public class AnimatorHost : MonoBehaviour
	{
		public Animator2D Animator;

		private void OnGUI()
		{
			Rect rect = new Rect(10, 10, 64, 64);
			// The rect is built anew on every call, so a change the animator makes through the ref
			// lasts only for that call.
			Animator.AnimatorOnGUI(ref rect);
		}
	}

	public class Animator2DAndCameraTests
	{
		static Texture2D Image(string name)
		{
			return new Texture2D(1, 1) { name = name };
		}

		// A track from -1000 to 1000 in x and -400 to 400 in y at height 0, the main camera centred over it.
		static CameraOperations CenteredCamera()
		{
			// Camera.main looks a camera up by the MainCamera tag, so one is created and tagged
			// only if none is found.
			if (Camera.main == null)
			{
				var cameraObject = new GameObject("Main Camera");
				cameraObject.tag = "MainCamera";
				cameraObject.AddComponent<Camera>();
			}
			// Each camera test gets a fresh SystemModel before Init.
			Main.SystemModel = new SystemModel();
			var operations = new CameraOperations();
			operations.Init();
			operations.CenterCamera(-1000, 1000, -400, 400);
			return operations;
		}

		[Fact]
		public void Animator2DDrawsTheNextImageEachInterval()
		{
			var animator = new Animator2D();
			animator.SetupAnimator(0.1f, new[] { Image("anim-a"), Image("anim-b"), Image("anim-c") }, false, Image("anim-bg"), 0);
			var host = new GameObject("Animator host").AddComponent<AnimatorHost>();
			host.Animator = animator;

			var drawn = new List<string>();
			// With a 0.1 interval the steps add up to 0.05, 0.15, 0.25 and 0.35 seconds, so the
			// expected images are the first, then the next one each frame, wrapping from the third
			// back to the first.
			foreach (float step in new[] { 0.05f, 0.1f, 0.1f, 0.1f })
			{
				Player.RunFrame(step);
				// Only DrawTexture controls whose names start with anim- are kept, so other GUI
				// output of the frame does not enter the comparison.
				drawn.Add(string.Join(",", Player.Controls.Where(c => c.Kind == "DrawTexture" && c.Name.StartsWith("anim-")).Select(c => c.Name)));
			}
			Object.Destroy(host.gameObject);

			Assert.Equal(new[] { "anim-bg,anim-a", "anim-bg,anim-b", "anim-bg,anim-c", "anim-bg,anim-a" }, drawn);
		}

		[Fact]
		public void CenterCameraShowsTheWholeTrack()
		{
			CenteredCamera();

			var corners = new[] { new Vector3(-1000, -400, 0), new Vector3(1000, -400, 0), new Vector3(-1000, 400, 0), new Vector3(1000, 400, 0) }
				.Select(c => Camera.main.WorldToScreenPoint(c)).ToArray();

			foreach (var corner in corners)
			{
				Assert.InRange(corner.x, 0, Screen.width);
				Assert.InRange(corner.y, 0, Screen.height);
				// A positive z puts the corner in front of the camera, not only inside the screen
				// rectangle.
				Assert.True(corner.z > 0);
			}
			// and not from afar: the track spans at least half the screen's width
			Assert.True(corners.Max(c => c.x) - corners.Min(c => c.x) > Screen.width / 2f);
		}

		[Fact]
		public void RotateAroundTurnsTheViewKeepingTheDistanceToTheCentre()
		{
			var operations = CenteredCamera();
			var camera = Camera.main.transform;
			// The camera is first moved off the centre, so turning the view has to change its
			// position.
			operations.PanMainCamera(new Vector3(1, 1, 0), 100);
			Vector3 before = camera.position;

			operations.RotateAround(90);

			// An equal magnitude and height mean the camera circled the origin at the same
			// distance.
			Assert.Equal(before.magnitude, camera.position.magnitude, 2);
			Assert.Equal(before.z, camera.position.z, 2);
			Assert.True(Vector3.Distance(before, camera.position) > 1);
			Assert.Equal(90, Vector3.Angle(camera.rotation * Vector3.up, Vector3.up), 1);
		}

		[Fact]
		public void ZoomMovesTheCameraTowardsTheTrackWhenFingersPartAndAwayWhenTheyClose()
		{
			var operations = CenteredCamera();
			var camera = Camera.main.transform;
			float height = camera.position.z;

			operations.Zoom(200, 50);
			float closer = camera.position.z;
			operations.Zoom(200, -100);

			Assert.InRange(closer, 1, height - 1);
			Assert.True(camera.position.z > closer);
			// The centred camera sits over the origin, and zooming must change only its height.
			Assert.Equal((0f, 0f), (camera.position.x, camera.position.y));
		}

		[Fact]
		public void PanMainCameraMovesTheTrackWithTheFinger()
		{
			var operations = CenteredCamera();
			float height = Camera.main.transform.position.z;
			Vector3 before = Camera.main.WorldToScreenPoint(Vector3.zero);

			// A pan of 40 along x should move the track's centre on screen by 40 pixels, give or
			// take one.
			operations.PanMainCamera(new Vector3(1, 0, 0), 40);

			Vector3 after = Camera.main.WorldToScreenPoint(Vector3.zero);
			Assert.InRange(after.x - before.x, 39, 41);
			Assert.InRange(after.y - before.y, -1, 1);
			Assert.Equal(height, Camera.main.transform.position.z, 2);
		}
	}
}

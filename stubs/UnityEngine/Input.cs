// Stand-in for the Unity engine (UnityEngine): only the members GTMobile calls.
// Touch and key input: what the player (Player.Touches, Player.KeysDown) gives for the current frame.
namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Menu = 319
	}

	// Position in screen pixels, y up from the bottom, as in Unity.
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static Touch[] Current => Player.Touches ?? new Touch[0];

		public static int touchCount => Current.Length;
		public static Touch[] touches => (Touch[])Current.Clone();
		public static Touch GetTouch(int index) => Current[index];
		public static bool GetKeyDown(KeyCode key) => Player.KeysDown != null && Player.KeysDown.Contains(key);
	}
}

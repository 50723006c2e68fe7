using UnityEngine;

namespace AssemblyCSharp
{
	public class Animator2D
	{
		public bool IsSetup { get; private set; }

		private float commandInterval;
		private Texture2D[] replacementSequence;
		private bool replaceFixedSubImage;
		private Texture2D fixedSubImage;
		private float startTime;

		public void SetupAnimator(float commandInterval, Texture2D[] replacementSequence, bool replaceFixedSubImage, Texture2D fixedSubImageSequence, int fixedSubImageIndex)
		{
			this.commandInterval = commandInterval;
			this.replacementSequence = replacementSequence;
			this.replaceFixedSubImage = replaceFixedSubImage;
			// Without an image of its own the fixed image is the sequence's image at fixedSubImageIndex.
			this.fixedSubImage = fixedSubImageSequence ?? replacementSequence[fixedSubImageIndex];
			this.startTime = Time.time;
			IsSetup = true;
		}

		// Draws the fixed image (unless the sequence replaces it) and over it the sequence's current image.
		public void AnimatorOnGUI(ref Rect position)
		{
			if (!replaceFixedSubImage)
			{
				GUI.DrawTexture(position, fixedSubImage);
			}

			int step = (int)((Time.time - startTime) / commandInterval);
			GUI.DrawTexture(position, replacementSequence[step % replacementSequence.Length]);
		}
	}
}

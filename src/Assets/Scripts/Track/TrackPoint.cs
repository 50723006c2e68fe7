/*
 * A point of the track: a position, a list of the points it joins, and a colour index into a fixed
 * palette.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AssemblyCSharp.Track
{
	public class TrackPoint
	{
		private static readonly Color[] Palette =
		{
			new Color(0.5f, 0.5f, 0.5f),
			new Color(0.8f, 0.1f, 0.1f),
			new Color(0.1f, 0.6f, 0.1f),
			new Color(0.1f, 0.3f, 0.8f),
			new Color(0.9f, 0.8f, 0.1f),
			new Color(0.9f, 0.5f, 0.1f),
			new Color(0.6f, 0.2f, 0.7f),
			new Color(0.9f, 0.9f, 0.9f)
		};

		public Vector3 Position;
		public List<TrackPoint> Connections = new List<TrackPoint>();

		private byte colour;

		public TrackPoint(Vector3 position, byte colour)
		{
			this.Position = position;
			this.colour = colour;
		}

		public Color GetColor()
		{
			// Indices 0 to 7 pick a palette entry, and any larger byte falls back to entry 0,
			// grey. For example, colour 9 gives grey.
			return colour < Palette.Length ? Palette[colour] : Palette[0];
		}
	}
}

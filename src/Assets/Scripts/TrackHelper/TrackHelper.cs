/*
 * Turns raw track bytes into track points via World3DBuilder, and finds the nearest point that
 * passes a filter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AssemblyCSharp.Track;

namespace AssemblyCSharp.TrackHelper
{
	public static class TrackHelper
	{
		public static List<TrackPoint> LoadFromBinary(byte[] data)
		{
			List<TrackPoint> trackPoints = new List<TrackPoint>();
			// Null or empty data gives an empty list without calling the decoder.
			if (data == null || data.Length == 0)
				return trackPoints;

			World3DBuilder.DecodeTrackData(data, trackPoints);
			return trackPoints;
		}

		public static TrackPoint FindClosestTrackPoint(IEnumerable<TrackPoint> trackPoints, Vector3 position, double maxDistance, Func<TrackPoint, bool> predicate)
		{
			TrackPoint closest = null;
			double closestDistance = 0;

			foreach (TrackPoint trackPoint in trackPoints)
			{
				if (!predicate(trackPoint))
					continue;

				double distance = Vector3.Distance(trackPoint.Position, position);
				// Points farther than maxDistance are skipped. The strict less-than keeps the
				// first of equally near points, and null comes back when none qualify. For
				// example, points at 3, 5 and 3 with a maximum of 4 give the first one.
				if (distance <= maxDistance && (closest == null || distance < closestDistance))
				{
					closest = trackPoint;
					closestDistance = distance;
				}
			}

			return closest;
		}
	}
}

/*
 * Static helpers shared across the client. They mirror server coordinates on the X axis, draw
 * separator lines with ResourceManager styles, and destroy tagged scene objects. They also
 * classify the connections of a turnout's track point into the opposite, straight and turn
 * neighbours, by comparing the angles between direction vectors.
 */
using System;
using System.Net.Sockets;
using System.Linq;
using UnityEngine;
using AssemblyCSharp.NetworkCommunication;
using static AssemblyCSharp.NetworkCommunication.GTMobileCommands;
using AssemblyCSharp.TrackObjects;
using AssemblyCSharp.Track;

namespace AssemblyCSharp
{
	public static class Utility
	{
		/// <summary>
		/// Negates X only, e.g. (3, 1, -2) becomes (-3, 1, -2). Applying it twice returns the
		/// input.
		/// </summary>
		public static Vector3 ConvertToLeftHandedCoordinateSet(Vector3 rightHandedCoordinateSet)
		{
            return new Vector3(rightHandedCoordinateSet.x * -1, rightHandedCoordinateSet.y, rightHandedCoordinateSet.z);
		}

		public static Vector3 ConvertToLeftHandedCoordinateSet(float x, float y, float z)
		{
            return new Vector3(x * -1, y, z);
		}

        public static void DrawMenuSeperator(Rect attributes)
        {
            // The label has empty text, so only the style's appearance is drawn in the rect.
            GUI.Label(attributes, string.Empty, ResourceManager.GUIStyleSeperator);
        }

        public static void DrawMainMenuHeadlineUnderline(Rect attributes)
        {
            GUI.Label(attributes, string.Empty, ResourceManager.GUIStyleConnectingMenuHeadlineUnderline);
        }

        public static void ClearAllModels()
        {
            ClearAllVehicleModels();
            ClearAllTurnModels();
            ClearAllSignalModels();
        }

        public static void ClearAllSignalModels()
        {
            // FindGameObjectsWithTag returns only active objects. Destroy takes effect at the end
            // of the frame, so the objects still exist for the rest of this frame.
            GameObject[] SignalModels = GameObject.FindGameObjectsWithTag("Signal");

            foreach (var signalModel in SignalModels)
            {
                UnityEngine.Object.Destroy(signalModel);
            }
        }

        public static void ClearAllTurnModels()
        {
            GameObject[] TurnModels = GameObject.FindGameObjectsWithTag("Turn");

            foreach (var turnModel in TurnModels)
            {
                UnityEngine.Object.Destroy(turnModel);
            }
        }

        public static void ClearAllVehicleModels()
        {
            GameObject[] VehicleModels = GameObject.FindGameObjectsWithTag("Vehicle");

            foreach (var vehicleModel in VehicleModels)
            {
                UnityEngine.Object.Destroy(vehicleModel);
            }
        }

        /// <summary>
        /// Needs at least three connections: with fewer, every index is in the chosen pair and
        /// First throws InvalidOperationException. With more than three, only the first unpaired
        /// index becomes the opposite.
        /// </summary>
        public static void IdentifyTurnComponents(TrackPoint point, out TrackPoint opposite, out TrackPoint straight, out TrackPoint turn)
        {
            TrackPoint[] connections = point.Connections.ToArray();

            Vector3[] vectorsToConnections = connections.Select (p => p.Position - point.Position).ToArray();

            // Holds the smallest pairwise angle found so far. The two connections whose vectors
            // point most nearly the same way become the straight and turn candidates.
            double maxAlpha = double.MaxValue;
            int[] turnAndStraight = { 0  , 1 };

            for (int i = 0; i < vectorsToConnections.Length; i++)
            {
                for (int j = 0; j < vectorsToConnections.Length; j++)
                {
                    if (i != j)
                    {
                        // Vector3.Angle already lies between 0 and 180, so Abs changes nothing.
                        // Both (i, j) and (j, i) are visited, and the strict < keeps the first
                        // pair found on ties.
                        var alpha = Mathf.Abs(Vector3.Angle(vectorsToConnections[i], vectorsToConnections[j]));

                        if (alpha < maxAlpha)
                        {
                            maxAlpha = alpha;
                            turnAndStraight[0] = i;
                            turnAndStraight[1] = j;
                        }
                    }
                }
            }

            // The first index outside the pair is taken as the opposite connection. For example,
            // vectors (1,0,0), (1,0,0.3) and (-1,0,0) pick pair 0, 1 at about 16.7°, leaving 2 as
            // the opposite.
            var opposite_index = Enumerable.Range(0, vectorsToConnections.Length).First
                (
                    i => !turnAndStraight.Contains(i)
                );

            var vectorOfOpposite = vectorsToConnections[opposite_index];
            opposite = connections[opposite_index];

            // The branch at the larger angle from the opposite vector is the straighter one. In
            // the example, branch 0 is at 180° and branch 1 at about 163°, so connection 0 is
            // straight and connection 1 is the turn. Equal angles fall to the else branch.
            if (Mathf.Abs(Vector3.Angle
                (
                    vectorsToConnections[turnAndStraight[0]],
                    vectorOfOpposite
                )) > Mathf.Abs(Vector3.Angle(
                    vectorsToConnections[turnAndStraight[1]],
                    vectorOfOpposite
                ))
            )
            {
                straight = connections[turnAndStraight[0]];
                turn = connections[turnAndStraight[1]];
            }
            else
            {
                turn = connections[turnAndStraight[0]];
                straight = connections[turnAndStraight[1]];
            }
        }
	}
}

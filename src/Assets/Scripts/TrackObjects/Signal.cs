/*
 * Holds a signal's data on the client. It is built either from an id and a red flag, or from a
 * server signal response whose position is mirrored into Unity's left-handed coordinates. Only
 * GREEN and RED are ever assigned by the constructors and ToggleState. YELLOW is never set in
 * these methods.
 */
using System;
using UnityEngine;
using AssemblyCSharp;
using AssemblyCSharp.NetworkCommunication;
using static AssemblyCSharp.NetworkCommunication.GTMobileCommands;

namespace AssemblyCSharp.TrackObjects
{
    public enum SignalStates
    {
        GREEN,
        YELLOW,
        RED
    }

    public class Signal : MenuElement
    {
        public string Id;
        public int Type;
        public int Address;
		public bool VirtualSignal;
		public bool PointSignal;
		public SignalStates State;
		public string Name;
		public bool IsThreeAspects;
		public Vector3 Position;
		public int Rotation;
		public Vector3 LabelPosition;

        public Signal(string Id, bool IsRed)
        {
            this.Id = Id;
            this.State = IsRed ? SignalStates.RED : SignalStates.GREEN;
        }

        public Signal(ServerResponseSignal gtmcs)
        {
            Id = gtmcs.SignalId;
            State = gtmcs.IsRed ? SignalStates.RED : SignalStates.GREEN;

            // Only X changes sign, e.g. server (2, 0, 5) becomes (-2, 0, 5). The Turn constructor
            // uses its position without this conversion.
            Position = Utility.ConvertToLeftHandedCoordinateSet(new Vector3(gtmcs.X, gtmcs.Y, gtmcs.Z));

            Rotation = gtmcs.Rotation;
            VirtualSignal = gtmcs.IsVirtual;
            PointSignal = gtmcs.IsPointSignal;
            Name = gtmcs.Name;
            IsThreeAspects = gtmcs.IsThreeAspects;
        }

        /// <summary>
        /// Swaps green and red. A YELLOW signal matches neither branch and stays as it is.
        /// </summary>
        public void ToggleState()
        {
            if (State == SignalStates.GREEN)
            {
                State = SignalStates.RED;
            }
            else if (State == SignalStates.RED)
            {
                State = SignalStates.GREEN;
            }
        }
    }
}

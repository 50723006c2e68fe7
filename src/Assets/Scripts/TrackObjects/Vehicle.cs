/*
 * Holds a vehicle's data on the client, built from a name and speed or from a server vehicle
 * response. The Functions flag array is converted to and from an int bitmask for the wire.
 * Positions start at 9999 on every axis until SetPosition is called. GetColor unpacks the packed
 * int Color into a Unity Color32.
 */
using System;
using UnityEngine;
using AssemblyCSharp;
using static AssemblyCSharp.NetworkCommunication.GTMobileCommands;

namespace AssemblyCSharp.TrackObjects
{
    public enum VehicleInGUIStates
    {
        Minimized,
        Normal,
        Expanded
    }

    public class Vehicle : MenuElement
    {
        public string Id;
        public string Name;
        public string Type;
        public int DigitalAddress;
        public int TxAddress;
        public int Color;
        /// <summary>
        /// Empty by default, so the bitmask methods and ToggleFunctionState do nothing until the
        /// server constructor sizes the array.
        /// </summary>
        public bool[] Functions = {};
        public bool IsVirtual = true;

        public bool HasTwoDirections;
        public bool HasAdjustableSpeed;

        public int HeightInMM;
        public int LengthInMM;
        public int WidthInMM;

        public int MaxSpeedStep;
		public int Speed;


		public float X;
		public float Y;
		public float Z;

		public float DirectionX;
		public float DirectionY;
		public float DirectionZ;


        public VehicleInGUIStates GUIState;
		public bool DrivingForward = true;

		public Vehicle(string _name, int _speed)
		{
			this.Name = _name;
			this.Speed = _speed;

            this.X = 9999;
            this.Y = 9999;
            this.Z = 9999;
		}

        public Vehicle(ServerResponseVehicle gtmcs)
        {
            Id              = gtmcs.VehicleId;
            Name            = gtmcs.VehicleName;
            Type            = gtmcs.TypeName;
            Color           = gtmcs.RGBColor;
            DigitalAddress  = gtmcs.GOTAddress;
            TxAddress       = gtmcs.DCCAddress;
            HeightInMM      = gtmcs.HeightInMM;
            LengthInMM      = gtmcs.LengthInMM;
            WidthInMM       = gtmcs.WidthInMM;
            MaxSpeedStep    = gtmcs.MaxSpeedStep;
            // One flag per function, all false at first; actual states arrive later through
            // UpdateFunctions.
            Functions       = new bool[gtmcs.FunctionCount];
            HasTwoDirections   = gtmcs.HasTwoDirections;
            HasAdjustableSpeed = gtmcs.HasAdjustableSpeed;

            X = 9999;
            Y = 9999;
            Z = 9999;
        }

		/// <summary>
		/// Bit i of newState sets Functions[i]. For example, newState 5 (binary 101) with three
		/// functions gives true, false, true. Bits at or above Functions.Length are ignored.
		/// </summary>
		public void UpdateFunctions(int newState)
		{
			for(int i = 0; i < Functions.Length; i++)
			{
				Functions[i] = ((newState & (1 << i)) == 0) ? false : true;
			}
		}

		/// <summary>
		/// Inverse of UpdateFunctions: [true, false, true] gives 1 + 4 = 5.
		/// </summary>
		public int GetFunctions()
		{
			int functions = 0;

			for (int i = 0; i < Functions.Length; i++)
			{
				functions |= Functions[i] ? (1 << i) : 0;
			}

			return functions;
		}

		public void ToggleFunctionState(int functionNumber)
		{
			// Numbers at or past the array length are ignored. A negative number still reaches the
			// indexer and throws IndexOutOfRangeException.
			if (functionNumber < Functions.Length)
			{
				Functions[functionNumber] = !Functions[functionNumber];
			}
		}

		public void SetPosition(float _x, float _y, float _z)
		{
			X = _x;
			Y = _y;
			Z = _z;
		}

        public Color32 GetColor()
        {
            // For a negative int, Convert.ToString gives its 32 two's-complement bits, so the
            // padding only matters for positive values. Bytes are read as A, R, G, B from the top,
            // e.g. 0x80FF0000 gives A=128, R=255, G=0, B=0.
            string binaryColorString = Convert.ToString(Color, 2).PadLeft(32, '0');

            byte A = (byte) Convert.ToInt32(binaryColorString.Substring(0, 8), 2);
            byte R = (byte) Convert.ToInt32(binaryColorString.Substring(8, 8), 2);
            byte G = (byte) Convert.ToInt32(binaryColorString.Substring(16, 8), 2);
            byte B = (byte) Convert.ToInt32(binaryColorString.Substring(24, 8), 2);

            return new Color32(R, G, B, A);
        }
    }
}

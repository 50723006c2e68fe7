/*
 * Holds a turnout's data on the client, built from an id and state or from a server turn response,
 * and toggles between straight and turn. Unlike Signal, the server position is stored as given,
 * with no coordinate conversion.
 */
using UnityEngine;
using AssemblyCSharp;
using static AssemblyCSharp.NetworkCommunication.GTMobileCommands;

namespace AssemblyCSharp.TrackObjects
{
	public enum TurnStates
	{
		STRAIGHT,
		TURN
	}

	public class Turn : MenuElement
	{
		public string Id;
		public int Output;
		public int Address;
		public Vector3 Position;
		public int Rotation;
		public int Direction;
		public int Scale;
		public Vector3 LabelPosition;
		public string Name;
		public TurnStates State;

		public Turn(string _id, TurnStates _state)
		{
			this.Id = _id;
			this.State = _state;
		}

		/// <summary>
		/// Only id, state, position and name come from the response; Output, Address, Rotation,
		/// Direction, Scale and LabelPosition keep their defaults.
		/// </summary>
		public Turn(ServerResponseTurn gtmcs)
		{
			Id = gtmcs.TurnId;
			State = gtmcs.IsStraight ? TurnStates.STRAIGHT : TurnStates.TURN;
			Position = new Vector3(gtmcs.X, gtmcs.Y, gtmcs.Z);
			Name = gtmcs.TurnName;
		}

		public void ToggleState()
		{
			if (State == TurnStates.STRAIGHT)
			{
				State = TurnStates.TURN;
			}
			else if (State == TurnStates.TURN)
			{
				State = TurnStates.STRAIGHT;
			}
		}
	}
}

/*
 * A position held in a class, so every shape referencing one instance sees its changes.
 */
using UnityEngine;

namespace AssemblyCSharp.Track
{
	public class Vertice
	{
		public Vector3 Position;

		public Vertice(Vector3 position)
		{
			this.Position = position;
		}
	}
}

/*
 * Holds a block's id, height, tunnel values and its outline as a list of x/z points, built either
 * from a name and mode or from a server response.
 */
using System.Collections.Generic;
using UnityEngine;
using static AssemblyCSharp.NetworkCommunication.GTMobileCommands;

namespace AssemblyCSharp.TrackObjects
{
	public class Block : MenuElement
	{
		public string Id;
		public string Name;
		public int TunnelFlag;
		public int CoordinateZ;
		public int HeightInMM;
		public int TunnelAttribute;
		public Vector3 LabelPosition;
		public Vector2 PositionOfZValue;

		public List<Vector2> XZPoints = new List<Vector2>();
		
		public BlockMode Mode;

		public Block(string _name, BlockMode _mode)
		{
			this.Name = _name;
			this.Mode = _mode;
			this.HeightInMM = 10; // Just to set to the default value which blocks show up as normally
		}

		public Block(ServerResponseBlock _block)
		{
			this.Id = _block.BlockId;
			this.CoordinateZ = _block.CoordinateZ;
			this.HeightInMM = _block.HeightInMM;
			this.TunnelAttribute = _block.TunnelAttribute;
			
			// Copies each outline point in index order; x and z go into the Vector2's x and y.
			for (int i = 0; i < _block.GetPointCount(); i++)
			{
				int x, z;
				_block.GetPoint(i, out x, out z);
				XZPoints.Add(new Vector2(x, z));
			}
		}
	}
}

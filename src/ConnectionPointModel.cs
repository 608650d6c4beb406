/*
 * Holds one connection point's saved state for the XML construction data: its position, whether it
 * is a foundation, the ids in pieces, and three separate lists of joint records.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

[System.Serializable]
public class ConnectionPointModel
{
	/// <summary>
	/// The three nested joint records have identical fields, a connected body id plus anchor
	/// coordinates on each side; only the list holding a record tells its kind.
	/// </summary>
	public class HingeJointModel
	{
		public string connectedBodyId;
		public float jointConnectedAnchorX;
		public float jointConnectedAnchorY;
		public float jointAnchorY;
		public float jointAnchorX;
	}
	
	public class BuildingJointModel
	{
		public string connectedBodyId;
		public float jointConnectedAnchorX;
		public float jointConnectedAnchorY;
		public float jointAnchorY;
		public float jointAnchorX;
	}
	
	public class JointToJointModel
	{
		public string connectedBodyId;
		public float jointConnectedAnchorX;
		public float jointConnectedAnchorY;
		public float jointAnchorY;
		public float jointAnchorX;
	}
	
	public List<HingeJointModel > hingeJoints = new List<HingeJointModel >();
	public List<BuildingJointModel > buildingJoints = new List<BuildingJointModel >();
	public List<JointToJointModel > jointToJoints = new List<JointToJointModel >();
	
	public List<string > pieces = new List<string >();
	public bool isFoundation;
	public string id;
	public float posX;
	public float posY;
}

/*
 * Holds one building's saved state inside ConstructionData, written and read as XML through its
 * public fields: position, type, level, build and upgrade flags with start times, string ids in
 * points, and joint anchor records.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


[System.Serializable]
public class BuildingModel
{
	public class UnbreakableJointModel
	{
		public string connectedBodyId;
		public float jointConnectedAnchorX;
		public float jointConnectedAnchorY;
		public float jointAnchorY;
		public float jointAnchorX;
	}
	
	public string id;
	public float posY;
	public float posX;
	public BuildingPiece.BuildingType buildingType;
	public int level = 1;
	public bool isBuilt;
	public bool isUpgrading = false;
	public double buildingStartedTimestamp = 0.0f;
	public double upgradeStartedTimestamp = 0.0f;

	public List<string> points= new List<string >();
	public List<UnbreakableJointModel> unbreakableJoints = new List<UnbreakableJointModel>();
}

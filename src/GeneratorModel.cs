/*
 * Pairs a building id with a resource type and a gather timestamp.
 */
using System;
using UnityEngine;


[System.Serializable]
public class GeneratorModel
{
	public string buildingId;
	public double gatherTimestamp;
	public ResourceManager.ResourceType resourceType;
	
}

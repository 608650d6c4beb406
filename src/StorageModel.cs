/*
 * Pairs a building id with a resource type in saved economy data.
 */
using System;
using UnityEngine;


[System.Serializable]
public class StorageModel
{
	public string buildingId;
	public ResourceManager.ResourceType resourceType;
}

/*
 * Supplies a type's storage capacity from its per-level config and makes ResourceManager recompute
 * the summed caps once the storage is built or upgraded.
 */
using System;
using UnityEngine;

public class ResourceStorage : BuildingFeature {
	[NonSerialized]
	public int capacity;
	public ResourceManager.ResourceType resourceType;

	private void Init() {
		int currentLevel = GetBuilding().buildingLevel;
		StorageConfigurations.SetConfigs(this, currentLevel);
	}

	public override void OnUpgradeFinished() {
		base.OnUpgradeFinished();
		int currentLevel = GetBuilding().buildingLevel;
		StorageConfigurations.SetConfigs(this, currentLevel);
		ResourceManager.GetSingleton().CalculateResourcesCaps();
	}

	public override void StartConstruction() {
		Init();
	}

	public override void AfterConstructed() {
		Init();
		// ResourceManager may not exist yet while buildings are being set up.
		if (ResourceManager.GetSingleton() == null) {
			return;
		}
		ResourceManager.GetSingleton().CalculateResourcesCaps();
	}

	public override bool OnClick() {
		return false;
	}
}

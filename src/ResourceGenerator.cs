/*
 * Accrues one resource over time for a building and pays it into ResourceManager when collected.
 * The accrued amount is not stored: Count works it out from the time since gatheredTimestamp, the
 * hourly rate and the capacity, and clamps it to the room left below the global cap. Collecting
 * resets that timestamp, adds the amount, runs the registered listeners and asks for an economy
 * save. During the gold-generator tutorial step it also completes the tutorial objective on its
 * first collection. Rate and capacity come from per-level configs at Start and after each upgrade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


public class ResourceGenerator : BuildingFeature, IEnterTutorialStateHandler {

	[NonSerialized]
	public double gatheredTimestamp = double.PositiveInfinity;
	public ResourceManager.ResourceType resourceType;
	[NonSerialized]
	public int resourcesPerHour;
	[NonSerialized]
	public int capacity;
	private List<Action<ResourceManager.ResourceType, int>> resourceCollectionCallbacks = new List<Action<ResourceManager.ResourceType, int>>();
	/// <summary>
	/// The whole second of Time.time last seen by Update.
	/// </summary>
	private long lastSecond = -1;

	private bool tutorial;

	private void Start() {
		int currentLevel = GetBuilding().buildingLevel;
		GeneratorConfigurations.SetConfigs(this, currentLevel);
		if (gatheredTimestamp == -1) {
			UpdateTimestap();
		}
	}

	public void RegisterResourceCollectListener(Action<ResourceManager.ResourceType, int> callback) {
		resourceCollectionCallbacks.Add(callback);
	}

	public void RemoveResourceCollectListener(Action<ResourceManager.ResourceType, int> callback) {
		resourceCollectionCallbacks.Remove(callback);
	}

	public override void OnUpgradeStarted() {
		// Count returns 0 while isUpgrading is true, so collecting before the base call pays out
		// what was earned before the upgrade.
		CollectResources();
		base.OnUpgradeStarted();
	}

	public override void OnUpgradeFinished() {
		base.OnUpgradeFinished();
		int currentLevel = GetBuilding().buildingLevel;
		GeneratorConfigurations.SetConfigs(this, currentLevel);
		UpdateTimestap();
	}

	public override void StartConstruction() {
	}

	public override void AfterConstructed() {
		UpdateTimestap();
	}

	public override bool OnClick() {
		// Clicking only collects when at least 10 units are waiting; otherwise false is returned.
		if (Count() >= 10) {
			CollectResources();
			return true;
		}
		return false;
	}

	void Update() {
		// Lets the body run at most once per whole second, and not at all during an upgrade or
		// outside the main view.
		if (isUpgrading || (long)Time.time == lastSecond || GUIViewController.GetSingleton().currentViewMode != GUIViewController.ViewMode.MAIN) {
			return;
		}
		lastSecond = (long)Time.time;
		
	}
	
	private void UpdateTimestap() {
		gatheredTimestamp = Helper.GetDebuggedTimestamp();
	}

	public int Count() {
		if (isUpgrading) return 0;

		double now = Helper.GetDebuggedTimestamp();
		double secondsPassed = now - gatheredTimestamp;
		
		// Example: 600 per hour after 90 seconds gives 90 * 600 / 3600 = 15, truncated toward
		// zero.
		int toBeCollected = (int)(secondsPassed * (resourcesPerHour / 60.0 / 60.0));

		// The third bound is the room left below the global cap, so a full store yields 0 however
		// long the generator ran.
		return Mathf.Min(toBeCollected, capacity, ResourceManager.GetSingleton().GetResourceCap(resourceType) - ResourceManager.GetSingleton().GetAmount(resourceType));
	}

	public bool CanCollect() {
		return Count() > 10;
	}

	public void CollectResources() {
		int toBeCollected = Count();
		if (toBeCollected <= 0) {
			return;
		}

		LoggingHelper.Logger.Log("resources_collected", new Dictionary<string, object> {
			{ "type", resourceType},
			{ "amount", toBeCollected }
		});

		// Resetting the timestamp discards any accrual above the returned amount, such as the part
		// cut off by capacity or the global cap.
		UpdateTimestap();

		if (resourceType == ResourceManager.ResourceType.GOLD) {
			PlayWorldSoundEvent("gold.collect", transform.position);
		} else if (resourceType == ResourceManager.ResourceType.MANA) {
			PlayWorldSoundEvent("mana.collect", transform.position);
		}
		
		ResourceManager.GetSingleton().AddToResource(resourceType, toBeCollected);
		
		foreach (var callback in resourceCollectionCallbacks) {
			callback.Invoke(resourceType, toBeCollected);
		}

		// The tutorial step finishes once; the flag is cleared and the castle saved so it does not
		// fire again.
		if (tutorial) {
			BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler>((x, y) => {
				x.OnTutorialObjectiveCompleted();
			});
			BroadcastToAllGameObjectsWithInterface<IPanCameraToTargetHandler>((x, y) => {
				x.OnResetCameraPan();
			});
			tutorial = false;
			SaveGameStateManager.GetSingleton().OnCastleChanged();
		}

		SaveGameStateManager.GetSingleton().OnEconomyChanged();
	}

	public void OnEnterTutorialState(TutorialManager tutorialManager, TutorialManager.TutorialState newState) {
		if (newState == TutorialManager.TutorialState.GoldGeneratorIntroduction) {
			tutorial = true;
			BroadcastToAllGameObjectsWithInterface<IPanCameraToTargetHandler>((x, y) => {
				x.OnPanCameraToTarget(transform, new Vector3(0, 0, -30));
			});
			BroadcastToAllGameObjectsWithInterface<ITutorialHighlightHandler>((x, y) => {
				x.OnTutorialHighlight(transform, true);
			});
		}
	}
}

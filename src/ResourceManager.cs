/*
 * Holds the player's gold, mana and crystal amounts through StaticGameUtility and enforces
 * per-type caps computed from built storages. Spending goes through AsyncTryConsumeResource: if
 * the amount can be afforded it is taken at once; otherwise the shortfall is offered for crystals
 * by broadcasting to ICrystalUseHandler, and the spend goes ahead only if that callback reports
 * success. In editor mode checks and spends always succeed. Only one instance survives; it
 * persists across scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ResourceManager : GameViewBehaviour {
	public GameObject goldIcon;
	public GameObject manaIcon;
	public GameObject crystalIcon;

	static ResourceManager singleton;
	
	public enum ResourceType
	{
		GOLD, MANA, CRYSTAL
	}

	/// <summary>
	/// Static and rebuilt from scratch by CalculateResourcesCaps.
	/// </summary>
	static Dictionary<ResourceType, int> resourceCap = new Dictionary<ResourceType, int>();

	public static ResourceManager GetSingleton() {
		if (!singleton) {
			singleton = UnityEngine.Object.FindObjectOfType<ResourceManager>();
		}
		return singleton;
	}
	
	protected override void Awake() {
		if (singleton != null && singleton != this) {
			// A second instance destroys itself so the static singleton keeps the first.
			DestroyImmediate(gameObject);
			return;
		}
		singleton = this;
		DontDestroyOnLoad(gameObject);
	}

	public void Init() {
		SaveGameStateManager.EconomyData currentEconomyData = StaticGameUtility.GetCurrentEconomyData();
		if (currentEconomyData != null) {
			FindObjectOfType<ConstructionInventory>().InitWith(currentEconomyData);
			CalculateResourcesCaps();
			foreach (ResourceType t in Enum.GetValues(typeof(ResourceType))) {
				// Adding 0 clamps saved amounts to the freshly computed caps, except in attack
				// view where they are left above the cap.
				AddToResource(t, 0, GUIViewController.GetSingleton().currentViewMode == GUIViewController.ViewMode.ATTACK);
				ResourceUpdated(t);
			}
		} else {
			CalculateResourcesCaps();
			foreach (ResourceType t in Enum.GetValues(typeof(ResourceType))) {
				// Without saved economy data every type starts at 2000, set directly and not
				// clamped.
				StaticGameUtility.SetResource(t, 2000);
				ResourceUpdated(t);
			}
		}
	}

	private bool CanAffordGoldNoError(int amount) {
		return CanAffordInner(ResourceType.GOLD, amount);
	}

	private bool CanAffordManaNoError(int amount) {
		return CanAffordInner(ResourceType.MANA, amount);
	}

	private bool CanAffordGold(int amount) {
		return CanAffordInner(ResourceType.GOLD, amount);
	}

	private bool CanAffordMana(int amount) {
		return CanAffordInner(ResourceType.MANA, amount);
	}

	private bool ConsumeGold(int amount) {
		return ConsumeResource(ResourceManager.ResourceType.GOLD, amount);
	}

	private bool ConsumeMana(int amount) {
		return ConsumeResource(ResourceManager.ResourceType.MANA, amount);
	}

	public void AsyncTryConsumeResource(ResourceManager.ResourceType type, int amount, Action<bool> callback) {
		// The coroutine runs up to its yield break on this call, so the callback fires at once
		// unless the crystal prompt is shown.
		StartCoroutine(TrySpendResource(type, amount, callback));
	}

	private IEnumerator TrySpendResource(ResourceManager.ResourceType type, int amount, Action<bool> callback) {
		var result = CanAffordInner(type, amount);
		if (result) {
			ConsumeResource(type, amount);
			callback(true);
		} else {
			// Example: cost 250 with 100 held gives a shortfall of 150, offered for 15 crystals.
			PromptCrystalUsage(amount - StaticGameUtility.GetResource(type), type, x => {
				// On success the full cost is taken, which works because UseCrystals has already
				// added the shortfall above cap.
				DoConsumeResource(x, amount, type, callback);
			});
		}
		yield break;
	}

	private void DoConsumeResource(bool successful, int amount, ResourceType type, Action<bool> callback) {
		if (successful) {
			ConsumeResource(type, amount);
		}
		callback(successful);
	}

	private bool ConsumeResource(ResourceManager.ResourceType type, int amount) {
		if (ConstructionSingleton.IS_EDITOR) {
			return true;
		}
		// A spend larger than the balance changes nothing and returns false.
		if (amount > StaticGameUtility.GetResource(type)) {
			return false;
		} else {
			AddToResource(type, -amount);
			return true;
		}
	}

	private bool CanAffordInner(ResourceType type, int amount) {
		if (ConstructionSingleton.IS_EDITOR) {
			return true;
		}
		return amount <= StaticGameUtility.GetResource(type);
	}

	public bool CanAfford(ResourceType type, int amount) {
		return CanAffordInner(type, amount);
	}

	private void PromptCrystalUsage(int amountOfResource, ResourceType type, Action<bool> callback) {
		BroadcastToAllGameObjectsWithInterface<ICrystalUseHandler>((x, y) => {
			x.OnPromptCrystalUsage(GetCrystalCount(amountOfResource), amountOfResource, type, callback);
		});
	}

	private int GetCrystalCount(int amount) {
		// Truncates: 150 needs 15 crystals, 9 needs 0.
		return (int)(amount / 10.0f);
	}

	public void UseCrystals(int amount, ResourceType type, Action<bool> callback) {
		var requiredCrystals = GetCrystalCount(amount);
		if (CanAffordInner(ResourceType.CRYSTAL, requiredCrystals)) {
			ConsumeResource(ResourceType.CRYSTAL, requiredCrystals);
			// overCap true lets the bought shortfall exceed the storage cap until the pending
			// spend removes it.
			AddToResource(type, amount, true);

			callback(true);
		} else {
			// With too few crystals the request falls through to BuyCrystals, which reports
			// failure.
			BuyCrystals(callback);
		}
	}

	public void CancelCrystals(Action<bool> callback) {
		callback(false);
	}

	public void BuyCrystals(Action<bool> callback) {
		callback(false);
	}

	public void AddToResource(ResourceType type, int amount, bool overCap = false) {
		StaticGameUtility.SetResource(type, StaticGameUtility.GetResource(type) + amount);
		if (!overCap) {
			// Without overCap the amount is clamped to the cap, so a type with no built storage is
			// cut to 0.
			StaticGameUtility.SetResource(type, Mathf.Min(StaticGameUtility.GetResource(type), GetResourceCap(type)));
		}
		ResourceUpdated(type);
	}

	private void ResourceUpdated(ResourceType type) {
	}

	public GameObject GetResourceIcon(ResourceType type) {
		switch (type) {
			case ResourceType.GOLD:
				return goldIcon;
			case ResourceType.MANA:
				return manaIcon;
			case ResourceType.CRYSTAL:
				return crystalIcon;
			default:
				throw new UnityException("Type not implemented yet");
		}
	}

	public int GetAmount(ResourceManager.ResourceType type) {
		return StaticGameUtility.GetResource(type);
	}

	public int GetResourceCap(ResourceManager.ResourceType type) {
		if (type == ResourceType.CRYSTAL) {
			// Crystals have no cap.
			return int.MaxValue;
		}
		if (!resourceCap.ContainsKey(type)) {
			// A type with no built storage has a cap of 0.
			return 0;
		}
		return resourceCap[type];
	}

	public void CalculateResourcesCaps() {
		resourceCap.Clear();
		foreach (ResourceStorage storage in FindObjectsOfType<ResourceStorage>()) {
			// Storages under construction add no capacity.
			if (!storage.isBuilt) {
				continue;
			}
			ResourceType t = storage.resourceType;
			if (!resourceCap.ContainsKey(t)) {
				resourceCap[t] = 0;
			}
			// Capacities of the same type add up; gold storages of 1000 and 1500 give 2500.
			resourceCap[t] += storage.capacity;
		}

		foreach (ResourceType t in Enum.GetValues(typeof(ResourceType))) {
			ResourceUpdated(t);
		}
	}
}

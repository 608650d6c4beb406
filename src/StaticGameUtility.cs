/*
 * Static store shared across scenes for the loaded castle and economy data, a sketch copy of each,
 * resource amounts, the attack target and the battle log. Reads and writes go to the sketch or
 * live copies by useSketch, and CopyCastleToSketch and ApplySketch copy between the two.
 */
using System.Collections.Generic;
using UnityEngine;

public static class StaticGameUtility
{
	public abstract class CastleToAttack
	{
		public SaveGameStateManager.ConstructionData data;
		public int gold, mana;
		public int trophy;

		/// <summary>
		/// Target castles report PvE by default; only the player subclass overrides it to false.
		/// </summary>
		public virtual bool isPve() { return true; }
	}
	
	public class PveCastleToAttack : CastleToAttack
	{
	}
	
	public class PlayerCastleToAttack : CastleToAttack
	{
		public string playerName;
		public long cid;
		public int level;

		public override bool isPve() { return false; }
	}
	
	public static CastleToAttack targetCastle;

	public static bool useSketch = false;
	public static SaveGameStateManager.ConstructionData sketchData;
	public static SaveGameStateManager.EconomyData sketchEconomyData;
	public static SaveGameStateManager.ConstructionData castleData;
	public static SaveGameStateManager.EconomyData economyData;

	public static string username;
	public static double lastLogin;
	public static int castleLevel;
	
	public static bool dataLoaded = false;


	/// <summary>
	/// Separate amounts for live and sketch mode; which one is used follows useSketch at call time.
	/// </summary>
	private static Dictionary<ResourceManager.ResourceType, int > resources = new Dictionary<ResourceManager.ResourceType, int>();
	private static Dictionary<ResourceManager.ResourceType, int > sketchResources = new Dictionary<ResourceManager.ResourceType, int>();

	public static bool IsOpponentsCastle()
	{
		return GUIViewController.GetSingleton().currentViewMode == GUIViewController.ViewMode.ATTACK;
	}

	/// <summary>
	/// In attack mode the target castle's data wins over useSketch; economy data has no such attack
	/// branch.
	/// </summary>
	public static SaveGameStateManager.ConstructionData GetCurrentConstructionData()
	{
		return IsOpponentsCastle()?targetCastle.data:(
			useSketch?sketchData:castleData);
	}

	public static SaveGameStateManager.EconomyData GetCurrentEconomyData()
	{
		return useSketch?sketchEconomyData:economyData;
	}

	/// <summary>
	/// A resource never set reads as 0.
	/// </summary>
	public static int GetResource(ResourceManager.ResourceType resourceType)
	{
		Dictionary<ResourceManager.ResourceType, int > source = useSketch?sketchResources: resources;
		if (!source.ContainsKey(resourceType))
		{
			return 0;
		}
		return source [resourceType];
	}

	public static void SetResource(ResourceManager.ResourceType resourceType, int amount)
	{
		Dictionary<ResourceManager.ResourceType, int > source = useSketch?sketchResources: resources;
		source[resourceType] = amount;
	}
	
	/// <summary>
	/// Example: with gold at 100, adding 50 stores 150; with no entry yet it stores 50. Negative
	/// amounts subtract.
	/// </summary>
	public static void AddResource(ResourceManager.ResourceType resourceType, int amount)
	{
		Dictionary<ResourceManager.ResourceType, int > source = useSketch?sketchResources: resources;
		source[resourceType] = GetResource(resourceType) + amount;
	}

	/// <summary>
	/// Clone is shallow, so the sketch shares list objects with the live data; the resource
	/// dictionary is copied entry by entry.
	/// </summary>
	public static void CopyCastleToSketch()
	{
		sketchData = castleData.Clone() as SaveGameStateManager.ConstructionData;
		sketchEconomyData = economyData.Clone() as SaveGameStateManager.EconomyData;
		
		sketchResources.Clear ();
		foreach (KeyValuePair<ResourceManager.ResourceType, int > kv in resources)
			sketchResources.Add (kv.Key, kv.Value);
	}

	/// <summary>
	/// Copies the sketch back over the live data the same way, replacing every live resource entry.
	/// </summary>
	public static void ApplySketch()
	{
		castleData = sketchData.Clone() as SaveGameStateManager.ConstructionData;
		economyData = sketchEconomyData.Clone() as SaveGameStateManager.EconomyData;

		resources.Clear ();
		foreach (KeyValuePair<ResourceManager.ResourceType, int > kv in sketchResources)
			resources.Add (kv.Key, kv.Value);
	}


	// battleLog
	public class BattleLogLine {
		public string attackerName;
		public long attackerUid;
		public gameConfig.GameConfigs.Outcome outcome;
		public double timestamp;
		public int stolenGold, stolenMana;
		public bool isNew;
	};

	public static bool newBattleLog = false;
	public static List<BattleLogLine > battleLog = new List<BattleLogLine>();
}

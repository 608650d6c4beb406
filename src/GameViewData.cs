/*
 * Holds the player's current resource counts and room info for each building type, and registers
 * itself as the shared data object. Counts arrive through OnResourceChanged, rounded to integers,
 * and CanAfford checks amounts against them. The room info is rebuilt from the level-one building
 * configurations each time a language is set, using localized names and descriptions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class GameViewData : GameViewBehaviour, IResourceChangedHandler, ILanguageSetHandler
{
    public int currentGold;
    public int currentMana;
    public int currentCrystal;
    public int currentCastleLevel;
    public int currentCastleXP;

    /// <summary>
    /// Filled by OnLanguageSet and searched one entry at a time by GetRoomInfo.
    /// </summary>
    public List<RoomInfo> roomInfos;

	protected override void Awake ()
    {
		base.Awake ();
        GameViewBehaviour.gameViewData = this;
	}

    [Serializable]
    public class RoomInfo {
        public BuildingPiece.BuildingType buildingType;
        public string displayName;
        public string description;
        public int price;
        public int buildTime;
    }

    public RoomInfo GetRoomInfo(BuildingPiece.BuildingType buildingType) {
        for (int i = 0; i < roomInfos.Count; i++) {
            if (roomInfos[i].buildingType == buildingType) {
                return roomInfos[i];
            }
        }
        // A missing type still gets a placeholder RoomInfo with price 420 and buildTime 0, so
        // callers receive a non-null value.
        Debug.LogError("No room info found: " + buildingType.ToString() + ". Creating fake data.");
        return new RoomInfo() { buildingType = buildingType, displayName = buildingType.ToString(), description = buildingType.ToString() + " room description. It's probably a pretty nice room! What with the furniture and walls and all.", price = 420 };
    }

    /// <summary>
    /// GoldCap and ManaCap have no field here and are compared against 0, so for them only amounts
    /// of 0 or less are affordable.
    /// </summary>
    public bool CanAfford(Resource resource, float amount) {
        float runningAmount = 0f;
        switch (resource) {
            case Resource.Gold: runningAmount = currentGold; break;
            case Resource.Mana: runningAmount = currentMana; break;
            case Resource.Crystal: runningAmount = currentCrystal; break;
            case Resource.CastleLevel: runningAmount = currentCastleLevel; break;
            case Resource.CastleXP: runningAmount = currentCastleXP; break;
        }

        return amount <= runningAmount;
    }

	/// <summary>
	/// Rounds with Mathf.RoundToInt, so 12.6 becomes 13. The old value and the bounds are not used,
	/// and changes to GoldCap or ManaCap are dropped.
	/// </summary>
	public void OnResourceChanged(Resource resourceType, float oldValue, float newValue, float minimumValue = 0, float maximumValue = float.PositiveInfinity)
    {
        switch (resourceType) {
            case Resource.Gold: currentGold = Mathf.RoundToInt(newValue); break;
            case Resource.Mana: currentMana = Mathf.RoundToInt(newValue); break;
            case Resource.Crystal: currentCrystal = Mathf.RoundToInt(newValue); break;
            case Resource.CastleLevel: currentCastleLevel = Mathf.RoundToInt(newValue); break;
            case Resource.CastleXP: currentCastleXP = Mathf.RoundToInt(newValue); break;
        }
    }

    public bool AmIInterestedIn(Resource resourceType) {
        return true;
    }

	/// <summary>
	/// Replaces the whole list, so it holds exactly the building types in the level-one configs.
	/// </summary>
	public void OnLanguageSet(LanguageController.Language oldLanguage, LanguageController.Language newLanguage)
    {
        roomInfos = new List<RoomInfo>();
        Dictionary<BuildingPiece.BuildingType, Configurations.BuildingConfiguration> levelOneConfigs = Configurations.GetSingleton().GetLevelOneConfigs();
        foreach (KeyValuePair<BuildingPiece.BuildingType, Configurations.BuildingConfiguration> entry in levelOneConfigs) {

            RoomInfo info = new RoomInfo();
            info.buildingType = entry.Key;
            // Keys use the lower-cased type name; a type named X looks up "building.x.description"
            // and "building.x.name".
            info.description = GetLocalizedText("building." + info.buildingType.ToString().ToLower() + ".description");
            info.displayName = GetLocalizedText("building." + info.buildingType.ToString().ToLower() + ".name");
            info.price = entry.Value.buildingCost;
            info.buildTime = entry.Value.buildingTime.ToInt();

            roomInfos.Add(info);
        }
    }

	public enum PlayerInfo {PlayerName, BattleLogNotification}
    public enum BuildMaterial {Wood, Stone, Steel, Rope}
    public enum Resource { Gold, CastleLevel, CastleXP, Mana, Crystal, GoldCap, ManaCap }
}
